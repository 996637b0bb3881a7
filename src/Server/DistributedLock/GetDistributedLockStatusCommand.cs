/*
 * Acquires a named distributed lock on the server, or fetches the latest status of an existing
 * lock, and stores the result as an OBDistributedLockStatus in an output variable. The
 * v_GetLockStatusBy string picks the path in RunCommand. The acquire path reads a lock name. The
 * status path reads the lock id and app id from an existing status variable. Both paths first
 * build server user info from the engine session. In the editor, Render wires the action dropdown
 * to a handler that swaps the name and status fields, and Shown runs that handler once so the
 * layout matches the saved action.
 */
using RenlaTo.Commands.Platform.Library.HelperMethods;
using RenlaTo.Commands.Platform.Properties;
using RenlaTo.Core.Attributes.PropertyAttributes;
using RenlaTo.Core.Command;
using RenlaTo.Core.Enums;
using RenlaTo.Core.Infrastructure;
using RenlaTo.Core.Interfaces;
using RenlaTo.Core.Model.ApplicationModel;
using RenlaTo.Core.Utilities.CommonUtilities;
using RenlaTo.Platform.SDK.HelperMethods.General;
using RenlaTo.Platform.SDK.HelperMethods.Server;
using RenlaTo.Platform.SDK.Model.Server.DistributedLocks;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace RenlaTo.Commands.Platform.Server.DistributedLock
{
    [Serializable]
    [Category("Platform Commands\\Server\\Distributed Lock")]
    [Description("This command acquires a Distributed Lock and/or retrieves the latest Distributed Lock Status from RenlaTo Server.")]
    public class GetDistributedLockStatusCommand : ScriptCommand
    {
        /// <summary>
        /// These exact strings are compared in RunCommand, GetDisplayValue and the dropdown
        /// handler. A value matching neither option runs the status path and triggers no swap in
        /// the editor.
        /// </summary>
        [Required]
        [DisplayName("Action")]
        [SelectionOption("Acquire Distributed Lock")]
        [SelectionOption("Get Latest Status")]
        [Description("Specify whether to acquire a distributed lock or get the latest distributed lock status.")]
        [SampleUsage("")]
        [Remarks("")]
        public string v_GetLockStatusBy { get; set; }       

        [Required]
        [DisplayName("Distributed Lock Name")]
        [Description("Enter the name of the Distributed Lock.")]
        [SampleUsage("\"Name\" || vLockName")]
        [Editor("VariableHelper", typeof(UIHelperType))]
        [CompatibleTypes(new Type[] { typeof(string) })]
        public string v_LockName { get; set; }

        /// <summary>
        /// Only the Get Latest Status path reads this, taking the lock id and app definition id
        /// from it.
        /// </summary>
        [Required]
        [DisplayName("Distributed Lock Status")]
        [Description("Enter a Distributed Lock Status variable.")]
        [SampleUsage("vLockStatus")]
        [Remarks("")]
        [Editor("VariableHelper", typeof(UIHelperType))]
        [CompatibleTypes(new Type[] { typeof(OBDistributedLockStatus) })]
        public string v_LockStatus { get; set; }

        /// <summary>
        /// Receives the mapped status on success, or null when acquiring returns no status.
        /// </summary>
        [Required]
        [Editable(false)]
        [DisplayName("Output Lock Status Variable")]
        [Description("Create a new variable or select a variable from the list.")]
        [SampleUsage("vUserVariable")]
        [Remarks("New variables/arguments may be instantiated by utilizing the Ctrl+K/Ctrl+J shortcuts.")]
        [CompatibleTypes(new Type[] { typeof(OBDistributedLockStatus) })]
        public string v_OutputUserVariableName { get; set; }

        public GetDistributedLockStatusCommand()
        {
            CommandName = "GetDistributedLockStatusCommand";
            SelectionName = "Get Distributed Lock Status";
			CommandEnabled = true;
			CommandIcon = Resources.command_server_distributed_lock;

            // Acquire is the default, so a new command runs the acquire path unless the user
            // changes the action.
            v_GetLockStatusBy = "Acquire Distributed Lock";

            CommonMethods.InitializeDefaultWebProtocol();
        }

        public async override Task RunCommand(object sender)
        {
            var engine = (IAutomationEngineInstance)sender;

            // This user info is the identity for the server calls below. Its AppId is set here
            // from the session's global app ids and replaced on the status path.
            var userInfo = engine.EngineContext.ServerSessionContext.GetUserInfoFromSessionContext(engine);
            var sessionAppId = SessionVariableMethods<string>.GetSessionVariable(engine, SessionVariable.GlobalAppIds);
            userInfo.AppId = UtilityMethods.GetGlobalAppIds(sessionAppId);

            // This is evaluated for either action, though only the Get Latest Status branch reads
            // it.
            var lockStatus = (OBDistributedLockStatus)(await VariableMethods.EvaluateCode(v_LockStatus, engine)); //try to convert status argument into valid object

            DistributedLockStatus status;

            //create new distributed lock and acquire
            if (v_GetLockStatusBy == "Acquire Distributed Lock")
            {
                string lockName = (string)(await VariableMethods.EvaluateCode(v_LockName, engine)); //try to convert argument into valid object
                status = DistributedLockMethods.AcquireDistributedLock(userInfo, lockName);

                //in case the lock is already occupied
                if (status == null)
                {
                    // Stores null instead of throwing, and returns before the mapping below, which
                    // reads the status.
                    await VariableMethods.SetVariableValue(null, engine, v_OutputUserVariableName);
                    return;
                }  
            }
            //get the latest status of a distributed lock
            else
            {
                //excpected behavior is that the lock must exist
                var lockId = lockStatus.DistributedLockId!.Value;
                // The app recorded in the status replaces the session's app ids for this query. A
                // null AppDefinitionId sets AppId to null.
                userInfo.AppId = lockStatus.AppDefinitionId?.ToString();
                // Guid.Empty is rejected before the server is called.
                if (lockId == Guid.Empty)
                    throw new NullReferenceException($"Distributed lock id {lockId} is invalid or not found");

                // Unlike the acquire path, a missing status here throws instead of storing null.
                status = DistributedLockMethods.GetLatestStatus(userInfo, lockId.ToString());
                if (status == null)
                    throw new DataException($"No recent distributed lock status was found for lock with id '{lockId}'");
            }

            //save result into variable
            var obLockStatus = status.MapToOBDistributedLockStatus();
            // Both successful paths end here, converting the server status to the script type
            // before writing it.
            await VariableMethods.SetVariableValue(obLockStatus, engine, v_OutputUserVariableName);
        }

        public override void Render(IfrmCommandEditor editor, ICommandControls commandControls)
        {
            RenderedControls.Add(Library.ServerUIControls.CreateServerLinkControl(commandControls.DefaultLabelTextColor, Library.ServerUIControls.ServerObject.Distributed_Lock));
            // Changing the action swaps the lock name field and the status field.
            var lockActionGroup = commandControls.CreateDefaultDropdownGroupFor(nameof(v_GetLockStatusBy), this, editor);
            // First() throws if the group holds no ComboBox. The handler is attached before the
            // other groups exist, but it returns early while HasRendered is false.
            lockActionGroup.OfType<ComboBox>().First().SelectedIndexChanged += LockActionTypeUIComboBox_SelectedIndexChanged;
            commandControls.CreateDefaultInputGroupFor(nameof(v_LockName), this, editor);
            commandControls.CreateDefaultInputGroupFor(nameof(v_LockStatus), this, editor);
            commandControls.CreateDefaultOutputGroupFor(nameof(v_OutputUserVariableName), this, editor);
        }

        /// <summary>
        /// Only the exact Acquire string shows the lock name. Any other value, including null,
        /// shows the status variable.
        /// </summary>
        public override string GetDisplayValue()
        {
            if (v_GetLockStatusBy == "Acquire Distributed Lock")
                return base.GetDisplayValue() + $" [Distributed Lock Name '{v_LockName}' - Store Status in '{v_OutputUserVariableName}']";

            return base.GetDisplayValue() + $" [Distributed Lock Status '{v_LockStatus}' - Store Status in '{v_OutputUserVariableName}']";
        }

        public override void Shown()
        {
            base.Shown();
            //invoke swapping controls only on shown, typically it would be called after it has rendered
            LockActionTypeUIComboBox_SelectedIndexChanged(null, null);
		}

        private void LockActionTypeUIComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Shown passes a null sender and null args, which this handler never reads. The guard
            // skips swapping until rendering has happened.
            if (!HasRendered)
                return;

            if (v_GetLockStatusBy == "Acquire Distributed Lock")
            {
                // The selected action's own input goes in the first array and the other input in
                // the second. The status branch passes the same two names in reverse order.
                SwapControls(new string[] { nameof(v_LockName) }, new string[] { nameof(v_LockStatus) });
                return;
            }

            if (v_GetLockStatusBy == "Get Latest Status")
                SwapControls(new string[] { nameof(v_LockStatus) }, new string[] { nameof(v_LockName) });
        }
    }
}
