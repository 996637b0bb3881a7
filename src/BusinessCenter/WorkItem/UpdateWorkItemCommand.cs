/*
 * Updates an existing Business Center work item on the server and stores the refreshed item in an
 * output variable. RunCommand evaluates the supplied work item and each optional field, then
 * builds a new WorkItem in which a supplied value replaces the item's current value and an absent
 * one keeps it. It sends that merged item through BusinessCenterMethods.UpdateWorkItem, then
 * attaches files to the returned item if any were given. Last, it maps the result back to an
 * OBWorkItem with its latest action, or null, and writes it to the output variable. Render and
 * GetDisplayValue only shape how the command appears in the editor.
 */
using RenlaTo.Commands.Platform.Library.HelperMethods;
using RenlaTo.Commands.Platform.Properties;
using RenlaTo.Core.Attributes.PropertyAttributes;
using RenlaTo.Core.Command;
using RenlaTo.Core.Enums;
using RenlaTo.Core.Interfaces;
using RenlaTo.Core.Model.ApplicationModel;
using RenlaTo.Commands.Platform.Library;
using RenlaTo.Core.Utilities.CommonUtilities;
using RenlaTo.Platform.SDK.HelperMethods.BusinessCenter;
using RenlaTo.Platform.SDK.Model.BusinessCenter.WorkItem;
using RenlaTo.Platform.SDK.Model.General.Auth;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace RenlaTo.Commands.Platform.BusinessCenter.WorkItem
{
    /// <summary>
    /// A script command whose public v_ properties hold the expression text entered in the editor;
    /// RunCommand evaluates them against the engine at run time.
    /// </summary>
    [Serializable]
    [Category("Platform Commands\\Business Center\\Work Item")]
    [Description("This command updates a Work Item in an existing Work Queue in RenlaTo Server.")]
    public class UpdateWorkItemCommand : ScriptCommand
    {
        /// <summary>
        /// Evaluated and cast to OBWorkItem, so the variable must hold one; its Id, Key,
        /// WorkItemTypeId and current field values are the baseline for every field left unset.
        /// </summary>
        [Required]
        [DisplayName("Work Item")]
        [Description("Enter a Work Item variable.")]
        [SampleUsage("vWorkItem")]
        [Remarks("")]
        [Editor("VariableHelper", typeof(UIHelperType))]
        [CompatibleTypes(new Type[] { typeof(OBWorkItem) })]
        public string v_WorkItem { get; set; }

        /// <summary>
        /// A queue is looked up only when this evaluates to non-null; unlike the goal name, an
        /// empty string still triggers the lookup.
        /// </summary>
        [DisplayName("Work Queue Name (Optional)")]
        [Description("Enter the name of an existing Work Queue.")]
        [SampleUsage("\"Name\" || vWorkQueueName")]
        [Remarks("")]
        [Editor("VariableHelper", typeof(UIHelperType))]
        [CompatibleTypes(new Type[] { typeof(string) })]
        public string v_WorkQueueName { get; set; }

        [DisplayName("Work Goal Name (Optional)")]
        [Description("Enter the name of an existing Work Goal.")]
        [SampleUsage("\"Name\" || vWorkGoalName")]
        [Remarks("If you would like to run an automation from this work item, a Work Goal needs to be assigned")]
        [Editor("VariableHelper", typeof(UIHelperType))]
        [CompatibleTypes(new Type[] { typeof(string) })]
        public string v_WorkGoalName { get; set; }

        /// <summary>
        /// Checked against the name pattern only when it evaluates to non-null, so leaving it unset
        /// keeps the current name.
        /// </summary>
        [DisplayName("Work Item Name (Optional)")]
        [Description("Enter the name of the new Work Item.")]
        [SampleUsage("\"Name\" || vWorkItemName")]
        [Remarks("Work Item name must be between 3 and 100 characters consisting of letters, numbers, underscores, hyphens, and/or periods.")]
        [Editor("VariableHelper", typeof(UIHelperType))]
        [CompatibleTypes(new Type[] { typeof(string) })]
        public string v_WorkItemName { get; set; }

        /// <summary>
        /// Used as raw text, not evaluated; the empty option means keep the current status,
        /// anything else goes through GetStatusEnum.
        /// </summary>
        [DisplayName("Work Item Status (Optional)")]
        [SelectionOption("")]
        [SelectionOption("In Progress")]
        [SelectionOption("Completed")]
        [SelectionOption("Abandoned")]
        [SelectionOption("Error")]
        [Description("Specify the new status of the Work Item.")]
        [SampleUsage("")]
        [Remarks("")]
        public string v_WorkItemStatus { get; set; }

        /// <summary>
        /// Evaluated only when the property text is non-empty, since otherwise the item's existing
        /// DueOnUTC is kept as is.
        /// </summary>
        [DisplayName("Due On (Optional)")]
        [Description("Determine when the Work Item will be due to be completed.")]
        [SampleUsage("new DateTime(2020, 2, 20) || vDate || DateTime.Now")]
        [Remarks("If not provided, the Work Item will have no completion date.")]
        [Editor("VariableHelper", typeof(UIHelperType))]
        [CompatibleTypes(new Type[] { typeof(DateTime) })]
        public string v_DueOn { get; set; }

        [DisplayName("Project Number (Optional)")]
        [Description("Specify the project number.")]
        [SampleUsage("\"12345\" || vProjectNumber")]
        [Remarks("")]
        [Editor("VariableHelper", typeof(UIHelperType))]
        [CompatibleTypes(new Type[] { typeof(string) })]
        public string v_ProjectNumber { get; set; }

        [DisplayName("Business Entity (Optional)")]
        [Description("Specify the business entity.")]
        [SampleUsage("\"Entity\" || vBusinessEntity")]
        [Remarks("")]
        [Editor("VariableHelper", typeof(UIHelperType))]
        [CompatibleTypes(new Type[] { typeof(string) })]
        public string v_BusinessEntity { get; set; }

        [DisplayName("Business Entity Identifier (Optional)")]
        [Description("Specify the business entity identifier.")]
        [SampleUsage("\"Entity Identifier\" || vBusinessEntityId")]
        [Remarks("")]
        [Editor("VariableHelper", typeof(UIHelperType))]
        [CompatibleTypes(new Type[] { typeof(string) })]
        public string v_BusinessEntityId { get; set; }

        [DisplayName("Business Activity (Optional)")]
        [Description("Specify the business activity.")]
        [SampleUsage("\"Activity\" || vBusinessActivity")]
        [Remarks("")]
        [Editor("VariableHelper", typeof(UIHelperType))]
        [CompatibleTypes(new Type[] { typeof(string) })]
        public string v_BusinessActivity { get; set; }

        [DisplayName("Description (Optional)")]
        [Description("Specify the description.")]
        [SampleUsage("\"Description\" || vDescription")]
        [Remarks("Support for Markdown is enabled for the Work Item description.")]
        [Editor("VariableHelper", typeof(UIHelperType))]
        [CompatibleTypes(new Type[] { typeof(string) })]
        public string v_Description { get; set; }

        [DisplayName("Source (Optional)")]
        [Description("Specify the source.")]
        [SampleUsage("\"Source\" || vSource")]
        [Remarks("")]
        [Editor("VariableHelper", typeof(UIHelperType))]
        [CompatibleTypes(new Type[] { typeof(string) })]
        public string v_Source { get; set; }

        /// <summary>
        /// Raw selection text like the status; the empty option keeps the item's current priority.
        /// </summary>
        [DisplayName("Priority (Optional)")]
        [SelectionOption("")]
        [SelectionOption("High")]
        [SelectionOption("Medium")]
        [SelectionOption("Low")]
        [Description("Specify the priority of the Work Item.")]
        [SampleUsage("")]
        [Remarks("")]
        public string v_Priority { get; set; }

        [DisplayName("Assigned To (Optional)")]
        [Description("Assign the Work Item to a user.")]
        [SampleUsage("\"test@test.com\" || vAssignedTo")]
        [Remarks("")]
        [Editor("VariableHelper", typeof(UIHelperType))]
        [CompatibleTypes(new Type[] { typeof(string) })]
        public string v_AssignedTo { get; set; }

        [DisplayName("Reference Number (Optional)")]
        [Description("Specify the reference number.")]
        [SampleUsage("\"12345\" || vReferenceNumber")]
        [Remarks("")]
        [Editor("VariableHelper", typeof(UIHelperType))]
        [CompatibleTypes(new Type[] { typeof(string) })]
        public string v_ReferenceNumber { get; set; }

        [DisplayName("Reference Type (Optional)")]
        [Description("Specify the reference type.")]
        [SampleUsage("\"Reference Type\" || vReferenceType")]
        [Remarks("")]
        [Editor("VariableHelper", typeof(UIHelperType))]
        [CompatibleTypes(new Type[] { typeof(string) })]
        public string v_ReferenceType { get; set; }

        /// <summary>
        /// Evaluated as a list of strings, so either a single path or a List&lt;string&gt; is
        /// accepted; read only after a successful update.
        /// </summary>
        [DisplayName("Attachment File Path(s) (Optional)")]
        [Description("Enter the file path(s) of the file(s) to attach.")]
        [SampleUsage(@"@""C:\temp\myFile1.xlsx"" || new List<string>() { @""C:\temp\myFile1.xlsx"", @""C:\temp\myFile2.xlsx"" } || vFileList")]
        [Remarks("")]
        [Editor("VariableHelper", typeof(UIHelperType))]
        [Editor("FileSelectionHelper", typeof(UIHelperType))]
        [CompatibleTypes(new Type[] { typeof(string), typeof(List<string>) })]
        public string v_Attachments { get; set; }

        /// <summary>
        /// Always written by RunCommand, either with the updated item or with null.
        /// </summary>
        [Required]
        [Editable(false)]
        [DisplayName("Output Work Item Variable")]
        [Description("Create a new variable or select a variable from the list.")]
        [SampleUsage("vUserVariable")]
        [Remarks("New variables/arguments may be instantiated by utilizing the Ctrl+K/Ctrl+J shortcuts.")]
        [CompatibleTypes(new Type[] { typeof(OBWorkItem) })]
        public string v_OutputUserVariableName { get; set; }

        /// <summary>
        /// The two dropdown properties start as empty strings so that RunCommand's IsNullOrEmpty
        /// checks treat an untouched dropdown as "leave unchanged".
        /// </summary>
        public UpdateWorkItemCommand()
        {
            CommandName = "UpdateWorkItemCommand";
            SelectionName = "Update Work Item";
            v_Priority = "";
            v_WorkItemStatus = "";
            CommandEnabled = true;
            CommandIcon = Resources.command_business_center_work_item;
        }

        /// <summary>
        /// Evaluation must finish before the merge below, because each field falls back to the
        /// current item only when its evaluated value is null.
        /// </summary>
        public async override Task RunCommand(object sender)
        {
            var engine = (IAutomationEngineInstance)sender;

            // These evaluations run in sequence on the same engine; the later fields are evaluated
            // after the due date is resolved.
            OBWorkItem vWorkItem = (OBWorkItem)await v_WorkItem.EvaluateCode(engine);
            string vWorkQueueName = (string)await v_WorkQueueName.EvaluateCode(engine);
            string vWorkGoalName = (string)await v_WorkGoalName.EvaluateCode(engine);
            string vWorkItemName = (string)await v_WorkItemName.EvaluateCode(engine);
            string vProjectNumber = (string)await v_ProjectNumber.EvaluateCode(engine);
            string vBusinessEntity = (string)await v_BusinessEntity.EvaluateCode(engine);
            string vBusinessEntityId = (string)await v_BusinessEntityId.EvaluateCode(engine);
            string vBusinessActivity = (string)await v_BusinessActivity.EvaluateCode(engine);
            string vDescription = (string)await v_Description.EvaluateCode(engine);
            string vSource = (string)await v_Source.EvaluateCode(engine);

            // The pattern allows only letters, digits, underscore, period and hyphen, 3 to 100
            // characters: "ab" fails on length, "Invoice_01" passes, "my name" fails on the space.
            if (vWorkItemName != null && 
                !Regex.IsMatch(vWorkItemName, @"^[A-Za-z0-9_.-]{3,100}$"))
            {
                throw new ArgumentException("Name can only contain alphanumeric characters with underscore, hyphen, and period");
            }

            // Starts from the stored UTC due date; a supplied local DateTime is converted with
            // ToUniversalTime, so the server always receives UTC.
            var vDueOnUTC = vWorkItem.DueOnUTC;
            if (!string.IsNullOrEmpty(v_DueOn))
            {
                var vDueOn = (DateTime)await v_DueOn.EvaluateCode(engine);
                vDueOnUTC = vDueOn.ToUniversalTime();
            }

            string vAssignedTo = (string)await v_AssignedTo.EvaluateCode(engine);
            string vReferenceNumber = (string)await v_ReferenceNumber.EvaluateCode(engine);
            string vReferenceType = (string)await v_ReferenceType.EvaluateCode(engine);

            // The session's user info is used for every server call below; its AppId is replaced
            // with the global app ids read from the AppIds session variable.
            var userInfo = engine.EngineContext.ServerSessionContext.GetUserInfoFromSessionContext(engine);
            var appIds = SessionVariableMethods<string>.GetSessionVariable(engine, Core.Enums.SessionVariable.AppIds);
            userInfo.AppId = RenlaTo.Platform.SDK.HelperMethods.General.UtilityMethods.GetGlobalAppIds(appIds);

            // Queue and goal names are resolved to ids through session lookups; null ids later
            // fall back to the item's current queue and goal.
            Guid? vWorkQueueId = null;
            if (vWorkQueueName != null)
                vWorkQueueId = engine.GetWorkQueueSessionVariable(userInfo, vWorkQueueName).Id;
            Guid? vWorkGoalId = null;
            // The work item type is never changed by this command and is copied straight from the
            // input item.
            var vWorkItemTypeId = vWorkItem.WorkItemTypeId;
            if (!string.IsNullOrEmpty(vWorkGoalName))
                vWorkGoalId = engine.GetWorkGoalSessionVariable(userInfo, vWorkGoalName).Id;

            // Stays null when no status is chosen, which makes the Status and IsComplete
            // expressions below use the item's current status.
            Enum vWorkItemStatus = null;
            if (!string.IsNullOrEmpty(v_WorkItemStatus))
                vWorkItemStatus = v_WorkItemStatus.GetStatusEnum();

            // The key prefix before the first hyphen picks the decision set: a key like "APR-42"
            // gives the approval options, while "TSK-7" or a key with no hyphen and another prefix
            // gets the default set.
            string vDecisionOptions = "Start Progress,Pause,Complete";
            if (vWorkItem.Key.Split('-')[0] == "APR")
                vDecisionOptions = "Start Progress,Pause,Approve,Reject";

            // The ?? fallbacks replace a field only when its evaluated value is null, so an empty
            // string is sent as an empty value rather than keeping the old one. IsComplete is
            // derived from the final status: with no status chosen and a current status of
            // "Completed", it is true.
            var workItem = new RenlaTo.Platform.SDK.Model.BusinessCenter.WorkItem.WorkItem
            {
                Id = vWorkItem.Id,
                AssignedTo = vAssignedTo ?? vWorkItem.AssignedTo,
                BusinessActivity = vBusinessActivity ?? vWorkItem.BusinessActivity,
                BusinessEntity = vBusinessEntity ?? vWorkItem.BusinessEntity,
                BusinessEntityIdentifier = vBusinessEntityId ?? vWorkItem.BusinessEntityIdentifier,
                DescriptionMD = vDescription ?? vWorkItem.DescriptionMD,
                DueOnUTC = vDueOnUTC,
                Name = vWorkItemName ?? vWorkItem.Name,
                Priority = !string.IsNullOrEmpty(v_Priority) 
                    ? v_Priority
                    : vWorkItem.Priority,
                ProjectNumber = vProjectNumber ?? vWorkItem.ProjectNumber,
                ReferenceNumber = vReferenceNumber ?? vWorkItem.ReferenceNumber,
                ReferenceType = vReferenceType ?? vWorkItem.ReferenceType,
                Source = vSource ?? vWorkItem.Source,
                WorkGoalId = vWorkGoalId ?? vWorkItem.WorkGoalId,
                WorkQueueId = vWorkQueueId ?? vWorkItem.WorkQueueId,
                IsComplete = (vWorkItemStatus?.ToString() ?? vWorkItem.Status) == WorkItemStatus.WorkItemStatuses.Completed.ToString(),
                Key = vWorkItem.Key,
                Status = vWorkItemStatus?.ToString() ?? vWorkItem.Status,
                WorkItemTypeId = vWorkItemTypeId,
                DecisionOptions = vDecisionOptions
            };

            // The server's returned item replaces the local one; a null result skips attachments
            // and makes the output variable null.
            workItem = BusinessCenterMethods.UpdateWorkItem(userInfo, workItem);

            // Attachments are tied to the Id returned by the update and are uploaded only after it
            // succeeds.
            if (!string.IsNullOrEmpty(v_Attachments) && workItem != null)
            {
                var vFileList = await v_Attachments.EvaluateListCode<string>(engine);

                await BusinessCenterMethods.AttachFiles(userInfo, workItem.Id, vFileList);
            }

            // The output variable is set even when the update returned nothing, so it never keeps
            // its previous value.
            if (workItem == null)
            {
                OBWorkItem obWorkItem = null;
                await obWorkItem.SetVariableValue(engine, v_OutputUserVariableName);
            }
            else
            {
                // The latest action is fetched separately and added to the mapped item, using the
                // Id as a string, or null when there is no Id.
                var obWorkItem = workItem.MapToOBWorkItem();
                obWorkItem.Action = BusinessCenterMethods.GetLatestWorkItemAction(userInfo, obWorkItem.Id?.ToString());
                await obWorkItem.SetVariableValue(engine, v_OutputUserVariableName);
            }
        }

        /// <summary>
        /// Adds a link control for the server work item object first, then one input group per
        /// property; status and priority get dropdowns built from their SelectionOption values, and
        /// the output variable group comes last.
        /// </summary>
        public override void Render(IfrmCommandEditor editor, ICommandControls commandControls)
        {
            RenderedControls.Add(ServerUIControls.CreateServerLinkControl(commandControls.DefaultLabelTextColor, ServerUIControls.ServerObject.Work_Item));

            commandControls.CreateDefaultInputGroupFor("v_WorkItem", this, editor, null);
            commandControls.CreateDefaultInputGroupFor("v_WorkQueueName", this, editor, null);
            commandControls.CreateDefaultInputGroupFor("v_WorkGoalName", this, editor, null);
            commandControls.CreateDefaultInputGroupFor("v_WorkItemName", this, editor, null);
            commandControls.CreateDefaultDropdownGroupFor("v_WorkItemStatus", this, editor, null);
            commandControls.CreateDefaultInputGroupFor("v_ProjectNumber", this, editor, null);
            commandControls.CreateDefaultInputGroupFor("v_BusinessEntity", this, editor, null);
            commandControls.CreateDefaultInputGroupFor("v_BusinessEntityId", this, editor, null);
            commandControls.CreateDefaultInputGroupFor("v_BusinessActivity", this, editor, null);
            commandControls.CreateDefaultInputGroupFor("v_Description", this, editor, null);
            commandControls.CreateDefaultInputGroupFor("v_Source", this, editor, null);
            commandControls.CreateDefaultDropdownGroupFor("v_Priority", this, editor, null);
            commandControls.CreateDefaultInputGroupFor("v_DueOn", this, editor, null);
            commandControls.CreateDefaultInputGroupFor("v_AssignedTo", this, editor, null);
            commandControls.CreateDefaultInputGroupFor("v_ReferenceNumber", this, editor, null);
            commandControls.CreateDefaultInputGroupFor("v_ReferenceType", this, editor, null);
            commandControls.CreateDefaultInputGroupFor("v_Attachments", this, editor, null);
            commandControls.CreateDefaultOutputGroupFor("v_OutputUserVariableName", this, editor);
        }

        /// <summary>
        /// Appends the raw work item and output variable text, not evaluated values, to the base
        /// display string.
        /// </summary>
        public override string GetDisplayValue()
        {
            return base.GetDisplayValue() + $" [Work Item '{v_WorkItem}' - Store Work Item in '{v_OutputUserVariableName}']";
        }
    }
}
