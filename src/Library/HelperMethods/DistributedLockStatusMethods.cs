/*
 * Converts a platform SDK distributed lock status into the application-model
 * OBDistributedLockStatus as an extension method on the SDK type.
 */
using RenlaTo.Core.Model.ApplicationModel;
using RenlaTo.Platform.SDK.Model.Server.DistributedLocks;

namespace RenlaTo.Commands.Platform.Library.HelperMethods
{
    public static class DistributedLockStatusMethods
    {
        /// <summary>
        /// Ten properties are copied by plain assignment, and any other property on the result
        /// keeps its default. A null lockStatus throws NullReferenceException at the first property
        /// read.
        /// </summary>
        public static OBDistributedLockStatus MapToOBDistributedLockStatus(this DistributedLockStatus lockStatus)
        {
            return new OBDistributedLockStatus()
            {
                AppDefinitionId = lockStatus.AppDefinitionId,
                DistributedLockId = lockStatus.DistributedLockId,
                Id = lockStatus.Id,
                IsLocked = lockStatus.IsLocked,
                LockedBy = lockStatus.LockedBy,
                LockedEndTimeUTC = lockStatus.LockedEndTimeUTC,
                LockedOnUTC = lockStatus.LockedOnUTC,
                LockedUntilUTC = lockStatus.LockedUntilUTC,
                LockTransactionKey = lockStatus.LockTransactionKey,
                OrganizationId = lockStatus.OrganizationId
            };
        }
    }
}
