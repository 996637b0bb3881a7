// Stand-in for the automation engine's core (host): the application models that commands store in
// variables.
using System;
using System.Collections.Generic;

namespace RenlaTo.Core.Model.ApplicationModel
{
    public class OBWorkItem
    {
        public Guid? Id { get; set; }
        public Guid? AppDefinitionId { get; set; }
        public string Key { get; set; }
        public string Name { get; set; }
        public string Status { get; set; }
        public string Action { get; set; }
        public string AssignedTo { get; set; }
        public string BusinessActivity { get; set; }
        public string BusinessEntity { get; set; }
        public string BusinessEntityIdentifier { get; set; }
        public string DescriptionMD { get; set; }
        public DateTime DueOnUTC { get; set; }
        public string Priority { get; set; }
        public string ProjectNumber { get; set; }
        public string ReferenceNumber { get; set; }
        public string ReferenceType { get; set; }
        public string Source { get; set; }
        public Guid? WorkGoalId { get; set; }
        public Guid? WorkQueueId { get; set; }
        public Guid? WorkItemTypeId { get; set; }
    }

    public class OBDistributedLockStatus
    {
        public Guid? Id { get; set; }
        public Guid? DistributedLockId { get; set; }
        public Guid? AppDefinitionId { get; set; }
        public bool IsLocked { get; set; }
        public string LockedBy { get; set; }
        public DateTime? LockedOnUTC { get; set; }
        public DateTime? LockedUntilUTC { get; set; }
        public DateTime? LockedEndTimeUTC { get; set; }
        public Guid? LockTransactionKey { get; set; }
        public Guid? OrganizationId { get; set; }
    }

    public class OBQueueItem
    {
        public Guid? Id { get; set; }
        public Guid? LockTransactionKey { get; set; }
        public string Name { get; set; }
        public string Source { get; set; }
        public string Event { get; set; }
        public string Type { get; set; }
        public string JsonType { get; set; }
        public string DataJson { get; set; }
        public int Priority { get; set; }
        public DateTime? LockedOnUTC { get; set; }
        public DateTime? LockedUntilUTC { get; set; }
        public DateTime? ExpireOnUTC { get; set; }
        public DateTime? PostponeUntilUTC { get; set; }
        public string State { get; set; }
        public string Message { get; set; }
        public bool IsEncrypted { get; set; }
        public string EncryptionMethod { get; set; }
        public Guid? QueueId { get; set; }
        public Guid? AppDefinitionId { get; set; }
        public bool IsLocked { get; set; }
        public string LockedBy { get; set; }
        public DateTime? LockedEndTimeUTC { get; set; }
        public Guid? OrganizationId { get; set; }
        public long? PayloadSizeInBytes { get; set; }
        public int RetryCount { get; set; }
        public string EntityIdentifier { get; set; }
        public string ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        public string ErrorSerialized { get; set; }
        public Guid? EventLogId { get; set; }
        public Guid? IntegrationEventId { get; set; }
        public string ResultJSON { get; set; }
        public List<string> Attachments { get; set; }
    }
}
