/*
 * Refreshes a work item's status and latest action from the server and writes the updated item to
 * an output variable. RunCommand evaluates the input variable to an OBWorkItem and scopes the
 * session user info to its app definition. It then makes two calls keyed by the item's id, one for
 * the status and one for the latest action, and stores that same object under the output name.
 */
using RenlaTo.Commands.Platform.Library;
using RenlaTo.Core.Attributes.PropertyAttributes;
using RenlaTo.Core.Command;
using RenlaTo.Core.Enums;
using RenlaTo.Core.Interfaces;
using RenlaTo.Core.Utilities.CommonUtilities;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using System.Windows.Forms;
using OBWorkItem = RenlaTo.Core.Model.ApplicationModel.OBWorkItem;
using RenlaTo.Platform.SDK.HelperMethods.BusinessCenter;

namespace RenlaTo.Commands.Platform.BusinessCenter.WorkItem
{
    [Serializable]
    [Category("Platform Commands\\Business Center\\Work Item")]
    [Description("This command gets a Work Item's latest status in RenlaTo Server.")]

    public class GetWorkItemStatusCommand : ScriptCommand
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
        /// The evaluated item object itself gets the new Status and Action and is then written
        /// under this name, which may be the same variable as v_WorkItem.
        /// </summary>
        [Required]
        [Editable(false)]
        [DisplayName("Output Work Item Variable")]
        [Description("Create a new variable or select a variable from the list.")]
        [SampleUsage("vUserVariable")]
        [Remarks("New variables/arguments may be instantiated by utilizing the Ctrl+K/Ctrl+J shortcuts.")]
        [CompatibleTypes(new Type[] { typeof(OBWorkItem) })]
        public string v_OutputUserVariableName { get; set; }

        public GetWorkItemStatusCommand()
        {
            CommandName = "GetWorkItemStatusCommand";
            SelectionName = "Get Work Item Status";
            CommandEnabled = true;
            CommandIcon = Properties.Resources.command_business_center_work_item;
        }

        public override async Task RunCommand(object sender)
        {
            //get engine reference
            var engine = (IAutomationEngineInstance)sender;

            //evaluate the work item
            var vWorkItem = (OBWorkItem)await v_WorkItem.EvaluateCode(engine);

            //get auth user info
            var userInfo = engine.EngineContext.ServerSessionContext.GetUserInfoFromSessionContext(engine);
            // Scopes the two server calls below to the item's app definition; a null
            // AppDefinitionId gives a null AppId.
            userInfo.AppId = vWorkItem.AppDefinitionId?.ToString();

            //get workitem status and latest action
            vWorkItem.Status = BusinessCenterMethods.GetWorkItemStatus(userInfo, vWorkItem.Id?.ToString());
            // Only Status and Action are replaced; every other field keeps the value the item had
            // when evaluated, so those fields are not refreshed from the server.
            vWorkItem.Action = BusinessCenterMethods.GetLatestWorkItemAction(userInfo, vWorkItem.Id?.ToString());
            await vWorkItem.SetVariableValue(engine, v_OutputUserVariableName);
        }

        public override void Render(IfrmCommandEditor editor, ICommandControls commandControls)
        {
            RenderedControls.Add(ServerUIControls.CreateServerLinkControl(commandControls.DefaultLabelTextColor, ServerUIControls.ServerObject.Work_Item));
            commandControls.CreateDefaultInputGroupFor("v_WorkItem", this, editor);
            commandControls.CreateDefaultOutputGroupFor("v_OutputUserVariableName", this, editor);
        }

        public override string GetDisplayValue()
        {
            // Example: inputs vWorkItem and vResult append " [Work Item 'vWorkItem' - Store Work
            // Item in 'vResult']" to the base text.
            return base.GetDisplayValue() + $" [Work Item '{v_WorkItem}' - Store Work Item in '{v_OutputUserVariableName}']";
        }
    }
}
