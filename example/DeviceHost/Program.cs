/*
 * Runs a console host that finds a named DDXML file under the repository folder and loads it into
 * a DependencyManager with an in-memory DeviceParameterModel. It then reads commands line by line.
 * "set" writes a value into the model and reports the change to the manager, "run" executes a
 * behaviour by id, and "show" lists the model's parameters. A failing command prints its error and
 * the loop goes on. Bad usage, a missing file or an exception while loading returns 1; otherwise
 * the model is unloaded and 0 is returned.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using DependencyManager;
using DtmStandIn;

namespace DeviceHost
{
    /// <summary>
    /// Plays the DTM's part: loads a DDXML from the repository into the DependencyManager with the
    /// stand-in parameter model, then takes commands from standard input.
    /// </summary>
    public static class Program
    {
        private const string Commands = "commands: set ID VALUE | run [ID] | show | quit";

        public static int Main(string[] args)
        {
            // Passing true sends Trace output to standard error, keeping it apart from the command
            // replies.
            Trace.Listeners.Add(new ConsoleTraceListener(true));

            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: DeviceHost NAME");
                return 1;
            }

            string ddxmlPath = DependencyLoader.RecursiveDirectorySearch(args[0]);
            if (ddxmlPath == null)
            {
                Console.Error.WriteLine(args[0] + " not found in " + DependencyLoader.GetRepositoryFolderPath());
                return 1;
            }

            var dependencyManager = new DependencyManager.DependencyManager();
            var model = new DeviceParameterModel();
            bool bRet;
            try
            {
                // A false bRet is only printed; only an exception stops the host here.
                dependencyManager.InitializeBehaviorModel(model, File.ReadAllText(ddxmlPath), out bRet);
                Console.WriteLine("InitializeBehaviorModel: " + bRet);
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine("error: " + exception.Message);
                return 1;
            }

            string line;
            // The loop ends at end of input, where ReadLine gives null, or on a line that reads
            // "quit" once trimmed.
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                // At most three pieces are kept, so a value may hold spaces: "set Mode on high"
                // gives set, Mode and "on high".
                string[] words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    if (words.Length == 3 && words[0] == "set")
                    {
                        // The value is stored before ParameterChanged, so the model already holds
                        // it when the manager is told of the change.
                        model.SetValue(words[1], words[2]);
                        dependencyManager.ParameterChanged(words[1]);
                    }
                    else if (words.Length > 0 && words.Length <= 2 && words[0] == "run")
                        dependencyManager.ExecuteConditionalBehavior(words.Length == 2 ? words[1] : "");
                    else if (words.Length == 1 && words[0] == "show")
                    {
                        // Ordinal order lists ids the same way under any culture; the first Value
                        // is the Parameter and the second is its text.
                        foreach (var parameter in model.Parameters.OrderBy(item => item.Key, StringComparer.Ordinal))
                            Console.WriteLine(parameter.Key + " = " + parameter.Value.Value);
                    }
                    else
                        Console.WriteLine(Commands);
                }
                catch (Exception exception)
                {
                    // Catching here keeps the loop running after a bad command.
                    Console.Error.WriteLine("error: " + exception.Message);
                }
            }

            // Unloading runs whether the loop ended on quit or on end of input.
            dependencyManager.UnloadBehaviorModel(out bRet);
            Console.WriteLine("UnloadBehaviorModel: " + bRet);
            return 0;
        }
    }
}
