/*
 * Records a new decision on a work item and returns the item as re-read from the server.
 * RunCommand evaluates the work item variable and builds a WorkItemAction from the chosen dropdown
 * value with a fresh id. It posts that action through the Business Center helper, then fetches the
 * item again by its key, maps it to an OBWorkItem and writes it to the output variable. The action
 * is awaited before the re-read, so the fetch happens after the server has received the new
 * action.
 */
using RenlaTo.Commands.Platform.Library;
using RenlaTo.Core.Attributes.PropertyAttributes;
using RenlaTo.Core.Command;
using RenlaTo.Core.Enums;
using RenlaTo.Core.Interfaces;
using RenlaTo.Core.Utilities.CommonUtilities;
using RenlaTo.Platform.SDK.HelperMethods.BusinessCenter;
using RenlaTo.Platform.SDK.Model.BusinessCenter.WorkItem;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using System.Windows.Forms;
using OBWorkItem = RenlaTo.Core.Model.ApplicationModel.OBWorkItem;

namespace RenlaTo.Commands.Platform.BusinessCenter.WorkItem
{
    [Serializable]
    [Category("Platform Commands\\Business Center\\Work Item")]
    [Description("This command updates a Work Item's action in RenlaTo Server.")]

    public class UpdateWorkItemActionCommand : ScriptCommand
    {
        [Required]
        [DisplayName("Work Item")]
        [Description("Enter a Work Item variable.")]
        [SampleUsage("vWorkItem")]
        [Remarks("")]
        [Editor("VariableHelper", typeof(UIHelperType))]
        [CompatibleTypes(new Type[] { typeof(OBWorkItem) })]
        public string v_WorkItem { get; set; }

        /// <summary>
        /// The selected label itself is sent as the decision text; it is a fixed choice, not an
        /// evaluated expression.
        /// </summary>
        [Required]
        [DisplayName("Work Item Action")]
        [SelectionOption("Start Progress")]
        [SelectionOption("Pause")]
        [SelectionOption("Complete")]
        [SelectionOption("Approve")]
        [SelectionOption("Reject")]
        [Description("Specify the new action of the Work Item.")]
        [SampleUsage("")]
        [Remarks("")]
        public string v_WorkItemAction { get; set; }

        [Required]
        [Editable(false)]
        [DisplayName("Output Work Item Variable")]
        [Description("Create a new variable or select a variable from the list.")]
        [SampleUsage("vUserVariable")]
        [Remarks("New variables/arguments may be instantiated by utilizing the Ctrl+K/Ctrl+J shortcuts.")]
        [CompatibleTypes(new Type[] { typeof(OBWorkItem) })]
        public string v_OutputUserVariableName { get; set; }

        public UpdateWorkItemActionCommand()
        {
            CommandName = "UpdateWorkItemActionCommand";
            SelectionName = "Update Work Item Action";
            CommandEnabled = true;
            CommandIcon = Properties.Resources.command_business_center_work_item;

            // Default choice, so a newly added command already has a valid decision selected.
            v_WorkItemAction = "Start Progress";
        }

        public override async Task RunCommand(object sender)
        {
            //get engine reference
            var engine = (IAutomationEngineInstance)sender;

            //evaluate the work item
            var vWorkItem = (OBWorkItem)await v_WorkItem.EvaluateCode(engine);

            // Reads Id.Value, so the evaluated item must carry an id; without one this throws
            // InvalidOperationException before any server call.
            var vId = vWorkItem.Id.Value;

            //get auth user info
            var userInfo = engine.EngineContext.ServerSessionContext.GetUserInfoFromSessionContext(engine);
            userInfo.AppId = vWorkItem.AppDefinitionId?.ToString();

            // Each run posts an action under a new Guid id, tied to the item through WorkItemId.
            var updatedAction = new WorkItemAction()
            {
                Decision = v_WorkItemAction,
                WorkItemId = vId,
                Id = Guid.NewGuid(),
                Timestamp = new byte[1]
            };

            //update workitem action
            await BusinessCenterMethods.AddWorkItemAction(userInfo, vId.ToString(), updatedAction);

            //send workItem back as variable
            var vWorkItemKey = vWorkItem.Key;
            // The re-read goes by the Key of the evaluated input, not by vId.
            var updatedWorkItem = BusinessCenterMethods.GetWorkItemByKey(userInfo, vWorkItemKey);

            if (updatedWorkItem == null)
            {
                // No item for that key means the output variable receives null instead of the
                // stale input item.
                vWorkItem = null;
                await vWorkItem.SetVariableValue(engine, v_OutputUserVariableName);
                return;
            }

            //convert to OBWorkItem
            vWorkItem = Library.HelperMethods.WorkItemMethods.MapToOBWorkItem(updatedWorkItem);
            // The action is set from the decision just sent rather than fetched, unlike
            // GetWorkItemCommand, which asks the server for the latest action.
            vWorkItem.Action = updatedAction.Decision;
            await vWorkItem.SetVariableValue(engine, v_OutputUserVariableName);
        }

        public override void Render(IfrmCommandEditor editor, ICommandControls commandControls)
        {
            RenderedControls.Add(ServerUIControls.CreateServerLinkControl(commandControls.DefaultLabelTextColor, ServerUIControls.ServerObject.Work_Item));
            commandControls.CreateDefaultInputGroupFor("v_WorkItem", this, editor);
            commandControls.CreateDefaultDropdownGroupFor("v_WorkItemAction", this, editor);
            commandControls.CreateDefaultOutputGroupFor("v_OutputUserVariableName", this, editor);
        }

        public override string GetDisplayValue()
        {
            // Example: vWorkItem, Pause and vResult give " [Work Item 'vWorkItem' - Action 'Pause'
            // - Store Work Item in 'vResult']" after the base text.
            return base.GetDisplayValue() + $" [Work Item '{v_WorkItem}' - Action '{v_WorkItemAction}' - Store Work Item in '{v_OutputUserVariableName}']";
        }
    }
}
