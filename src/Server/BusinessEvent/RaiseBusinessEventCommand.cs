/*
 * Looks up a named Business Event on the server for the current user and raises it with an entity
 * name, entity id, message and payload JSON. Each property holds an expression that is evaluated
 * against the running engine only when the command runs. When the entity name or payload is left
 * blank, the event's own EntityType or PayloadSchema is used instead. RunCommand sets the user's
 * AppId twice: first to the session's app ids for the lookup, then to the event's own app
 * definition for the raise.
 */
using RenlaTo.Commands.Platform.Library;
using RenlaTo.Commands.Platform.Properties;
using RenlaTo.Core.Attributes.PropertyAttributes;
using RenlaTo.Core.Command;
using RenlaTo.Core.Enums;
using RenlaTo.Core.Infrastructure;
using RenlaTo.Core.Interfaces;
using RenlaTo.Core.Utilities.CommonUtilities;
using RenlaTo.Platform.SDK.HelperMethods.Server;
using RenlaTo.Platform.SDK.Model.General.Auth;
using RenlaTo.Platform.SDK.Model.Server.IntegrationEvents;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using RenlaTo.Platform.SDK.HelperMethods.General;

namespace RenlaTo.Commands.Platform.Server.BusinessEvent
{
    [Serializable]
    [Category("Platform Commands\\Server\\Business Event")]
    [Description("This command raises a Business Event in RenlaTo Server.")]
    public class RaiseBusinessEventCommand : ScriptCommand
    {
        [Required]
        [DisplayName("Business Event Name")]
        [Description("Enter the name of the Business Event.")]
        [SampleUsage("\"Event Name\" || vBusinessEventName")]
        [Remarks("")]
        [Editor("VariableHelper", typeof(UIHelperType))]
        [CompatibleTypes(new Type[] { typeof(string) })]
        public string v_BusinessEventName { get; set; }

        [DisplayName("Entity Name")]
        [Description("Enter an Entity name for the Business Event.")]
        [SampleUsage("\"Entity Name\" || vEntityName")]
        [Remarks("If no value is entered, the Business Event's default Entity name will be used by default.")]
        [Editor("VariableHelper", typeof(UIHelperType))]
        [CompatibleTypes(new Type[] { typeof(string) })]
        public string v_EntityName { get; set; }

        [Required]
        [DisplayName("Entity Identifier")]
        [Description("Enter an Entity id for the Business Event.")]
        [SampleUsage("\"012345\" || vEntityId")]
        [Remarks("")]
        [Editor("VariableHelper", typeof(UIHelperType))]
        [CompatibleTypes(new Type[] { typeof(string) })]
        public string v_EntityId { get; set; }

        [DisplayName("Message")]
        [Description("Enter a message for the Business Event.")]
        [SampleUsage("\"Message\" || vMessage")]
        [Remarks("")]
        [Editor("VariableHelper", typeof(UIHelperType))]
        [CompatibleTypes(new Type[] { typeof(string) })]
        public string v_Message { get; set; }

        [DisplayName("Payload JSON")]
        [Description("Enter a payload JSON for the Business Event.")]
        [SampleUsage("\"{ \\\"key1\\\": \\\"value1\\\", \\\"key2\\\": \\\"value2\\\" }\" || vPayloadJson")]
        [Remarks("If no value is entered, the Business Event's default payload JSON will be used by default.")]
        [Editor("VariableHelper", typeof(UIHelperType))]
        [CompatibleTypes(new Type[] { typeof(string) })]
        public string v_PayloadJson { get; set; }

        public RaiseBusinessEventCommand()
        {
            CommandName = "RaiseBusinessEventCommand";
            SelectionName = "Raise Business Event";
            CommandEnabled = true;
            CommandIcon = Resources.command_server_business_event;

            CommonMethods.InitializeDefaultWebProtocol();
        }

        public async override Task RunCommand(object sender)
        {
            var engine = (IAutomationEngineInstance)sender;

            // The name, id and message are evaluated before the lookup, because the name is needed
            // to find the event.
            var vBusinessEventName = (string)await v_BusinessEventName.EvaluateCode(engine);
            var vEntityId = (string)await v_EntityId.EvaluateCode(engine);
            var vMessage = (string)await v_Message.EvaluateCode(engine);

            // The AppId set here from the session's app definition ids scopes the lookup by name
            // that follows.
            var userInfo = engine.EngineContext.ServerSessionContext.GetUserInfoFromSessionContext(engine);

            var appDefinitionIds = SessionVariableMethods<string>.GetSessionVariable(engine, SessionVariable.AppDefinitionIds);
            userInfo.AppId = UtilityMethods.GetGlobalAppIds(appDefinitionIds);

            var businessEvent = BusinessEventMethods.GetBusinessEventByName(userInfo, vBusinessEventName);

            // A missing event stops the command with a DataException that names the event, so
            // nothing is raised.
            if (businessEvent == null)
                throw new DataException("Business event with name '" + vBusinessEventName + "' not found");

            string vEntityName;
            // The test is on the raw expression text, not on its evaluated result. An empty field
            // gives the event's EntityType, but an expression that evaluates to an empty string
            // passes that empty string through.
            if (!string.IsNullOrEmpty(v_EntityName))
                vEntityName = (string)await v_EntityName.EvaluateCode(engine);
            else
                vEntityName = businessEvent.EntityType;

            string vPayloadJson;
            // Same rule as the entity name: a blank field uses the event's PayloadSchema, and any
            // entered expression is used as evaluated, without a JSON check here.
            if (!string.IsNullOrEmpty(v_PayloadJson))
                vPayloadJson = (string)await v_PayloadJson.EvaluateCode(engine);
            else
                vPayloadJson = businessEvent.PayloadSchema;

            // This must come after the lookup, because it replaces the session-derived AppId with
            // the event's own app definition id. If AppDefinitionId is null, AppId becomes null.
            userInfo.AppId = businessEvent.AppDefinitionId?.ToString();
            await BusinessEventMethods.RaiseBusinessEvent(userInfo, vEntityName, vEntityId, vMessage, vPayloadJson, businessEvent);
        }

        public override void Render(IfrmCommandEditor editor, ICommandControls commandControls)
        {
            // The server link control is added before the input groups, and the inputs appear in
            // the order of these calls.
            RenderedControls.Add(ServerUIControls.CreateServerLinkControl(commandControls.DefaultLabelTextColor, ServerUIControls.ServerObject.Business_Event));
            commandControls.CreateDefaultInputGroupFor(nameof(v_BusinessEventName), this, editor);
            commandControls.CreateDefaultInputGroupFor(nameof(v_EntityName), this, editor);
            commandControls.CreateDefaultInputGroupFor(nameof(v_EntityId), this, editor);
            commandControls.CreateDefaultInputGroupFor(nameof(v_Message), this, editor);
            commandControls.CreateDefaultInputGroupFor(nameof(v_PayloadJson), this, editor);
        }

        public override string GetDisplayValue()
        {
            // Shows the unevaluated expression text. For example, v_BusinessEventName = vEventName
            // appends " [Business Event 'vEventName']" to the base text.
            return base.GetDisplayValue() + $" [Business Event '{v_BusinessEventName}']";
        }
    }
}
