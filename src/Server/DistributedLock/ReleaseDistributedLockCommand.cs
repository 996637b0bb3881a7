/*
 * Releases a distributed lock on the server using the transaction key held in a status variable,
 * then overwrites that same variable with the status the server returns. RunCommand evaluates the
 * status and validates its key. It then builds server user info from the session, using the app id
 * stored in the status, and maps the server's reply back to OBDistributedLockStatus, the type the
 * acquire command writes.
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
    [Description("This command releases an acquired distributed lock from RenlaTo Server.")]
    public class ReleaseDistributedLockCommand : ScriptCommand
    {
        /// <summary>
        /// This property is both input and output. RunCommand reads the transaction key and app id
        /// from it and writes the post-release status back into it.
        /// </summary>
        [Required]
        [DisplayName("Distributed Lock Status")]
        [Description("Enter a Distributed Lock Status variable.")]
        [SampleUsage("vLockStatus")]
        [Editor("VariableHelper", typeof(UIHelperType))]
        [CompatibleTypes(new Type[] { typeof(OBDistributedLockStatus) })]
        public string v_LockStatus { get; set; }

        public ReleaseDistributedLockCommand()
        {
            CommandName = "ReleaseDistributedLockCommand";
            SelectionName = "Release Distributed Lock";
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
            // Both a null key and Guid.Empty are rejected before any server call. For null, the
            // message shows an empty key.
            if (transactionKey == null || transactionKey == Guid.Empty)
                throw new NullReferenceException($"Transaction key {transactionKey} is invalid or not found");

            var userInfo = engine.EngineContext.ServerSessionContext.GetUserInfoFromSessionContext(engine);
            // The app id comes from the status, not from the session's global app ids, and is null
            // when the status has none.
            userInfo.AppId = lockStatus.AppDefinitionId?.ToString();
            var status = DistributedLockMethods.ReleaseDistributedLock(userInfo, transactionKey.ToString()); //release lock

            //save result into variable
            var obLockStatus = status.MapToOBDistributedLockStatus();
            // Writing to the input variable replaces the held status, so later commands reading it
            // see the state after the release.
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
