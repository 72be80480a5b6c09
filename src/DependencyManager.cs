/*
 * COM clients reach the behavior model through a COM-visible class that implements
 * IDependencyManager and hands every call, unchanged, to one CoreManager instance held for the
 * object's lifetime. A constants class in the same file holds the string and char values used by
 * the dependency code, including the repository folder that GetRepositoryFolderPath combines with
 * the common application data folder.
 */
using System;
using System.Runtime.InteropServices;
using PTKCommonProfileInterfaceLib;

namespace DependencyManager
{
        /// <summary>
        /// Managed realization of the interface IDependencyManager.
        /// </summary>
        [System.Runtime.InteropServices.ProgId("DependencyManagerClassID")]
        [System.Runtime.InteropServices.ComVisible(true)]
        [System.Runtime.InteropServices.Guid("E7E7C8B0-4ECB-4c0e-96A4-1DB5685C735B")]
        public class DependencyManager : IDependencyManager
        {
            /// <summary>
            /// Created with the object and never replaced, so initialize, parameter-change, execute
            /// and unload calls made on the same DependencyManager all share this one CoreManager.
            /// </summary>
            readonly CoreManager coreManager = new CoreManager();


            //method call from device relevant control dll
            public void InitializeBehaviorModel(IDeviceParameterModel deviceCallback, string xmlInParameter, out bool bRet)
            {
                // bRet is whatever CoreManager assigns and goes straight back to the COM caller.
                coreManager.InitializeBehaviorModel(deviceCallback, xmlInParameter, out bRet);

            }
            //executes the conditional behavior
            public void ParameterChanged(string xmlParameterId)
            {
                coreManager.ParameterChanged(xmlParameterId);

            }

            // unloads the dependency model
            public void UnloadBehaviorModel(out bool bRet)
            {
                coreManager.UnloadBehaviorModel(out bRet);
            }
            /// <summary>
            /// The behavior id is passed on as received, with no null or empty check at this level.
            /// </summary>
            public void ExecuteConditionalBehavior(string bstrBehaviorId)
            {
                coreManager.ExecuteConditionalBehavior(bstrBehaviorId);
            }
        }
        
            #region CONSTANTS

            /// <summary>
            /// Constants class used for dependencies
            /// </summary>
            class DependencyConstants
            {

                public const string AppDomainName = "ApplicationDomain";
                public const string Namespace = "DDXML_V4._2";
                public const string StartNode = "conditionalBehavior";
                public const string ConditionalTagId = "uniqueID";
                public const string ResourceLocator = "URI";
                public const string Trigger = "Trigger";
                public const string UniqueIdReference = "uniqueIDRef";
                public const string Method = "method";
                public const string Behaviour = "Behavior";
                public const string Type = "type";
                public const string In = "in";
                public const string Out = "out";
                public const string Identifier = "id";
                public const string Value = "val";
                public const string Parameter = "par";
                /// <summary>
                /// Separator/SeparatorChar, Terminator/TerminatorChar and Ampersand/AmpersandChar
                /// pair one symbol in string and char form, so changing one of a pair requires
                /// changing the other to match.
                /// </summary>
                public const string Separator = ":";
                public const string Terminator = ";";
                public const string RootNode = "parameterInfo";
                public const char SeparatorChar = ':';
                public const char TerminatorChar = ';';
                public const string Ampersand = "&";
                public const char AmpersandChar = '&';
                public const string TrueString = "True";
                public const string FalseString = "False";
                /// <summary>
                /// These folder constants are relative paths with backslash separators, so
                /// combining them with a base folder gives a path several folders deep on Windows.
                /// </summary>
                public const string LogicFolderPath = "Zallanex Electric\\Generic Modbus DDXML DTM\\Logics";
                public const string DependencyDllDumpPath = "Zallanex Electric\\Generic Modbus DDXML DTM\\DependencyDllDump";

                // Repository folder below the common application data folder
                public const string DdxmlRepositoryFolder = "Zallanex Electric\\PTK Generic DTM\\Logics";

            }
            #endregion

}
