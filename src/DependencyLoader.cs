using System;
using System.Diagnostics;
using System.Reflection;
using System.IO;
using Microsoft.CSharp;
using System.CodeDom.Compiler;

namespace DependencyManager
{
    public class DependencyLoader
    {
        /// <summary>
        /// This function prepares an assemble by compiling the logic files.
        /// </summary>
        /// <param name="logicFiles">Array of logic file names</param>
        /// <returns>Assembly that contains the behaviors from logic files</returns>
      
          public Assembly PrepareAssembly(string[] logicFiles)
        {
            CSharpCodeProvider provider = new CSharpCodeProvider();
            CompilerParameters compilerParameters = new CompilerParameters();
            compilerParameters.GenerateExecutable = false;
            compilerParameters.GenerateInMemory = true;
            // Each entry is replaced in place with its repository path, so the caller's array
            // holds full paths once this returns.
            for (int i = 0; i < logicFiles.Length; i++)
            {
                logicFiles[i] = GetLogicFilePath(logicFiles[i]);
            }
            // A file outside the repository folder throws from GetLogicFilePath before this call,
            // so nothing is compiled in that case.
            CompilerResults compilerResults = provider.CompileAssemblyFromFile(compilerParameters, logicFiles);
            // Any compiler error, warning or not, makes the result null; callers must check for
            // null rather than expect an exception.
            if (compilerResults.Errors.Count == 0)
            {
                return compilerResults.CompiledAssembly;
            }
            return null;
        }

        /// <summary>
        /// Returns the first .xml file whose full path contains the target text, or null when none
        /// matches or the search throws.
        /// </summary>
        public static string RecursiveDirectorySearch(string targetFileName)
        {
            try
            {
                string ddxmlRepositoryPath = GetRepositoryFolderPath();
                string[] directoriesArray = Directory.GetDirectories(ddxmlRepositoryPath);
                
                // Only subfolders are searched, so .xml files placed directly in the repository
                // folder are never found.
                foreach (string subDirectory in directoriesArray)
                {
                    string[] files = Directory.GetFiles(subDirectory, "*.xml", SearchOption.AllDirectories);
                    foreach (string fileFullPath in files)
                    {
                        // This is a substring test on the whole path, so a short target can match
                        // a folder name or a longer file name.
                        if(fileFullPath.Contains(targetFileName))
                        {
                            return fileFullPath;

                        }

                        
                    }

                }
            }
            catch (Exception ex)
            {
                // Errors such as a missing repository folder are traced and end in a null result,
                // not an exception.
                Trace.WriteLine(ex.Message);
            }

            return null;
        }

        /// <summary>
        /// This funcion returns the repository folder path.
        /// </summary>
        /// <returns>The repository path</returns>
        public static string GetRepositoryFolderPath()
        {
       
            string commonProgramDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string ddxmlRepositoryPath = System.IO.Path.Combine(commonProgramDataFolder, DependencyConstants.DdxmlRepositoryFolder); 
            return ddxmlRepositoryPath;
        }

       

        /// <summary>
        /// This funcion returns the logic file path from repository folder.
        /// </summary>
        /// <param name="logicFileName">The logic file name</param>
        /// <returns>The logic file path</returns>
        public static string GetLogicFilePath(string logicFileName)
        {

            // Get the repositoryFolder path
            string repositoryFolderPath = GetRepositoryFolderPath();

            // Part of the name before the last underscore
            string fullDdxmlFileName = logicFileName.Substring(0, logicFileName.LastIndexOf('_'));

            // Part of the name between the last underscore and the extension
            string extractDdXmlFileName = logicFileName.Substring(logicFileName.LastIndexOf('_') + 1, logicFileName.LastIndexOf('.') - (logicFileName.LastIndexOf('_') + 1));

            // Join both parts with a dot
            string ddxmlFileName = fullDdxmlFileName + "." + extractDdXmlFileName;

            // Add Logic file folder to logic file name
            string logicFilePath = System.IO.Path.Combine(repositoryFolderPath, ddxmlFileName, logicFileName);

            // The logic file has to stay inside the repository folder
            string repositoryFullPath = System.IO.Path.GetFullPath(repositoryFolderPath)
                .TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar)
                + System.IO.Path.DirectorySeparatorChar;
            // GetFullPath resolves ".." parts, so a name like "..\\x_a.cs" lands outside the
            // repository and is rejected below.
            string logicFileFullPath = System.IO.Path.GetFullPath(logicFilePath);
            // The repository path ends with a separator so that a sibling folder whose name starts
            // with the same text does not pass.
            if (!logicFileFullPath.StartsWith(repositoryFullPath, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Logic file is not located in the repository folder.", "logicFileName");
            }

            return logicFilePath;
        }
      
    }
}
