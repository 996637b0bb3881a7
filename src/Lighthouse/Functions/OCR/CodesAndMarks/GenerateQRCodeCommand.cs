/*
 * Asks a server-side codes-and-marks helper to create a QR code from the given data, handing it
 * the folder where the image should go. RunCommand evaluates the data and folder expressions. It
 * then calls CodesAndMarksMethods.CreateQRCode with the session's user info and writes no script
 * variable. Render adds the server link control and two input groups. GetDisplayValue shows both
 * expressions.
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
    [Description("This command creates a QR code image from RenlaTo Lighthouse.")]
    public class GenerateQRCodeCommand : ScriptCommand
    {

        /// <summary>
        /// Any string data, evaluated at run time just before the helper call.
        /// </summary>
        [Required]
        [DisplayName("Data")]
        [Description("Enter any data to use for the QR code.")]
        [SampleUsage("\"https://qrdata.example\" || vData")]
        [Remarks("")]
        [Editor("VariableHelper", typeof(UIHelperType))]
        [CompatibleTypes(new Type[] { typeof(string) })]
        public string v_Data { get; set; }

        /// <summary>
        /// Holds a folder path expression, not a file path; RunCommand passes its evaluated value
        /// to the helper as the directory argument.
        /// </summary>
        [Required]
        [DisplayName("Output Folder Path")]
        [Description("Enter or select the path to the directory to store the QR code image in.")]
        [SampleUsage("@\"C:\\temp\" || ProjectPath + @\"\\temp\" || vDirectoryPath")]
        [Remarks("")]
        [Editor("VariableHelper", typeof(UIHelperType))]
        [Editor("FolderSelectionHelper", typeof(UIHelperType))]
        [CompatibleTypes(new Type[] { typeof(string) })]
        public string v_FilePath { get; set; }

        public GenerateQRCodeCommand()
        {

            CommandName = "GenerateQRCodeCommand";
            SelectionName = "Generate QR Code";
            CommandEnabled = false;
            CommandIcon = Resources.command_lighthouse_functions;

            CommonMethods.InitializeDefaultWebProtocol();
        }

        public async override Task RunCommand(object sender)
        {
            var engine = (IAutomationEngineInstance)sender;


            var vData = (string)await v_Data.EvaluateCode(engine);
            // Evaluated after the data; the resulting path is passed on as it is, with no path
            // handling in this class.
            var vDirectory = (string)await v_FilePath.EvaluateCode(engine);

            // Any value CreateQRCode returns is discarded, and the command has no output property,
            // so nothing is written back to the script.
            CodesAndMarksMethods.CreateQRCode(engine.EngineContext.ServerSessionContext.GetUserInfoFromSessionContext(engine), vData, vDirectory);

        }

        public override void Render(IfrmCommandEditor editor, ICommandControls commandControls)
        {

            RenderedControls.Add(ServerUIControls.CreateServerLinkControl(commandControls.DefaultLabelTextColor, ServerUIControls.ServerObject.Functions));
            commandControls.CreateDefaultInputGroupFor("v_Data", this, editor);
            // Only input groups are created, matching the absence of an output property.
            commandControls.CreateDefaultInputGroupFor("v_FilePath", this, editor);
        }

        public override string GetDisplayValue()
        {
            // Example: with v_Data "abc" and v_FilePath vDir the suffix reads " [Data '"abc"' -
            // File Path 'vDir']".
            return base.GetDisplayValue() + $" [Data '{v_Data}' - File Path '{v_FilePath}']";
        }
    }
}
