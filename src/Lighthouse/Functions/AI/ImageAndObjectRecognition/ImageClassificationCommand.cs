/*
 * Classifies an image against a set of caller-supplied labels through the Lighthouse helper and
 * stores the result as JSON in a user variable. RunCommand evaluates the file path, evaluates the
 * labels as a list and flattens them into one comma-separated string. It then calls
 * ClassifyObjectsInImage with the session's user info and serializes the returned Result into the
 * output variable. Render and GetDisplayValue expose the properties to the editor.
 */
using Newtonsoft.Json;
using RenlaTo.Commands.Platform.Properties;
using RenlaTo.Core.Attributes.PropertyAttributes;
using RenlaTo.Core.Command;
using RenlaTo.Core.Enums;
using RenlaTo.Core.Interfaces;
using RenlaTo.Core.Utilities.CommonUtilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace RenlaTo.Commands.Platform.Lighthouse.Functions.AI.ImageAndObjectRecognition
{
    [Serializable]
    [Category("Platform Commands\\Lighthouse\\Functions\\AI\\Image And Object Recognition")]
    [Description("This command classifies objects in an image or photo in RenlaTo Lighthouse.")]

    public class ImageClassificationCommand : ScriptCommand
    {
        /// <summary>
        /// Expression evaluated by EvaluateCode and cast to string at run time. A non-string value
        /// throws InvalidCastException.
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
        /// CompatibleTypes accepts either a single string or a List&lt;string&gt;. Both forms reach
        /// RunCommand through EvaluateListCode&lt;string&gt;.
        /// </summary>
        [Required]
        [DisplayName("Labels")]
        [Description("Enter the labels of the categories you would like to classify the image with.")]
        [SampleUsage("\"animals\" || new List<string>() { \"animals\", \"plants\", \"people\" } || vLabels")]
        [Remarks("")]
        [Editor("VariableHelper", typeof(UIHelperType))]
        [CompatibleTypes(new Type[] { typeof(string), typeof(List<string>) })]
        public string v_Labels { get; set; }

        /// <summary>
        /// Not evaluated. It names the variable that receives the serialized Result.
        /// </summary>
        [Required]
        [Editable(false)]
        [DisplayName("Output Result JSON Variable")]
        [Description("Create a new variable or select a variable from the list.")]
        [SampleUsage("vUserVariable")]
        [Remarks("New variables/arguments may be instantiated by utilizing the Ctrl+K/Ctrl+J shortcuts.")]
        [CompatibleTypes(new Type[] { typeof(String) })]
        public string v_OutputUserVariableName { get; set; }

        /// <summary>
        /// Assigns identity and icon, then calls InitializeDefaultWebProtocol on each construction,
        /// before RunCommand can run.
        /// </summary>
        public ImageClassificationCommand()
        {
            CommandName = "ImageClassificationCommand";
            SelectionName = "Image Classification";
            CommandEnabled = true;
            CommandIcon = Resources.command_lighthouse_functions;

            CommonMethods.InitializeDefaultWebProtocol();
        }

        /// <summary>
        /// The labels string is passed before the file path to ClassifyObjectsInImage, so the two
        /// string arguments must stay in that order. If the call returns null, ?.Result is null and
        /// Json.NET writes the text "null" into the variable.
        /// </summary>
        public async override Task RunCommand(object sender)
        {
            //unpack command/engine infos
            var engine = (IAutomationEngineInstance)sender;

            //engine logic
            var vFilePath = (string)await v_FilePath.EvaluateCode(engine);
            // Produces the labels as a sequence of strings that string.Join can consume.
            var vLabels = await v_Labels.EvaluateListCode<string>(engine);
            // Joins the labels with commas, then removes one space after each comma in a single
            // pass. For example, {"animals", " plants", "people"} joins to "animals,
            // plants,people" and becomes "animals,plants,people". A comma inside a label, as in
            // "cats, dogs", becomes "cats,dogs" and reads like two labels. Two spaces after a
            // comma leave one.
            var formattedLabels = string.Join(",", vLabels).Replace(", ", ",");

            //convert to json            
            await JsonConvert.SerializeObject(RenlaTo.Platform.SDK.HelperMethods.Lighthouse.Functions.ImageAndObjectRecognitionMethods.ClassifyObjectsInImage(engine.EngineContext.ServerSessionContext.GetUserInfoFromSessionContext(engine), formattedLabels, vFilePath)?.Result)
                .SetVariableValue(engine, v_OutputUserVariableName);
        }

        /// <summary>
        /// Adds the server link control to RenderedControls, then creates input groups for file
        /// path and labels and the output group. Each is bound with nameof.
        /// </summary>
        public override void Render(IfrmCommandEditor editor, ICommandControls commandControls)
        {
            RenderedControls.Add(Library.ServerUIControls.CreateServerLinkControl(commandControls.DefaultLabelTextColor, Library.ServerUIControls.ServerObject.Functions));
            commandControls.CreateDefaultInputGroupFor(nameof(v_FilePath), this, editor);
            commandControls.CreateDefaultInputGroupFor(nameof(v_Labels), this, editor);
            commandControls.CreateDefaultOutputGroupFor(nameof(v_OutputUserVariableName), this, editor);
        }

        /// <summary>
        /// Summarizes only the file path and output variable expressions. The labels do not appear
        /// in the display text.
        /// </summary>
        public override string GetDisplayValue()
        {
            return base.GetDisplayValue() +
                   $" [File Path '{v_FilePath}' - Store Result JSON in '{v_OutputUserVariableName}']";
        }
    }
}
