// Example host: does the automation engine's part. "example SCRIPT.json" runs the script's commands
// through the engine stand-in; "example --edit CommandName" opens that command's editor window.
// The server stand-in's folder is RENLATO_SERVER_FOLDER (default: server-data), seeded on first use.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RenlaTo.Commands.Platform.Library;
using RenlaTo.Core.Command;
using RenlaTo.Core.Infrastructure;
using RenlaTo.Core.UI.Forms;
using RenlaTo.Platform.SDK;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

/// <summary>
/// Command-line host with two modes: it opens one command's editor window, or it runs a JSON
/// script's commands against a local server folder.
/// </summary>
static class Program
{
    static int Main(string[] args)
    {
        // Maps every concrete ScriptCommand subclass in the assembly of ServerUIControls by its
        // short type name. Two such classes with the same name would make ToDictionary throw, and
        // an unknown name later throws KeyNotFoundException.
        var commandTypes = typeof(ServerUIControls).Assembly.GetTypes()
            .Where(t => t.IsSubclassOf(typeof(ScriptCommand)) && !t.IsAbstract).ToDictionary(t => t.Name);
        // Editor mode needs exactly the two arguments "--edit CommandName". The command is built
        // with its parameterless constructor, and no script or server folder is touched.
        if (args.Length == 2 && args[0] == "--edit")
        {
            // As the studio does, an error in an editor event is reported and the window stays open.
            Application.ThreadException += (sender, e) => Console.Error.WriteLine(e.Exception.Message);
            // Application.Run blocks until the editor window is closed, and only then does the
            // process return 0.
            Application.Run(new CommandEditorForm((ScriptCommand)Activator.CreateInstance(commandTypes[args[1]])));
            return 0;
        }
        // Any other argument count, including none or "--edit" alone, prints the usage and exits
        // with 2.
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: example SCRIPT.json | example --edit CommandName");
            return 2;
        }

        var serverFolder = Environment.GetEnvironmentVariable("RENLATO_SERVER_FOLDER") ?? "server-data";
        // The seed file is copied only when the records file is missing, so later runs keep what
        // earlier scripts changed. The seed is looked up beside the executable, not in the working
        // folder.
        if (!File.Exists(ServerRecords.FileName(serverFolder)))
        {
            Directory.CreateDirectory(serverFolder);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed", "server.json"), ServerRecords.FileName(serverFolder));
        }
        var engine = new AutomationEngineInstance(serverFolder);
        var script = JObject.Parse(File.ReadAllText(args[0]));
        // A missing Variables section gives an empty loop. Arrays become List<string>, integer
        // tokens become int, and other scalars keep their JValue value; for example {"n": 3,
        // "tags": ["a","b"]} stores the int 3 and a two-item list.
        foreach (var variable in (JObject)script["Variables"] ?? new JObject())
            engine.Variables[variable.Key] = variable.Value is JArray list ? list.ToObject<System.Collections.Generic.List<string>>()
                : variable.Value.Type == JTokenType.Integer ? (object)variable.Value.ToObject<int>() : ((JValue)variable.Value).Value;

        foreach (JObject saved in script["Commands"])
        {
            var command = (ScriptCommand)Activator.CreateInstance(commandTypes[(string)saved["CommandName"]]);
            // Only properties named v_... are copied, each as its string form. A v_ name that the
            // command class lacks makes GetProperty return null, so SetValue throws.
            foreach (var property in saved.Properties().Where(p => p.Name.StartsWith("v_")))
                command.GetType().GetProperty(property.Name).SetValue(command, (string)property.Value);
            Console.WriteLine("> " + command.GetDisplayValue());
            try
            {
                // Commands run one at a time in file order. The first failure prints its message
                // and exits with 1, without printing any variables.
                command.RunCommand(engine).GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"{command.CommandName} failed: {e.Message}");
                return 1;
            }
        }
        // On success each variable is printed as JSON, for example n = 3 or tags = ["a","b"].
        foreach (var variable in engine.Variables)
            Console.WriteLine($"{variable.Key} = {JsonConvert.SerializeObject(variable.Value)}");
        return 0;
    }
}
