/*
 * Caches server lookups by name for the length of an engine session. Each extension method first
 * checks a dictionary kept in an engine session variable for its kind: assets, queues,
 * credentials, work queues, work goals, work item type names, schedules or storage drives. Only on
 * a miss does it call the matching SDK lookup, then store the result through
 * SetDictSessionVariable. Each kind has its own SessionVariable key, so the dictionaries never
 * mix. Repeated commands in one run that ask for the same name therefore reach the server once.
 */
using RenlaTo.Core.Enums;
using RenlaTo.Core.Interfaces;
using RenlaTo.Core.Utilities.CommonUtilities;
using RenlaTo.Platform.SDK.HelperMethods.BusinessCenter;
using RenlaTo.Platform.SDK.HelperMethods.Server;
using RenlaTo.Platform.SDK.Model.BusinessCenter.WorkGoal;
using RenlaTo.Platform.SDK.Model.BusinessCenter.WorkQueue;
using RenlaTo.Platform.SDK.Model.General.Auth;
using RenlaTo.Platform.SDK.Model.Server.Assets;
using RenlaTo.Platform.SDK.Model.Server.Credentials;
using RenlaTo.Platform.SDK.Model.Server.Queues;
using RenlaTo.Platform.SDK.Model.Server.Schedules;
using RenlaTo.Platform.SDK.Model.Server.Storage;
using System;
using System.Collections.Generic;
using System.Data;

namespace RenlaTo.Commands.Platform.Library.HelperMethods
{
    public static class ServerSessionHelperMethods
    {
        /// <summary>
        /// The cache key is the name alone, so once an asset is cached, later calls return it
        /// whatever assetType they pass.
        /// </summary>
        public static Asset GetAssetSessionVariable(this IAutomationEngineInstance engine, UserInfo userInfo, string assetName, string assetType)
        {
            var sessionVal = SessionVariableMethods<Dictionary<string, Asset>>.GetSessionVariable(engine, SessionVariable.AssetSessionVariable);

            // A null dictionary counts as a miss and is handed as is to SetDictSessionVariable
            // below.
            if (sessionVal != null)
            {
                if (sessionVal.ContainsKey(assetName))
                    return sessionVal[assetName];
            }

            var asset = AssetMethods.GetAssetByName(userInfo, assetName, assetType);
            // Stored under asset.Name rather than assetName, so a later ContainsKey(assetName)
            // hits only when the dictionary treats the two as the same key. A null asset throws
            // NullReferenceException here, and nothing is cached.
            SessionVariableMethods<Asset>.SetDictSessionVariable(engine, asset.Name, asset, sessionVal, SessionVariable.AssetSessionVariable);
            return asset;
        }

        public static Queue GetQueueSessionVariable(this IAutomationEngineInstance engine, UserInfo userInfo, string queueName)
        {
            var sessionVal = SessionVariableMethods<Dictionary<string, Queue>>.GetSessionVariable(engine, SessionVariable.QueueSessionVariable);

            if (sessionVal != null)
            {
                if (sessionVal.ContainsKey(queueName))
                    return sessionVal[queueName];
            }

            var queue = QueueMethods.GetQueueByName(userInfo, queueName);

            // A missing queue surfaces as NullReferenceException carrying the name, while the work
            // queue and work goal lookups throw DataException. Nothing is cached on failure.
            if (queue == null)
                throw new NullReferenceException("Queue with name '" + queueName + "' not found");

            SessionVariableMethods<Queue>.SetDictSessionVariable(engine, queue.Name, queue, sessionVal, SessionVariable.QueueSessionVariable);
            return queue;
        }

        public static Credential GetCredentialSessionVariable(this IAutomationEngineInstance engine, UserInfo userInfo, string credentialName)
        {
            var sessionVal = SessionVariableMethods<Dictionary<string, Credential>>.GetSessionVariable(engine, SessionVariable.CredentialSessionVariable);

            if (sessionVal != null)
            {
                if (sessionVal.ContainsKey(credentialName))
                    return sessionVal[credentialName];
            }

            var credential = CredentialMethods.GetCredentialByName(userInfo, credentialName);
            // With no null check, a credential the lookup cannot return fails at credential.Name
            // with NullReferenceException.
            SessionVariableMethods<Credential>.SetDictSessionVariable(engine, credential.Name, credential, sessionVal, SessionVariable.CredentialSessionVariable);
            return credential;
        }

        public static WorkQueue GetWorkQueueSessionVariable(this IAutomationEngineInstance engine, UserInfo userInfo, string workQueueName)
        {
            var sessionVal = SessionVariableMethods<Dictionary<string, WorkQueue>>.GetSessionVariable(engine, SessionVariable.WorkQueueSessionVariable);

            if (sessionVal != null)
            {
                if (sessionVal.ContainsKey(workQueueName))
                    return sessionVal[workQueueName];
            }

            var workQueue = BusinessCenterMethods.GetWorkQueueByName(userInfo, workQueueName);

            // Throws before caching, so a later call retries the server instead of finding a
            // cached miss.
            if (workQueue == null)
                throw new DataException("Work queue with name '" + workQueueName + "' not found");

            SessionVariableMethods<WorkQueue>.SetDictSessionVariable(engine, workQueue.Name, workQueue, sessionVal, SessionVariable.WorkQueueSessionVariable);
            return workQueue;
        }

        public static WorkGoal GetWorkGoalSessionVariable(this IAutomationEngineInstance engine, UserInfo userInfo, string workGoalName)
        {
            var sessionVal = SessionVariableMethods<Dictionary<string, WorkGoal>>.GetSessionVariable(engine, SessionVariable.WorkGoalSessionVariable);

            if (sessionVal != null)
            {
                if (sessionVal.ContainsKey(workGoalName))
                    return sessionVal[workGoalName];
            }

            var workGoal = BusinessCenterMethods.GetWorkGoalByName(userInfo, workGoalName);

            if (workGoal == null)
                throw new DataException("Work goal with name '" + workGoalName + "' does not exist or could not found");

            SessionVariableMethods<WorkGoal>.SetDictSessionVariable(engine, workGoal.Name, workGoal, sessionVal, SessionVariable.WorkGoalSessionVariable);
            return workGoal;
        }

        /// <summary>
        /// Keyed by workItemTypeId.ToString(), the hyphenated 36-character form, because this cache
        /// has string keys.
        /// </summary>
        public static string GetWorkItemTypeNameSessionVariable(this IAutomationEngineInstance engine, UserInfo userInfo, Guid workItemTypeId, string workItemTypeName = null)
        {
            string workItemTypeIdString = workItemTypeId.ToString();
            var sessionVal = SessionVariableMethods<Dictionary<string, string>>.GetSessionVariable(engine, SessionVariable.WorkItemTypeSessionVariable);

            if (sessionVal != null)
            {
                // A cached name wins over a workItemTypeName argument, so the first name stored
                // for an id is what every later call returns.
                if (sessionVal.ContainsKey(workItemTypeIdString))
                    return sessionVal[workItemTypeIdString];
            }

            // A name supplied by the caller skips the server call and is cached as given. Only a
            // null or empty name triggers GetWorkItemType.
            if(String.IsNullOrEmpty(workItemTypeName))
                workItemTypeName = BusinessCenterMethods.GetWorkItemType(userInfo, workItemTypeId);
            
            SessionVariableMethods<string>.SetDictSessionVariable(engine, workItemTypeIdString, workItemTypeName, sessionVal, SessionVariable.WorkItemTypeSessionVariable);
            return workItemTypeName;
        }

        public static ScheduleViewModel GetScheduleViewSessionVariable(this IAutomationEngineInstance engine, UserInfo userInfo, string scheduleName)
        {
            var sessionVal = SessionVariableMethods<Dictionary<string, ScheduleViewModel>>.GetSessionVariable(engine, SessionVariable.ScheduleSessionVariable);

            if (sessionVal != null)
            {
                if (sessionVal.ContainsKey(scheduleName))
                    return sessionVal[scheduleName];
            }

            var scheduleView = ScheduleMethods.GetScheduleViewByName(userInfo, scheduleName);
            // Like assets, credentials and drives, this has no null check, so a null result throws
            // NullReferenceException at scheduleView.Name.
            SessionVariableMethods<ScheduleViewModel>.SetDictSessionVariable(engine, scheduleView.Name, scheduleView, sessionVal, SessionVariable.ScheduleSessionVariable);
            return scheduleView;
        }

        public static StorageDrive GetStorageDriveSessionVariable(this IAutomationEngineInstance engine, UserInfo userInfo, string driveName)
        {
            var sessionVal = SessionVariableMethods<Dictionary<string, StorageDrive>>.GetSessionVariable(engine, SessionVariable.StorageDriveSessionVariable);

            if (sessionVal != null)
            {
                if (sessionVal.ContainsKey(driveName))
                    return sessionVal[driveName];
            }

            var drive = StorageMethods.GetDriveByName(userInfo, driveName);
            // Keyed by drive.Name; the same key-matching rule as for assets applies to the next
            // ContainsKey(driveName).
            SessionVariableMethods<StorageDrive>.SetDictSessionVariable(engine, drive.Name, drive, sessionVal, SessionVariable.StorageDriveSessionVariable);
            return drive;
        }
    }
}
