/*
 * Classifies a piece of text against caller-supplied labels through the Lighthouse
 * natural-language helper and stores the result as JSON in a user variable. RunCommand evaluates
 * the text, evaluates the labels as a list and flattens them into one comma-separated string. It
 * then calls ClassifyText with the session's user info and serializes the returned Result into the
 * output variable. Render builds the editor controls, and GetDisplayValue echoes all three
 * properties.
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

namespace RenlaTo.Commands.Platform.Lighthouse.Functions.AI.NaturalLanguage
{
    [Serializable]
    [Category("Platform Commands\\Lighthouse\\Functions\\AI\\Natural Language")]
    [Description("This command classifies the given text in RenlaTo Lighthouse.")]

    public class TextClassificationCommand : ScriptCommand
    {
        /// <summary>
        /// An expression evaluated by EvaluateCode and cast to string at run time. A non-string
        /// value throws InvalidCastException.
        /// </summary>
        [Required]
        [DisplayName("Text")]
        [Description("Enter the text.")]
        [SampleUsage("\"Text content\" || vText")]
        [Remarks("")]
        [Editor("VariableHelper", typeof(UIHelperType))]
        [CompatibleTypes(new Type[] { typeof(string) })]
        public string v_Text { get; set; }

        /// <summary>
        /// CompatibleTypes allows one string or a List&lt;string&gt;. RunCommand reads either form
        /// with EvaluateListCode&lt;string&gt;.
        /// </summary>
        [Required]
        [DisplayName("Labels")]
        [Description("Enter the labels of the categories you would like to classify the text with.")]
        [SampleUsage("\"animals\" || new List<string>() { \"animals\", \"plants\", \"people\" } || vLabels")]
        [Remarks("")]
        [Editor("VariableHelper", typeof(UIHelperType))]
        [CompatibleTypes(new Type[] { typeof(string), typeof(List<string>) })]
        public string v_Labels { get; set; }

        /// <summary>
        /// Not evaluated. It names the variable that SetVariableValue fills with the serialized
        /// Result.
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
        /// Sets identity and icon, then calls InitializeDefaultWebProtocol on every construction,
        /// ahead of RunCommand.
        /// </summary>
        public TextClassificationCommand()
        {
            CommandName = "TextClassificationCommand";
            SelectionName = "Text Classification";
            CommandEnabled = true;
            CommandIcon = Resources.command_lighthouse_functions;

            CommonMethods.InitializeDefaultWebProtocol();
        }

        /// <summary>
        /// ClassifyText takes the text before the labels, the reverse of the image classification
        /// helper's order, so keep the arguments as they are. A null return makes ?.Result null,
        /// which Json.NET writes to the variable as the string "null".
        /// </summary>
        public async override Task RunCommand(object sender)
        {
            //unpack command/engine infos
            var engine = (IAutomationEngineInstance)sender;

            //engine logic
            var vText = (string)await v_Text.EvaluateCode(engine);
            // Gives the labels as a sequence of strings for string.Join.
            var vLabels = await v_Labels.EvaluateListCode<string>(engine);
            // Comma-joins the labels and drops one space after each comma in a single pass. For
            // example, {"spam", " urgent"} joins to "spam, urgent" and becomes "spam,urgent". A
            // label containing ", " loses that space and looks like two labels. A comma followed
            // by two spaces keeps one.
            var formattedLabels = string.Join(",", vLabels).Replace(", ", ",");
           

            //convert to json            
            await JsonConvert.SerializeObject(RenlaTo.Platform.SDK.HelperMethods.Lighthouse.Functions.NaturalLanguageMethods.ClassifyText(engine.EngineContext.ServerSessionContext.GetUserInfoFromSessionContext(engine), vText, formattedLabels)?.Result)
                .SetVariableValue(engine, v_OutputUserVariableName);
        }

        /// <summary>
        /// Adds the server link control to RenderedControls, then creates input groups for text and
        /// labels and the output group, each bound with nameof.
        /// </summary>
        public override void Render(IfrmCommandEditor editor, ICommandControls commandControls)
        {
            RenderedControls.Add(Library.ServerUIControls.CreateServerLinkControl(commandControls.DefaultLabelTextColor, Library.ServerUIControls.ServerObject.Functions));
            commandControls.CreateDefaultInputGroupFor(nameof(v_Text), this, editor);
            commandControls.CreateDefaultInputGroupFor(nameof(v_Labels), this, editor);
            commandControls.CreateDefaultOutputGroupFor(nameof(v_OutputUserVariableName), this, editor);
        }

        /// <summary>
        /// Shows raw expressions, labels included. For example, text vMail, labels vLabels and
        /// output vRes give the base text + " [Text 'vMail' - Labels 'vLabels' - Store Result JSON
        /// in 'vRes']".
        /// </summary>
        public override string GetDisplayValue()
        {
            return base.GetDisplayValue() +
                   $" [Text '{v_Text}' - Labels '{v_Labels}' - Store Result JSON in '{v_OutputUserVariableName}']";
        }
    }
}
