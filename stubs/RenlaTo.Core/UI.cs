// Stand-in for the automation engine's core (host): the studio's editor pieces - the clickable
// icon-and-caption control, the factory of property control groups, and a small editor window.
using RenlaTo.Core.Attributes.PropertyAttributes;
using RenlaTo.Core.Command;
using RenlaTo.Core.Interfaces;
using RenlaTo.Core.Utilities.FormsUtilities;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace RenlaTo.Core.UI.Controls
{
    public class CommandItemControl : Control
    {
        public CommandItemControl(string name, Image image, string text, Color textColor)
        {
            Name = name;
            Image = image;
            Text = text;
            ForeColor = textColor;
            Cursor = Cursors.Hand;
            Size = new Size(400, 24);
        }

        public Image Image { get; }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (Image != null)
                e.Graphics.DrawImage(Image, 2, 4, 16, 16);
            TextRenderer.DrawText(e.Graphics, Text, Font, new Point(22, 4), ForeColor);
        }
    }
}

namespace RenlaTo.Core.Utilities.FormsUtilities
{
    /// <summary>
    /// Each group is a label with the property's display name and a field holding the property's
    /// value; a change in the field is written to the property at once.
    /// </summary>
    public class CommandControls : ICommandControls
    {
        public Color DefaultLabelTextColor => Color.SteelBlue;

        public List<Control> CreateDefaultInputGroupFor(string propertyName, ScriptCommand parent, IfrmCommandEditor editor, List<Control> additionalControls = null) =>
            Group(propertyName, parent, TextField(propertyName, parent), additionalControls);

        public List<Control> CreateDefaultOutputGroupFor(string propertyName, ScriptCommand parent, IfrmCommandEditor editor) =>
            Group(propertyName, parent, TextField(propertyName, parent), null);

        /// <summary>A combo box of the property's SelectionOptions.</summary>
        public List<Control> CreateDefaultDropdownGroupFor(string propertyName, ScriptCommand parent, IfrmCommandEditor editor, List<Control> additionalControls = null)
        {
            var property = parent.GetType().GetProperty(propertyName);
            var comboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 400 };
            comboBox.Items.AddRange(property.GetCustomAttributes<SelectionOptionAttribute>().Select(o => (object)o.Value).ToArray());
            comboBox.SelectedItem = property.GetValue(parent);
            comboBox.SelectedIndexChanged += (sender, e) => property.SetValue(parent, comboBox.SelectedItem);
            return Group(propertyName, parent, comboBox, additionalControls);
        }

        private static TextBox TextField(string propertyName, ScriptCommand parent)
        {
            var property = parent.GetType().GetProperty(propertyName);
            var textBox = new TextBox { Width = 400, Text = (string)property.GetValue(parent) };
            textBox.TextChanged += (sender, e) => property.SetValue(parent, textBox.Text);
            return textBox;
        }

        private static List<Control> Group(string propertyName, ScriptCommand parent, Control field, List<Control> additionalControls)
        {
            var label = new Label
            {
                Text = parent.GetType().GetProperty(propertyName).GetCustomAttribute<DisplayNameAttribute>()?.DisplayName ?? propertyName,
                AutoSize = true
            };
            var group = new List<Control> { label, field };
            group.AddRange(additionalControls ?? new List<Control>());
            group.ForEach(c => c.Tag = propertyName);
            parent.RenderedControls.AddRange(group);
            return group;
        }
    }
}

namespace RenlaTo.Core.UI.Forms
{
    /// <summary>Renders the command, shows its controls top to bottom, then calls Shown.</summary>
    public class CommandEditorForm : Form, IfrmCommandEditor
    {
        public CommandEditorForm(ScriptCommand command)
        {
            Text = command.SelectionName;
            Size = new Size(460, 640);
            var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
            Controls.Add(panel);
            command.Render(this, new CommandControls());
            panel.Controls.AddRange(command.RenderedControls.ToArray());
            command.HasRendered = true;
            Shown += (sender, e) => command.Shown();
        }
    }
}
