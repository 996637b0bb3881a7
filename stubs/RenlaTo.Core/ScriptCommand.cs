// Stand-in for the automation engine's core (host): the base class of every command.
using RenlaTo.Core.Interfaces;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace RenlaTo.Core.Command
{
    public abstract class ScriptCommand
    {
        public string CommandName { get; set; }
        public string SelectionName { get; set; }
        public bool CommandEnabled { get; set; }
        public Image CommandIcon { get; set; }

        /// <summary>The editor controls, each tagged with the name of its property.</summary>
        public List<Control> RenderedControls { get; } = new List<Control>();

        /// <summary>Set by the editor once the rendered controls are in place.</summary>
        public bool HasRendered { get; set; }

        public abstract Task RunCommand(object sender);

        public virtual void Render(IfrmCommandEditor editor, ICommandControls commandControls)
        {
        }

        public virtual string GetDisplayValue() => SelectionName;

        /// <summary>Called by the editor after its window is shown.</summary>
        public virtual void Shown()
        {
        }

        /// <summary>Shows the control groups of the properties in show and hides those in hide.</summary>
        public void SwapControls(string[] show, string[] hide)
        {
            foreach (var control in RenderedControls)
            {
                if (show?.Contains(control.Tag as string) == true)
                    control.Visible = true;
                if (hide?.Contains(control.Tag as string) == true)
                    control.Visible = false;
            }
        }
    }
}
