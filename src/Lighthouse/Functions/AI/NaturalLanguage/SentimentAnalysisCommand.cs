/*
 * Sends text to a server-side sentiment-analysis helper and stores the whole result, serialized to
 * JSON, in one script variable. RunCommand evaluates the text expression and passes it, with the
 * session's user info, to NaturalLanguageMethods.AnalyzeSentiments. It then writes Json.NET's
 * serialization of the response's Result. Render adds a server link control, the input group and
 * the output group. GetDisplayValue echoes the raw text expression and the target variable name.
 */
using Newtonsoft.Json;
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
    [Description("This command retrieves a sentiment analysis of the given text in RenlaTo Lighthouse.")]
    public class SentimentAnalysisCommand : ScriptCommand
    {

        /// <summary>
        /// Expression text, which the engine evaluates only when the command runs.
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
        /// Name of the variable that receives a JSON string, not the result object itself.
        /// </summary>
        [Required]
        [Editable(false)]
        [DisplayName("Output Result JSON Variable")]
        [Description("Create a new variable or select a variable from the list.")]
        [SampleUsage("vUserVariable")]
        [Remarks("New variables/arguments may be instantiated by utilizing the Ctrl+K/Ctrl+J shortcuts.")]
        [CompatibleTypes(new Type[] { typeof(string) })]
        public string v_OutputUserVariableName { get; set; }

        public SentimentAnalysisCommand()
        {

            CommandName = "SentimentAnalysisCommand";
            SelectionName = "Sentiment Analysis";
            // Set to true here, while the emotion, geo-coordinate, QR code and MICR commands set
            // it to false.
            CommandEnabled = true;
            CommandIcon = Resources.command_lighthouse_functions;

            CommonMethods.InitializeDefaultWebProtocol();
        }

        public async override Task RunCommand(object sender)
        {
            var engine = (IAutomationEngineInstance)sender;


            // A non-string evaluation result makes this cast throw before any server call is made.
            var vText = (string)await v_Text.EvaluateCode(engine);

            // Called without await; the response is then read through ?. so a null response does
            // not throw here.
            var response = NaturalLanguageMethods.AnalyzeSentiments(engine.EngineContext.ServerSessionContext.GetUserInfoFromSessionContext(engine), vText);
            var result = response?.Result;
            // Json.NET serializes a null Result as the text null, so a missing response still
            // stores a string rather than leaving the variable unset.
            await JsonConvert.SerializeObject(result).SetVariableValue(engine, v_OutputUserVariableName);
        }

        public override void Render(IfrmCommandEditor editor, ICommandControls commandControls)
        {

            RenderedControls.Add(ServerUIControls.CreateServerLinkControl(commandControls.DefaultLabelTextColor, ServerUIControls.ServerObject.Functions));
            commandControls.CreateDefaultInputGroupFor("v_Text", this, editor);
            commandControls.CreateDefaultOutputGroupFor("v_OutputUserVariableName", this, editor);
        }

        public override string GetDisplayValue()
        {
            // Example: with v_Text "Hi" and v_OutputUserVariableName vOut the suffix reads " [Text
            // '"Hi"' - Store Result JSON in 'vOut']".
            return base.GetDisplayValue() + $" [Text '{v_Text}' - Store Result JSON in '{v_OutputUserVariableName}']";
        }
    }
}
