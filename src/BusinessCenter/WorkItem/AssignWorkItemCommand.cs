/*
 * Assigns an existing Work Item to a user on the server and stores the updated item in an output
 * variable. RunCommand reads the item from a script variable and uses its Id and AppDefinitionId
 * for the server calls. After assigning, it updates the AssignedTo and Action of that same local
 * object instead of fetching the item again, then writes it to the output variable.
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
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Task = System.Threading.Tasks.Task;

namespace RenlaTo.Commands.Platform.BusinessCenter.WorkItem
{
    [Serializable]
    [Category("Platform Commands\\Business Center\\Work Item")]
    [Description("This command assigns a user to a Work Item in RenlaTo Server.")]
    public class AssignWorkItemCommand : ScriptCommand
    {
        /// <summary>
        /// Must evaluate to an OBWorkItem; any other type makes the cast in RunCommand throw
        /// InvalidCastException.
        /// </summary>
        [Required]
        [DisplayName("Work Item")]
        [Description("Enter a Work Item variable.")]
        [SampleUsage("vWorkItem")]
        [Remarks("")]
        [Editor("VariableHelper", typeof(UIHelperType))]
        [CompatibleTypes(new Type[] { typeof(OBWorkItem) })]
        public string v_WorkItem { get; set; }

        [Required]
        [DisplayName("Assigned To")]
        [Description("Assign the Work Item to a user.")]
        [SampleUsage("\"test@test.com\" || vAssignedTo")]
        [Remarks("")]
        [Editor("VariableHelper", typeof(UIHelperType))]
        [CompatibleTypes(new Type[] { typeof(string) })]
        public string v_AssignedTo { get; set; }

        [Required]
        [Editable(false)]
        [DisplayName("Output Work Item Variable")]
        [Description("Create a new variable or select a variable from the list.")]
        [SampleUsage("vUserVariable")]
        [Remarks("New variables/arguments may be instantiated by utilizing the Ctrl+K/Ctrl+J shortcuts.")]
        [CompatibleTypes(new Type[] { typeof(OBWorkItem) })]
        public string v_OutputUserVariableName { get; set; }

        public AssignWorkItemCommand()
        {
            CommandName = "AssignWorkItemCommand";
            SelectionName = "Assign Work Item";
            CommandEnabled = true;
            CommandIcon = Commands.Platform.Properties.Resources.command_business_center_work_item;
        }

        public async override Task RunCommand(object sender)
        {
            var engine = (IAutomationEngineInstance)sender;

            //convert script variables
            var vWorkItem = (OBWorkItem)await v_WorkItem.EvaluateCode(engine);
            var vAssignedTo = (string)await v_AssignedTo.EvaluateCode(engine);

            // A null Id produces a null string, which is passed as is to both server calls.
            var workItemId = vWorkItem.Id?.ToString();
            var userInfo = engine.EngineContext.ServerSessionContext.GetUserInfoFromSessionContext(engine);
            // The AppId is taken from the item's own AppDefinitionId, not from the global app ids
            // of the session that AddWorkItemCommand uses.
            userInfo.AppId = vWorkItem.AppDefinitionId?.ToString();
            await BusinessCenterMethods.AssignWorkItem(userInfo, workItemId, vAssignedTo);

            //update local work item value
            vWorkItem.AssignedTo = vAssignedTo;
            // Read only after AssignWorkItem has been awaited, so the latest action is requested
            // once the assignment call has returned. The object from the input variable is changed
            // in place, not copied, before it is stored.
            vWorkItem.Action = BusinessCenterMethods.GetLatestWorkItemAction(userInfo, workItemId);

            //assign OBWorkItem to the user variable
            await vWorkItem.SetVariableValue(engine, v_OutputUserVariableName);
        }

        public override void Render(IfrmCommandEditor editor, ICommandControls commandControls)
        {
            RenderedControls.Add(ServerUIControls.CreateServerLinkControl(commandControls.DefaultLabelTextColor, ServerUIControls.ServerObject.Work_Item));
            commandControls.CreateDefaultInputGroupFor("v_WorkItem", this, editor);
            commandControls.CreateDefaultInputGroupFor("v_AssignedTo", this, editor);
            commandControls.CreateDefaultOutputGroupFor("v_OutputUserVariableName", this, editor);
        }

        public override string GetDisplayValue()
        {
            // Shows the expression text of the input and output properties, not their evaluated
            // values.
            return base.GetDisplayValue() + $" [Work Item '{v_WorkItem}' - Store Work Item in '{v_OutputUserVariableName}']";
        }
    }
}
