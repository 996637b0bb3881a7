/*
 * Creates a new Work Item in a Work Queue on the server from the values entered in the command
 * editor, and stores the result in a script variable. RunCommand evaluates each property
 * expression against the running engine and checks the item name. It converts the optional due
 * date to UTC, looks up the queue and goal by name through session helpers, then sends one
 * AddWorkItemViewModel to BusinessCenterMethods.AddWorkItem. Attachments are uploaded only after
 * the item exists, because the upload needs the new item's Id. Render lays out editor controls for
 * the same properties, and GetDisplayValue summarizes them in the script view.
 */
using RenlaTo.Commands.Platform.Library;
using RenlaTo.Commands.Platform.Library.HelperMethods;
using RenlaTo.Core.Attributes.PropertyAttributes;
using RenlaTo.Core.Command;
using RenlaTo.Core.Enums;
using RenlaTo.Core.Infrastructure;
using RenlaTo.Core.Interfaces;
using RenlaTo.Core.Model.ApplicationModel;
using RenlaTo.Core.Utilities.CommonUtilities;
using RenlaTo.Platform.SDK.HelperMethods.BusinessCenter;
using RenlaTo.Platform.SDK.HelperMethods.General;
using RenlaTo.Platform.SDK.Model.BusinessCenter.WorkItem;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;
using Task = System.Threading.Tasks.Task;

namespace RenlaTo.Commands.Platform.BusinessCenter.WorkItem
{
    /// <summary>
    /// Each v_ property holds expression text such as "Name" or vWorkQueueName rather than a final
    /// value, and RunCommand evaluates it against the engine at run time.
    /// </summary>
    [Serializable]
    [Category("Platform Commands\\Business Center\\Work Item")]
    [Description("This command adds a Work Item to an existing Work Queue in RenlaTo Server.")]
    public class AddWorkItemCommand : ScriptCommand
    {
        /// <summary>
        /// Looked up by name in RunCommand through GetWorkQueueSessionVariable; if the found queue
        /// has a null Id, Guid.Empty is sent instead.
        /// </summary>
        [Required]
        [DisplayName("Work Queue Name")]
        [Description("Enter the name of an existing Work Queue.")]
        [SampleUsage("\"Name\" || vWorkQueueName")]
        [Remarks("")]
        [Editor("VariableHelper", typeof(UIHelperType))]
        [CompatibleTypes(new Type[] { typeof(string) })]
        public string v_WorkQueueName { get; set; }

        /// <summary>
        /// Looked up by name like the queue; a goal with a null Id is sent as Guid.Empty.
        /// </summary>
        [Required]
        [DisplayName("Work Goal Name")]
        [Description("Enter the name of an existing Work Goal.")]
        [SampleUsage("\"Name\" || vWorkGoalName")]
        [Remarks("")]
        [Editor("VariableHelper", typeof(UIHelperType))]
        [CompatibleTypes(new Type[] { typeof(string) })]
        public string v_WorkGoalName { get; set; }

        /// <summary>
        /// The evaluated value must match the pattern checked in RunCommand. For example,
        /// "Invoice_01.v2" passes, while "ab" (too short) or "My Item" (contains a space) throws
        /// ArgumentException before any server call is made.
        /// </summary>
        [Required]
        [DisplayName("Work Item Name")]
        [Description("Enter the name of the new Work Item.")]
        [SampleUsage("\"Name\" || vWorkItemName")]
        [Remarks("Work Item name must be between 3 and 100 characters consisting of letters, numbers, underscores, hyphens, and/or periods.")]
        [Editor("VariableHelper", typeof(UIHelperType))]
        [CompatibleTypes(new Type[] { typeof(string) })]
        public string v_WorkItemName { get; set; }

        /// <summary>
        /// Never evaluated as code: the selected option text is copied straight into the view
        /// model, and the constructor sets "Task" as the default.
        /// </summary>
        [Required]
        [DisplayName("Work Item Type")]
        [SelectionOption("Task")]
        [SelectionOption("Approval")]
        [Description("Specify the type of the new Work Item.")]
        [SampleUsage("")]
        [Remarks("")]
        public string v_WorkItemType { get; set; }

        /// <summary>
        /// Evaluated only when the field is non-empty, and the result is cast to DateTime, so an
        /// expression that yields any other type throws InvalidCastException.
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
        /// Like the type, the selected text is passed through without evaluation; the constructor
        /// sets "Medium" as the default.
        /// </summary>
        [DisplayName("Priority (Optional)")]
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
        /// Evaluated through EvaluateListCode&lt;string&gt;, and only when the field is non-empty
        /// and the server returned a created item.
        /// </summary>
        [DisplayName("Attachment File Path(s) (Optional)")]
        [Description("Enter the file path(s) of the file(s) to attach.")]
        [SampleUsage("@\"C:\\temp\\myFile1.xlsx\" || new List<string>() { @\"C:\\temp\\myFile1.xlsx\", @\"C:\\temp\\myFile2.xlsx\" } || vFileList")]
        [Remarks("")]
        [Editor("VariableHelper", typeof(UIHelperType))]
        [Editor("FileSelectionHelper", typeof(UIHelperType))]
        [CompatibleTypes(new Type[] { typeof(string), typeof(List<string>) })]
        public string v_Attachments { get; set; }

        /// <summary>
        /// Receives an OBWorkItem mapped from the server result, or null when AddWorkItem returned
        /// null.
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
        /// The defaults make sure both dropdown properties hold a valid option as soon as the
        /// command is created.
        /// </summary>
        public AddWorkItemCommand()
        {
            CommandName = "AddWorkItemCommand";
            SelectionName = "Add Work Item";
            v_WorkItemType = "Task";
            v_Priority = "Medium";
            CommandEnabled = true;
            CommandIcon = Commands.Platform.Properties.Resources.command_business_center_work_item;
        }

        public async override Task RunCommand(object sender)
        {
            // The engine arrives as the untyped sender; any other object makes this cast throw
            // InvalidCastException.
            var engine = (IAutomationEngineInstance)sender;

            //convert script variables
            var vWorkQueueName = (string)await v_WorkQueueName.EvaluateCode(engine);
            var vWorkGoalName = (string)await v_WorkGoalName.EvaluateCode(engine);
            var vWorkItemName = (string)await v_WorkItemName.EvaluateCode(engine);
            var vProjectNumber = (string)await v_ProjectNumber.EvaluateCode(engine);
            var vBusinessEntity = (string)await v_BusinessEntity.EvaluateCode(engine);
            var vBusinessEntityId = (string)await v_BusinessEntityId.EvaluateCode(engine);
            var vBusinessActivity = (string)await v_BusinessActivity.EvaluateCode(engine);
            var vDescription = (string)await v_Description.EvaluateCode(engine);
            var vSource = (string)await v_Source.EvaluateCode(engine);

            //Check if name can only contain alphanumeric characters with underscore, hyphen, period
            bool isMatch = Regex.IsMatch(vWorkItemName, @"^[A-Za-z0-9_.-]{3,100}$");
            // The pattern allows 3 to 100 characters drawn from letters, digits, underscore,
            // period and hyphen. A null name makes Regex.IsMatch throw ArgumentNullException
            // instead.
            if (!isMatch) throw new ArgumentException("Name can only contain alphanumeric characters with underscore, hyphen, and period");

            // With no due date, the model carries default(DateTime), which is DateTime.MinValue.
            DateTime vDueOnUTC = new DateTime();

            if (!string.IsNullOrEmpty(v_DueOn))
            {
                DateTime vDueOn = (DateTime)await v_DueOn.EvaluateCode(engine);
                // ToUniversalTime treats Local and Unspecified values as local time. For example,
                // 09:00 on a UTC+2 machine becomes 07:00 UTC, while a value already in UTC is left
                // as it is.
                vDueOnUTC = vDueOn.ToUniversalTime();
            }

            // These fields are evaluated after the name check, so a bad name fails before their
            // expressions run.
            var vAssignedTo = (string)await v_AssignedTo.EvaluateCode(engine);
            var vReferenceNumber = (string)await v_ReferenceNumber.EvaluateCode(engine);
            var vReferenceType = (string)await v_ReferenceType.EvaluateCode(engine);

            var userInfo = engine.EngineContext.ServerSessionContext.GetUserInfoFromSessionContext(engine);
            var globalAppIds = SessionVariableMethods<string>.GetSessionVariable(engine, SessionVariable.GlobalAppIds);
            // The AppId from the session is replaced with the value derived from the GlobalAppIds
            // session variable.
            userInfo.AppId = UtilityMethods.GetGlobalAppIds(globalAppIds);

            var workQueue = ServerSessionHelperMethods.GetWorkQueueSessionVariable(engine, userInfo, vWorkQueueName);
            var workGoal = ServerSessionHelperMethods.GetWorkGoalSessionVariable(engine, userInfo, vWorkGoalName);

            AddWorkItemViewModel addWorkItemViewModel = new AddWorkItemViewModel()
            {
                Name = vWorkItemName,
                AssignedTo = vAssignedTo,
                BusinessActivity = vBusinessActivity,
                BusinessEntity = vBusinessEntity,
                BusinessEntityIdentifier = vBusinessEntityId,
                DescriptionMD = vDescription,
                DueOnUTC = vDueOnUTC,
                Priority = v_Priority,
                ProjectNumber = vProjectNumber,
                ReferenceNumber = vReferenceNumber,
                ReferenceType = vReferenceType,
                Source = vSource,
                WorkGoalId = workGoal.Id ?? Guid.Empty,
                WorkItemType = v_WorkItemType,
                WorkQueueId = workQueue.Id ?? Guid.Empty
            };

            // The result can be null, and both the attachment step and the output step check for
            // that.
            var workItem = BusinessCenterMethods.AddWorkItem(userInfo, addWorkItemViewModel);

            // Attachments are linked through workItem.Id, so they can only be sent once the item
            // exists; an empty field skips evaluating the list.
            if (!string.IsNullOrEmpty(v_Attachments) && workItem != null)
            {
                var files = await v_Attachments.EvaluateListCode<string>(engine);
                await BusinessCenterMethods.AttachFiles(userInfo, workItem.Id, files);
            }

            // Writing null explicitly overwrites any earlier value in the output variable instead
            // of leaving it in place.
            if (workItem == null)
                await VariableMethods.SetVariableValue(null, engine, v_OutputUserVariableName);
            else
                await WorkItemMethods.MapToOBWorkItem(workItem).SetVariableValue(engine, v_OutputUserVariableName);
        }

        /// <summary>
        /// Controls appear in the editor in the order they are added here, so Due On shows after
        /// Priority even though it is declared earlier.
        /// </summary>
        public override void Render(IfrmCommandEditor editor, ICommandControls commandControls)
        {
            // Adds a link control for the server's Work Item object above the input groups.
            RenderedControls.Add(ServerUIControls.CreateServerLinkControl(commandControls.DefaultLabelTextColor, ServerUIControls.ServerObject.Work_Item));
            commandControls.CreateDefaultInputGroupFor("v_WorkQueueName", this, editor);
            commandControls.CreateDefaultInputGroupFor("v_WorkGoalName", this, editor);
            commandControls.CreateDefaultInputGroupFor("v_WorkItemName", this, editor);
            commandControls.CreateDefaultDropdownGroupFor("v_WorkItemType", this, editor);
            commandControls.CreateDefaultInputGroupFor("v_ProjectNumber", this, editor);
            commandControls.CreateDefaultInputGroupFor("v_BusinessEntity", this, editor);
            commandControls.CreateDefaultInputGroupFor("v_BusinessEntityId", this, editor);
            commandControls.CreateDefaultInputGroupFor("v_BusinessActivity", this, editor);
            commandControls.CreateDefaultInputGroupFor("v_Description", this, editor);
            commandControls.CreateDefaultInputGroupFor("v_Source", this, editor);
            commandControls.CreateDefaultDropdownGroupFor("v_Priority", this, editor);
            commandControls.CreateDefaultInputGroupFor("v_DueOn", this, editor);
            commandControls.CreateDefaultInputGroupFor("v_AssignedTo", this, editor);
            commandControls.CreateDefaultInputGroupFor("v_ReferenceNumber", this, editor);
            commandControls.CreateDefaultInputGroupFor("v_ReferenceType", this, editor);
            commandControls.CreateDefaultInputGroupFor("v_Attachments", this, editor);
            commandControls.CreateDefaultOutputGroupFor("v_OutputUserVariableName", this, editor);
        }

        public override string GetDisplayValue()
        {
            // Shows the raw expression text of the properties, not their evaluated values.
            return base.GetDisplayValue() + $" [Work Queue Name '{v_WorkQueueName}' - Work Item Name '{v_WorkItemName}' - Type '{v_WorkItemType}']";
        }
    }
}
