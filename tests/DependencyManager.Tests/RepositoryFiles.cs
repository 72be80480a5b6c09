using System;
using System.Collections.Generic;
using System.IO;

namespace DependencyManager.Tests
{
    /// <summary>
    /// Writes DDXML and logic files into the repository folder and removes them again.
    /// </summary>
    public sealed class RepositoryFiles : IDisposable
    {
        /// <summary>
        /// Logic with a trigger (IsOn), a behaviour (Twice) and one that can be chained to its
        /// output (AddOne).
        /// </summary>
        public const string PumpLogic =
            "public bool IsOn(string mode) { return mode == \"on\"; }\n" +
            "public bool Twice(int level, out int target) { target = level * 2; return true; }\n" +
            "public bool AddOne(int target, out int limit) { limit = target + 1; return true; }\n";

        private readonly List<string> paths = new List<string>();

        public string Folder
        {
            get { return DependencyLoader.GetRepositoryFolderPath(); }
        }

        /// <summary>
        /// Writes a logic file whose class holds the given members into its DDXML folder, named as
        /// the file with its last underscore read as a dot, and returns its URI.
        /// </summary>
        public string WriteLogicFile(string members)
        {
            string version = Guid.NewGuid().ToString("N");
            string className = "Test_" + version;
            WriteFile("Test." + version, className + ".cs", "namespace DDXML_V4._2\n{\npublic class " + className + "\n{\n" + members + "}\n}\n");
            return className + ".cs";
        }

        /// <summary>
        /// Writes a DDXML file into a new subfolder and returns its full path.
        /// </summary>
        public string WriteDdxml(string fileName, string text)
        {
            return WriteFile("Test_" + Guid.NewGuid().ToString("N"), fileName, text);
        }

        /// <summary>
        /// Writes a file into a new subfolder of the repository, kept for removal, and returns its
        /// full path.
        /// </summary>
        private string WriteFile(string folderName, string fileName, string text)
        {
            string folder = Path.Combine(Folder, folderName);
            Directory.CreateDirectory(folder);
            paths.Add(folder);
            string path = Path.Combine(folder, fileName);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// A DDXML with behaviour B1 (IsOn triggers Twice: Level in, Target out) and B2 (AddOne:
        /// Target in, Limit out) in the given logic file.
        /// </summary>
        public static string PumpDdxml(string uri)
        {
            return "<device>" +
                   "<conditionalBehavior uniqueID=\"B1\" URI=\"" + uri + "\">" +
                   "<Trigger method=\"IsOn\"><par uniqueIDRef=\"Mode\"/></Trigger>" +
                   "<Behavior method=\"Twice\"><par uniqueIDRef=\"Level\" type=\"in\"/><par uniqueIDRef=\"Target\" type=\"out\"/></Behavior>" +
                   "</conditionalBehavior>" +
                   "<conditionalBehavior uniqueID=\"B2\" URI=\"" + uri + "\">" +
                   "<Behavior method=\"AddOne\"><par uniqueIDRef=\"Target\" type=\"in\"/><par uniqueIDRef=\"Limit\" type=\"out\"/></Behavior>" +
                   "</conditionalBehavior>" +
                   "</device>";
        }

        public void Dispose()
        {
            foreach (string path in paths)
            {
                if (Directory.Exists(path))
                    Directory.Delete(path, true);
            }
        }
    }
}
