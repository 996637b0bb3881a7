// Stand-in for the platform SDK's models: only the members that the commands and the stand-ins use.
using System;
using System.Collections.Generic;

namespace RenlaTo.Platform.SDK.Model.General.Auth
{
    public class UserInfo
    {
        public string AppId { get; set; }
        public string TenantKey { get; set; }
        /// <summary>The server stand-in's records folder.</summary>
        public string ServerUrl { get; set; }
    }
}

namespace RenlaTo.Platform.SDK.Model.BusinessCenter.WorkItem
{
    public class WorkItem
    {
        public Guid? Id { get; set; }
        public string Key { get; set; }
        public string Name { get; set; }
        public string Status { get; set; }
        public bool IsComplete { get; set; }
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
        public string DecisionOptions { get; set; }
    }

    public class AddWorkItemViewModel
    {
        public string Name { get; set; }
        public string WorkItemType { get; set; }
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
        public Guid WorkGoalId { get; set; }
        public Guid WorkQueueId { get; set; }
    }

    public class WorkItemAction
    {
        public Guid Id { get; set; }
        public Guid WorkItemId { get; set; }
        public string Decision { get; set; }
        public byte[] Timestamp { get; set; }
    }

    public class WorkItemAttachment
    {
        public Guid Id { get; set; }
        public Guid? WorkItemId { get; set; }
        public string Name { get; set; }
    }

    public static class WorkItemStatus
    {
        public enum WorkItemStatuses { InProgress, Completed, Abandoned, Error }
    }
}

namespace RenlaTo.Platform.SDK.Model.BusinessCenter.WorkQueue
{
    public class WorkQueue
    {
        public Guid? Id { get; set; }
        public string Name { get; set; }
    }
}

namespace RenlaTo.Platform.SDK.Model.BusinessCenter.WorkGoal
{
    public class WorkGoal
    {
        public Guid? Id { get; set; }
        public string Name { get; set; }
    }
}

namespace RenlaTo.Platform.SDK.Model.Server.Assets
{
    public class Asset
    {
        public string Name { get; set; }
        public string Type { get; set; }
    }
}

namespace RenlaTo.Platform.SDK.Model.Server.Credentials
{
    public class Credential
    {
        public string Name { get; set; }
    }
}

namespace RenlaTo.Platform.SDK.Model.Server.Schedules
{
    public class ScheduleViewModel
    {
        public string Name { get; set; }
    }
}

namespace RenlaTo.Platform.SDK.Model.Server.Storage
{
    public class StorageDrive
    {
        public string Name { get; set; }
    }
}

namespace RenlaTo.Platform.SDK.Model.Server.Queues
{
    public class Queue
    {
        public string Name { get; set; }
    }

    /// <summary>A file attached to a queue item, stored in the server stand-in's folder.</summary>
    public class QueueItemAttachment
    {
        public Guid Id { get; set; }
        public Guid? QueueItemId { get; set; }
        public string Name { get; set; }
    }

    public class QueueItem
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
    }
}

namespace RenlaTo.Platform.SDK.Model.Server.DistributedLocks
{
    public class DistributedLockStatus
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
}

namespace RenlaTo.Platform.SDK.Model.Server.IntegrationEvents
{
    public class BusinessEvent
    {
        public string Name { get; set; }
        public string EntityType { get; set; }
        public string PayloadSchema { get; set; }
        public Guid? AppDefinitionId { get; set; }
    }

    /// <summary>One raising of a business event, as the server records it.</summary>
    public class RaisedBusinessEvent
    {
        public string BusinessEventName { get; set; }
        public string EntityType { get; set; }
        public string EntityId { get; set; }
        public string Message { get; set; }
        public string PayloadJson { get; set; }
        public DateTime RaisedOnUTC { get; set; }
    }
}

namespace RenlaTo.Platform.SDK.Model.Server.Jobs
{
    public class JobCheckpoint
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Iterator { get; set; }
        public string IteratorValue { get; set; }
        public int? IteratorPosition { get; set; }
        public int? IteratorCount { get; set; }
        public Guid? JobId { get; set; }
    }
}

namespace RenlaTo.Platform.SDK.Model.Lighthouse
{
    public class BoundingBox
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public class FacesResponse
    {
        public List<BoundingBox> Coordinates { get; set; }
    }

    public class DetectedObject
    {
        public string Label { get; set; }
        public double Score { get; set; }
        public BoundingBox Box { get; set; }
    }

    public class LabelScore
    {
        public string Label { get; set; }
        public double Score { get; set; }
    }

    /// <summary>A function's answer wrapped as the hosted functions return it.</summary>
    public class FunctionResponse<T>
    {
        public T Result { get; set; }
    }

    public class GeoCoordinates
    {
        public string Lat { get; set; }
        public string Lng { get; set; }
    }

    public class MicrLine
    {
        public string Routing_Number { get; set; }
        public string Account_Number { get; set; }
        public string Check_Number { get; set; }
    }

    /// <summary>A known place, as the geocoding stand-in reads it from the server's records.</summary>
    public class Place
    {
        public string Address { get; set; }
        public double Lat { get; set; }
        public double Lng { get; set; }
    }
}
