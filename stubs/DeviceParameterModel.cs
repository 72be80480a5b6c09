// Stand-in for the DTM's parameter model, the IDeviceParameterModel that the DTM hands to
// InitializeBehaviorModel. The DTM is the host program and does not run here; this keeps its
// parameters in an in-memory table by id, which its callers set and read.
using System.Collections.Generic;
using System.Xml;
using DependencyManager;
using PTKCommonProfileInterfaceLib;

namespace DtmStandIn
{
    /// <summary>
    /// In-memory parameter model that answers the DependencyManager's callbacks.
    /// </summary>
    public class DeviceParameterModel : IDeviceParameterModel
    {
        private readonly Dictionary<string, Parameter> parameters = new Dictionary<string, Parameter>();

        /// <summary>
        /// get the parameters of the device by id
        /// </summary>
        public Dictionary<string, Parameter> Parameters
        {
            get
            {
                return parameters;
            }
        }

        private bool transactionOpen;

        /// <summary>
        /// get whether a transaction is begun and not yet ended
        /// </summary>
        public bool TransactionOpen
        {
            get
            {
                return transactionOpen;
            }
        }

        public void BeginTransaction(out bool bRet)
        {
            transactionOpen = true;
            bRet = true;
        }

        public void EndTransaction(out bool bRet)
        {
            transactionOpen = false;
            bRet = true;
        }

        /// <summary>
        /// Answers "Method.ParamId:" entries with a parameterInfo element holding one wmP element
        /// per known id; bRet is false when an asked id is not in the table.
        /// </summary>
        public void GetParameters(string parameterIds, out string parameterInfo, out bool bRet)
        {
            bRet = true;
            var xmlDocument = new XmlDocument();
            XmlElement rootElement = xmlDocument.CreateElement("parameterInfo");
            xmlDocument.AppendChild(rootElement);

            foreach (string entry in parameterIds.Split(new[] { ':' }, System.StringSplitOptions.RemoveEmptyEntries))
            {
                string id = entry.Substring(entry.IndexOf('.') + 1);
                Parameter parameter;
                if (!parameters.TryGetValue(id, out parameter))
                {
                    bRet = false;
                    continue;
                }

                XmlElement element = xmlDocument.CreateElement("wmP");
                element.SetAttribute("id", id);
                element.SetAttribute("val", parameter.Value);
                element.SetAttribute("type", parameter.Datatype);
                rootElement.AppendChild(element);
            }
            parameterInfo = xmlDocument.OuterXml;
        }

        /// <summary>
        /// Stores the val of each wmP element under its id less the "Method." part.
        /// </summary>
        public void SetParameters(string parameterInfo, out bool bRet)
        {
            var xmlDocument = new XmlDocument { XmlResolver = null };
            xmlDocument.LoadXml(parameterInfo);

            foreach (XmlElement element in xmlDocument.GetElementsByTagName("wmP"))
            {
                string id = element.GetAttribute("id");
                SetValue(id.Substring(id.IndexOf('.') + 1), element.GetAttribute("val"));
            }
            bRet = true;
        }

        /// <summary>
        /// Stores a value under its id; a new id gets Datatype String, a known one keeps its own.
        /// </summary>
        public void SetValue(string id, string value)
        {
            Parameter parameter;
            if (!parameters.TryGetValue(id, out parameter))
            {
                parameter = new Parameter { Datatype = "String" };
                parameters.Add(id, parameter);
            }
            parameter.Value = value;
        }
    }
}
