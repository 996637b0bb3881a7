// Stand-in for the automation engine's core (host): the interfaces the commands are handed.
using RenlaTo.Core.Command;
using RenlaTo.Core.Enums;
using RenlaTo.Core.Infrastructure;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace RenlaTo.Core.Interfaces
{
    public interface IAutomationEngineInstance
    {
        EngineContext EngineContext { get; }
        bool IsCancellationPending { get; }
        /// <summary>The script's variables by name.</summary>
        Dictionary<string, object> Variables { get; }
        Dictionary<SessionVariable, object> SessionVariables { get; }
    }

    /// <summary>The studio's command editor window.</summary>
    public interface IfrmCommandEditor
    {
    }

    /// <summary>
    /// Builds a property's group of editor controls (label and field) and adds it to the
    /// command's RenderedControls.
    /// </summary>
    public interface ICommandControls
    {
        Color DefaultLabelTextColor { get; }
        List<Control> CreateDefaultInputGroupFor(string propertyName, ScriptCommand parent, IfrmCommandEditor editor, List<Control> additionalControls = null);
        List<Control> CreateDefaultDropdownGroupFor(string propertyName, ScriptCommand parent, IfrmCommandEditor editor, List<Control> additionalControls = null);
        List<Control> CreateDefaultOutputGroupFor(string propertyName, ScriptCommand parent, IfrmCommandEditor editor);
    }
}
