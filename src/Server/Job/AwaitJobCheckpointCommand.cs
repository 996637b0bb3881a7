/*
 * Waits for a named checkpoint to be registered on the server, then stores selected checkpoint
 * fields in a dictionary variable. RunCommand evaluates the name and timeout, builds the user
 * context from session variables, and starts a CheckpointPolling instance. It loops until that
 * instance reports the checkpoint, the deadline passes, or the engine requests cancellation. It
 * then stops polling and fetches the checkpoint by the id the poller captured. Render and
 * GetDisplayValue expose the same three properties in the editor.
 */
using RenlaTo.Core.Attributes.PropertyAttributes;
using RenlaTo.Core.Command;
using RenlaTo.Core.Enums;
using RenlaTo.Core.Infrastructure;
using RenlaTo.Core.Interfaces;
using RenlaTo.Core.Model;
using RenlaTo.Commands.Platform.Properties;
using RenlaTo.Core.UI.Controls;
using RenlaTo.Core.Utilities.CommonUtilities;
using RenlaTo.Commands.Platform.Library;
using RenlaTo.Commands.Platform.Library.HelperMethods;
using RenlaTo.Platform.SDK.HelperMethods.General;
using RenlaTo.Platform.SDK.HelperMethods.Server;
using RenlaTo.Platform.SDK.Model.General;
using RenlaTo.Platform.SDK.Model.General.Auth;
using RenlaTo.Platform.SDK.Model.Server.Jobs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace RenlaTo.Commands.Platform.Server.Job
{
    [Serializable]
    [Category("Platform Commands\\Server\\Job")]
    [Description("This command awaits for a checkpoint to be registered on the RenlaTo Server.")]
    public class AwaitJobCheckpointCommand : ScriptCommand
    {
        [Required]
        [DisplayName("Checkpoint Name")]
        [Description("Enter the name of the awaited Checkpoint.")]
        [SampleUsage("\"CheckpointName\" || vCheckpointName")]
        [Remarks("")]
        [Editor("VariableHelper", typeof(UIHelperType))]
        [CompatibleTypes(new Type[] { typeof(string) })]
        public string v_CheckpointName { get; set; }

        [Required]
        [DisplayName("Timeout (Seconds)")]
        [Description("Specify how many seconds to wait before throwing an exception.")]
        [SampleUsage("30 || vSeconds")]
        [Remarks("")]
        [Editor("VariableHelper", typeof(UIHelperType))]
        [CompatibleTypes(new Type[] { typeof(int) })]
        public string v_Timeout { get; set; }

        /// <summary>
        /// Names the variable that receives the checkpoint dictionary built at the end of
        /// RunCommand.
        /// </summary>
        [Required]
        [Editable(false)]
        [DisplayName("Output Checkpoint Dictionary Variable")]
        [Description("Create a new variable or select a variable from the list.")]
        [SampleUsage("vUserVariable")]
        [Remarks("New variables/arguments may be instantiated by utilizing the Ctrl+K/Ctrl+J shortcuts.")]
        [CompatibleTypes(new Type[] { typeof(Dictionary<string, object>) })]
        public string v_OutputUserVariableName { get; set; }

        public AwaitJobCheckpointCommand()
        {
            CommandName = "AwaitJobCheckpointCommand";
            SelectionName = "Await Job Checkpoint";
            CommandEnabled = true;
            CommandIcon = Resources.command_server_job;

            // Default timeout used when the user does not change it.
            v_Timeout = "30";

            CommonMethods.InitializeDefaultWebProtocol();
        }

        public async override Task RunCommand(object sender)
        {
            var engine = (IAutomationEngineInstance)sender;
            var vCheckpointName = (string)await v_CheckpointName.EvaluateCode(engine);
            // The evaluated value is cast straight to int, so a result of any other type throws
            // here.
            var vTimeout = (int)await v_Timeout.EvaluateCode(engine);
            // Absolute deadline for the wait loop; with the default "30", it is 30 seconds after
            // this line runs.
            DateTime timeout = DateTime.Now.AddSeconds(vTimeout);

            var user = engine.EngineContext.ServerSessionContext.GetUserInfoFromSessionContext(engine);
            string appIds = SessionVariableMethods<string>.GetSessionVariable(engine, SessionVariable.AppIds);
            // The user's AppId is filled from the session's app ids before the user object is
            // passed to the poller and the server lookup.
            user.AppId = UtilityMethods.GetGlobalAppIds(appIds);

            var tenantKey = user.TenantKey;
            // Falls back to the session's tenant key only when the user info has none.
            if (string.IsNullOrEmpty(tenantKey))
                user.TenantKey = SessionVariableMethods<string>.GetSessionVariable(engine, SessionVariable.TenantKey);

            var pollingService = new CheckpointPolling(vCheckpointName, user.ServerUrl, user.TenantKey);

            pollingService.StartCheckpointPolling();

            // Re-checks the poller's flag, the deadline and the engine's cancellation flag on
            // every pass, with no delay between checks.
            while (!pollingService.CheckpointReceived && timeout >= DateTime.Now)
            {
                // Leaving on cancellation still reaches the check below, so a cancelled wait
                // without a checkpoint also throws.
                if (engine.IsCancellationPending)
                    break;
            }

            // Polling is stopped on every exit from the loop, before the outcome is checked.
            pollingService.StopCheckpointPolling();

            if (!pollingService.CheckpointReceived)
                throw new Exception("Checkpoint was not received");

            // The full checkpoint is loaded using the id the poller recorded when it saw the
            // checkpoint.
            JobCheckpoint checkpoint = JobMethods.GetJobCheckpointById(user, pollingService.CheckpointId, 0);

            // If no checkpoint comes back, the command ends without setting the output variable,
            // which keeps its previous value.
            if (checkpoint == null)
                return;

            // Reads every public instance property by reflection and keeps only the seven listed
            // names, such as Id, Name, the iterator fields and JobId. The resulting dictionary,
            // keyed by property name, is written to the output variable.
            await checkpoint.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).ToDictionary(prop => prop.Name, prop => prop.GetValue(checkpoint, null)).Where(kvp => (kvp.Key == "Id" || kvp.Key == "Name" || kvp.Key == "Iterator" || kvp.Key == "IteratorValue" || kvp.Key == "IteratorPosition" || kvp.Key == "IteratorCount" || kvp.Key == "JobId")).ToDictionary(i => i.Key, i => i.Value)
                .SetVariableValue(engine, v_OutputUserVariableName);
        }

        public override void Render(IfrmCommandEditor editor, ICommandControls commandControls)
        {
            // The server link control is added first, so it appears above the three input and
            // output groups.
            RenderedControls.Add(ServerUIControls.CreateServerLinkControl(commandControls.DefaultLabelTextColor, ServerUIControls.ServerObject.Checkpoint));
            commandControls.CreateDefaultInputGroupFor("v_CheckpointName", this, editor);
            commandControls.CreateDefaultInputGroupFor("v_Timeout", this, editor);
            commandControls.CreateDefaultOutputGroupFor("v_OutputUserVariableName", this, editor);
        }

        public override string GetDisplayValue()
        {
            // Appends the raw, unevaluated name and output variable text to the base display
            // value.
            return base.GetDisplayValue() + $" [Checkpoint '{v_CheckpointName}' - Store Checkpoint Dictionary in '{v_OutputUserVariableName}']";
        }
    }
}
