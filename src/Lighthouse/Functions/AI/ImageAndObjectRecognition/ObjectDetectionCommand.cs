/*
 * Automation command that sends an image file to the Lighthouse object detection function and
 * saves the reply's result as JSON text in a user variable. At run time it evaluates the file and
 * folder expressions against the engine and takes the user info from the engine's server session.
 * It then calls ImageAndObjectRecognitionMethods.DetectObjects and serializes the Result property
 * of what comes back. The editor shows a Lighthouse functions link, input groups for the two paths
 * and an output group for the variable. The display text echoes the three raw property values.
 */
using Newtonsoft.Json;
using RenlaTo.Commands.Platform.Library;
using RenlaTo.Commands.Platform.Properties;
using RenlaTo.Core.Attributes.PropertyAttributes;
using RenlaTo.Core.Command;
using RenlaTo.Core.Enums;
using RenlaTo.Core.Interfaces;
using RenlaTo.Core.Utilities.CommandUtilities;
using RenlaTo.Core.Utilities.CommonUtilities;
using RenlaTo.Platform.SDK.HelperMethods.Lighthouse.Functions;
using RenlaTo.Platform.SDK.Model.General.Auth;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;

namespace RenlaTo.Commands.Platform.Lighthouse.Functions.AI.ImageAndObjectRecognition
{
    [Serializable]
    [Category("Platform Commands\\Lighthouse\\Functions\\AI\\Image And Object Recognition")]
    [Description("This command detects all objects on an image or photo in RenlaTo Lighthouse.")]
    public class ObjectDetectionCommand : ScriptCommand
    {
        [Required]
        [DisplayName("Input File Path")]
        [Description("Enter the file path of the image/photo.")]
        [SampleUsage("@\"C:\\temp\\myFile1.png\" || vFilePath")]
        [Remarks("")]
        [Editor("VariableHelper", typeof(UIHelperType))]
        [Editor("FileSelectionHelper", typeof(UIHelperType))]
        [CompatibleTypes(new Type[] { typeof(string) })]
        public string v_FilePath { get; set; }

        /// <summary>
        /// Evaluated in the same way as v_FilePath and passed unchanged to DetectObjects as its
        /// third argument.
        /// </summary>
        [Required]
        [DisplayName("Output Folder Path")]
        [Description("Enter or select the path to the directory to store the new image in.")]
        [SampleUsage("@\"C:\\temp\" || ProjectPath + @\"\\temp\" || vDirectoryPath")]
        [Remarks("")]
        [Editor("VariableHelper", typeof(UIHelperType))]
        [Editor("FolderSelectionHelper", typeof(UIHelperType))]
        [CompatibleTypes(new Type[] { typeof(string) })]
        public string v_DirectoryPath { get; set; }

        /// <summary>
        /// Holds the variable's name itself, not an expression. RunCommand passes it unevaluated to
        /// SetVariableValue.
        /// </summary>
        [Required]
        [DisplayName("Output Result JSON Variable")]
        [Description("Create a new variable or select a variable from the list.")]
        [SampleUsage("vUserVariable")]
        [Remarks("New variables/arguments may be instantiated by utilizing the Ctrl+K/Ctrl+J shortcuts.")]
        [Editable(false)]
        [CompatibleTypes(new Type[] { typeof(string) })]
        public string v_OutputUserVariableName { get; set; }

        public ObjectDetectionCommand()
        {
            CommandName = "ObjectDetectionCommand";
            SelectionName = "Object Detection";
            CommandEnabled = true;
            CommandIcon = Resources.command_lighthouse_functions;

            // Called on every construction, including when the editor creates the command, so it
            // has run before RunCommand can make a request.
            CommonMethods.InitializeDefaultWebProtocol();
        }

        public async override Task RunCommand(object sender)
        {
            var engine = (IAutomationEngineInstance)sender;
            // The evaluated value is cast directly, so an expression yielding a non-string throws
            // InvalidCastException, while null stays null.
            var vFilePath = (string)await v_FilePath.EvaluateCode(engine);
            var vDirectoryPath = (string)await v_DirectoryPath.EvaluateCode(engine);

            //get user info
            var userInfo = engine.EngineContext.ServerSessionContext.GetUserInfoFromSessionContext(engine);

            //get objects
            var detectResult = ImageAndObjectRecognitionMethods.DetectObjects(userInfo, vFilePath, vDirectoryPath);
            // With a null reply, detectResult?.Result is null and JsonConvert returns the text
            // "null", so the variable is set to that string rather than left unchanged.
            string jsonRes = JsonConvert.SerializeObject(detectResult?.Result);
            await jsonRes.SetVariableValue(engine, v_OutputUserVariableName);
        }

        public override void Render(IfrmCommandEditor editor, ICommandControls commandControls)
        {
            // The link control is added to RenderedControls ahead of the input and output groups.
            RenderedControls.Add(ServerUIControls.CreateServerLinkControl(commandControls.DefaultLabelTextColor, ServerUIControls.ServerObject.Functions));
            commandControls.CreateDefaultInputGroupFor("v_FilePath", this, editor);
            commandControls.CreateDefaultInputGroupFor("v_DirectoryPath", this, editor);
            commandControls.CreateDefaultOutputGroupFor("v_OutputUserVariableName", this, editor);
        }

        public override string GetDisplayValue()
        {
            // Shows the unevaluated expressions and variable name, not the values used at run
            // time.
            return $"{base.GetDisplayValue()} [File Path '{v_FilePath}' - " +
                    $"Directory Path '{v_DirectoryPath}' - " +
                    $"Store Result JSON in '{v_OutputUserVariableName}']";
        }

    }
}
