/*
 * Renews a held distributed lock on the server by its transaction key and replaces the caller's
 * status variable with the renewed status. RunCommand evaluates the status and validates the key.
 * It then builds user info with the status's app id, calls the server, and stores the mapped
 * result.
 */
using RenlaTo.Commands.Platform.Library;
using RenlaTo.Commands.Platform.Library.HelperMethods;
using RenlaTo.Commands.Platform.Properties;
using RenlaTo.Core.Attributes.PropertyAttributes;
using RenlaTo.Core.Command;
using RenlaTo.Core.Enums;
using RenlaTo.Core.Interfaces;
using RenlaTo.Core.Model.ApplicationModel;
using RenlaTo.Core.Utilities.CommonUtilities;
using RenlaTo.Platform.SDK.HelperMethods.Server;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace RenlaTo.Commands.Platform.Server.DistributedLock
{
    [Serializable]
    [Category("Platform Commands\\Server\\Distributed Lock")]
    [Description("This command renews an acquired distributed lock from RenlaTo Server.")]
    public class RenewDistributedLockCommand : ScriptCommand
    {
        /// <summary>
        /// This is read for the transaction key and app id, then overwritten with the status
        /// returned by the renewal.
        /// </summary>
        [Required]
        [DisplayName("Distributed Lock Status")]
        [Description("Enter a Distributed Lock Status variable.")]
        [SampleUsage("vLockStatus")]
        [Editor("VariableHelper", typeof(UIHelperType))]
        [CompatibleTypes(new Type[] { typeof(OBDistributedLockStatus) })]
        public string v_LockStatus { get; set; }

        public RenewDistributedLockCommand()
        {
            CommandName = "RenewDistributedLockCommand";
            SelectionName = "Renew Distributed Lock";
			CommandEnabled = true;
			CommandIcon = Resources.command_server_distributed_lock;

            CommonMethods.InitializeDefaultWebProtocol();
        }

        public async override Task RunCommand(object sender)
        {
            var engine = (IAutomationEngineInstance)sender;

            // A value that is not an OBDistributedLockStatus makes this cast throw an
            // InvalidCastException.
            var lockStatus = (OBDistributedLockStatus)(await VariableMethods.EvaluateCode(v_LockStatus, engine)); //try to convert status argument into valid object

            var transactionKey = lockStatus.LockTransactionKey;
            // A null key or Guid.Empty stops the command before the server is contacted.
            if (transactionKey == null || transactionKey == Guid.Empty)
                throw new NullReferenceException($"Transaction key {transactionKey} is invalid or not found");

            var userInfo = engine.EngineContext.ServerSessionContext.GetUserInfoFromSessionContext(engine);
            // The app id comes from the status's AppDefinitionId rather than the session's global
            // app ids. A null id gives a null AppId.
            userInfo.AppId = lockStatus.AppDefinitionId?.ToString();
            var status = DistributedLockMethods.RenewDistributedLock(userInfo, transactionKey.ToString()); //renew lock

            //save result into variable
            var obLockStatus = status.MapToOBDistributedLockStatus();
            // The renewed status replaces the old one in the same variable, so later commands
            // reading this variable get the mapped result of the renewal.
            await VariableMethods.SetVariableValue(obLockStatus, engine, v_LockStatus);
        }

        public override void Render(IfrmCommandEditor editor, ICommandControls commandControls)
        {
            RenderedControls.Add(ServerUIControls.CreateServerLinkControl(commandControls.DefaultLabelTextColor, ServerUIControls.ServerObject.Distributed_Lock));
            commandControls.CreateDefaultInputGroupFor(nameof(v_LockStatus), this, editor);
		}

        public override string GetDisplayValue()
        {
            return base.GetDisplayValue() + $" [Distributed Lock Status '{v_LockStatus}']";
        }
    }
}
