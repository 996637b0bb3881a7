/*
 * Exports a work item to a PDF on disk through the server. RunCommand evaluates the work item
 * variable and the output folder expression, then scopes the session user info to the item's app
 * definition. It hands the item's id, name, work queue id and the folder to the Business Center
 * export helper. The editor renders a server link, the work item input and the folder input in
 * that order; the display text shows only the work item expression.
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
using RenlaTo.Platform.SDK.Model.BusinessCenter.WorkItem;
using RenlaTo.Platform.SDK.HelperMethods.BusinessCenter;
using System.IO;

namespace RenlaTo.Commands.Platform.BusinessCenter.WorkItem
{
    [Serializable]
    [Category("Platform Commands\\Business Center\\Work Item")]
    [Description("This command exports a Work Item to a PDF file from RenlaTo Server.")]

    public class ExportWorkItemCommand : ScriptCommand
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
        /// Evaluated at run time as a string expression, so it may be a literal path, a
        /// project-relative concatenation or a variable, as in the sample usage; this command
        /// itself does not check that the folder exists.
        /// </summary>
        [Required]
        [DisplayName("Output Folder Path")]
        [Description("Enter or select the path to the directory to store the Work Item information in.")]
        [SampleUsage(@"@""C:\temp"" || ProjectPath + @""\temp"" || vDirectoryPath")]
        [Remarks("")]
        [Editor("VariableHelper", typeof(UIHelperType))]
        [Editor("FolderSelectionHelper", typeof(UIHelperType))]
        [CompatibleTypes(new Type[] { typeof(string) })]
        public string v_Directory { get; set; }

        public ExportWorkItemCommand()
        {
            CommandName = "ExportWorkItemCommand";
            SelectionName = "Export Work Item";
            CommandEnabled = true;
            CommandIcon = Properties.Resources.command_business_center_work_item;
        }

        public override async Task RunCommand(object sender)
        {
            //get engine reference
            var engine = (IAutomationEngineInstance)sender;

            //evaluate the work item
            var vWorkItem = (OBWorkItem)await v_WorkItem.EvaluateCode(engine);

            //other fields
            var fileDir = (string)await v_Directory.EvaluateCode(engine);

            //get auth user info
            var userInfo = engine.EngineContext.ServerSessionContext.GetUserInfoFromSessionContext(engine);
            // AppId is taken from the evaluated item so the export call is scoped to that item's
            // app definition.
            userInfo.AppId = vWorkItem.AppDefinitionId?.ToString();

            // The item name and work queue id are passed along with its id and the folder; the
            // command sets no output variable, so the file written to fileDir is its only result.
            BusinessCenterMethods.ExportWorkItem(userInfo, vWorkItem.Id.ToString(), vWorkItem.Name, vWorkItem.WorkQueueId.ToString(), fileDir);            
        }

        public override void Render(IfrmCommandEditor editor, ICommandControls commandControls)
        {
            RenderedControls.Add(ServerUIControls.CreateServerLinkControl(commandControls.DefaultLabelTextColor, ServerUIControls.ServerObject.Work_Item));
            commandControls.CreateDefaultInputGroupFor("v_WorkItem", this, editor);
            commandControls.CreateDefaultInputGroupFor("v_Directory", this, editor);
        }

        public override string GetDisplayValue()
        {
            return base.GetDisplayValue() + " [Work Item '" + v_WorkItem + "']";
        }
    }
}
