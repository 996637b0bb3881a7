/*
 * Sends text to a server-side emotion-analysis helper and stores the returned label and score in
 * two script variables. When the command runs, it evaluates the text expression through the
 * engine. It reads the user info from the engine's server session context and passes both to
 * NaturalLanguageMethods.AnalyzeEmotion. Render builds the editor with a server link control, one
 * input group and two output groups. GetDisplayValue summarizes the configured text expression.
 * The three v_ properties carry the configuration from the editor into RunCommand.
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
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace RenlaTo.Commands.Platform.Lighthouse.Functions.AI.NaturalLanguage
{
    [Serializable]
    [Category("Platform Commands\\Lighthouse\\Functions\\AI\\Natural Language")]
    [Description("This command retrieves an emotion analysis of the given text in RenlaTo Lighthouse.")]
    public class EmotionAnalysisCommand : ScriptCommand
    {

        /// <summary>
        /// Holds expression text, not the text itself; RunCommand evaluates it through the engine,
        /// so a value such as vText resolves to that variable's content only when the command runs.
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
        /// Holds the name of the variable that receives the returned label, not the label value.
        /// </summary>
        [Required]
        [Editable(false)]
        [DisplayName("Output Label Variable")]
        [Description("Create a new variable or select a variable from the list.")]
        [SampleUsage("vUserVariable")]
        [Remarks("New variables/arguments may be instantiated by utilizing the Ctrl+K/Ctrl+J shortcuts.")]
        [CompatibleTypes(new Type[] { typeof(string) })]
        public string v_OutputUserVariableName { get; set; }

        /// <summary>
        /// Names the variable that receives the score; unlike the label output, it is declared
        /// compatible with double.
        /// </summary>
        [Required]
        [Editable(false)]
        [DisplayName("Output Score Variable")]
        [Description("Create a new variable or select a variable from the list.")]
        [SampleUsage("vUserVariable")]
        [Remarks("New variables/arguments may be instantiated by utilizing the Ctrl+K/Ctrl+J shortcuts.")]
        [CompatibleTypes(new Type[] { typeof(double) })]
        public string v_OutputUserVariableName1 { get; set; }

        public EmotionAnalysisCommand()
        {

            CommandName = "EmotionAnalysisCommand";
            SelectionName = "Emotion Analysis";
            CommandEnabled = false;
            CommandIcon = Resources.command_lighthouse_functions;

            // Runs every time an instance is constructed, so it has already run before any
            // RunCommand call on that instance.
            CommonMethods.InitializeDefaultWebProtocol();
        }

        public async override Task RunCommand(object sender)
        {
            var engine = (IAutomationEngineInstance)sender;


            // The explicit cast throws InvalidCastException if the expression evaluates to
            // something other than a string; a null result passes through as null.
            var vText = (string)await v_Text.EvaluateCode(engine);

            // Called without await, so RunCommand waits for the response inline before storing
            // anything.
            var response = NaturalLanguageMethods.AnalyzeEmotion(engine.EngineContext.ServerSessionContext.GetUserInfoFromSessionContext(engine), vText);
            // The null-conditional reads mean a null response yields null for both label and score
            // instead of throwing here.
            var label = response?.Label;
            var score = response?.Score;
            // The label is written before the score, each to its own variable name.
            await label.SetVariableValue(engine, v_OutputUserVariableName);
            await score.SetVariableValue(engine, v_OutputUserVariableName1);
        }

        public override void Render(IfrmCommandEditor editor, ICommandControls commandControls)
        {

            // The server link control goes into RenderedControls first; the input group and then
            // the two output groups are created after it, in that order.
            RenderedControls.Add(ServerUIControls.CreateServerLinkControl(commandControls.DefaultLabelTextColor, ServerUIControls.ServerObject.Functions));
            commandControls.CreateDefaultInputGroupFor("v_Text", this, editor);
            commandControls.CreateDefaultOutputGroupFor("v_OutputUserVariableName", this, editor);
            commandControls.CreateDefaultOutputGroupFor("v_OutputUserVariableName1", this, editor);
        }

        public override string GetDisplayValue()
        {
            // Shows v_Text as entered, unevaluated: with v_Text set to vText the suffix reads "
            // [Text 'vText']", and neither output variable is shown.
            return base.GetDisplayValue() + $" [Text '{v_Text}']";
        }
    }
}
