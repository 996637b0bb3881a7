using RenlaTo.Core.Model.ApplicationModel;
using RenlaTo.Platform.SDK.Model.BusinessCenter.WorkItem;
using System;

namespace RenlaTo.Commands.Platform.Library.HelperMethods
{
    /// <summary>
    /// Converts an SDK work item into the application model, and a status option into its enum.
    /// </summary>
    public static class WorkItemMethods
    {
        /// <summary>
        /// Action is not part of the SDK item; callers read it with a separate call.
        /// </summary>
        public static OBWorkItem MapToOBWorkItem(this WorkItem workItem)
        {
            return new OBWorkItem()
            {
                Id = workItem.Id,
                Key = workItem.Key,
                Name = workItem.Name,
                Status = workItem.Status,
                AssignedTo = workItem.AssignedTo,
                BusinessActivity = workItem.BusinessActivity,
                BusinessEntity = workItem.BusinessEntity,
                BusinessEntityIdentifier = workItem.BusinessEntityIdentifier,
                DescriptionMD = workItem.DescriptionMD,
                DueOnUTC = workItem.DueOnUTC,
                Priority = workItem.Priority,
                ProjectNumber = workItem.ProjectNumber,
                ReferenceNumber = workItem.ReferenceNumber,
                ReferenceType = workItem.ReferenceType,
                Source = workItem.Source,
                WorkGoalId = workItem.WorkGoalId,
                WorkQueueId = workItem.WorkQueueId,
                WorkItemTypeId = workItem.WorkItemTypeId
            };
        }

        /// <summary>
        /// Maps the status options of the update command ("In Progress", "Completed", "Abandoned",
        /// "Error") to their enum member; any other text throws.
        /// </summary>
        public static WorkItemStatus.WorkItemStatuses GetStatusEnum(this string status)
        {
            return (WorkItemStatus.WorkItemStatuses)Enum.Parse(typeof(WorkItemStatus.WorkItemStatuses), status.Replace(" ", ""));
        }
    }
}
