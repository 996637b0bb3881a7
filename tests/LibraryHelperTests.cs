/*
 * Tests the queue item helpers and the engine's session-variable lookups against the test's own
 * server folder. The attachment tests call AttachFiles, find the stored copy through its
 * attachment record, and decrypt it in the test to check the contents. The mapping test fills
 * every property by reflection and compares the values after a round trip. The cache tests seed
 * records, fetch each name, delete server.json and fetch again, so the second results can only
 * come from the session.
 */
using RenlaTo.Commands.Platform.Library.HelperMethods;
using RenlaTo.Core.Enums;
using RenlaTo.Core.IO;
using RenlaTo.Core.Model.ApplicationModel;
using RenlaTo.Platform.SDK;
using RenlaTo.Platform.SDK.Model.General.Auth;
using RenlaTo.Platform.SDK.Model.Server.Assets;
using RenlaTo.Platform.SDK.Model.Server.Credentials;
using RenlaTo.Platform.SDK.Model.Server.Queues;
using RenlaTo.Platform.SDK.Model.Server.Schedules;
using RenlaTo.Platform.SDK.Model.Server.Storage;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace RenlaTo.Commands.Platform.Tests
{
    public class LibraryHelperTests : TestServer
    {
        /// <summary>
        /// The user is read again from the engine's session context on each access.
        /// </summary>
        private UserInfo User => Engine.EngineContext.ServerSessionContext.GetUserInfoFromSessionContext(Engine);

        /// <summary>
        /// Single throws when no attachment or more than one attachment has this name. The bytes
        /// come from files/ under the record's Id.
        /// </summary>
        private byte[] StoredAttachment(string name) =>
            File.ReadAllBytes(ServerRecords.StoredFile(User, Records(r => r.QueueItemAttachments.Single(a => a.Name == name)).Id));

        [Fact]
        public async Task PlainAttachStoresTheFilesAndKeepsTheCallersFiles()
        {
            var file = NewFile("plain.txt", "data");
            var queueItemId = Guid.NewGuid();
            // With "No" and no encryption type or key, the stored bytes equal the file's text, and
            // the caller's file stays where it was.
            await QueueItemHelperMethods.AttachFiles(new List<string> { file }, "No", null, null, User, queueItemId);

            Assert.True(File.Exists(file));
            Assert.Equal(queueItemId, Records(r => r.QueueItemAttachments.Single()).QueueItemId);
            Assert.Equal("data", Encoding.UTF8.GetString(StoredAttachment("plain.txt")));
        }

        [Fact]
        public async Task EncryptedAttachmentsDecryptBackAndTheWorkingCopiesAreDeleted()
        {
            var aesFile = NewFile("aes.txt", "secret");
            var rsaFile = NewFile("rsa.txt", "secret");
            await QueueItemHelperMethods.AttachFiles(new List<string> { aesFile }, "Yes", "AES", "pass", User, Guid.NewGuid());
            using (var rsa = new RSACryptoServiceProvider(2048))
            {
                // Only the public RSA parameters go to AttachFiles, so the private key in the same
                // provider is what decrypts the stored bytes. The true argument selects OAEP
                // padding.
                await QueueItemHelperMethods.AttachFiles(new List<string> { rsaFile }, "Yes", "RSA", "unused", User, Guid.NewGuid(), rsa.ExportParameters(false));
                Assert.Equal("secret", Encoding.UTF8.GetString(rsa.Decrypt(StoredAttachment("rsa.txt"), true)));
            }

            Assert.Equal("secret", AesDecrypt(StoredAttachment("aes.txt")));
            Assert.True(File.Exists(aesFile) && File.Exists(rsaFile));
            // The working folder is searched with all its subfolders, so no working copy of
            // aes.txt may remain anywhere in it.
            Assert.Empty(Directory.GetFiles(Folders.GetFolder(FolderType.WorkingFolder, true), "aes.txt", SearchOption.AllDirectories));
        }

        [Fact]
        public async Task EncryptedFilesOfTheSameNameFromTwoFoldersKeepTheirOwnContents()
        {
            var other = Path.Combine(Directory.CreateDirectory(Path.Combine(Folder, "other")).FullName, "same.txt");
            File.WriteAllText(other, "second");
            await QueueItemHelperMethods.AttachFiles(new List<string> { NewFile("same.txt", "first"), other }, "Yes", "AES", "pass", User, Guid.NewGuid());

            // The records keep the order of the files passed in, so the two same-named files
            // decrypt to "first" and then "second". Swapped or equal contents would mean one
            // working copy overwrote the other.
            var stored = Records(r => r.QueueItemAttachments.Select(a => AesDecrypt(File.ReadAllBytes(ServerRecords.StoredFile(User, a.Id)))).ToList());
            Assert.Equal(new[] { "first", "second" }, stored);
        }

        /// <summary>
        /// This expects the stored layout to be a 16-byte IV followed by the ciphertext, with a key
        /// that is the SHA-256 of "pass" (32 bytes, AES-256). It uses the default CBC mode and
        /// PKCS7 padding. For example, "secret" is 6 bytes, which pads to one 16-byte block, so 32
        /// bytes are stored.
        /// </summary>
        private static string AesDecrypt(byte[] stored)
        {
            using (var aes = Aes.Create())
            using (var sha = SHA256.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes("pass"));
                aes.IV = stored.Take(16).ToArray();
                return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(stored, 16, stored.Length - 16));
            }
        }

        [Fact]
        public async Task EncryptingWithAnEmptyKeyFailsBeforeAnythingIsWritten()
        {
            var file = NewFile("nokey.txt", "data");
            // An empty key must throw before any attachment record is written or any working copy
            // is made, and the two checks below it confirm this.
            var error = await Assert.ThrowsAsync<InvalidOperationException>(() =>
                QueueItemHelperMethods.AttachFiles(new List<string> { file }, "Yes", "AES", "", User, Guid.NewGuid()));

            Assert.Equal("Encryption key cannot be empty for an encrypted Queue Item", error.Message);
            Assert.Empty(Records(r => r.QueueItemAttachments));
            Assert.False(File.Exists(Path.Combine(Folders.GetFolder(FolderType.WorkingFolder, false), "nokey.txt")));
        }

        [Fact]
        public void QueueItemMappingCarriesEveryFieldBothWays()
        {
            // Each property except Attachments gets a value that is not its default, drawn from a
            // table keyed by property type, with the index starting at 1 so that no int or long is
            // zero. A property whose type is not in the table makes the dictionary lookup throw,
            // so a new property type needs a new entry here.
            var item = new OBQueueItem();
            var values = new Dictionary<Type, Func<int, object>>
            {
                [typeof(string)] = i => "value" + i, [typeof(Guid?)] = i => (Guid?)Guid.NewGuid(), [typeof(DateTime?)] = i => (DateTime?)new DateTime(2026, 1, 1).AddDays(i),
                [typeof(int)] = i => i, [typeof(long?)] = i => (long?)i, [typeof(bool)] = i => true
            };
            var properties = typeof(OBQueueItem).GetProperties().Where(p => p.Name != "Attachments").ToList();
            for (int i = 0; i < properties.Count; i++)
                properties[i].SetValue(item, values[properties[i].PropertyType](i + 1));

            var queueItem = QueueItemHelperMethods.MapToQueueItem(item);
            var attachments = new List<string> { "a.txt" };
            var back = QueueItemHelperMethods.MapToOBQueueItem(queueItem, attachments);

            // QueueItem must have exactly one property fewer than OBQueueItem, since Attachments
            // is left out. A field added on one side only fails this check.
            Assert.Equal(properties.Count, typeof(QueueItem).GetProperties().Length);
            foreach (var property in properties)
                Assert.Equal(property.GetValue(item), property.GetValue(back));
            // The attachment list passed in is kept by reference, and leaving it out gives null.
            Assert.Same(attachments, back.Attachments);
            Assert.Null(QueueItemHelperMethods.MapToOBQueueItem(queueItem).Attachments);
        }

        [Fact]
        public void SessionCachesFetchEachNameOnceAndServeItAfterTheServerChanges()
        {
            var typeId = Guid.NewGuid();
            // The work queue "Invoices" and the goal "Process Invoices" fetched below come from
            // the TestServer seed, not from this block.
            Records(r =>
            {
                r.Assets.Add(new Asset { Name = "Rate", Type = "Text" });
                r.Queues.Add(new Queue { Name = "Orders" });
                r.Credentials.Add(new Credential { Name = "Mail" });
                r.Schedules.Add(new ScheduleViewModel { Name = "Nightly" });
                r.StorageDrives.Add(new StorageDrive { Name = "Shared" });
                r.WorkItemTypes[typeId] = "Task";
            });
            Func<object>[] fetches =
            {
                () => Engine.GetAssetSessionVariable(User, "Rate", "Text"),
                () => Engine.GetQueueSessionVariable(User, "Orders"),
                () => Engine.GetCredentialSessionVariable(User, "Mail"),
                () => Engine.GetWorkQueueSessionVariable(User, "Invoices"),
                () => Engine.GetWorkGoalSessionVariable(User, "Process Invoices"),
                () => Engine.GetWorkItemTypeNameSessionVariable(User, typeId),
                () => Engine.GetScheduleViewSessionVariable(User, "Nightly"),
                () => Engine.GetStorageDriveSessionVariable(User, "Shared")
            };
            var first = fetches.Select(f => f()).ToList();
            // With server.json gone, the next read of the records starts from empty ones. Equal
            // second results therefore show that every value was served from the session.
            File.Delete(ServerRecords.FileName(Folder));

            Assert.Equal(first, fetches.Select(f => f()));
            // Index 5 is the work-item-type fetch, which resolves typeId to "Task".
            Assert.Equal("Task", first[5]);
        }

        [Fact]
        public void UnknownNamesFailAndCacheNothing()
        {
            // Each kind of name fails with its own exception type and exact message:
            // NullReferenceException for queues and DataException for work queues and goals.
            Assert.Equal("Queue with name 'Nope' not found", Assert.Throws<NullReferenceException>(() => Engine.GetQueueSessionVariable(User, "Nope")).Message);
            Assert.Equal("Work queue with name 'Nope' not found", Assert.Throws<DataException>(() => Engine.GetWorkQueueSessionVariable(User, "Nope")).Message);
            Assert.Equal("Work goal with name 'Nope' does not exist or could not found", Assert.Throws<DataException>(() => Engine.GetWorkGoalSessionVariable(User, "Nope")).Message);
            // A failed lookup leaves no session variable behind.
            Assert.Empty(Engine.SessionVariables);
        }

        [Fact]
        public void AGivenWorkItemTypeNameIsCachedWithoutAskingTheServer()
        {
            var typeId = Guid.NewGuid();
            // No record exists for typeId, so the given name is cached without the server. The
            // second call returns "Custom" rather than "Other" because the cached value wins.
            Assert.Equal("Custom", Engine.GetWorkItemTypeNameSessionVariable(User, typeId, "Custom"));
            Assert.Equal("Custom", Engine.GetWorkItemTypeNameSessionVariable(User, typeId, "Other"));
        }
    }
}
