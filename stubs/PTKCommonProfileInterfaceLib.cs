// Stand-in for the DTM's COM interop library PTKCommonProfileInterfaceLib, which no registry
// serves. It holds only the interface members that the DependencyManager calls or implements, in
// the form its callers use them.
namespace PTKCommonProfileInterfaceLib
{
    /// <summary>
    /// The component interface that the DTM calls on the DependencyManager.
    /// </summary>
    public interface IDependencyManager
    {
        void InitializeBehaviorModel(IDeviceParameterModel deviceCallback, string xmlInParameter, out bool bRet);

        void ParameterChanged(string xmlParameterId);

        void UnloadBehaviorModel(out bool bRet);

        void ExecuteConditionalBehavior(string bstrBehaviorId);
    }

    /// <summary>
    /// The callback into the DTM's parameter model, handed to InitializeBehaviorModel.
    /// </summary>
    public interface IDeviceParameterModel
    {
        void BeginTransaction(out bool bRet);

        void EndTransaction(out bool bRet);

        void GetParameters(string parameterIds, out string parameterInfo, out bool bRet);

        void SetParameters(string parameterInfo, out bool bRet);
    }
}
