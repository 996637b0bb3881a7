/*
 * Removes a work item from the server. RunCommand evaluates the configured variable to a work item
 * and takes the signed-in user's session info. It scopes that info to the item's app definition,
 * then asks the Business Center helper to delete the item by its id. The editor shows a server
 * link and one input field, and the display text echoes the variable expression.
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
    [Description("This command removes a Work Item from an existing Work Queue in RenlaTo Server.")]

    public class DeleteWorkItemCommand : ScriptCommand
    {
        /// <summary>
        /// Holds the variable expression, not the item itself; RunCommand evaluates it and casts
        /// the result to OBWorkItem, so a value of another type fails at that cast.
        /// </summary>
        [Required]
        [DisplayName("Work Item")]
        [Description("Enter a Work Item variable.")]
        [SampleUsage("vWorkItem")]
        [Remarks("")]
        [Editor("VariableHelper", typeof(UIHelperType))]
        [CompatibleTypes(new Type[] { typeof(OBWorkItem) })]
        public string v_WorkItem { get; set; }

        public DeleteWorkItemCommand()
        {
            CommandName = "DeleteWorkItemCommand";
            SelectionName = "Delete Work Item";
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
            // The user info is scoped to the item's own app definition before the delete call; a
            // null AppDefinitionId yields a null AppId through the null-conditional.
            userInfo.AppId = vWorkItem.AppDefinitionId?.ToString();

            //delete workitem
            await BusinessCenterMethods.DeleteWorkItem(userInfo, vWorkItem.Id?.ToString());
        }

        public override void Render(IfrmCommandEditor editor, ICommandControls commandControls)
        {
            RenderedControls.Add(ServerUIControls.CreateServerLinkControl(commandControls.DefaultLabelTextColor, ServerUIControls.ServerObject.Work_Item));
            commandControls.CreateDefaultInputGroupFor("v_WorkItem", this, editor);
        }

        public override string GetDisplayValue()
        {
            // Example: with v_WorkItem set to vWorkItem, the text " [Work Item 'vWorkItem']" is
            // appended to the base display text.
            return base.GetDisplayValue() + " [Work Item '" + v_WorkItem + "']";
        }
    }
}
