/*
 * Looks up geo-coordinates for an address through a server-side maps helper and stores latitude
 * and longitude in two separate script variables. RunCommand evaluates the address expression and
 * calls MapsAndGeographyMethods.GetCoordinatesFromAddress with the session's user info. It then
 * reads Lat and Lng from the response and writes each to its own variable. Render shows one input
 * and two output groups after the server link control. GetDisplayValue shows only the address
 * expression.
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

namespace RenlaTo.Commands.Platform.Lighthouse.Functions.MapsAndGeography
{
    [Serializable]
    [Category("Platform Commands\\Lighthouse\\Functions\\Maps and Geography")]
    [Description("This command retrieves a set of geo-coordinates from an address in RenlaTo Lighthouse.")]
    public class GetGeoCoordinatesforAddressCommand : ScriptCommand
    {

        /// <summary>
        /// Expression text for the address, evaluated at run time, so a variable such as vAddress
        /// is resolved only then.
        /// </summary>
        [Required]
        [DisplayName("Address")]
        [Description("Enter the address of the location.")]
        [SampleUsage("\"123 Main Street Miami, Florida 54321\" || vAddress")]
        [Remarks("")]
        [Editor("VariableHelper", typeof(UIHelperType))]
        [CompatibleTypes(new Type[] { typeof(string) })]
        public string v_Address { get; set; }

        /// <summary>
        /// Receives the response's Lat value.
        /// </summary>
        [Required]
        [Editable(false)]
        [DisplayName("Output Latitude Variable")]
        [Description("Create a new variable or select a variable from the list.")]
        [SampleUsage("vUserVariable")]
        [Remarks("New variables/arguments may be instantiated by utilizing the Ctrl+K/Ctrl+J shortcuts.")]
        [CompatibleTypes(new Type[] { typeof(string) })]
        public string v_OutputUserVariableName { get; set; }

        /// <summary>
        /// Receives the response's Lng value; only the numeric suffix separates it from the
        /// latitude property, and both RunCommand and Render refer to it by that exact name.
        /// </summary>
        [Required]
        [Editable(false)]
        [DisplayName("Output Longitude Variable")]
        [Description("Create a new variable or select a variable from the list.")]
        [SampleUsage("vUserVariable")]
        [Remarks("New variables/arguments may be instantiated by utilizing the Ctrl+K/Ctrl+J shortcuts.")]
        [CompatibleTypes(new Type[] { typeof(string) })]
        public string v_OutputUserVariableName1 { get; set; }

        public GetGeoCoordinatesforAddressCommand()
        {

            CommandName = "GetGeoCoordinatesforAddressCommand";
            SelectionName = "Get Geo-Coordinates For Address";
            CommandEnabled = false;
            CommandIcon = Resources.command_lighthouse_functions;

            CommonMethods.InitializeDefaultWebProtocol();
        }

        public async override Task RunCommand(object sender)
        {
            var engine = (IAutomationEngineInstance)sender;


            // The cast throws if the expression does not evaluate to a string or null.
            var vAddress = (string)await v_Address.EvaluateCode(engine);

            // Called without await, so RunCommand waits inline for the coordinates.
            var response = MapsAndGeographyMethods.GetCoordinatesFromAddress(engine.EngineContext.ServerSessionContext.GetUserInfoFromSessionContext(engine), vAddress);
            // If the response is null, ?. leaves both latitude and longitude null, and both nulls
            // are still passed on to be stored.
            var latitude = response?.Lat;
            var longitude = response?.Lng;
            // Latitude is stored first, then longitude.
            await latitude.SetVariableValue(engine, v_OutputUserVariableName);
            await longitude.SetVariableValue(engine, v_OutputUserVariableName1);
        }

        public override void Render(IfrmCommandEditor editor, ICommandControls commandControls)
        {

            RenderedControls.Add(ServerUIControls.CreateServerLinkControl(commandControls.DefaultLabelTextColor, ServerUIControls.ServerObject.Functions));
            // Properties are identified here by their names as strings, so renaming a property
            // also requires changing these strings.
            commandControls.CreateDefaultInputGroupFor("v_Address", this, editor);
            commandControls.CreateDefaultOutputGroupFor("v_OutputUserVariableName", this, editor);
            commandControls.CreateDefaultOutputGroupFor("v_OutputUserVariableName1", this, editor);
        }

        public override string GetDisplayValue()
        {
            // Only the address expression appears; the two output variable names are left out.
            return base.GetDisplayValue() + $" [Address '{v_Address}']";
        }
    }
}
