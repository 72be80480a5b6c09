using System.Collections.Generic;

namespace DependencyManager
{
   /// <summary>
   /// class to hold one conditionalBehavior rule of the DDXML
   /// </summary>
    public class ConditionalBehaviour
    {
        private string conditionalTagId;

        /// <summary>
        /// get or set the uniqueID of the behaviour
        /// </summary>
        public string ConditionalTagId
        {
            get
            {
                return conditionalTagId;
            }
            set
            {
                conditionalTagId = value;
            }
        }

        private string resourceIdentifier;

        /// <summary>
        /// get or set the URI of the logic file that holds the methods
        /// </summary>
        public string ResourceIdentifier
        {
            get
            {
                return resourceIdentifier;
            }
            set
            {
                resourceIdentifier = value;
            }
        }

        private string triggerMethod;

        /// <summary>
        /// get or set the name of the trigger method
        /// </summary>
        public string TriggerMethod
        {
            get
            {
                return triggerMethod;
            }
            set
            {
                triggerMethod = value;
            }
        }

        private bool triggerExists;

        /// <summary>
        /// get or set whether the behaviour has a trigger
        /// </summary>
        public bool TriggerExists
        {
            get
            {
                return triggerExists;
            }
            set
            {
                triggerExists = value;
            }
        }

        private string behaviourMethod;

        /// <summary>
        /// get or set the name of the behaviour method
        /// </summary>
        public string BehaviourMethod
        {
            get
            {
                return behaviourMethod;
            }
            set
            {
                behaviourMethod = value;
            }
        }

        private readonly List<string> triggerParameters = new List<string>();

        /// <summary>
        /// get the ids of the trigger parameters
        /// </summary>
        public List<string> TriggerParameters
        {
            get
            {
                return triggerParameters;
            }
        }

        private readonly List<string> behaviourParaSequence = new List<string>();

        /// <summary>
        /// get the ids of the behaviour parameters in the order of the DDXML
        /// </summary>
        public List<string> BehaviourParaSequence
        {
            get
            {
                return behaviourParaSequence;
            }
        }

        private readonly List<string> inPara = new List<string>();

        /// <summary>
        /// get the ids of the in parameters
        /// </summary>
        public List<string> InPara
        {
            get
            {
                return inPara;
            }
        }

        private readonly List<string> outPara = new List<string>();

        /// <summary>
        /// get the ids of the out parameters
        /// </summary>
        public List<string> OutPara
        {
            get
            {
                return outPara;
            }
        }
    }
}
