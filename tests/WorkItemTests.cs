using RenlaTo.Commands.Platform.BusinessCenter.WorkItem;
using RenlaTo.Core.Model.ApplicationModel;
using Xunit;

namespace RenlaTo.Commands.Platform.Tests
{
    public class WorkItemTests : TestServer
    {
        private OBWorkItem Add(string name = "\"Invoice-1\"", string type = "Task") =>
            (OBWorkItem)Run(new AddWorkItemCommand
            {
                v_WorkQueueName = "\"Invoices\"",
                v_WorkGoalName = "\"Process Invoices\"",
                v_WorkItemName = name,
                v_WorkItemType = type,
                v_OutputUserVariableName = "vAdded"
            }, "vAdded");

        private OBWorkItem Get(string key) =>
            (OBWorkItem)Run(new GetWorkItemCommand { v_WorkItemKey = "\"" + key + "\"", v_OutputUserVariableName = "vGot" }, "vGot");

        [Fact]
        public void AddThenGetByKeyReadsTheItemBack()
        {
            var added = Add();
            Assert.Equal("TSK-1", added.Key);

            var read = Get(added.Key);
            Assert.Equal(added.Id, read.Id);
            Assert.Equal("Invoice-1", read.Name);
            Assert.Equal(Records(r => r.WorkQueues[0].Id), read.WorkQueueId);
        }
    }
}
