/*
 * Runs conditional behaviours, read from an XML definition, against a device parameter model
 * reached through IDeviceParameterModel. InitializeBehaviorModel has to run first: it stores the
 * callback, parses the definition into ConditionalBehaviour entries, records which parameter ids
 * feed them and builds one assembly from their logic resources. ParameterChanged and
 * ExplicitDependencyExecution then open a transaction, fetch missing values from the device into
 * dataStore, and call trigger and behaviour methods by reflection. They follow each output into
 * the behaviours that consume it, send the collected results back as XML and end the transaction.
 * Results pass between these steps as a "Method.Id:value;" string, with dataStore and
 * persistentChainedParameters holding state across them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using System.Reflection;
using PTKCommonProfileInterfaceLib;
using System.Diagnostics;

namespace DependencyManager
{
     public class CoreManager
     {
         /// <summary>
         /// Result of callBack.BeginTransaction; the entry points do their work only when it comes
         /// back true.
         /// </summary>
         private bool beginTransaction;
         private bool endTransaction;


         /// <summary>
         /// Assembly that DependencyLoader builds from the behaviours' logic resources.
         /// ExecuteDependency looks up logic classes here and does nothing while it is null.
         /// </summary>
         private Assembly compiledAssembly;
         
         /// <summary>
         /// Every "Method.Id:value" entry already fed into chaining during the current
         /// ParameterChanged call. ExecuteChainDependency treats entries found here as seen, which
         /// is what lets its recursion stop. Only ParameterChanged clears it.
         /// </summary>
         private readonly List<string> persistentChainedParameters = new List<string>();
         
         /// <summary>
         /// Distinct ids of all in and trigger parameters across every behaviour, built once in
         /// InitializeBehaviorModel. ParameterChanged uses it to drop ids that no behaviour uses
         /// without scanning the behaviours.
         /// </summary>
         private List<string> listOfInAndTriggerPars = new List<string>();
         
         /// <summary>
         /// Parsed behaviours keyed by their uniqueID attribute. Only behaviours with a behaviour
         /// method and at least one in or out parameter are kept.
         /// </summary>
         private Dictionary<string,ConditionalBehaviour> conditionalBehaviours = new Dictionary<string, ConditionalBehaviour>();
         
         /// <summary>
         /// Parameter values by id for the current run, filled from device replies by
         /// PopulateDataStore and from method outputs by UpdateDataStore. EvaluateDependency does
         /// not request ids that are already present here.
         /// </summary>
         private Dictionary<string, Parameter> dataStore = new Dictionary<string, Parameter>();

         /// <summary>
         /// Device model that opens and ends transactions and answers GetParameters and
         /// SetParameters; InitializeBehaviorModel sets it.
         /// </summary>
         private IDeviceParameterModel callBack;

         /// <summary>
         /// Sets bRet true only when at least one behaviour was parsed and the logic assembly was
         /// built. An empty parse result, whether from bad XML or from no usable behaviour, gives
         /// false without trying to build anything.
         /// </summary>
         public void InitializeBehaviorModel(IDeviceParameterModel deviceCallback, string xmlInParameter,out bool bRet)
         {
             // Stored before parsing, even if initialisation then fails, because ParameterChanged
             // and ExplicitDependencyExecution call it without a null check.
             callBack = deviceCallback;

            // Parse errors are traced inside the parser and leave whatever behaviours were added
            // before the error, so the count check below is the only failure signal here.
            ExtractConditionalBehaviours(xmlInParameter);
             
             if (conditionalBehaviours.Count > 0)
             {
               List<string> keyList = new List<string>(conditionalBehaviours.Keys);

                foreach (string key in keyList)
                {
                   // Builds the union of in and trigger ids. The Where filter is evaluated as
                   // items are added, so each id is kept once: behaviours with in ids A,B and
                   // trigger ids B,C give A,B,C.
                   if (conditionalBehaviours[key].InPara.Count > 0)
                         foreach (string item in conditionalBehaviours[key].InPara.Where(item => !listOfInAndTriggerPars.Contains(item)))
                             listOfInAndTriggerPars.Add(item);

                        if (conditionalBehaviours[key].TriggerParameters.Count>0)
                             foreach (string trPar in conditionalBehaviours[key].TriggerParameters.Where(trPar => !listOfInAndTriggerPars.Contains(trPar)))
                                 listOfInAndTriggerPars.Add(trPar);
                    }

                // Each distinct resource goes to the loader once, even when several behaviours
                // share it.
                List<string> dependentResources = new List<string>();
                foreach (string key in keyList)
                {
                    string resource = conditionalBehaviours[key].ResourceIdentifier;
                    if (!dependentResources.Contains(resource))
                        dependentResources.Add(resource);
                }

                 DependencyLoader load=new DependencyLoader();
                 // All resources go into one call, so every logic class ends up in the single
                 // assembly that ExecuteDependency searches.
                 compiledAssembly = load.PrepareAssembly(dependentResources.ToArray());

                 if (compiledAssembly != null)
                 {
                     bRet = true;
                 }
                 else
                 {
                     bRet = false;
                     Trace.WriteLine(Resource.LogicFile_Loading_Error);
                 }
             }
             else
             {
                 // Nothing was parsed, so no assembly is built and compiledAssembly keeps its
                 // previous value.
                 bRet = false;
                 Trace.WriteLine(Resource.CoreManager_InitializeBehaviorModel_DDXML_Parsing_Error_or_Corrupt_Ill_Formed_DDXML_passed);
             }
         }
         
        /// <summary>
        /// Handles a change of one device parameter. Every behaviour that takes the id as an in or
        /// trigger parameter is tried in dictionary order. The first behaviour whose update the
        /// device accepts ends the transaction and stops the loop. Nothing runs if BeginTransaction
        /// reports false.
        /// </summary>
        public void ParameterChanged(string xmlParameterId)
         {
             callBack.BeginTransaction(out beginTransaction);

             if (beginTransaction)
             {
                 bool transactionEnded = false;

                 // Each change starts with an empty store and an empty chain history, so values
                 // cached by earlier calls are fetched again and earlier entries can chain again.
                 dataStore.Clear();
                 
                 persistentChainedParameters.Clear();
                 
                 // Declared outside the loop, so when the device rejects one behaviour's update,
                 // those entries stay in the string and are sent again with the next matching
                 // behaviour's results.
                 string parametersToSet = string.Empty;

                 // An id that no behaviour uses skips straight to ending the transaction.
                 if (listOfInAndTriggerPars.Contains(xmlParameterId))
                 {
                     //find condition and proceed
                     foreach (var key in conditionalBehaviours.Keys)
                     {
                         if (conditionalBehaviours[key].TriggerParameters.Contains(xmlParameterId) || conditionalBehaviours[key].InPara.Contains(xmlParameterId))
                         {
                             string stringToGet = string.Empty;
                             bool value;

                             //get parameters from Device model in a parameterised xml format
                             string evaluationString = EvaluateDependency(key);

                             // Asks the device only for values not yet in dataStore. The value
                             // flag reports whether the reply in stringToGet can be used; when it
                             // is false, this behaviour is skipped.
                             callBack.GetParameters(evaluationString,out stringToGet,out value);
                             
                             if (value)
                             {
                                 //populate the data store
                                 PopulateDataStore(stringToGet);
                                 //initialize object array - behaviour will have only in and out params - also populate in values fetched from dataStore

                                 var inputs = new object[conditionalBehaviours[key].InPara.Count + conditionalBehaviours[key].OutPara.Count];
                                 string currentResourceId = conditionalBehaviours[key].ResourceIdentifier;

                                 // Calls the trigger and the behaviour, and appends one
                                 // "Method.OutId:value;" entry per output to parametersToSet.
                                 ExecuteDependency(ref parametersToSet, inputs, key, currentResourceId);


                                 // Splitting on ';' leaves one empty string after the last
                                 // separator, which Remove drops; "Calc.P3:5;" gives
                                 // ["Calc.P3:5"].
                                 List<string> chainedParameters = new List<string>(parametersToSet.Split(';'));
                                 chainedParameters.Remove(string.Empty);

                                 // Runs the behaviours fed by these outputs. The result is the
                                 // same string extended with their outputs.
                                 parametersToSet = ExecuteChainDependency(ref parametersToSet, chainedParameters);

                                 // Turns the accumulated entries into the XML form that
                                 // SetParameters takes.
                                 string modelParametersToSet = GenerateParameterUpdates(parametersToSet);



                                 bool setStatus;
                                 // EndTransaction is called here when the device model accepts the
                                 // update, and otherwise once the loop is done.
                                 callBack.SetParameters(modelParametersToSet, out setStatus);
                                 if (setStatus)
                                 {
                                     Trace.WriteLine(Resource.CoreManager_ExplicitDependencyExecution_Hitting_End_Transaction_now_);
                                     dataStore.Clear();
                                     Trace.WriteLine(Resource.CoreManager_ExplicitDependencyExecution_Datastore_Cleared_);
                                     callBack.EndTransaction(out endTransaction);
                                     transactionEnded = true;
                                     // Only the first accepted update is applied; matching
                                     // behaviours later in the dictionary are not run.
                                     break;
                                 }
                             }
                         }
                     }
                 }

                 // An unused id or a failed fetch or set must not leave the transaction open.
                 if (!transactionEnded)
                     callBack.EndTransaction(out endTransaction);
             }

             // Traced whether or not a transaction was opened.
             Trace.WriteLine(Resource.CoreManager_ParameterChanged_Dependency_Manager_Ended);
         }

         /// <summary>
         /// Drops the parsed state while keeping callBack and compiledAssembly. Afterwards the
         /// other methods must not be called, because they use these fields without null checks.
         /// </summary>
         public void UnloadBehaviorModel(out bool bRet)
         {
            dataStore=null;
            conditionalBehaviours=null;
            listOfInAndTriggerPars=null;
            bRet = true;
         }

         /// <summary>
         /// Public entry that runs one behaviour by id, or every behaviour for an empty id; all the
         /// work happens in ExplicitDependencyExecution.
         /// </summary>
         public void ExecuteConditionalBehavior(string bstrBehaviorId)
         {
             ExplicitDependencyExecution(bstrBehaviorId);
         }

         /// <summary>
         /// Reads each conditionalBehavior element: its uniqueID and URI attributes, a Trigger
         /// child with its parameter references, and a Behavior child whose children become ordered
         /// in and out parameters. Any exception ends parsing with a trace, keeping the behaviours
         /// added so far. This includes a missing attribute, a null key or a duplicate uniqueID on
         /// Add.
         /// </summary>
         private void ExtractConditionalBehaviours(string xmlInParameter)
         {
             // With XmlResolver set to null, no external resources that the document references
             // are resolved while loading.
             var xmlDocument=new XmlDocument { XmlResolver = null };

             try
             {
                 xmlDocument.LoadXml(xmlInParameter);

                 // Matches elements with this name at any depth, not only children of the root.
                 XmlNodeList conditionalBehaviourList = xmlDocument.GetElementsByTagName("conditionalBehavior");


                 foreach (XmlNode conditionalBehaviorNode in conditionalBehaviourList)
                 {
                     var conditionalBehaviourObject = new ConditionalBehaviour();

                     // A node without attributes is still read, leaving ConditionalTagId and
                     // ResourceIdentifier null; a null ConditionalTagId then makes the Add below
                     // throw.
                     if (conditionalBehaviorNode.Attributes != null && conditionalBehaviorNode.Attributes.Count > 0)
                     {
                         // A missing attribute makes the indexer return null, so .Value throws and
                         // the catch ends the whole parse. An attribute that is present but empty
                         // only skips this behaviour.
                         if (string.IsNullOrEmpty(conditionalBehaviorNode.Attributes["uniqueID"].Value))
                             continue;

                         conditionalBehaviourObject.ConditionalTagId = conditionalBehaviorNode.Attributes["uniqueID"].Value;

                         if (string.IsNullOrEmpty(conditionalBehaviorNode.Attributes["URI"].Value))
                             continue;

                         conditionalBehaviourObject.ResourceIdentifier = conditionalBehaviorNode.Attributes["URI"].Value;
                     }


                     if (conditionalBehaviorNode.HasChildNodes)
                     {


                         foreach (XmlNode node in conditionalBehaviorNode)
                         {
                             // Only element children are read; text and comments are passed over.
                             if (node.NodeType == XmlNodeType.Comment || node.NodeType != XmlNodeType.Element) 
                                continue;

                             // Trigger and Behavior are matched case-sensitively.
                             if (node.Name.Equals("Trigger"))
                             {
                                 // An empty trigger method stops reading all remaining children of
                                 // this behaviour. A Behavior that follows it is then never read,
                                 // so BehaviourMethod stays null and the behaviour is dropped.
                                 if(string.IsNullOrEmpty(node.Attributes["method"].Value))
                                    break;

                                 conditionalBehaviourObject.TriggerMethod = node.Attributes["method"].Value;
                                 // TriggerExists makes ExecuteDependency call the trigger method
                                 // first and run the behaviour only when the trigger returns true.
                                 conditionalBehaviourObject.TriggerExists = true;
                                 if (node.HasChildNodes)
                                 {
                                   
                                         
                                    // References are kept in document order, which must match the
                                    // trigger method's parameter order because ExecuteDependency
                                    // binds them by position. The first child without attributes,
                                    // such as a text or comment node, or with an empty
                                    // uniqueIDRef, ends the list.
                                    foreach (XmlNode node1 in node)
                                    {
                                        if(node1.Attributes==null || node1.Attributes["uniqueIDRef"].Value==string.Empty)
                                            break;

                                        conditionalBehaviourObject.TriggerParameters.Add(node1.Attributes["uniqueIDRef"].Value);
                                    }
                                 }
                             }

                            // A Behavior with an empty method is ignored; if it is the only one,
                            // the behaviour is dropped below.
                            if (node.Name.Equals("Behavior") && !string.IsNullOrEmpty(node.Attributes["method"].Value))
                                {
                                    conditionalBehaviourObject.BehaviourMethod = node.Attributes["method"].Value;

                                    // First pass: BehaviourParaSequence receives each referenced
                                    // id once, in document order. PrepareObjectArray walks this
                                    // order to fill the argument array.
                                    foreach (XmlNode param in node)
                                    {
                                       if (param.NodeType != XmlNodeType.Comment && param.NodeType == XmlNodeType.Element && param.Attributes != null && param.Attributes["uniqueIDRef"].Value !=string.Empty && !conditionalBehaviourObject.BehaviourParaSequence.Contains(param.Attributes["uniqueIDRef"].Value))
                                          conditionalBehaviourObject.BehaviourParaSequence.Add(param.Attributes["uniqueIDRef"].Value);

                                    }

                                    // Second pass sorts the ids into InPara and OutPara. Unlike
                                    // the sequence, these lists are not checked for repeats, and
                                    // an empty reference ends the pass.
                                    foreach (XmlNode param in node)
                                    {

                                        if (param.NodeType != XmlNodeType.Comment && param.NodeType == XmlNodeType.Element && param.Attributes!=null)
                                        {
                                           string uniqueParamId = string.Empty;
                                            if (param.Attributes["uniqueIDRef"].Value !=string.Empty)
                                                uniqueParamId = param.Attributes["uniqueIDRef"].Value;
                                            else
                                                break;

                                             //add In and Out Params
                                             if (param.Attributes["type"] !=null)
                                             {   
                                                // A type value other than "in" or "out" puts the id
                                                // in neither list, though it stays in
                                                // BehaviourParaSequence.
                                                String typeAttribute = param.Attributes["type"].Value;
                                                if (typeAttribute.Equals("in"))
                                                    conditionalBehaviourObject.InPara.Add(uniqueParamId);
                                                
                                                if (typeAttribute.Equals("out"))
                                                    conditionalBehaviourObject.OutPara.Add(uniqueParamId);
                                            }
                                             
                                             // A missing type attribute counts as in.
                                             if (param.Attributes["type"]==null)
                                                 conditionalBehaviourObject.InPara.Add(uniqueParamId);
                                             
                                        }
                                    }
                                }



                         }

                     }
 
                     // Behaviours without a usable Behavior element are not stored.
                     if (conditionalBehaviourObject.BehaviourMethod == null) continue;
                     
                     // Behaviours with no in or out parameter are not stored either. Add throws on
                     // a repeated uniqueID, and the catch turns that into the end of parsing.
                     if(conditionalBehaviourObject.InPara.Count!=0 || conditionalBehaviourObject.OutPara.Count!=0)
                         conditionalBehaviours.Add(conditionalBehaviourObject.ConditionalTagId,conditionalBehaviourObject);

                 }
             }
             catch (Exception exception)
             {
                 // Only the inner exception is appended to the trace category; an exception
                 // without one adds nothing.
                 Trace.WriteLine(Resource.ExtractConditionalBehaviour_ErrorMessage,Resource.CoreManager_ExtractConditionalBehaviours_ParserError + exception.InnerException);
             }
         }
         
         /// <summary>
         /// Reads a device reply. Each element named by Resource.parameterIndicator that has
         /// attributes gives an id, a value and a type, which go into dataStore. A missing id, val
         /// or type attribute, or text that fails to load as XML, throws and is not caught here.
         /// </summary>
         private void PopulateDataStore(string parameterInfo)
         {
             var parameterXml = new XmlDocument { XmlResolver = null };

             //Load the parameter XML String
             parameterXml.LoadXml(parameterInfo);
             XmlNodeList parameterList = parameterXml.GetElementsByTagName(Resource.parameterIndicator);

             for (int i = 0; i < parameterList.Count; i++)
             {
                 // Elements without attributes are skipped.
                 if (parameterList[i].Attributes != null && parameterList[i].Attributes.Count > 0)
                 {
                     var attributeCollection = parameterList[i].Attributes;
                     if (attributeCollection != null)
                     {
                         string parameterId = attributeCollection["id"].Value;
                         string parameterValue = attributeCollection["val"].Value;
                         string parameterDataType = attributeCollection["type"].Value;

                         var parameter = new Parameter
                                                   {
                                                       Value = parameterValue,
                                                       Datatype = parameterDataType
                                                   };

                         // Remove followed by Add replaces an entry, so the last value for an id
                         // wins, both within one reply and over values stored by earlier steps.
                         if (dataStore.ContainsKey(parameterId))
                             dataStore.Remove(parameterId);
                         dataStore.Add(parameterId, parameter);
                         
                     }
                 }
             }
         }

         /// <summary>
         /// Builds the request string for GetParameters: "BehaviourMethod.id:" for each trigger
         /// parameter, then each in parameter, not already in dataStore. For example, method Calc
         /// with trigger T1, in ids P1 and P2 and an empty store gives "Calc.T1:Calc.P1:Calc.P2:".
         /// If every id is already stored, the result is empty. Repeats are skipped by a substring
         /// test against the text built so far.
         /// </summary>
         private string EvaluateDependency(string key)
         {
             string parametersToGet=string.Empty ;


             //get the params of the method
             if(conditionalBehaviours[key].TriggerParameters.Count>0)
             foreach (string trParam in conditionalBehaviours[key].TriggerParameters.Where(trParam => !dataStore.ContainsKey(trParam) && !parametersToGet.Contains(trParam)))
                 parametersToGet += conditionalBehaviours[key].BehaviourMethod + "." + trParam + ":";

             foreach (string inParam in conditionalBehaviours[key].InPara.Where(inParam => !dataStore.ContainsKey(inParam) && !parametersToGet.Contains(inParam)))
                 parametersToGet += conditionalBehaviours[key].BehaviourMethod + "." + inParam + ":";

           //do not consider the outparams as these will be computed within the service
            return parametersToGet;
         }
     
         /// <summary>
         /// Runs one behaviour from the logic assembly and appends its outputs to parametersToSet.
         /// With a trigger, each public method named TriggerMethod is called with the trigger
         /// values; when its result reads "true", each method named BehaviourMethod runs. Without a
         /// trigger, the behaviour methods run directly. inputs needs one slot per in and out
         /// parameter, and after the call its by-ref slots hold the outputs.
         /// </summary>
         private void ExecuteDependency(ref string parametersToSet,object[] inputs,string key,string currentResource)
         {

             // The class name is the resource identifier without its last three characters, so
             // "Logic.cs" gives "Logic". An identifier shorter than three characters throws.
             string logicClassName = currentResource.Substring(0, currentResource.Length-3); 

             if (compiledAssembly != null)
             {
                 // The class must be in namespace DDXML_V4._2 and have a public parameterless
                 // constructor. Otherwise GetType returns null and CreateInstance throws, or
                 // CreateInstance throws directly.
                 Type logicType = compiledAssembly.GetType("DDXML_V4._2." + logicClassName);
                 
                 var logicObject = Activator.CreateInstance(logicType);

                 // Only public methods are listed, and overloads share a name, so every overload
                 // with the wanted name is invoked.
                 var methodSet = logicType.GetMethods();

                 if (conditionalBehaviours[key].TriggerExists)
                 {
                     foreach (var method in methodSet)
                     {
                         if (method.Name.Equals(conditionalBehaviours[key].TriggerMethod))
                         {

                             // One argument per trigger reference, bound by position: j walks the
                             // method's parameters and k the filled arguments.
                             var triggerParameterObjectArray = new object[conditionalBehaviours[key].TriggerParameters.Count];

                             int j = 0;
                             int k = 0;

                             var paramInfoArray = method.GetParameters();

                             if(conditionalBehaviours[key].TriggerParameters.Count>0)
                             foreach (string trPar in conditionalBehaviours[key].TriggerParameters)
                             {

                                 // A trigger list longer than the method's parameter list makes
                                 // this index throw. The stored text must also parse as the
                                 // parameter type, or the conversion below throws.
                                 var myParameterTypeFromMethodInfo = paramInfoArray[j++].ParameterType;

                                 TypeConverter cv = TypeDescriptor.GetConverter(myParameterTypeFromMethodInfo);
                                 
                                 if (cv != null && myParameterTypeFromMethodInfo.FullName != null)
                                 {
                                     
                                    // Type.GetType with a bare full name finds framework types
                                    // such as System.Int32[]. A type it cannot find takes the else
                                    // branch and goes through the converter.
                                    var myType = Type.GetType(myParameterTypeFromMethodInfo.FullName);

                                     if (myType != null && myType.Name.Contains(Resource.SquareBraces))
                                     {
                                         // An array is built only when the stored type is Array or
                                         // names a string. Otherwise nothing is written and k does
                                         // not advance, so the next value takes this slot.
                                         if (dataStore[trPar].Datatype.Equals("Array", StringComparison.InvariantCultureIgnoreCase) || dataStore[trPar].Datatype.ToLower().Contains("string"))
                                         {

                                             string csv = dataStore[trPar].Value; 
                                             // Each piece between Resource.Comma separators
                                             // becomes one element of the array.
                                             string[] initialValues = csv.Split(Resource.Comma); 
                                             
                                             object inputArrayValue = InitializeInputArrayObject(myType, initialValues);

                                             triggerParameterObjectArray[k++] = inputArrayValue;

                                         }
                                     }
                                     else
                                     {
                                         //convert
                                         object convertedTriggerValue = cv.ConvertFromString(dataStore[trPar].Value);

                                         triggerParameterObjectArray[k++] = convertedTriggerValue;
                                     }

                                 }

                             }

                             var returnType = method.ReturnType;
                             var result = method.Invoke(logicObject, triggerParameterObjectArray);

                             // The result is converted to the declared return type and then its
                             // text decides: any value whose ToString reads "true" in any case,
                             // such as a bool true, runs the behaviour. A null result from a
                             // method that returns a reference type runs nothing.
                             var resultValue =Convert.ChangeType(result,returnType);
                             if (resultValue != null)
                             {
                                 string isTrigger = resultValue.ToString();
                                 //yes=true
                                 
                                 if (isTrigger.Equals(bool.TrueString, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        // The behaviour runs only when the trigger returned true;
                                        // otherwise nothing is appended.
                                        foreach (var method1 in methodSet)
                                        {
                                            if (method1.Name.Equals(conditionalBehaviours[key].BehaviourMethod))
                                            {

                                                //populate the input and out parameters - inout params is maintained implicitly
                                                //get the parameter info for the method id
                                                var parameterInfoArray = method1.GetParameters();
                                                //create the parameters to execute the behavior


                                                PrepareObjectArray(inputs, key, parameterInfoArray);

                                                var returnTypeFromMethodInfo1 = method1.ReturnType;
                                                // Invoke writes the by-ref outputs back into inputs,
                                                // which is where the loop below reads them.
                                                var result1 = method1.Invoke(logicObject, inputs);

                                                //get the result from logic method
                                                var finalResult1 = Convert.ChangeType(result1, returnTypeFromMethodInfo1);

                                                //generate the xml
                                                if (finalResult1 != null)
                                                {
                                                    
                                                    
                                                    //append the output parameters in the parameters string
                                                    for (int i = conditionalBehaviours[key].InPara.Count;
                                                         i < conditionalBehaviours[key].InPara.Count+conditionalBehaviours[key].OutPara.Count;
                                                         i++)
                                                    {
                                                        // Slots from InPara.Count onward are read as
                                                        // outputs, so the Behavior element must list every
                                                        // in parameter before any out parameter.
                                                        string finalResult = string.Empty;
                                                        var inputParameterType = inputs[i].GetType();
                                                        // An array becomes its elements, each followed by a
                                                        // comma, so {1,2} gives "1,2,". Other values use
                                                        // ToString, and a null output throws here.
                                                        if (inputParameterType.Name.Contains(Resource.SquareBraces))
                                                        {
                                                            foreach (object outputValue in (System.Collections.IEnumerable)inputs[i])
                                                                finalResult += outputValue + ","; // adding comma as the separator

                                                        }
                                                        else
                                                            finalResult = inputs[i].ToString();
                                                        
                                                           
                                                        // Appends an entry such as "Calc.P3:5;", prefixed
                                                        // with the behaviour method's name. The value is
                                                        // also stored so that chained behaviours read it
                                                        // without asking the device.
                                                        parametersToSet = parametersToSet + method1.Name + "." + conditionalBehaviours[key].OutPara[i-conditionalBehaviours[key].InPara.Count] + ":" + finalResult + ";";

                                                        //update the datastore
                                                        UpdateDataStore(key,finalResult,i, parameterInfoArray);


                                                    }
                                                }

                                            }
                                        }
                                    }

                                }

                            }
                     }
                     
                 }
                 
                     else
                     {
                         // Without a trigger, the behaviour method runs directly. Here, errors
                         // from the call and from reading its outputs are traced instead of
                         // propagating.
                         foreach (var method in methodSet)
                         {
                             if (method.Name.Equals(conditionalBehaviours[key].BehaviourMethod))
                             {

                                 //populate the input and out parameters - inout params is maintained implicitly
                                 //get the parameter info for the method id
                                 var parameterInfoArray = method.GetParameters();
                                 //create the parameters to execute the behavior


                                 PrepareObjectArray(inputs, key, parameterInfoArray);
                                    
                                    
                                 var returnTypeFromMethodInfo = method.ReturnType;

                                // Only this path catches exceptions. The trace shows
                                // InnerException, which for a failure inside the logic method is
                                // the error that reflection wrapped.
                                try
                                 {
                                 var result = method.Invoke(logicObject, inputs);

                                     //get the result from logic method
                                     var finalResult = Convert.ChangeType(result, returnTypeFromMethodInfo);

                                     //generate the xml
                                     if (finalResult != null)
                                     {
                                         //append the output parameters in the parameters string
                                         for (int i = conditionalBehaviours[key].InPara.Count;  i < conditionalBehaviours[key].InPara.Count+conditionalBehaviours[key].OutPara.Count;i++)
                                         {
                                            string outResult = string.Empty;
                                            var inputParameterType =inputs[i].GetType();
                                                if (inputParameterType.Name.Contains(Resource.SquareBraces))
                                            {
                                                foreach (object outputValue in (System.Collections.IEnumerable)inputs[i])
                                              
                                                   outResult += outputValue + ","; // adding comma as the separator
                                            }
                                             else
                                             {
                                               outResult =inputs[i].ToString();
                                             }
                                                
                                            parametersToSet = parametersToSet + method.Name + "." + conditionalBehaviours[key].OutPara[i - conditionalBehaviours[key].InPara.Count] + ":" + outResult + ";";
                                            UpdateDataStore(key, outResult, i, parameterInfoArray);
                                             
                                         }
                                     }
                                 }
                                 catch (Exception exception)
                                 {
                                     Trace.WriteLine(exception.InnerException,Resource.CoreManager_ExecuteDependency_Exception_Probabale_causes);
                                 }


                             }
                     
                     }
                 }
             }
         }

        /// <summary>
        /// Stores one output under its out id so that later behaviours in the chain read it from
        /// dataStore instead of fetching it. counter is the slot in inputs and also indexes
        /// methodParameters; the two agree only when the method declares its parameters in
        /// BehaviourParaSequence order.
        /// </summary>
        private void UpdateDataStore(string key, string finalResult, int counter, ParameterInfo[] methodParameters)
        {

            //check the type of the out param from the header
            var methodParamType = methodParameters[counter].ParameterType;

            Type currentOutParamType = null;
            // Only by-ref parameters are stored: "System.Int32&" is cut to "System.Int32" and
            // resolved. A non-ref parameter, or a type that Type.GetType cannot find, leaves the
            // store unchanged.
            if (methodParamType.Name.EndsWith("&"))
            if (methodParamType.FullName != null)
                currentOutParamType = Type.GetType(methodParamType.FullName.Remove(methodParamType.FullName.IndexOf('&')));
            
            
            if(currentOutParamType!=null)
            {
                // Datatype holds the full type name, such as "System.Int32". An existing entry
                // keeps its old Datatype and only its Value changes.
                var mapAttribute = new Parameter { Value = finalResult, Datatype = currentOutParamType.ToString() };

                //update the data store -- do not parse again
                if (!dataStore.ContainsKey(conditionalBehaviours[key].OutPara[counter - conditionalBehaviours[key].InPara.Count]))
                      dataStore.Add(conditionalBehaviours[key].OutPara[counter - conditionalBehaviours[key].InPara.Count], mapAttribute);
                else 
                      dataStore[conditionalBehaviours[key].OutPara[counter-conditionalBehaviours[key].InPara.Count]].Value = finalResult;
            }
        }

        /// <summary>
        /// Fills inputs in BehaviourParaSequence order: in slots get stored values converted to the
        /// parameter type, and out slots get typed starting values. outCount indexes the method's
        /// parameters and advances for every in or out entry. inCount indexes inputs and advances
        /// only when a slot is written, so a skipped entry moves every later value one slot down.
        /// </summary>
        private void PrepareObjectArray(object[] inputs, string key, IList<ParameterInfo> methodParameters)
         {
            int inCount = 0, outCount = 0;

            //prepare the input and out parameters for method Invoke;
            foreach (string paraSequence in conditionalBehaviours[key].BehaviourParaSequence)
            {

                if (conditionalBehaviours[key].InPara.Contains(paraSequence))
                {

                    // Assumes the method declares its parameters in the same order as the Behavior
                    // element lists them.
                    var myParameterTypeFromMethodInfo = methodParameters[outCount++].ParameterType;

                    TypeConverter cv = TypeDescriptor.GetConverter(myParameterTypeFromMethodInfo);
                    if (cv != null)
                    {
                        //get the exact type of the In param 
                       Type myType = null;
                       // Type.GetType finds only types it can resolve by bare name, such as
                       // framework types; a null result sends the value through the converter.
                       if(myParameterTypeFromMethodInfo.FullName != null)
                            myType = Type.GetType(myParameterTypeFromMethodInfo.FullName);

                        //if typeConverter had not returned null

                        //if the data is in-array - get the string as csv - split and populate the appropriate array instance
                        if (myType !=null && myType.Name.Contains(Resource.SquareBraces))
                        {
                            // As in the trigger path, an array is built only when the stored type
                            // is Array or names a string; otherwise the slot is left unwritten.
                            if (dataStore[paraSequence].Datatype.Equals("Array",StringComparison.InvariantCultureIgnoreCase) || dataStore[paraSequence].Datatype.ToLower().Contains("string"))
                            {

                                var csv = dataStore[paraSequence].Value; 
                                var initialValues = csv.Split(Resource.Comma); 
                       
                                var inputArrayValue = InitializeInputArrayObject(myType, initialValues);
                                    
                                inputs[inCount++] = inputArrayValue;

                             }
                        }
                        else
                        {
                            //convert
                           var convertedObjectInParameter = cv.ConvertFromString(dataStore[paraSequence].Value);
                           inputs[inCount++]=convertedObjectInParameter ;
                           
                        }

                    }
                }
                else if (conditionalBehaviours[key].OutPara.Contains(paraSequence))
                {
                    var myParameterTypeFromMethodInfo = methodParameters[outCount++].ParameterType;

                    Type myType=null;
                    
                    // Out parameters are by-ref, so their type name ends in "&". Stripping it
                    // gives the type to build a starting value for; a non-ref parameter leaves
                    // myType null and the slot unwritten.
                    if (myParameterTypeFromMethodInfo.Name.EndsWith("&")
                        && myParameterTypeFromMethodInfo.FullName != null)
                        myType = Type.GetType(myParameterTypeFromMethodInfo.FullName.Remove(myParameterTypeFromMethodInfo.FullName.IndexOf('&')));

                    if (myType != null)
                    {
                        // Non-boolean scalars start from the converter's reading of "0", which the
                        // call replaces through the by-ref argument; a type that cannot parse "0"
                        // throws here.
                        if (!myType.Name.Equals(Resource.Boolean,StringComparison.InvariantCultureIgnoreCase) && !myType.Name.Contains(Resource.SquareBraces))
                        {
                            TypeConverter cv =TypeDescriptor.GetConverter(myType);

                            if (cv != null)
                            {
                                object dummyObject = cv.ConvertFromString("0");

                                inputs[inCount++] = dummyObject;
                            }
                        }

                        else if (myType.Name.Equals(Resource.Boolean,StringComparison.InvariantCultureIgnoreCase) && !myType.Name.Contains(Resource.SquareBraces))
                        {
                            // Booleans start from the converter's reading of Resource.falseString.
                            TypeConverter cv = TypeDescriptor.GetConverter(myType);

                            if (cv != null)
                            {
                                object dummyObject = cv.ConvertFromString(Resource.falseString);


                                inputs[inCount++] = dummyObject;
                            }

                        }

                        //initialize the type is of type ST_arrayof_xxxx
                        else if (!myType.Name.Equals(Resource.Boolean,StringComparison.InvariantCultureIgnoreCase) && myType.Name.Contains(Resource.SquareBraces))
                        {
                            // Arrays start empty. InitializeArrayObject returns null for an
                            // unrecognised element type, which puts null in the slot.
                            TypeConverter cv =TypeDescriptor.GetConverter(myType);
                            
                            if (cv != null)
                            {
                                object outArray = InitializeArrayObject(myType);

                                inputs[inCount++] = outArray;
                            }
                        }

                    }
                }
            }
        }
        
        /// <summary>
        /// Element types are matched by substring on the type name, so a name is tested before the
        /// names it contains ("Int16" is contained in "UInt16", "Byte" in "SByte"). An unrecognised
        /// type returns null and is traced.
        /// </summary>
        private static object InitializeArrayObject(Type outType)
        {
            // A string array is recognised only by exact type, after all the numeric names have
            // been tested.
            object returnObject;

            if (outType.Name.Contains(Resource.UInt16))
                returnObject = new UInt16[]{};
            else if (outType.Name.Contains(Resource.UInt32))
                returnObject = new UInt32[]{};
            else if (outType.Name.Contains(Resource.UInt64))
                returnObject = new UInt64[]{};
            else if (outType.Name.Contains(Resource.SByte))
                returnObject = new SByte[] { };
            else if (outType.Name.Contains(Resource.Byte))
                returnObject = new Byte[]{};
            else if (outType.Name.Contains(Resource.Char))
                returnObject = new char[]{};
            else if (outType.Name.Contains(Resource.Decimal))
                returnObject = new Decimal[]{};
            else if (outType.Name.Contains(Resource.Double))
                returnObject = new Double[]{};
            else if (outType.Name.Contains(Resource.Single))
                returnObject = new Single[]{};
            else if (outType.Name.Contains(Resource.Int32))
                returnObject = new int[]{};
            else if (outType.Name.Contains(Resource.Int64))
                returnObject = new Int64[]{};
            else if (outType.Name.Contains(Resource.Int16))
                returnObject = new Int16[]{};
            else if (outType == typeof (string[]))
                returnObject = new string[] { };
            else
            {
                returnObject = null;
                Trace.WriteLine(Resource.CoreManager_InitializeArrayObject_Unidentified_datatype_detected_in_logic_file);
            }
            return returnObject;
        }
       
        /// <summary>
        /// Builds a typed array from the split text, one element per piece, testing names in the
        /// same order as InitializeArrayObject. Each piece goes through Convert with the current
        /// culture. An empty or unparsable piece throws FormatException, an out-of-range one throws
        /// OverflowException, and Char needs exactly one character per piece. For string[] the
        /// pieces are copied as they are, empty ones included.
        /// </summary>
        private static object InitializeInputArrayObject(Type inType,string[] initialValues)
        {

            object returnObject;
            // The length comes from the split, so a trailing separator adds an empty last piece.
            int nLength = initialValues.Length;

            if (inType.Name.Contains(Resource.UInt16))
            {
                var typeArray = new UInt16[nLength];
                for (int i = 0; i < typeArray.Length; i++)
                    typeArray[i] = Convert.ToUInt16(initialValues[i]);
                returnObject = typeArray;
            }
            else if (inType.Name.Contains(Resource.UInt32))
            {
                var typeArray = new UInt32[nLength];
                for (int i = 0; i < typeArray.Length; i++)
                    typeArray[i] = Convert.ToUInt32(initialValues[i]);
                returnObject = typeArray;
            }
            else if (inType.Name.Contains(Resource.UInt64))
            {
                var typeArray = new UInt64[nLength];
                for (int i = 0; i < typeArray.Length; i++)
                    typeArray[i] = Convert.ToUInt64(initialValues[i]);
                returnObject = typeArray;
            }
            else if (inType.Name.Contains(Resource.SByte))
            {
                var typeArray = new SByte[nLength];
                for (int i = 0; i < typeArray.Length; i++)
                    typeArray[i] = Convert.ToSByte(initialValues[i]);
                returnObject = typeArray;
            }
            else if (inType.Name.Contains(Resource.Byte))
            {
                var typeArray = new Byte[nLength];
                for (int i = 0; i < typeArray.Length; i++)
                    typeArray[i] = Convert.ToByte(initialValues[i]);
                returnObject = typeArray;
            }
            else if (inType.Name.Contains(Resource.Char))
            {
                var typeArray = new char[nLength];
                for (int i = 0; i < typeArray.Length; i++)
                    typeArray[i] = Convert.ToChar(initialValues[i]);
                returnObject = typeArray;
            }
            else if (inType.Name.Contains(Resource.Decimal))
            {
                var typeArray = new Decimal[nLength];
                for (int i = 0; i < typeArray.Length; i++)
                    typeArray[i] = Convert.ToDecimal(initialValues[i]);
                returnObject = typeArray;
            }
            else if (inType.Name.Contains(Resource.Double))
            {
                var typeArray = new Double[nLength];
                for (int i = 0; i < typeArray.Length; i++)
                    typeArray[i] = Convert.ToDouble(initialValues[i]);
                returnObject = typeArray;
            }
            else if (inType.Name.Contains(Resource.Single))
            {
                var typeArray = new Single[nLength];
                for (int i = 0; i < typeArray.Length; i++)
                    typeArray[i] = Convert.ToSingle(initialValues[i]);
                returnObject = typeArray;
            }
            else if (inType.Name.Contains(Resource.Int32))
            {
                var typeArray = new int[nLength];
                for (int i = 0; i < typeArray.Length; i++)
                    typeArray[i] = Convert.ToInt32(initialValues[i]);
                returnObject = typeArray;
            }
            else if (inType.Name.Contains(Resource.Int64))
            {
                var typeArray = new Int64[nLength];
                for (int i = 0; i < typeArray.Length; i++)
                    typeArray[i] = Convert.ToInt64(initialValues[i]);
                returnObject = typeArray;
            }
            else if (inType.Name.Contains(Resource.Int16))
            {
                var typeArray = new Int16[nLength];
                for (int i = 0; i < typeArray.Length; i++)
                    typeArray[i] = Convert.ToInt16(initialValues[i]);
                returnObject = typeArray;
            }
            else if (inType == typeof (string[]))
            {
                var typeArray = new string[nLength];
                for (int i = 0; i < typeArray.Length; i++)
                    typeArray[i] =(initialValues[i]);
                returnObject = typeArray;
            }
            else
            {
                // An unrecognised element type gives null, which the caller passes on as the
                // argument.
                returnObject = null;
                Trace.WriteLine(Resource.CoreManager_InitializeArrayObject_Unidentified_datatype_detected_in_logic_file);
            }
            return returnObject;
        }


        /// <summary>
        /// Turns "Method.Id:value;" entries into a parameterInfo document with one element per
        /// entry, named by Resource.parameterIndicator and carrying id and val attributes.
        /// "Calc.P3:5;" gives one element with id "Calc.P3" and val "5", so the id keeps the method
        /// prefix. An empty string gives an empty root, and repeated ids give repeated elements.
        /// </summary>
        private string GenerateParameterUpdates(string parametersToSet)
        {
             //Create the xml document containing the results
             var xmlDocument = new XmlDocument();
             XmlDeclaration xmlDeclaration = xmlDocument.CreateXmlDeclaration(Resource.CoreManager_GenerateParameterUpdates__1_0,Resource.CoreManager_GenerateParameterUpdates_utf_8,null);


             XmlElement rootElement = xmlDocument.CreateElement("parameterInfo");

             //Add the new node to the document.
             XmlElement root = xmlDocument.DocumentElement;
             // DocumentElement is still null here, so InsertBefore appends the declaration as the
             // first node, ahead of the root added next.
             xmlDocument.InsertBefore(xmlDeclaration, root);
             
             xmlDocument.AppendChild(rootElement);

             List<string> parameters = new List<string>(parametersToSet.Split(';'));
             // Remove drops only the first empty string, the one left after the trailing ';'.
             parameters.Remove("");

             
             // Splitting into at most two parts keeps any ':' inside a value, so "M.A:1:2" gives
             // id "M.A" and val "1:2". An entry without ':' throws on keyValue[1].
             foreach (var keyValue in parameters.Select(param => param.Split(new[] { ':' }, 2)))
             {
                 string value = keyValue[1];
                 string key = keyValue[0];

                 XmlElement parameter = xmlDocument.CreateElement(Resource.parameterIndicator);

                 XmlAttribute attribute = xmlDocument.CreateAttribute("id");
                 attribute.Value = key;
                 XmlAttribute attribute1 = xmlDocument.CreateAttribute("val");
                 attribute1.Value = value;

                 parameter.Attributes.Append(attribute);
                 parameter.Attributes.Append(attribute1);

                 rootElement.AppendChild(parameter);

             }
             return xmlDocument.OuterXml;
         }
                 
         /// <summary>
         /// Runs the behaviours whose in parameters receive the outputs listed in chainedParameters
         /// and appends their outputs to parametersToSet. It then recurses on the entries those
         /// runs added. Returns the extended string, which callers store back into the same
         /// variable.
         /// </summary>
         private string ExecuteChainDependency(ref string parametersToSet, List<string> chainedParameters)
         {
             //non explicit calls to the new dependencies

             var behaviourKeysList = new List<string>(conditionalBehaviours.Keys);
             var actualExecutableKeys = new List<string>(); //for non explicit execution

             //create a list of parameters (applicable to the new conditional behaviors) as an intersection between published and consumable parameters
             foreach (string chainedParam in chainedParameters.Where(chainedParam => !persistentChainedParameters.Contains(chainedParam)))
                 persistentChainedParameters.Add(chainedParam); 
               

             // chainedParameters is a separate list, so entries appended to parametersToSet during
             // this loop are not visited here; the sub-chain step below handles them.
             foreach (string extraKey in chainedParameters)
             {
                 // Runnable behaviours are collected per chained entry. The entry is
                 // "Method.OutId:value", so its id is the text between the first '.' and the ':'.
                 actualExecutableKeys.Clear();
                 string[] parameterContainer = extraKey.Split(':');

                 string parameter = parameterContainer[0].Substring(parameterContainer[0].IndexOf('.') + 1);


                 // The key list is cleared for each entry, so a behaviour that consumes ids from
                 // several entries runs once per entry.
                 foreach (string behaviourKey in behaviourKeysList.Where(behaviourKey => conditionalBehaviours[behaviourKey].InPara.Contains(parameter) && !actualExecutableKeys.Contains(behaviourKey)))
                 {
                     actualExecutableKeys.Add(behaviourKey);
                 }

                 foreach (var behaviourKey in actualExecutableKeys)
                 {
                     //find condition and proceed
                     string stringToGet = string.Empty;
                     //get parameters from Device model in a parameterised xml format
                     
                     bool value;
                     string evaluationString = EvaluateDependency(behaviourKey);

                     callBack.GetParameters(evaluationString, out stringToGet, out value);
                     
                     // A failed fetch still runs the behaviour: the else branch skips
                     // PopulateDataStore, so the inputs come only from values already in
                     // dataStore.
                     if (value)
                     {
                         //populate the data store
                         PopulateDataStore(stringToGet);
                         //initialize object array - behaviour will have only in and out params - also populate in values fetched from dataStore

                         var inputs = new object[conditionalBehaviours[behaviourKey].InPara.Count + conditionalBehaviours[behaviourKey].OutPara.Count];
                         
                         string currentResourceId = conditionalBehaviours[behaviourKey].ResourceIdentifier;

                         ExecuteDependency(ref parametersToSet, inputs, behaviourKey,currentResourceId);

                     }
                     else
                     {



                           var dummyInputs = new object[conditionalBehaviours[behaviourKey].InPara.Count + conditionalBehaviours[behaviourKey].OutPara.Count];

                           string currentResourceId = conditionalBehaviours[behaviourKey].ResourceIdentifier;

                           ExecuteDependency(ref parametersToSet, dummyInputs, behaviourKey, currentResourceId);
                     }



                 }
             }

             //generate the domino chains
             List<string> subChain = new List<string>();
             // Every entry now in parametersToSet that has not been seen before joins the
             // sub-chain. Entries include their value, so the same id with a new value counts as
             // unseen.
             string findSubChain = parametersToSet;
             string[] subChainSplit = findSubChain.Split(';');
             
             //create sublist of dependable parameter
             for (int j = 0; j < subChainSplit.Length; j++)
             {
                 if (!persistentChainedParameters.Contains(subChainSplit[j]) && subChainSplit[j] != string.Empty)
                 {
                     persistentChainedParameters.Add(subChainSplit[j]);
                     subChain.Add(subChainSplit[j]);
                 }
             }


             behaviourKeysList.Clear();
             behaviourKeysList.AddRange(conditionalBehaviours.Keys);

             

             //select subchain params
             actualExecutableKeys.Clear();
             

             // For each sub-chain entry, the behaviours that consume it accumulate in
             // actualExecutableKeys, which is not cleared between entries. The whole sub-chain is
             // chained again once per collected key. Recursion ends when a pass adds no entry that
             // is missing from persistentChainedParameters.
             foreach (string subParam in subChain)
             {
                 string[] parameterContainer = subParam.Split(':');

                 string parameter = parameterContainer[0].Substring(parameterContainer[0].IndexOf('.') + 1);


                 foreach (string behaviourKey in behaviourKeysList.Where(behaviourKey => conditionalBehaviours[behaviourKey].InPara.Contains(parameter) && !actualExecutableKeys.Contains(behaviourKey)))
                 {
                     actualExecutableKeys.Add(behaviourKey);
                 }

                 if (actualExecutableKeys.Count > 0)
                 {
                     foreach (var dependency in actualExecutableKeys)
                     {
                         ExecuteChainDependency(ref parametersToSet, subChain);

                     }
                 }
             }

             return parametersToSet;
         }
         
         /// <summary>
         /// An empty or null id runs every behaviour, each with its own result string and chain. An
         /// unknown id does nothing but end the transaction.
         /// </summary>
         public void ExplicitDependencyExecution(string conditionalBehaviourId)
         {
             // Unlike ParameterChanged, neither dataStore nor persistentChainedParameters is
             // cleared first, so values and chain entries left by earlier calls still count.
             callBack.BeginTransaction(out beginTransaction);

             if (beginTransaction)
             {
                 bool transactionEnded = false;

                 if (string.IsNullOrEmpty(conditionalBehaviourId))
                 {

                     // Each behaviour has its own parametersToSet, so one behaviour's results are
                     // not resent with the next.
                     foreach (var key in conditionalBehaviours.Keys)
                     {
                         string stringToGet = string.Empty;
                         string evaluationString = string.Empty;
                         bool value = false;
                         string parametersToSet = string.Empty;


                         //get parameters from Device model in a parameterised xml format
                         evaluationString = EvaluateDependency(key);


                         // A failed fetch skips only this behaviour; the loop goes on with the
                         // next key.
                         callBack.GetParameters(evaluationString, out stringToGet, out value);
                         

                         if (value)
                         {
                             //populate the data store
                             PopulateDataStore(stringToGet);
                             //initialize object array - behaviour will have only in and out params - also populate in values fetched from dataStore
                             var inputs = new object[conditionalBehaviours[key].InPara.Count + conditionalBehaviours[key].OutPara.Count];
                             
                             string currentResourceId = conditionalBehaviours[key].ResourceIdentifier;
                             
                             ExecuteDependency(ref parametersToSet, inputs, key,currentResourceId);

                             List<string> chainedParameters = new List<string>(parametersToSet.Split(';'));
                             chainedParameters.Remove(string.Empty);


                             parametersToSet = ExecuteChainDependency(ref parametersToSet, chainedParameters);

                             string modelParametersToSet = GenerateParameterUpdates(parametersToSet);


                             bool setStatus;
                             callBack.SetParameters(modelParametersToSet, out setStatus);
                             if (setStatus)
                             {
                                 Trace.WriteLine(
                                     Resource.CoreManager_ExplicitDependencyExecution_Hitting_End_Transaction_now_);
                                 // Clearing here makes the next behaviour in the loop request all
                                 // its inputs from the device again.
                                 dataStore.Clear();
                                 Trace.WriteLine(Resource.CoreManager_ExplicitDependencyExecution_Datastore_Cleared_);
                                 callBack.EndTransaction(out endTransaction);
                                 transactionEnded = true;
                             }
                         }
                     }

                 }
                 else if (conditionalBehaviours.ContainsKey(conditionalBehaviourId))
                 {
                     // Single-behaviour path: the same steps as one pass of the loop above.
                     string stringToGet = string.Empty;
                     string evaluationString = string.Empty;
                     bool value = false;
                     string parametersToSet = string.Empty;

                     //get values of parameter from Device model in a parameterised xml format
                     evaluationString = EvaluateDependency(conditionalBehaviourId);

                     //get parameters from Device model in a parameterised xml format

                     callBack.GetParameters(evaluationString, out stringToGet, out value);

                     if (value)
                     {
                         //populate the data store
                         PopulateDataStore(stringToGet);
                         //initialize object array - behaviour will have only in and out params - also populate in values fetched from dataStore
                         var inputs = new object[conditionalBehaviours[conditionalBehaviourId].InPara.Count + conditionalBehaviours[conditionalBehaviourId].OutPara.Count];
                         
                         string currentResourceId = conditionalBehaviours[conditionalBehaviourId].ResourceIdentifier;
                         
                         ExecuteDependency(ref parametersToSet, inputs, conditionalBehaviourId,currentResourceId);

                         List<string> chainedParameters = new List<string>(parametersToSet.Split(';'));
                         chainedParameters.Remove(string.Empty);


                         parametersToSet = ExecuteChainDependency(ref parametersToSet, chainedParameters);

                         string modelParametersToSet = GenerateParameterUpdates(parametersToSet);



                         bool setStatus;
                         callBack.SetParameters(modelParametersToSet, out setStatus);
                         if (setStatus)
                         {
                             Trace.WriteLine(Resource.CoreManager_ExplicitDependencyExecution_Hitting_End_Transaction_now_);
                             dataStore.Clear();
                             Trace.WriteLine(Resource.CoreManager_ExplicitDependencyExecution_Datastore_Cleared_);
                             callBack.EndTransaction(out endTransaction);
                             transactionEnded = true;
                         }
                     }
                 }

                 // An unknown id or a failed fetch or set must not leave the transaction open.
                 if (!transactionEnded)
                     callBack.EndTransaction(out endTransaction);
             }
         }
    }
}
