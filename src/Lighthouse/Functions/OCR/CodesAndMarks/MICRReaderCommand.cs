/*
 * Reads the MICR data from a check image through a server-side codes-and-marks helper and splits
 * it into account, check and routing numbers, each stored in its own script variable. RunCommand
 * evaluates the file path expression and passes it, with the session's user info, to
 * CodesAndMarksMethods.ReadMICR. It then reads the three fields from the response's Result. The
 * three output properties differ only by numeric suffix, so the pairing of suffix and field lives
 * in RunCommand and must be kept in step when editing. Render adds the server link control, one
 * file input and three output groups. GetDisplayValue shows only the file path.
 */
using RenlaTo.Commands.Platform.Library;
using RenlaTo.Commands.Platform.Properties;
using RenlaTo.Core.Attributes.PropertyAttributes;
using RenlaTo.Core.Command;
using RenlaTo.Core.Enums;
using RenlaTo.Core.Infrastructure;
using RenlaTo.Core.Interfaces;
using RenlaTo.Core.Utilities.CommonUtilities;
using RenlaTo.Core.Utilities.FormsUtilities;
using RenlaTo.Platform.SDK.HelperMethods.Lighthouse.Functions;
using RenlaTo.Platform.SDK.Model.General.Auth;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace RenlaTo.Commands.Platform.Lighthouse.Functions.OCR.CodesAndMarks
{
    [Serializable]
    [Category("Platform Commands\\Lighthouse\\Functions\\OCR\\Codes and Marks")]
    [Description("This command reads data from an image of a check in RenlaTo Lighthouse.")]
    public class MICRReaderCommand : ScriptCommand
    {

        /// <summary>
        /// Path expression for the check image, evaluated at run time; this class passes the path
        /// on without opening the file itself.
        /// </summary>
        [Required]
        [DisplayName("Input File Path")]
        [Description("Enter the file path of the check.")]
        [SampleUsage("@\"C:\\temp\\myFile1.png\" || vFilePath")]
        [Remarks("")]
        [Editor("VariableHelper", typeof(UIHelperType))]
        [Editor("FileSelectionHelper", typeof(UIHelperType))]
        [CompatibleTypes(new Type[] { typeof(string) })]
        public string v_FilePath { get; set; }

        /// <summary>
        /// Receives Account_Number from the response's Result.
        /// </summary>
        [Required]
        [Editable(false)]
        [DisplayName("Output Account Number Variable")]
        [Description("Create a new variable or select a variable from the list.")]
        [SampleUsage("vUserVariable")]
        [Remarks("New variables/arguments may be instantiated by utilizing the Ctrl+K/Ctrl+J shortcuts.")]
        [CompatibleTypes(new Type[] { typeof(string) })]
        public string v_OutputUserVariableName { get; set; }

        /// <summary>
        /// Receives Check_Number from the response's Result.
        /// </summary>
        [Required]
        [Editable(false)]
        [DisplayName("Output Check Number Variable")]
        [Description("Create a new variable or select a variable from the list.")]
        [SampleUsage("vUserVariable")]
        [Remarks("New variables/arguments may be instantiated by utilizing the Ctrl+K/Ctrl+J shortcuts.")]
        [CompatibleTypes(new Type[] { typeof(string) })]
        public string v_OutputUserVariableName1 { get; set; }

        /// <summary>
        /// Receives Routing_Number from the response's Result.
        /// </summary>
        [Required]
        [Editable(false)]
        [DisplayName("Output Routing Number Variable")]
        [Description("Create a new variable or select a variable from the list.")]
        [SampleUsage("vUserVariable")]
        [Remarks("New variables/arguments may be instantiated by utilizing the Ctrl+K/Ctrl+J shortcuts.")]
        [CompatibleTypes(new Type[] { typeof(string) })]
        public string v_OutputUserVariableName2 { get; set; }

        public MICRReaderCommand()
        {

            CommandName = "MICRReaderCommand";
            SelectionName = "MICR Reader";
            CommandEnabled = false;
            CommandIcon = Resources.command_lighthouse_functions;

            CommonMethods.InitializeDefaultWebProtocol();
        }

        public async override Task RunCommand(object sender)
        {
            var engine = (IAutomationEngineInstance)sender;


            // The cast throws if the expression evaluates to something other than a string or
            // null.
            var vFilePath = (string)await v_FilePath.EvaluateCode(engine);

            // Called without await, so RunCommand waits inline for the parsed check data.
            var response = CodesAndMarksMethods.ReadMICR(engine.EngineContext.ServerSessionContext.GetUserInfoFromSessionContext(engine), vFilePath);
            // Each read chains ?. through both response and Result, so a null at either level
            // gives null for all three numbers rather than an exception.
            var account = response?.Result?.Account_Number;
            var checkNumber = response?.Result?.Check_Number;
            var routing = response?.Result?.Routing_Number;

            // Writes go in the order account, check number, routing number, to the properties
            // suffixed none, 1 and 2 respectively.
            await account.SetVariableValue(engine, v_OutputUserVariableName);
            await checkNumber.SetVariableValue(engine, v_OutputUserVariableName1);
            await routing.SetVariableValue(engine, v_OutputUserVariableName2);
        }

        public override void Render(IfrmCommandEditor editor, ICommandControls commandControls)
        {

            RenderedControls.Add(ServerUIControls.CreateServerLinkControl(commandControls.DefaultLabelTextColor, ServerUIControls.ServerObject.Functions));
            // Output groups are created in the same suffix order that RunCommand writes them.
            commandControls.CreateDefaultInputGroupFor("v_FilePath", this, editor);
            commandControls.CreateDefaultOutputGroupFor("v_OutputUserVariableName", this, editor);
            commandControls.CreateDefaultOutputGroupFor("v_OutputUserVariableName1", this, editor);
            commandControls.CreateDefaultOutputGroupFor("v_OutputUserVariableName2", this, editor);
        }

        public override string GetDisplayValue()
        {
            // Example: with v_FilePath set to vFilePath the suffix reads " [File Path
            // 'vFilePath']"; none of the three output names are included.
            return base.GetDisplayValue() + $" [File Path '{v_FilePath}']";
        }
    }
}
