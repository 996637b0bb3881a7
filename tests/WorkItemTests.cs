/*
 * xUnit tests that run work-item commands through the TestServer helpers and check both the
 * command's output variable and the stored records. Add, Get and Update build commands whose
 * string fields are expressions: quoted text is a literal, and a bare name such as vDue or vItem
 * names an engine variable. Most tests add an item first, then pass it on through a variable and
 * read the result back through Records.
 */
using RenlaTo.Commands.Platform.BusinessCenter.WorkItem;
using RenlaTo.Core.Model.ApplicationModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace RenlaTo.Commands.Platform.Tests
{
    public class WorkItemTests : TestServer
    {
        /// <summary>
        /// The defaults add a Task named Invoice-1 to queue Invoices with goal Process Invoices.
        /// Literal arguments carry their own escaped quotes because the command evaluates them as
        /// expressions.
        /// </summary>
        private OBWorkItem Add(string name = "\"Invoice-1\"", string type = "Task", string queue = "\"Invoices\"", string goal = "\"Process Invoices\"", Action<AddWorkItemCommand> set = null)
        {
            var command = new AddWorkItemCommand
            {
                v_WorkQueueName = queue,
                v_WorkGoalName = goal,
                v_WorkItemName = name,
                v_WorkItemType = type,
                v_OutputUserVariableName = "vAdded"
            };
            // set runs after the required fields are filled, so a test can add optional fields or
            // override any default before the command runs.
            set?.Invoke(command);
            return (OBWorkItem)Run(command, "vAdded");
        }

        /// <summary>
        /// The key is wrapped in quotes here, so callers pass plain text. A folder becomes a
        /// verbatim @"..." literal, so backslashes in paths are not read as escapes. A null folder
        /// leaves the directory unset.
        /// </summary>
        private OBWorkItem Get(string key, string saveAttachments = "No", string folder = null) =>
            (OBWorkItem)Run(new GetWorkItemCommand
            {
                v_WorkItemKey = "\"" + key + "\"",
                v_SaveAttachments = saveAttachments,
                v_AttachmentDirectory = folder == null ? null : "@\"" + folder + "\"",
                v_OutputUserVariableName = "vGot"
            }, "vGot");

        private OBWorkItem Update(OBWorkItem item, Action<UpdateWorkItemCommand> set)
        {
            // The command refers to the item by variable name, so the item must be stored under
            // vItem before it runs.
            Engine.Variables["vItem"] = item;
            // set is required, and a test passes an empty lambda to run the update without
            // changing any field.
            var command = new UpdateWorkItemCommand { v_WorkItem = "vItem", v_OutputUserVariableName = "vUpdated" };
            set(command);
            return (OBWorkItem)Run(command, "vUpdated");
        }

        /// <summary>
        /// Single throws unless exactly one stored record has the item's Id.
        /// </summary>
        private RenlaTo.Platform.SDK.Model.BusinessCenter.WorkItem.WorkItem Stored(OBWorkItem item) =>
            Records(r => r.WorkItems.Single(w => w.Id == item.Id));

        [Fact]
        public void AddThenGetByKeyReadsTheItemBack()
        {
            var added = Add();
            // The first Task added in a fresh test gets key TSK-1.
            Assert.Equal("TSK-1", added.Key);

            var read = Get(added.Key);
            Assert.Equal(added.Id, read.Id);
            Assert.Equal("Invoice-1", read.Name);
            Assert.Equal(Records(r => r.WorkQueues[0].Id), read.WorkQueueId);
        }

        [Fact]
        public void AddRejectsABadNameAndAnUnknownQueueOrGoal()
        {
            // The same message is expected for the two-character name "ab".
            Assert.Equal("Name can only contain alphanumeric characters with underscore, hyphen, and period",
                Assert.Throws<ArgumentException>(() => Add(name: "\"ab\"")).Message);
            Assert.Contains("'Nowhere'", Assert.Throws<DataException>(() => Add(queue: "\"Nowhere\"")).Message);
            Assert.Contains("'No Goal'", Assert.Throws<DataException>(() => Add(goal: "\"No Goal\"")).Message);
            // None of the three failed adds may leave a stored record behind.
            Assert.Empty(Records(r => r.WorkItems));
        }

        [Fact]
        public void AddStoresTheDueDateAsUtcAndTheOptionalFields()
        {
            // The value has Unspecified kind, and the expected value treats it as local time
            // converted to UTC, so the assertion holds in any machine time zone.
            Engine.Variables["vDue"] = new DateTime(2026, 12, 20, 9, 0, 0, DateTimeKind.Unspecified);
            var added = Add(set: c => { c.v_DueOn = "vDue"; c.v_Priority = "Low"; c.v_Source = "\"mail\""; });

            var stored = Stored(added);
            Assert.Equal(DateTimeKind.Utc, stored.DueOnUTC.Kind);
            Assert.Equal(new DateTime(2026, 12, 20, 9, 0, 0).ToUniversalTime(), stored.DueOnUTC);
            Assert.Equal("Low", stored.Priority);
            Assert.Equal("mail", stored.Source);
        }

        [Fact]
        public void GetSavesEveryAttachmentAndFailsOnAMissingFolder()
        {
            // Attachments are given as a list of file paths held in one variable.
            Engine.Variables["vFiles"] = new List<string> { NewFile("a.txt", "A"), NewFile("b.txt", "B") };
            var added = Add(set: c => c.v_Attachments = "vFiles");
            var folder = Directory.CreateDirectory(Path.Combine(Folder, "out")).FullName;

            // Attachments are saved under their original file names in the target folder.
            Get(added.Key, "Yes", folder);
            Assert.Equal("B", File.ReadAllText(Path.Combine(folder, "b.txt")));
            Assert.True(File.Exists(Path.Combine(folder, "a.txt")));

            var missing = Path.Combine(Folder, "missing");
            Assert.Equal("Work Item attachment directory '" + missing + "' could not be found",
                Assert.Throws<DirectoryNotFoundException>(() => Get(added.Key, "Yes", missing)).Message);
            // An unknown key yields null rather than an exception.
            Assert.Null(Get("TSK-99"));
        }

        [Fact]
        public void GetWorkItemStatusReadsStatusAndLatestActionAgain()
        {
            var added = Add();
            // The status is changed directly in the store, so the status command must read it
            // again and not echo the cached item, which still has its old status.
            Records(r => r.WorkItems[0].Status = "Error");
            Engine.Variables["vItem"] = added;
            Run(new UpdateWorkItemActionCommand { v_WorkItem = "vItem", v_WorkItemAction = "Pause", v_OutputUserVariableName = "vActed" });

            // The result carries both the stored status and the action recorded by the Pause
            // command.
            var read = (OBWorkItem)Run(new GetWorkItemStatusCommand { v_WorkItem = "vItem", v_OutputUserVariableName = "vStatus" }, "vStatus");
            Assert.Equal("Error", read.Status);
            Assert.Equal("Pause", read.Action);
        }

        [Fact]
        public void UpdateChangesTheGivenFieldsAndKeepsTheOthers()
        {
            var added = Add(set: c => { c.v_Description = "\"Check it\""; c.v_Priority = "High"; });
            Engine.Variables["vFile"] = NewFile("c.txt", "C");

            var updated = Update(added, c => { c.v_WorkItemName = "\"Renamed\""; c.v_WorkItemStatus = "In Progress"; c.v_Attachments = "vFile"; });
            var stored = Stored(updated);
            // The status "In Progress" is stored as "InProgress". Description and priority were
            // not set in the update and keep their values from the add.
            Assert.Equal(new object[] { "Renamed", "Check it", "High", "InProgress", false }, new object[] { stored.Name, stored.DescriptionMD, stored.Priority, stored.Status, stored.IsComplete });
            Assert.Equal(added.WorkQueueId, stored.WorkQueueId);
            Assert.Equal("c.txt", Records(r => r.WorkItemAttachments.Single()).Name);

            // Moving the status to Completed sets IsComplete.
            Assert.True(Stored(Update(updated, c => c.v_WorkItemStatus = "Completed")).IsComplete);
            // A name with a space is rejected on update just as on add.
            Assert.Throws<ArgumentException>(() => Update(updated, c => c.v_WorkItemName = "\"a b\""));
        }

        [Fact]
        public void UpdateSetsDecisionOptionsByTheKeyPrefix()
        {
            // An Approval item gets Approve and Reject, while the default Task gets Complete. An
            // empty update is enough to fill the options.
            Assert.Equal("Start Progress,Pause,Approve,Reject", Stored(Update(Add(type: "Approval"), c => { })).DecisionOptions);
            Assert.Equal("Start Progress,Pause,Complete", Stored(Update(Add(), c => { })).DecisionOptions);
        }

        [Fact]
        public void UpdateWorkItemActionRecordsTheDecision()
        {
            Engine.Variables["vItem"] = Add(type: "Approval");
            var acted = (OBWorkItem)Run(new UpdateWorkItemActionCommand { v_WorkItem = "vItem", v_WorkItemAction = "Approve", v_OutputUserVariableName = "vActed" }, "vActed");

            Assert.Equal("Approve", acted.Action);
            // The decision is also kept as a single action record.
            Assert.Equal("Approve", Records(r => r.WorkItemActions.Single()).Decision);
        }

        [Fact]
        public void AssignStoresTheAssignee()
        {
            Engine.Variables["vItem"] = Add();
            // The assignee is a literal, so it is quoted.
            var assigned = (OBWorkItem)Run(new AssignWorkItemCommand { v_WorkItem = "vItem", v_AssignedTo = "\"ann@example.com\"", v_OutputUserVariableName = "vAssigned" }, "vAssigned");

            Assert.Equal("ann@example.com", assigned.AssignedTo);
            Assert.Equal("ann@example.com", Stored(assigned).AssignedTo);
        }

        [Fact]
        public void ExportWritesAPdfOfTheItem()
        {
            Engine.Variables["vItem"] = Add();
            Run(new ExportWorkItemCommand { v_WorkItem = "vItem", v_Directory = "@\"" + Folder + "\"" });

            // The file is named after the item's name with a .pdf extension and must begin with
            // the PDF header.
            Assert.StartsWith("%PDF-", File.ReadAllText(Path.Combine(Folder, "Invoice-1.pdf")));
        }

        [Fact]
        public void DeleteRemovesTheItem()
        {
            Engine.Variables["vItem"] = Add();
            Run(new DeleteWorkItemCommand { v_WorkItem = "vItem" });

            // After deletion, Get on the item's key returns null.
            Assert.Null(Get("TSK-1"));
        }
    }
}
