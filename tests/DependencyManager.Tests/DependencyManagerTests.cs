using DtmStandIn;
using Xunit;

namespace DependencyManager.Tests
{
    public class DependencyManagerTests : System.IDisposable
    {
        private readonly RepositoryFiles files = new RepositoryFiles();

        public void Dispose()
        {
            files.Dispose();
        }

        private static bool Initialize(string ddxml)
        {
            bool bRet;
            new DependencyManager().InitializeBehaviorModel(new DeviceParameterModel(), ddxml, out bRet);
            return bRet;
        }

        [Fact]
        public void InitializeBehaviorModel_LoadsBehavioursAndCompilesTheirLogic()
        {
            Assert.True(Initialize(RepositoryFiles.PumpDdxml(files.WriteLogicFile(RepositoryFiles.PumpLogic))));
        }

        [Fact]
        public void InitializeBehaviorModel_FailsOnIllFormedDdxmlOrLogicThatDoesNotCompile()
        {
            Assert.False(Initialize("<device><conditionalBehavior uniqueID=\"B1\""));
            Assert.False(Initialize(RepositoryFiles.PumpDdxml(files.WriteLogicFile("public bool IsOn(string mode) { return mode; }\n"))));
        }

        [Fact]
        public void UnloadBehaviorModel_Succeeds()
        {
            var manager = new DependencyManager();
            bool bRet;
            manager.InitializeBehaviorModel(new DeviceParameterModel(), RepositoryFiles.PumpDdxml(files.WriteLogicFile(RepositoryFiles.PumpLogic)), out bRet);
            manager.UnloadBehaviorModel(out bRet);
            Assert.True(bRet);
        }
    }
}
