/*
 * Tests the distributed lock, business event and job checkpoint commands against the test's server
 * records. Acquire and Latest wrap GetDistributedLockStatusCommand in its two modes: by lock name,
 * or by reading back a status variable. Tests change the records directly through Records to
 * shorten a lease, define an event, or add a checkpoint from another thread, as a second process
 * would.
 */
using RenlaTo.Commands.Platform.Server.BusinessEvent;
using RenlaTo.Commands.Platform.Server.DistributedLock;
using RenlaTo.Commands.Platform.Server.Job;
using RenlaTo.Core.Model.ApplicationModel;
using RenlaTo.Platform.SDK.Model.Server.IntegrationEvents;
using RenlaTo.Platform.SDK.Model.Server.Jobs;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using Xunit;

namespace RenlaTo.Commands.Platform.Tests
{
    public class ServerCommandTests : TestServer
    {
        /// <summary>
        /// The name is passed as a quoted literal. When the lock is already held, the output is
        /// null.
        /// </summary>
        private OBDistributedLockStatus Acquire(string name = "Nightly") =>
            (OBDistributedLockStatus)Run(new GetDistributedLockStatusCommand { v_LockName = "\"" + name + "\"", v_OutputUserVariableName = "vLock" }, "vLock");

        /// <summary>
        /// The status is put in a variable because this mode reads it by variable name.
        /// </summary>
        private OBDistributedLockStatus Latest(OBDistributedLockStatus status)
        {
            Engine.Variables["vStatus"] = status;
            return (OBDistributedLockStatus)Run(new GetDistributedLockStatusCommand { v_GetLockStatusBy = "Get Latest Status", v_LockStatus = "vStatus", v_OutputUserVariableName = "vLatest" }, "vLatest");
        }

        [Fact]
        public void AcquireLocksAndASecondAcquireWhileTheLeaseRunsGivesNull()
        {
            var status = Acquire();
            Assert.True(status.IsLocked);
            Assert.NotNull(status.LockTransactionKey);
            Assert.True(status.LockedUntilUTC > DateTime.UtcNow);

            Assert.Null(Acquire());
        }

        [Fact]
        public void GetLatestStatusReadsTheLockAndRejectsAnEmptyLockId()
        {
            var status = Acquire();
            Assert.Equal(status.LockTransactionKey, Latest(status).LockTransactionKey);

            // A status with an empty lock id fails with a NullReferenceException whose message
            // includes the empty Guid in its dashed form.
            var message = Assert.Throws<NullReferenceException>(() => Latest(new OBDistributedLockStatus { DistributedLockId = Guid.Empty })).Message;
            Assert.Equal($"Distributed lock id {Guid.Empty} is invalid or not found", message);
        }

        [Fact]
        public void RenewExtendsTheLeaseAndRejectsAMissingTransactionKey()
        {
            var status = Acquire();
            // The stored lease is cut to 5 seconds, so a lease more than 30 seconds away
            // afterwards can only come from the renewal, which writes the new status back into
            // vStatus.
            Records(r => r.DistributedLocks["Nightly"].LockedUntilUTC = DateTime.UtcNow.AddSeconds(5));
            Engine.Variables["vStatus"] = status;
            Run(new RenewDistributedLockCommand { v_LockStatus = "vStatus" });
            Assert.True(((OBDistributedLockStatus)Engine.Variables["vStatus"]).LockedUntilUTC > DateTime.UtcNow.AddSeconds(30));

            Engine.Variables["vStatus"] = new OBDistributedLockStatus();
            // A fresh status has no transaction key, and interpolating that value leaves nothing,
            // hence the two spaces in the expected message.
            Assert.Equal("Transaction key  is invalid or not found",
                Assert.Throws<NullReferenceException>(() => Run(new RenewDistributedLockCommand { v_LockStatus = "vStatus" })).Message);
        }

        [Fact]
        public void ReleaseUnlocksAndTheNameCanBeAcquiredAgain()
        {
            Engine.Variables["vStatus"] = Acquire();
            Run(new ReleaseDistributedLockCommand { v_LockStatus = "vStatus" });

            Assert.False(((OBDistributedLockStatus)Engine.Variables["vStatus"]).IsLocked);
            // Once released, the same name can be taken again right away, without waiting for the
            // old lease to run out.
            Assert.True(Acquire().IsLocked);
        }

        [Fact]
        public void RaiseRecordsTheEventAndTakesTheEventsOwnEntityAndPayloadWhenEmpty()
        {
            // The event itself defines the entity type "Invoice" and the payload "{}", which the
            // second raise must fall back to.
            Records(r => r.BusinessEvents.Add(new BusinessEvent { Name = "InvoiceReceived", EntityType = "Invoice", PayloadSchema = "{}" }));
            // After the C# escapes, the payload literal is the quoted text { "a": 1 }, which is
            // stored as given.
            Run(new RaiseBusinessEventCommand { v_BusinessEventName = "\"InvoiceReceived\"", v_EntityName = "\"Bill\"", v_EntityId = "\"7\"", v_Message = "\"hi\"", v_PayloadJson = "\"{ \\\"a\\\": 1 }\"" });
            Run(new RaiseBusinessEventCommand { v_BusinessEventName = "\"InvoiceReceived\"", v_EntityId = "\"8\"" });

            var raised = Records(r => r.RaisedBusinessEvents);
            // The second raise gives no message, so the empty field between the pipes accepts
            // either null or an empty string.
            Assert.Equal(new[] { "Bill|7|hi|{ \"a\": 1 }", "Invoice|8||{}" }, raised.Select(e => $"{e.EntityType}|{e.EntityId}|{e.Message}|{e.PayloadJson}"));
            Assert.Equal("Business event with name 'Unknown' not found",
                Assert.Throws<DataException>(() => Run(new RaiseBusinessEventCommand { v_BusinessEventName = "\"Unknown\"" })).Message);
        }

        [Fact]
        public void AwaitJobCheckpointOutputsTheCheckpointRegisteredWhileWaiting()
        {
            var jobId = Guid.NewGuid();
            // A "Done" checkpoint already exists before the wait starts. Because the expected
            // result is the later one with IteratorCount 3, a checkpoint that was present
            // beforehand must not satisfy the wait.
            Records(r => r.JobCheckpoints.Add(new JobCheckpoint { Id = Guid.NewGuid(), Name = "Done" }));
            // The writer adds the checkpoint half a second into the wait, well within the timeout
            // of 10. Its Records call retries while the command holds the file.
            var writer = new Thread(() =>
            {
                Thread.Sleep(500);
                Records(r => r.JobCheckpoints.Add(new JobCheckpoint { Id = Guid.NewGuid(), Name = "Done", IteratorCount = 3, JobId = jobId }));
            });
            writer.Start();

            var checkpoint = (Dictionary<string, object>)Run(new AwaitJobCheckpointCommand { v_CheckpointName = "\"Done\"", v_Timeout = "10", v_OutputUserVariableName = "vCheckpoint" }, "vCheckpoint");
            // The dictionary's keys must appear in exactly this order.
            Assert.Equal(new[] { "Id", "Name", "Iterator", "IteratorValue", "IteratorPosition", "IteratorCount", "JobId" }, checkpoint.Keys);
            Assert.Equal(3, checkpoint["IteratorCount"]);
            Assert.Equal(jobId, checkpoint["JobId"]);
        }

        [Fact]
        public void AwaitJobCheckpointFailsOnTimeoutAndOnCancellation()
        {
            var command = new AwaitJobCheckpointCommand { v_CheckpointName = "\"Never\"", v_Timeout = "1", v_OutputUserVariableName = "vCheckpoint" };
            // Assert.Throws needs the exact type Exception, not a subclass.
            Assert.Equal("Checkpoint was not received", Assert.Throws<Exception>(() => Run(command)).Message);

            command.v_Timeout = "600";
            // With cancellation pending, the long timeout must not be waited out, and the failure
            // message is the same as for a timeout.
            Engine.IsCancellationPending = true;
            Assert.Equal("Checkpoint was not received", Assert.Throws<Exception>(() => Run(command)).Message);
        }
    }
}
