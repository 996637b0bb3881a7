/*
 * Sends an image file and an output folder to the Lighthouse face-detection helper and stores the
 * returned face coordinates as JSON in a user variable. The three string properties hold
 * expressions entered in the editor. RunCommand evaluates the two path expressions against the
 * running engine and passes them, with the session's user info, to DetectFaces. It then serializes
 * the result's Coordinates into the variable named by v_OutputUserVariableName. Render builds the
 * editor controls for these properties, and GetDisplayValue summarizes their raw text.
 */
using Newtonsoft.Json;
using RenlaTo.Commands.Platform.Properties;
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

namespace RenlaTo.Commands.Platform.Lighthouse.Functions.AI.ImageAndObjectRecognition
{
    [Serializable]
    [Category("Platform Commands\\Lighthouse\\Functions\\AI\\Image And Object Recognition")]
    [Description("This command detects all faces on an image or photo in RenlaTo Lighthouse.")]

    public class FaceDetectionCommand : ScriptCommand
    {
        /// <summary>
        /// Holds an expression, not a literal path. RunCommand evaluates it with EvaluateCode and
        /// casts the result to string, so an expression yielding a non-string value throws
        /// InvalidCastException at run time. A null result passes through the cast as null.
        /// </summary>
        [Required]
        [DisplayName("Input File Path")]
        [Description("Enter the file path of the image/photo.")]
        [SampleUsage(@"@""C:\temp\myFile1.png"" || vFilePath")]
        [Remarks("")]
        [Editor("VariableHelper", typeof(UIHelperType))]
        [Editor("FileSelectionHelper", typeof(UIHelperType))]
        [CompatibleTypes(new Type[] { typeof(string) })]
        public string v_FilePath { get; set; }

        /// <summary>
        /// Evaluated the same way as v_FilePath and handed to DetectFaces as its last argument.
        /// This class does nothing else with the folder.
        /// </summary>
        [Required]
        [DisplayName("Output Folder Path")]
        [Description("Enter or select the path to the directory to store the new image in.")]
        [SampleUsage(@"@""C:\temp"" || ProjectPath + @""\temp"" || vDirectoryPath")]
        [Remarks("")]
        [Editor("VariableHelper", typeof(UIHelperType))]
        [Editor("FolderSelectionHelper", typeof(UIHelperType))]
        [CompatibleTypes(new Type[] { typeof(string) })]
        public string v_DirectoryPath { get; set; }

        /// <summary>
        /// Used as a variable name, never evaluated. RunCommand writes the serialized coordinates
        /// into the variable it names through SetVariableValue.
        /// </summary>
        [Required]
        [Editable(false)]
        [DisplayName("Output Coordinate JSON Variable")]
        [Description("Create a new variable or select a variable from the list.")]
        [SampleUsage("vUserVariable")]
        [Remarks("New variables/arguments may be instantiated by utilizing the Ctrl+K/Ctrl+J shortcuts.")]
        [CompatibleTypes(new Type[] { typeof(String) })]
        public string v_OutputUserVariableName { get; set; }

        /// <summary>
        /// Sets the command's identifying names, enabled flag and icon. It then calls
        /// InitializeDefaultWebProtocol, so that call runs once for every instance constructed,
        /// before RunCommand can be reached on it.
        /// </summary>
        public FaceDetectionCommand()
        {
            CommandName = "FaceDetectionCommand";
            SelectionName = "Face Detection";
            CommandEnabled = true;
            CommandIcon = Resources.command_lighthouse_functions;

            CommonMethods.InitializeDefaultWebProtocol();
        }

        /// <summary>
        /// The cast throws InvalidCastException if sender is not an engine instance. The file path
        /// is evaluated and awaited before the directory path. If DetectFaces returns null, the ?.
        /// yields null and Json.NET serializes that as the text "null", so the variable is
        /// overwritten with "null" rather than left unchanged.
        /// </summary>
        public async override Task RunCommand(object sender)
        {
            //unpack command/engine infos
            var engine = (IAutomationEngineInstance)sender;

            //engine logic
            var vFilePath = (string) await v_FilePath.EvaluateCode(engine);
            var vDirectoryPath = (string) await v_DirectoryPath.EvaluateCode(engine);

            //convert to json            
            await JsonConvert.SerializeObject(RenlaTo.Platform.SDK.HelperMethods.Lighthouse.Functions.ImageAndObjectRecognitionMethods.DetectFaces(engine.EngineContext.ServerSessionContext.GetUserInfoFromSessionContext(engine), vFilePath, vDirectoryPath)?.Coordinates)
                .SetVariableValue(engine, v_OutputUserVariableName);
        }

        /// <summary>
        /// Adds the server link control to RenderedControls first, then creates the two input
        /// groups and the output group. Each group is bound by nameof, so renaming a property keeps
        /// the binding in step.
        /// </summary>
        public override void Render(IfrmCommandEditor editor, ICommandControls commandControls)
        {
            RenderedControls.Add(Library.ServerUIControls.CreateServerLinkControl(commandControls.DefaultLabelTextColor, Library.ServerUIControls.ServerObject.Functions));
            commandControls.CreateDefaultInputGroupFor(nameof(v_FilePath), this, editor);
            commandControls.CreateDefaultInputGroupFor(nameof(v_DirectoryPath), this, editor);
            commandControls.CreateDefaultOutputGroupFor(nameof(v_OutputUserVariableName), this, editor);
        }

        /// <summary>
        /// Shows the unevaluated expressions, not runtime values. For example, v_FilePath vImg,
        /// v_DirectoryPath @"C:\temp" and output vFaces give the base text + " [File Path 'vImg' -
        /// Directory Path '@"C:\temp"' - Store Coordinate JSON in 'vFaces']".
        /// </summary>
        public override string GetDisplayValue()
        {
            return base.GetDisplayValue() +
                   $" [File Path '{v_FilePath}' - Directory Path '{v_DirectoryPath}' - Store Coordinate JSON in '{v_OutputUserVariableName}']";
        }
    }
}
