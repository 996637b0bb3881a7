// Stand-in for the platform's server: every record lives in one JSON file (server.json) in the
// folder that UserInfo.ServerUrl names, with attached files beside it in files/. The file is read
// on each call and written after each change, under an exclusive file lock, so a second run or a
// second process sees the first one's changes.
using Newtonsoft.Json;
using RenlaTo.Platform.SDK.Model.BusinessCenter.WorkGoal;
using RenlaTo.Platform.SDK.Model.BusinessCenter.WorkItem;
using RenlaTo.Platform.SDK.Model.BusinessCenter.WorkQueue;
using RenlaTo.Platform.SDK.Model.General.Auth;
using RenlaTo.Platform.SDK.Model.Lighthouse;
using RenlaTo.Platform.SDK.Model.Server.Assets;
using RenlaTo.Platform.SDK.Model.Server.Credentials;
using RenlaTo.Platform.SDK.Model.Server.DistributedLocks;
using RenlaTo.Platform.SDK.Model.Server.IntegrationEvents;
using RenlaTo.Platform.SDK.Model.Server.Jobs;
using RenlaTo.Platform.SDK.Model.Server.Queues;
using RenlaTo.Platform.SDK.Model.Server.Schedules;
using RenlaTo.Platform.SDK.Model.Server.Storage;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace RenlaTo.Platform.SDK
{
    public class ServerRecords
    {
        public List<WorkQueue> WorkQueues = new List<WorkQueue>();
        public List<WorkGoal> WorkGoals = new List<WorkGoal>();
        public Dictionary<Guid, string> WorkItemTypes = new Dictionary<Guid, string>();
        public Dictionary<string, int> LastKeyNumbers = new Dictionary<string, int>();
        public List<Model.BusinessCenter.WorkItem.WorkItem> WorkItems = new List<Model.BusinessCenter.WorkItem.WorkItem>();
        public List<WorkItemAttachment> WorkItemAttachments = new List<WorkItemAttachment>();
        public List<WorkItemAction> WorkItemActions = new List<WorkItemAction>();
        public Dictionary<string, DistributedLockStatus> DistributedLocks = new Dictionary<string, DistributedLockStatus>();
        public List<BusinessEvent> BusinessEvents = new List<BusinessEvent>();
        public List<RaisedBusinessEvent> RaisedBusinessEvents = new List<RaisedBusinessEvent>();
        public List<JobCheckpoint> JobCheckpoints = new List<JobCheckpoint>();
        public List<Asset> Assets = new List<Asset>();
        public List<Queue> Queues = new List<Queue>();
        public List<QueueItemAttachment> QueueItemAttachments = new List<QueueItemAttachment>();
        public List<Credential> Credentials = new List<Credential>();
        public List<ScheduleViewModel> Schedules = new List<ScheduleViewModel>();
        public List<StorageDrive> StorageDrives = new List<StorageDrive>();
        public List<Place> Places = new List<Place>();

        public static string FileName(string serverFolder) => Path.Combine(serverFolder, "server.json");

        /// <summary>Where an attached file with this record id is kept.</summary>
        public static string StoredFile(UserInfo userInfo, Guid id)
        {
            var folder = Directory.CreateDirectory(Path.Combine(userInfo.ServerUrl, "files")).FullName;
            return Path.Combine(folder, id.ToString());
        }

        public static T Read<T>(UserInfo userInfo, Func<ServerRecords, T> query) => Use(userInfo.ServerUrl, false, query);

        public static T Change<T>(UserInfo userInfo, Func<ServerRecords, T> change) => Use(userInfo.ServerUrl, true, change);

        /// <summary>Runs the query or change on the records, holding the file for the whole call.</summary>
        public static T Use<T>(string serverFolder, bool write, Func<ServerRecords, T> action)
        {
            if (string.IsNullOrEmpty(serverFolder))
                throw new InvalidOperationException("No server is set for this session");
            Directory.CreateDirectory(serverFolder);
            for (int attempt = 0; ; attempt++)
            {
                FileStream stream;
                try
                {
                    stream = new FileStream(FileName(serverFolder), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                }
                catch (IOException) when (attempt < 200)
                {
                    Thread.Sleep(25);
                    continue;
                }
                using (stream)
                {
                    var text = new StreamReader(stream, Encoding.UTF8).ReadToEnd();
                    var records = JsonConvert.DeserializeObject<ServerRecords>(text) ?? new ServerRecords();
                    var result = action(records);
                    if (write)
                    {
                        var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(records, Formatting.Indented));
                        stream.SetLength(0);
                        stream.Write(bytes, 0, bytes.Length);
                    }
                    return result;
                }
            }
        }
    }
}
