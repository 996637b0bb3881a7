/*
 * Looks up a work item by its key on the server, stores it as an OBWorkItem in an output variable,
 * and can download its attachments to a local folder. RunCommand scopes the session user info to
 * the global app ids named by a session variable, then fetches and maps the item and adds its
 * latest action. It writes the output before any download starts. In the editor the Save
 * Attachments choice shows or hides the folder field, both on change and when the form is first
 * shown.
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
using OBWorkItem = RenlaTo.Core.Model.ApplicationModel.OBWorkItem;
using RenlaTo.Platform.SDK.Model.BusinessCenter.WorkItem;
using System.Windows.Forms;
using RenlaTo.Platform.SDK.HelperMethods.General;
using System.Linq;
using System.IO;
using RenlaTo.Platform.SDK.HelperMethods.BusinessCenter;

namespace RenlaTo.Commands.Platform.BusinessCenter.WorkItem
{
    [Serializable]
    [Category("Platform Commands\\Business Center\\Work Item")]
    [Description("This command gets a Work Item from an existing Work Queue in RenlaTo Server.")]

    public class GetWorkItemCommand : ScriptCommand
    {
        [Required]
        [DisplayName("Work Item Key")]
        [Description("Enter the key of the existing Work Item.")]
        [SampleUsage(@"""TSK-17"" || ""APR-17"" || vWorkItemKey")]
        [Remarks("")]
        [Editor("VariableHelper", typeof(UIHelperType))]
        [CompatibleTypes(new Type[] { typeof(string) })]
        public string v_WorkItemKey { get; set; }

        /// <summary>
        /// A plain Yes/No selection compared as a literal string at run time and in the editor; it
        /// is not evaluated as an expression, and any value other than "Yes" behaves as No.
        /// </summary>
        [Required]
        [DisplayName("Save Attachments")]
        [SelectionOption("Yes")]
        [SelectionOption("No")]
        [Description("Specify whether to save the Work Item attachments to a local directory.")]
        [SampleUsage("")]
        [Remarks("")]
        public string v_SaveAttachments { get; set; }

        [Required]
        [DisplayName("Output Attachment Directory")]
        [Description("Enter or select the path to the directory to store the attachments in.")]
        [SampleUsage(@"@""C:\temp"" || ProjectPath + @""\temp"" || vDirectoryPath")]
        [Remarks("")]
        [Editor("VariableHelper", typeof(UIHelperType))]
        [Editor("FolderSelectionHelper", typeof(UIHelperType))]
        [CompatibleTypes(new Type[] { typeof(string) })]
        public string v_AttachmentDirectory { get; set; }

        [Required]
        [Editable(false)]
        [DisplayName("Output Work Item Variable")]
        [Description("Create a new variable or select a variable from the list.")]
        [SampleUsage("vUserVariable")]
        [Remarks("New variables/arguments may be instantiated by utilizing the Ctrl+K/Ctrl+J shortcuts.")]
        [CompatibleTypes(new Type[] { typeof(OBWorkItem) })]
        public string v_OutputUserVariableName { get; set; }

        public GetWorkItemCommand()
        {
            CommandName = "GetWorkItemCommand";
            SelectionName = "Get Work Item";
            CommandEnabled = true;
            CommandIcon = Properties.Resources.command_business_center_work_item;

            v_SaveAttachments = "No";
        }

        public override async Task RunCommand(object sender)
        {
            //get engine reference
            var engine = (IAutomationEngineInstance)sender;

            //evaluate variables
            var vWorkItemKey = (string)await v_WorkItemKey.EvaluateCode(engine);
            // The folder expression is evaluated even when attachments are not saved, so it runs
            // in either case.
            var vAttachmentDirectory = (string)await v_AttachmentDirectory.EvaluateCode(engine);

            OBWorkItem obWorkItem = new OBWorkItem();
            var userInfo = engine.EngineContext.ServerSessionContext.GetUserInfoFromSessionContext(engine);
            // There is no input item to take an app id from, so the app scope comes from the
            // session's global app definition name.
            string globalAppName = SessionVariableMethods<string>.GetSessionVariable(engine, SessionVariable.GlobalAppDefnName);
            userInfo.AppId = UtilityMethods.GetGlobalAppIds(globalAppName);
            var workItem = BusinessCenterMethods.GetWorkItemByKey(userInfo, vWorkItemKey);
            // A key that resolves to no item is not an error: the output variable is set to null
            // and the attachment step is skipped.
            if (workItem == null)
            {
                await VariableMethods.SetVariableValue(null, engine, v_OutputUserVariableName);
                return;
            }
            obWorkItem = Library.HelperMethods.WorkItemMethods.MapToOBWorkItem(workItem);
            // After mapping, the action is filled in by a separate call for the latest action on
            // the item's id.
            obWorkItem.Action = BusinessCenterMethods.GetLatestWorkItemAction(userInfo, workItem.Id.ToString());

            // The output is written before attachments are handled, so if the folder check below
            // throws, the variable already holds the item.
            await obWorkItem.SetVariableValue(engine, v_OutputUserVariableName);

            if (v_SaveAttachments == "Yes")
            {
                // The folder must already exist; it is never created here, and a missing one
                // throws DirectoryNotFoundException naming the path.
                if (Directory.Exists(vAttachmentDirectory))
                {
                    var attachments = BusinessCenterMethods.GetAttachments(userInfo, workItem.Id.ToString());
                    foreach (WorkItemAttachment attachment in attachments)
                        BusinessCenterMethods.DownloadFile(userInfo, attachment, vAttachmentDirectory);
                }
                else
                    throw new DirectoryNotFoundException("Work Item attachment directory '" + vAttachmentDirectory + "' could not be found");
            }
        }

        public override void Render(IfrmCommandEditor editor, ICommandControls commandControls)
        {
            RenderedControls.Add(ServerUIControls.CreateServerLinkControl(commandControls.DefaultLabelTextColor, ServerUIControls.ServerObject.Work_Item));
            commandControls.CreateDefaultInputGroupFor("v_WorkItemKey", this, editor);
            // Choosing Yes or No shows or hides the directory field.
            var saveAttachmentsGroup = commandControls.CreateDefaultDropdownGroupFor("v_SaveAttachments", this, editor);
            // Hooks the first ComboBox in the dropdown group so each new selection shows or hides
            // the folder field.
            saveAttachmentsGroup.OfType<ComboBox>().First().SelectedIndexChanged += SaveWorkItemFilesUIComboBox_SelectedIndexChanged;
            commandControls.CreateDefaultInputGroupFor("v_AttachmentDirectory", this, editor);
            commandControls.CreateDefaultOutputGroupFor("v_OutputUserVariableName", this, editor);
        }

        public override string GetDisplayValue()
        {
            return base.GetDisplayValue() + $" [Work Item Key '{v_WorkItemKey}' - Store Work Item in '{v_OutputUserVariableName}']";
        }

        public override void Shown()
        {
            base.Shown();
            // Runs the toggle once with null arguments so the folder field's visibility matches a
            // loaded Yes or No value before any selection change.
            SaveWorkItemFilesUIComboBox_SelectedIndexChanged(null, null);
        }

        private void SaveWorkItemFilesUIComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Before rendering there are no controls to swap, so the call does nothing.
            if (!HasRendered)
                return;

            // Yes and No pass the folder field in opposite SwapControls argument slots, so one
            // shows it and the other hides it.
            if (v_SaveAttachments == "Yes")
                SwapControls(new string[] { "v_AttachmentDirectory" }, null);
            else
                SwapControls(null, new string[] { "v_AttachmentDirectory" });
        }
    }
}
