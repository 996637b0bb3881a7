/*
 * Moves queue items between the application model (OBQueueItem) and the platform SDK model
 * (QueueItem), and uploads files to a queue item, optionally encrypting them first. AttachFiles
 * reads each source file and encrypts it through EncryptionHelper with the chosen algorithm and
 * key. It writes the ciphertext to a temporary folder, passes the path list to
 * QueueItemMethods.AttachFiles, and then removes the temporary folders whether or not the upload
 * succeeded. The two map methods copy properties one to one in opposite directions. Only
 * MapToOBQueueItem fills Attachments, and MapToQueueItem does not read it back.
 */
using RenlaTo.Core.Enums;
using RenlaTo.Core.IO;
using RenlaTo.Core.Model.ApplicationModel;
using RenlaTo.Core.Utilities.CommandUtilities;
using RenlaTo.Platform.SDK.HelperMethods.Server;
using RenlaTo.Platform.SDK.Model.General.Auth;
using RenlaTo.Platform.SDK.Model.Server.Queues;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

namespace RenlaTo.Commands.Platform.Library.HelperMethods
{
    public class QueueItemHelperMethods
    {
        /// <summary>
        /// Any v_Encrypt other than "No" takes the encrypting path. Each encrypted copy goes to a
        /// folder of its own in the working folder under the file's own name, and the callers' files
        /// are never modified or deleted.
        /// </summary>
        public static async System.Threading.Tasks.Task AttachFiles(List<string> vAttachments, string v_Encrypt, string v_EncryptionAlgorithm, string vKey, UserInfo userInfo, Guid? queueItemId, RSAParameters? rsaParameters = null)
        {
            // Starts empty so that the encrypting path can append one temporary path per source
            // file.
            List<string> attachments = new List<string>();
            // The comparison is exact and case-sensitive, so "no" or a null v_Encrypt also leads
            // to encryption.
            if (v_Encrypt == "No")
            {
                // The caller's list object itself is passed on, not a copy.
                attachments = vAttachments;
            }
            else
            {
                // This check runs before any file is read, so a missing key fails before any
                // temporary folder is created.
                if (String.IsNullOrEmpty(vKey))
                    throw new InvalidOperationException("Encryption key cannot be empty for an encrypted Queue Item");
                foreach (var file in vAttachments)
                {
                    var userFileContents = File.ReadAllBytes(file);
                    var encryptedData = EncryptionHelper.EncryptData(v_EncryptionAlgorithm, userFileContents, vKey, rsaParameters);
                    // Each file gets a new Guid folder, so a\report.pdf and b\report.pdf cannot
                    // overwrite each other, while the upload still sees the name report.pdf.
                    var newFilePath = Path.Combine(Folders.GetFolder(FolderType.WorkingFolder, true), Guid.NewGuid().ToString(), Path.GetFileName(file));
                    // GetDirectoryName of the new path is that Guid folder, which must exist
                    // before WriteAllBytes.
                    Directory.CreateDirectory(Path.GetDirectoryName(newFilePath));
                    // EncryptData returns Base64 text, which is decoded here so the file holds raw
                    // ciphertext bytes. Text that is not valid Base64 throws FormatException.
                    File.WriteAllBytes(newFilePath, Convert.FromBase64String(encryptedData));
                    attachments.Add(newFilePath);
                }
            }

            // Only the upload sits inside try, so cleanup starts only once every encrypted copy
            // has been written.
            try
            {
                await QueueItemMethods.AttachFiles(userInfo, queueItemId, attachments);
            }
            finally
            {
                // Runs whether the upload succeeds or throws. On this path each entry is the only
                // file in its own Guid folder, so a recursive delete of the parent removes just
                // that copy.
                if (v_Encrypt != "No")
                    foreach (string file in attachments)
                        Directory.Delete(Path.GetDirectoryName(file), true);
            }
        }

        /// <summary>
        /// Copies each listed property into a new QueueItem; OBQueueItem.Attachments is not read. A
        /// null obItem throws NullReferenceException.
        /// </summary>
        public static QueueItem MapToQueueItem(OBQueueItem obItem)
        {
            return new QueueItem
            {
                Id = obItem.Id,
                LockTransactionKey = obItem.LockTransactionKey,
                Name = obItem.Name,
                Source = obItem.Source,
                Event = obItem.Event,
                Type = obItem.Type,
                JsonType = obItem.JsonType,
                DataJson = obItem.DataJson,
                Priority = obItem.Priority,
                LockedOnUTC = obItem.LockedOnUTC,
                LockedUntilUTC = obItem.LockedUntilUTC,
                ExpireOnUTC = obItem.ExpireOnUTC,
                PostponeUntilUTC = obItem.PostponeUntilUTC,
                State = obItem.State,
                Message = obItem.Message,
                IsEncrypted = obItem.IsEncrypted,
                EncryptionMethod = obItem.EncryptionMethod,
                QueueId = obItem.QueueId,
                AppDefinitionId = obItem.AppDefinitionId,
                IsLocked = obItem.IsLocked,
                LockedBy = obItem.LockedBy,
                LockedEndTimeUTC = obItem.LockedEndTimeUTC,
                OrganizationId = obItem.OrganizationId,
                PayloadSizeInBytes = obItem.PayloadSizeInBytes,
                RetryCount = obItem.RetryCount,
                EntityIdentifier = obItem.EntityIdentifier,
                ErrorCode = obItem.ErrorCode,
                ErrorMessage = obItem.ErrorMessage,
                ErrorSerialized = obItem.ErrorSerialized,
                EventLogId = obItem.EventLogId,
                IntegrationEventId = obItem.IntegrationEventId,
                ResultJSON = obItem.ResultJSON
            };
        }
        /// <summary>
        /// Reverses MapToQueueItem and also sets Attachments to the list as passed, which is null
        /// when the argument is omitted.
        /// </summary>
        public static OBQueueItem MapToOBQueueItem(QueueItem queueItem, List<string> attachments = null)
        {
            return new OBQueueItem()
            {
                AppDefinitionId = queueItem.AppDefinitionId,
                Attachments = attachments,
                DataJson = queueItem.DataJson,
                EncryptionMethod = queueItem.EncryptionMethod,
                Event = queueItem.Event,
                ExpireOnUTC = queueItem.ExpireOnUTC,
                Id = queueItem.Id,
                IsEncrypted = queueItem.IsEncrypted,
                IsLocked = queueItem.IsLocked,
                JsonType = queueItem.JsonType,
                LockedBy = queueItem.LockedBy,
                LockedOnUTC = queueItem.LockedOnUTC,
                LockedUntilUTC = queueItem.LockedUntilUTC,
                LockTransactionKey = queueItem.LockTransactionKey,
                Name = queueItem.Name,
                PostponeUntilUTC = queueItem.PostponeUntilUTC,
                Priority = queueItem.Priority,
                QueueId = queueItem.QueueId,
                Source = queueItem.Source,
                State = queueItem.State,
                Message = queueItem.Message,
                Type = queueItem.Type,
                LockedEndTimeUTC = queueItem.LockedEndTimeUTC,
                OrganizationId = queueItem.OrganizationId,
                PayloadSizeInBytes = queueItem.PayloadSizeInBytes,
                RetryCount = queueItem.RetryCount,
                EntityIdentifier = queueItem.EntityIdentifier,
                ErrorCode = queueItem.ErrorCode,
                ErrorMessage = queueItem.ErrorMessage,
                ErrorSerialized = queueItem.ErrorSerialized,
                EventLogId = queueItem.EventLogId,
                IntegrationEventId = queueItem.IntegrationEventId,
                ResultJSON = queueItem.ResultJSON
            };
        }
    }
}
