/*
 * Asks the Lighthouse helper to describe an image file and stores the description in a user
 * variable. RunCommand evaluates the file path expression against the running engine and passes
 * it, with the session's user info, to DescribeImage. The returned value goes straight into the
 * variable named by v_OutputUserVariableName. Render builds the two editor controls, and
 * GetDisplayValue echoes the raw property text.
 */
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
    [Description("This command describes an image or photo in RenlaTo Lighthouse.")]

    public class ImageDescriptionCommand : ScriptCommand
    {
        /// <summary>
        /// Evaluated at run time by EvaluateCode and cast to string. A non-string result throws
        /// InvalidCastException.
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
        /// A variable name, not an expression. It receives whatever DescribeImage returns.
        /// </summary>
        [Required]
        [Editable(false)]
        [DisplayName("Output Description Variable")]
        [Description("Create a new variable or select a variable from the list.")]
        [SampleUsage("vUserVariable")]
        [Remarks("New variables/arguments may be instantiated by utilizing the Ctrl+K/Ctrl+J shortcuts.")]
        [CompatibleTypes(new Type[] { typeof(String) })]
        public string v_OutputUserVariableName { get; set; }

        /// <summary>
        /// Sets name, label, enabled flag and icon, and calls InitializeDefaultWebProtocol each
        /// time an instance is created.
        /// </summary>
        public ImageDescriptionCommand()
        {
            CommandName = "ImageDescriptionCommand";
            SelectionName = "Image Description";
            CommandEnabled = true;
            CommandIcon = Resources.command_lighthouse_functions;

            CommonMethods.InitializeDefaultWebProtocol();
        }

        /// <summary>
        /// Casting sender throws InvalidCastException when it is not an engine instance.
        /// </summary>
        public async override Task RunCommand(object sender)
        {
            //unpack command/engine infos
            var engine = (IAutomationEngineInstance)sender;

            //engine logic
            var vFilePath = (string)await v_FilePath.EvaluateCode(engine);

            // Unlike the detection and classification commands, this one neither serializes the
            // result to JSON nor uses a null-conditional. The helper's return value itself is what
            // SetVariableValue stores.
            await RenlaTo.Platform.SDK.HelperMethods.Lighthouse.Functions.ImageAndObjectRecognitionMethods.DescribeImage(engine.EngineContext.ServerSessionContext.GetUserInfoFromSessionContext(engine), vFilePath)
                .SetVariableValue(engine, v_OutputUserVariableName);
        }

        /// <summary>
        /// Adds the server link control to RenderedControls, then creates one input group and one
        /// output group, bound by nameof.
        /// </summary>
        public override void Render(IfrmCommandEditor editor, ICommandControls commandControls)
        {
            RenderedControls.Add(Library.ServerUIControls.CreateServerLinkControl(commandControls.DefaultLabelTextColor, Library.ServerUIControls.ServerObject.Functions));
            commandControls.CreateDefaultInputGroupFor(nameof(v_FilePath), this, editor);
            commandControls.CreateDefaultOutputGroupFor(nameof(v_OutputUserVariableName), this, editor);
        }

        /// <summary>
        /// Uses the raw expressions. For example, file vImg and variable vDesc give the base text +
        /// " [File Path 'vImg' - Store Description in 'vDesc']".
        /// </summary>
        public override string GetDisplayValue()
        {
            return base.GetDisplayValue() +
                   $" [File Path '{v_FilePath}' - Store Description in '{v_OutputUserVariableName}']";
        }
    }
}
