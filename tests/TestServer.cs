/*
 * Gives each test a fresh temporary server folder, seeded with one work queue and one work goal,
 * and an engine created on that folder. Subclasses read or change the records directly, run
 * commands synchronously, and create input files, and Dispose removes everything afterwards.
 */
using RenlaTo.Core.Command;
using RenlaTo.Core.Infrastructure;
using RenlaTo.Platform.SDK;
using System;
using System.IO;

namespace RenlaTo.Commands.Platform.Tests
{
    /// <summary>A server stand-in folder of the test's own, seeded with a work queue and goal, and an engine on it.</summary>
    public abstract class TestServer : IDisposable
    {
        /// <summary>
        /// The Guid makes the folder unique, so tests running at the same time never share
        /// server.json.
        /// </summary>
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "renlato-test-" + Guid.NewGuid());
        protected readonly AutomationEngineInstance Engine;

        protected TestServer()
        {
            Engine = new AutomationEngineInstance(Folder);
            Records(r =>
            {
                r.WorkQueues.Add(new global::RenlaTo.Platform.SDK.Model.BusinessCenter.WorkQueue.WorkQueue { Id = Guid.NewGuid(), Name = "Invoices" });
                r.WorkGoals.Add(new global::RenlaTo.Platform.SDK.Model.BusinessCenter.WorkGoal.WorkGoal { Id = Guid.NewGuid(), Name = "Process Invoices" });
            });
        }

        /// <summary>Reads or changes the server's records directly, as another process would.</summary>
        protected T Records<T>(Func<ServerRecords, T> action) => ServerRecords.Use(Folder, true, action);

        /// <summary>
        /// The Action overload returns a dummy 0, and like the other overload it always writes the
        /// file back, even when it only reads.
        /// </summary>
        protected void Records(Action<ServerRecords> action) => Records(r => { action(r); return 0; });

        protected object Run(ScriptCommand command, string outputVariable = null)
        {
            // GetAwaiter().GetResult() rethrows the command's own exception rather than an
            // AggregateException, which lets tests assert exact exception types.
            command.RunCommand(Engine).GetAwaiter().GetResult();
            return outputVariable == null ? null : Engine.Variables[outputVariable];
        }

        protected string NewFile(string name, string text)
        {
            // Input files go under in/, apart from server.json and files/.
            var path = Path.Combine(Directory.CreateDirectory(Path.Combine(Folder, "in")).FullName, name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// xUnit calls Dispose after each test, and the recursive delete removes the records, the
        /// stored files and every generated image.
        /// </summary>
        public void Dispose() => Directory.Delete(Folder, true);
    }
}
