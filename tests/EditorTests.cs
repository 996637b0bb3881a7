/*
 * Each test opens a command's editor form, lets it handle its pending window messages, and checks
 * the controls the command rendered. The checks cover labels, field values, combo items, the
 * control count and fields that show or hide when another field changes. Field finds a property's
 * input through the Tag that names the property.
 */
using RenlaTo.Commands.Platform.BusinessCenter.WorkItem;
using RenlaTo.Commands.Platform.Server.DistributedLock;
using RenlaTo.Core.Command;
using RenlaTo.Core.UI.Controls;
using RenlaTo.Core.UI.Forms;
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace RenlaTo.Commands.Platform.Tests
{
    public class EditorTests
    {
        /// <summary>Opens the command's editor window, as the studio does, and hands it to the check.</summary>
        private static void InEditor(ScriptCommand command, Action<Control[]> check)
        {
            using (var form = new CommandEditorForm(command))
            {
                form.Show();
                Application.DoEvents();
                check(command.RenderedControls.ToArray());
            }
        }

        /// <summary>
        /// Last is used rather than First because a property's label carries the same Tag and comes
        /// before its input, as the label lookup in the first test shows. Last throws if no control
        /// has the tag, and a control whose Tag is not a string makes the cast throw.
        /// </summary>
        private static Control Field(Control[] controls, string property) => controls.Last(c => (string)c.Tag == property);

        [Fact]
        public void AddWorkItemEditorShowsTheServerLinkAndAFieldPerProperty()
        {
            var command = new AddWorkItemCommand { v_WorkItemName = "vName" };
            InEditor(command, controls =>
            {
                var link = Assert.IsType<CommandItemControl>(controls[0]);
                Assert.Equal("Open Cloud Work Item", link.Text);
                Assert.NotNull(link.Image);
                Assert.Equal("Work Item Name", controls.First(c => c is Label && (string)c.Tag == "v_WorkItemName").Text);
                Assert.Equal("vName", Field(controls, "v_WorkItemName").Text);
                Assert.Equal(new object[] { "High", "Medium", "Low" }, ((ComboBox)Field(controls, "v_Priority")).Items.Cast<object>());
                // This is the exact number of rendered controls, so adding or removing an editable
                // property on the command changes it.
                Assert.Equal(35, controls.Length);

                // Typing into the field updates the command's property, which shows that edits
                // made in the editor are written back to the command.
                Field(controls, "v_WorkQueueName").Text = "\"Invoices\"";
                Assert.Equal("\"Invoices\"", command.v_WorkQueueName);
            });
        }

        [Fact]
        public void SaveAttachmentsYesShowsTheDirectoryAndNoHidesIt()
        {
            InEditor(new GetWorkItemCommand(), controls =>
            {
                var directory = Field(controls, "v_AttachmentDirectory");
                Assert.False(directory.Visible);
                var saveAttachments = (ComboBox)Field(controls, "v_SaveAttachments");
                // The directory field starts hidden, and switching the combo to "Yes" and back to
                // "No" shows it and then hides it again.
                saveAttachments.SelectedItem = "Yes";
                Assert.True(directory.Visible);
                saveAttachments.SelectedItem = "No";
                Assert.False(directory.Visible);
            });
        }

        [Fact]
        public void GetLatestStatusShowsTheStatusFieldInPlaceOfTheLockName()
        {
            InEditor(new GetDistributedLockStatusCommand(), controls =>
            {
                Assert.True(Field(controls, "v_LockName").Visible);
                Assert.False(Field(controls, "v_LockStatus").Visible);
                ((ComboBox)Field(controls, "v_GetLockStatusBy")).SelectedItem = "Get Latest Status";
                Assert.False(Field(controls, "v_LockName").Visible);
                Assert.True(Field(controls, "v_LockStatus").Visible);
            });
        }
    }
}
