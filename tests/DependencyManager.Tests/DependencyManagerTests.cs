using DtmStandIn;
using Xunit;

namespace DependencyManager.Tests
{
    public class DependencyManagerTests : System.IDisposable
    {
        private readonly RepositoryFiles files = new RepositoryFiles();

        private readonly DeviceParameterModel model = new DeviceParameterModel();

        private readonly DependencyManager manager = new DependencyManager();

        public void Dispose()
        {
            files.Dispose();
        }

        private bool Initialize(string ddxml)
        {
            bool bRet;
            manager.InitializeBehaviorModel(model, ddxml, out bRet);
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
            // The DDXML is cut off mid-tag, so it is not well-formed XML.
            Assert.False(Initialize("<device><conditionalBehavior uniqueID=\"B1\""));
            // IsOn returns a string from a method declared bool, so the logic cannot compile.
            Assert.False(Initialize(RepositoryFiles.PumpDdxml(files.WriteLogicFile("public bool IsOn(string mode) { return mode; }\n"))));
        }

        private void Load(string ddxml)
        {
            Assert.True(Initialize(ddxml));
        }

        private void LoadPump(string mode)
        {
            Load(RepositoryFiles.PumpDdxml(files.WriteLogicFile(RepositoryFiles.PumpLogic)));
            // The parameters are set after Load, since they only need to be in the model when a
            // behaviour runs.
            Set("Mode", mode, "String");
            Set("Level", "3", "Int32");
        }

        private void Set(string id, string value, string datatype)
        {
            // Writing the table directly lets a test choose the Datatype; SetValue would give a
            // new id the Datatype String.
            model.Parameters[id] = new Parameter { Value = value, Datatype = datatype };
        }

        private string Value(string id)
        {
            Parameter parameter;
            return model.Parameters.TryGetValue(id, out parameter) ? parameter.Value : null;
        }

        [Fact]
        public void UnloadBehaviorModel_Succeeds()
        {
            LoadPump("on");
            bool bRet;
            manager.UnloadBehaviorModel(out bRet);
            Assert.True(bRet);
        }

        [Fact]
        public void ParameterChanged_RunsTriggeredBehaviourAndTheOneChainedToItsOutput()
        {
            LoadPump("on");
            manager.ParameterChanged("Mode");
            // Mode "on" makes IsOn true, so Twice runs with Level 3 and sets Target to 6. Target
            // is B2's in parameter, so AddOne then runs and sets Limit to 7.
            Assert.Equal("6", Value("Target"));
            Assert.Equal("7", Value("Limit"));
        }

        [Fact]
        public void ParameterChanged_ChangesNothingForFalseTriggerOrUnusedId()
        {
            LoadPump("off");
            // Mode "off" makes IsOn false, so Twice never runs and Target is never created.
            manager.ParameterChanged("Mode");
            Assert.Null(Value("Target"));

            Set("Mode", "on", "String");
            // "Other" is no trigger parameter of any behaviour, so nothing runs even though Mode
            // is now "on".
            manager.ParameterChanged("Other");
            Assert.Null(Value("Target"));
            Assert.False(model.TransactionOpen);
        }

        [Fact]
        public void ExecuteConditionalBehavior_RunsBehaviourByIdAndItsChain()
        {
            LoadPump("on");
            // B1 is run by its id, and B2 follows through Target, giving the same 6 and 7.
            manager.ExecuteConditionalBehavior("B1");
            Assert.Equal("6", Value("Target"));
            Assert.Equal("7", Value("Limit"));
        }

        [Fact]
        public void ExecuteConditionalBehavior_UnknownIdRunsNothingAndEmptyIdRunsEveryBehaviourWithArrayInputs()
        {
            string uri = files.WriteLogicFile(
                "public bool Sum(int[] values, out int total) { total = 0; foreach (int v in values) total += v; return true; }\n" +
                "public bool Negate(sbyte[] values, out sbyte[] negated) { negated = new sbyte[values.Length]; for (int i = 0; i < values.Length; i++) negated[i] = (sbyte)-values[i]; return true; }\n");
            Load("<device>" +
                 "<conditionalBehavior uniqueID=\"S\" URI=\"" + uri + "\"><Behavior method=\"Sum\"><par uniqueIDRef=\"Values\" type=\"in\"/><par uniqueIDRef=\"Total\" type=\"out\"/></Behavior></conditionalBehavior>" +
                 "<conditionalBehavior uniqueID=\"N\" URI=\"" + uri + "\"><Behavior method=\"Negate\"><par uniqueIDRef=\"Offsets\" type=\"in\"/><par uniqueIDRef=\"Negated\" type=\"out\"/></Behavior></conditionalBehavior>" +
                 "</device>");
            // Sum takes Values as int[] and Negate takes Offsets as sbyte[], both from
            // comma-separated text.
            Set("Values", "1,2,3", "Array");
            Set("Offsets", "-3,1", "Array");

            manager.ExecuteConditionalBehavior("Unknown");
            // Only Values and Offsets remain, so no output was written.
            Assert.Equal(2, model.Parameters.Count);
            Assert.False(model.TransactionOpen);

            // An empty id runs both behaviours: 1+2+3 gives Total 6, and negating -3,1 gives 3,-1,
            // written with a comma after each element.
            manager.ExecuteConditionalBehavior("");
            Assert.Equal("6", Value("Total"));
            Assert.Equal("3,-1,", Value("Negated"));
        }
    }
}
