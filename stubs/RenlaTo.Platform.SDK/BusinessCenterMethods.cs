// Stand-in for the platform SDK's Business Center calls, served by the server stand-in's records
// (ServerRecords). Ids are compared in their string form, as the commands pass them.
using RenlaTo.Platform.SDK.Model.BusinessCenter.WorkGoal;
using RenlaTo.Platform.SDK.Model.BusinessCenter.WorkItem;
using RenlaTo.Platform.SDK.Model.BusinessCenter.WorkQueue;
using RenlaTo.Platform.SDK.Model.General.Auth;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using WorkItem = RenlaTo.Platform.SDK.Model.BusinessCenter.WorkItem.WorkItem;

namespace RenlaTo.Platform.SDK.HelperMethods.BusinessCenter
{
    public static class BusinessCenterMethods
    {
        public static WorkQueue GetWorkQueueByName(UserInfo userInfo, string name) =>
            ServerRecords.Read(userInfo, r => r.WorkQueues.FirstOrDefault(q => q.Name == name));

        public static WorkGoal GetWorkGoalByName(UserInfo userInfo, string name) =>
            ServerRecords.Read(userInfo, r => r.WorkGoals.FirstOrDefault(g => g.Name == name));

        public static string GetWorkItemType(UserInfo userInfo, Guid workItemTypeId) =>
            ServerRecords.Read(userInfo, r => r.WorkItemTypes.TryGetValue(workItemTypeId, out var name) ? name : null);

        /// <summary>
        /// Creates the item with a new id, the key TSK-n (Task) or APR-n (Approval) and the status
        /// "New"; the type is created on its first use.
        /// </summary>
        public static WorkItem AddWorkItem(UserInfo userInfo, AddWorkItemViewModel model) => ServerRecords.Change(userInfo, r =>
        {
            var typeId = r.WorkItemTypes.FirstOrDefault(t => t.Value == model.WorkItemType).Key;
            if (typeId == Guid.Empty)
                r.WorkItemTypes[typeId = Guid.NewGuid()] = model.WorkItemType;
            var prefix = model.WorkItemType == "Approval" ? "APR" : "TSK";
            r.LastKeyNumbers.TryGetValue(prefix, out var number);
            r.LastKeyNumbers[prefix] = ++number;
            var workItem = new WorkItem
            {
                Id = Guid.NewGuid(),
                Key = prefix + "-" + number,
                Name = model.Name,
                Status = "New",
                AssignedTo = model.AssignedTo,
                BusinessActivity = model.BusinessActivity,
                BusinessEntity = model.BusinessEntity,
                BusinessEntityIdentifier = model.BusinessEntityIdentifier,
                DescriptionMD = model.DescriptionMD,
                DueOnUTC = model.DueOnUTC,
                Priority = model.Priority,
                ProjectNumber = model.ProjectNumber,
                ReferenceNumber = model.ReferenceNumber,
                ReferenceType = model.ReferenceType,
                Source = model.Source,
                WorkGoalId = model.WorkGoalId,
                WorkQueueId = model.WorkQueueId,
                WorkItemTypeId = typeId,
                DecisionOptions = prefix == "APR" ? "Start Progress,Pause,Approve,Reject" : "Start Progress,Pause,Complete"
            };
            r.WorkItems.Add(workItem);
            return workItem;
        });

        public static WorkItem GetWorkItemByKey(UserInfo userInfo, string key) =>
            ServerRecords.Read(userInfo, r => r.WorkItems.FirstOrDefault(w => w.Key == key));

        /// <summary>Replaces the stored item that has the same id; null when there is none.</summary>
        public static WorkItem UpdateWorkItem(UserInfo userInfo, WorkItem workItem) => ServerRecords.Change(userInfo, r =>
        {
            var index = r.WorkItems.FindIndex(w => w.Id == workItem.Id);
            if (index < 0)
                return null;
            r.WorkItems[index] = workItem;
            return workItem;
        });

        public static Task AssignWorkItem(UserInfo userInfo, string workItemId, string assignedTo) => ServerRecords.Change(userInfo, r =>
        {
            Find(r, workItemId).AssignedTo = assignedTo;
            return Task.CompletedTask;
        });

        public static Task DeleteWorkItem(UserInfo userInfo, string workItemId)
        {
            var files = ServerRecords.Change(userInfo, r =>
            {
                r.WorkItems.Remove(Find(r, workItemId));
                r.WorkItemActions.RemoveAll(a => a.WorkItemId.ToString() == workItemId);
                var attachments = r.WorkItemAttachments.Where(a => a.WorkItemId?.ToString() == workItemId).ToList();
                r.WorkItemAttachments.RemoveAll(attachments.Contains);
                return attachments;
            });
            foreach (var attachment in files)
                File.Delete(ServerRecords.StoredFile(userInfo, attachment.Id));
            return Task.CompletedTask;
        }

        public static string GetWorkItemStatus(UserInfo userInfo, string workItemId) =>
            ServerRecords.Read(userInfo, r => Find(r, workItemId).Status);

        public static Task AddWorkItemAction(UserInfo userInfo, string workItemId, WorkItemAction action) => ServerRecords.Change(userInfo, r =>
        {
            Find(r, workItemId);
            r.WorkItemActions.Add(action);
            return Task.CompletedTask;
        });

        /// <summary>The decision of the item's latest action; null before any.</summary>
        public static string GetLatestWorkItemAction(UserInfo userInfo, string workItemId) =>
            ServerRecords.Read(userInfo, r => r.WorkItemActions.LastOrDefault(a => a.WorkItemId.ToString() == workItemId)?.Decision);

        /// <summary>Stores a copy of each file under a new attachment record of the item.</summary>
        public static Task AttachFiles(UserInfo userInfo, Guid? workItemId, List<string> files)
        {
            foreach (var file in files)
            {
                var attachment = new WorkItemAttachment { Id = Guid.NewGuid(), WorkItemId = workItemId, Name = Path.GetFileName(file) };
                File.Copy(file, ServerRecords.StoredFile(userInfo, attachment.Id));
                ServerRecords.Change(userInfo, r => { r.WorkItemAttachments.Add(attachment); return attachment; });
            }
            return Task.CompletedTask;
        }

        public static List<WorkItemAttachment> GetAttachments(UserInfo userInfo, string workItemId) =>
            ServerRecords.Read(userInfo, r => r.WorkItemAttachments.Where(a => a.WorkItemId?.ToString() == workItemId).ToList());

        /// <summary>Copies the stored file into the folder under its own name.</summary>
        public static void DownloadFile(UserInfo userInfo, WorkItemAttachment attachment, string directory) =>
            File.Copy(ServerRecords.StoredFile(userInfo, attachment.Id), Path.Combine(directory, attachment.Name), true);

        /// <summary>
        /// Writes NAME.pdf into the folder: one page listing the item's fields. The server's own
        /// renderer is not rebuilt; this is a minimal hand-built PDF.
        /// </summary>
        public static void ExportWorkItem(UserInfo userInfo, string workItemId, string name, string workQueueId, string directory)
        {
            var workItem = ServerRecords.Read(userInfo, r => Find(r, workItemId));
            var lines = new List<string> { "Work Item " + workItem.Key + " - " + name, "Work Queue Id: " + workQueueId };
            lines.AddRange(typeof(WorkItem).GetProperties().Select(p => p.Name + ": " + Convert.ToString(p.GetValue(workItem), CultureInfo.InvariantCulture)));
            var text = new StringBuilder("BT /F1 11 Tf 50 800 Td 14 TL\n");
            foreach (var line in lines)
                text.Append("(" + line.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ") Tj T*\n");
            text.Append("ET");
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
                "<< /Length " + Encoding.ASCII.GetByteCount(text.ToString()) + " >>\nstream\n" + text + "\nendstream",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>"
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                offsets.Add(Encoding.ASCII.GetByteCount(pdf.ToString()));
                pdf.Append(i + 1 + " 0 obj\n" + objects[i] + "\nendobj\n");
            }
            var xref = Encoding.ASCII.GetByteCount(pdf.ToString());
            pdf.Append("xref\n0 " + (objects.Length + 1) + "\n0000000000 65535 f \n");
            offsets.ForEach(o => pdf.Append(o.ToString("D10") + " 00000 n \n"));
            pdf.Append("trailer\n<< /Size " + (objects.Length + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
            File.WriteAllText(Path.Combine(directory, name + ".pdf"), pdf.ToString(), Encoding.ASCII);
        }

        private static WorkItem Find(ServerRecords records, string workItemId) =>
            records.WorkItems.FirstOrDefault(w => w.Id?.ToString() == workItemId)
            ?? throw new DataException("Work item with id '" + workItemId + "' not found");
    }
}
