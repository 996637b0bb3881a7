/*
 * Sends a long text to the Lighthouse summarization helper and stores the summary in a user
 * variable. RunCommand evaluates the text expression against the running engine and passes it,
 * with the session's user info, to SummarizeText. The returned value is written unchanged into the
 * variable named by v_OutputUserVariableName. Render builds the editor controls, and
 * GetDisplayValue echoes the raw property text.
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
using System.Windows.Forms;
using System.Threading.Tasks;

namespace RenlaTo.Commands.Platform.Lighthouse.Functions.AI.NaturalLanguage
{
    [Serializable]
    [Category("Platform Commands\\Lighthouse\\Functions\\AI\\Natural Language")]
    [Description("This command retrieves a summarized version of the given text in RenlaTo Lighthouse.")]

    public class TextSummarizerCommand : ScriptCommand
    {
        /// <summary>
        /// Evaluated at run time with EvaluateCode and cast to string. A non-string result throws
        /// InvalidCastException.
        /// </summary>
        [Required]
        [DisplayName("Long Text")]
        [Description("Enter the long text.")]
        [SampleUsage("\"Long text content\" || vLongText")]
        [Remarks("")]
        [Editor("VariableHelper", typeof(UIHelperType))]
        [CompatibleTypes(new Type[] { typeof(string) })]
        public string v_LongText { get; set; }

        /// <summary>
        /// Used only as a variable name. It receives the summarizer's return value.
        /// </summary>
        [Required]
        [Editable(false)]
        [DisplayName("Output Summarized Text Variable")]
        [Description("Create a new variable or select a variable from the list.")]
        [SampleUsage("vUserVariable")]
        [Remarks("New variables/arguments may be instantiated by utilizing the Ctrl+K/Ctrl+J shortcuts.")]
        [CompatibleTypes(new Type[] { typeof(String) })]
        public string v_OutputUserVariableName { get; set; }

        /// <summary>
        /// Sets name, label, enabled flag and icon, then calls InitializeDefaultWebProtocol on each
        /// new instance.
        /// </summary>
        public TextSummarizerCommand()
        {
            CommandName = "TextSummarizerCommand";
            SelectionName = "Text Summarizer";
            CommandEnabled = true;
            CommandIcon = Resources.command_lighthouse_functions;

            CommonMethods.InitializeDefaultWebProtocol();
        }

        /// <summary>
        /// Casting sender throws InvalidCastException for anything but an engine instance.
        /// </summary>
        public async override Task RunCommand(object sender)
        {
            //unpack command/engine infos
            var engine = (IAutomationEngineInstance)sender;

            //engine logic
            var vText = (string) await v_LongText.EvaluateCode(engine);

            // No JSON conversion or null-conditional is applied here. SetVariableValue is called
            // directly on what SummarizeText returns.
            await RenlaTo.Platform.SDK.HelperMethods.Lighthouse.Functions.NaturalLanguageMethods.SummarizeText(engine.EngineContext.ServerSessionContext.GetUserInfoFromSessionContext(engine), vText)
                .SetVariableValue(engine, v_OutputUserVariableName);
        }

        /// <summary>
        /// Adds the server link control to RenderedControls, then creates the text input group and
        /// the output group, bound by nameof.
        /// </summary>
        public override void Render(IfrmCommandEditor editor, ICommandControls commandControls)
        {
            RenderedControls.Add(Library.ServerUIControls.CreateServerLinkControl(commandControls.DefaultLabelTextColor, Library.ServerUIControls.ServerObject.Functions));
            commandControls.CreateDefaultInputGroupFor(nameof(v_LongText), this, editor);
            commandControls.CreateDefaultOutputGroupFor(nameof(v_OutputUserVariableName), this, editor);            
        }

        /// <summary>
        /// Echoes the raw expressions. For example, text vBody and variable vSummary give the base
        /// text + " [Long Text 'vBody' - Store Summarized Text in 'vSummary']".
        /// </summary>
        public override string GetDisplayValue()
        {
            return base.GetDisplayValue() +
                   $" [Long Text '{v_LongText}' - Store Summarized Text in '{v_OutputUserVariableName}']";
        }
    }
}
