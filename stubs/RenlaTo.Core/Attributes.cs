// Stand-in for the automation engine's core (host): the property attributes the commands carry.
using System;

namespace RenlaTo.Core.Attributes.PropertyAttributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class SampleUsageAttribute : Attribute
    {
        public SampleUsageAttribute(string value) { Value = value; }
        public string Value { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class RemarksAttribute : Attribute
    {
        public RemarksAttribute(string value) { Value = value; }
        public string Value { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class CompatibleTypesAttribute : Attribute
    {
        public CompatibleTypesAttribute(Type[] types) { Types = types; }
        public Type[] Types { get; }
    }

    /// <summary>One choice of a dropdown property, in the editor's order.</summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class SelectionOptionAttribute : Attribute
    {
        public SelectionOptionAttribute(string value) { Value = value; }
        public string Value { get; }
    }
}

namespace RenlaTo.Core.Enums
{
    /// <summary>The editor helpers that a property offers.</summary>
    public enum UIHelperType { VariableHelper, FileSelectionHelper, FolderSelectionHelper }

    public enum SessionVariable
    {
        GlobalAppIds, AppIds, AppDefinitionIds, GlobalAppDefnName, TenantKey,
        AssetSessionVariable, QueueSessionVariable, CredentialSessionVariable, WorkQueueSessionVariable,
        WorkGoalSessionVariable, WorkItemTypeSessionVariable, ScheduleSessionVariable, StorageDriveSessionVariable
    }

    public enum FolderType { WorkingFolder }
}
