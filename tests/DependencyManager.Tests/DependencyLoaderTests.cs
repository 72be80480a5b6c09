/*
 * Checks that the loader finds a DDXML file written into a repository subfolder, returns null for
 * an unknown name, and throws ArgumentException for a logic name that leads out of the repository.
 */
using System;
using System.IO;
using Xunit;

namespace DependencyManager.Tests
{
    public class DependencyLoaderTests
    {
        [Fact]
        public void RecursiveDirectorySearch_FindsDdxmlInSubfolderOnly()
        {
            using (var files = new RepositoryFiles())
            {
                // A random name keeps the search from matching any other file in the repository.
                string name = "Device_" + Guid.NewGuid().ToString("N") + ".xml";
                string path = files.WriteDdxml(name, "<device/>");

                Assert.Equal(Path.GetFullPath(path), Path.GetFullPath(DependencyLoader.RecursiveDirectorySearch(name)));
                Assert.Null(DependencyLoader.RecursiveDirectorySearch("Missing_" + Guid.NewGuid().ToString("N") + ".xml"));
            }
        }

        [Fact]
        public void GetLogicFilePath_RefusesNameOutsideRepository()
        {
            Assert.Throws<ArgumentException>(() => DependencyLoader.GetLogicFilePath("../Outside_Logic.cs"));
        }
    }
}
