/*
 * Turns a latitude and longitude pair into an address through a server-side maps helper and stores
 * the address in one script variable. RunCommand evaluates both coordinate expressions as strings.
 * It passes them unparsed, together with the session's user info, to
 * MapsAndGeographyMethods.GetAddressFromCoordinates. It then hands whatever that call returns
 * straight to SetVariableValue. Render lays out the server link control, two inputs and one
 * output. GetDisplayValue lists all three configured values.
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
    [Description("This command retrieves an address from a set of geo-coordinates in RenlaTo Lighthouse.")]
    public class GetAddressFromGeoCoordinatesCommand : ScriptCommand
    {

        /// <summary>
        /// Kept as a string expression; this class does no numeric parsing or range check, so
        /// "26.1292653" reaches the helper exactly as evaluated.
        /// </summary>
        [Required]
        [DisplayName("Latitude")]
        [Description("Enter the latitude of the location.")]
        [SampleUsage("\"26.1292653\" || vLatitude")]
        [Remarks("")]
        [Editor("VariableHelper", typeof(UIHelperType))]
        [CompatibleTypes(new Type[] { typeof(string) })]
        public string v_Latitude { get; set; }

        /// <summary>
        /// Handled like the latitude; a negative value such as "-80.141285" is passed as text, sign
        /// included.
        /// </summary>
        [Required]
        [DisplayName("Longitude")]
        [Description("Enter the longitude of the location.")]
        [SampleUsage("\"-80.141285\" || vLongitude")]
        [Remarks("")]
        [Editor("VariableHelper", typeof(UIHelperType))]
        [CompatibleTypes(new Type[] { typeof(string) })]
        public string v_Longitude { get; set; }

        /// <summary>
        /// Name of the variable that receives the helper's return value.
        /// </summary>
        [Required]
        [Editable(false)]
        [DisplayName("Output Address Variable")]
        [Description("Create a new variable or select a variable from the list.")]
        [SampleUsage("vUserVariable")]
        [Remarks("New variables/arguments may be instantiated by utilizing the Ctrl+K/Ctrl+J shortcuts.")]
        [CompatibleTypes(new Type[] { typeof(string) })]
        public string v_OutputUserVariableName { get; set; }

        public GetAddressFromGeoCoordinatesCommand()
        {

            CommandName = "GetAddressFromGeoCoordinatesCommand";
            SelectionName = "Get Address From Geo-Coordinates";
            CommandEnabled = false;
            CommandIcon = Resources.command_lighthouse_functions;

            // Runs on each construction, before any RunCommand call on the instance.
            CommonMethods.InitializeDefaultWebProtocol();
        }

        public async override Task RunCommand(object sender)
        {
            var engine = (IAutomationEngineInstance)sender;


            // Latitude is evaluated before longitude; a non-string result fails the cast before
            // the server is called.
            var vLatitude = (string)await v_Latitude.EvaluateCode(engine);
            var vLongitude = (string)await v_Longitude.EvaluateCode(engine);

            // The helper's return value is not inspected or null-checked here; it is stored
            // exactly as returned.
            await (MapsAndGeographyMethods.GetAddressFromCoordinates(engine.EngineContext.ServerSessionContext.GetUserInfoFromSessionContext(engine), vLatitude, vLongitude))
                .SetVariableValue(engine, v_OutputUserVariableName);

        }

        public override void Render(IfrmCommandEditor editor, ICommandControls commandControls)
        {

            // The link control is added first, then the latitude input, the longitude input and
            // the output group, in that order.
            RenderedControls.Add(ServerUIControls.CreateServerLinkControl(commandControls.DefaultLabelTextColor, ServerUIControls.ServerObject.Functions));
            commandControls.CreateDefaultInputGroupFor("v_Latitude", this, editor);
            commandControls.CreateDefaultInputGroupFor("v_Longitude", this, editor);
            commandControls.CreateDefaultOutputGroupFor("v_OutputUserVariableName", this, editor);
        }

        public override string GetDisplayValue()
        {
            // With the sample inputs and vAddr as output the suffix reads " [Latitude
            // '"26.1292653"' - Longitude '"-80.141285"' - Store Address in 'vAddr']".
            return base.GetDisplayValue() + $" [Latitude '{v_Latitude}' - Longitude '{v_Longitude}' - Store Address in '{v_OutputUserVariableName}']";
        }
    }
}
