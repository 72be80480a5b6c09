namespace DependencyManager
{
   /// <summary>
   /// class to hold the value array
   /// </summary>
    public class Parameter
    {
        /// <summary>
        /// Holds the value as text; the Datatype string says how it is read, and no conversion or
        /// check happens in this class.
        /// </summary>
        private string values;

        /// <summary>
        /// get or set the parameter value
        /// </summary>
        public string Value
        {
            get
            {
                return values;
            }
            set
            {
                values = value;
            }
        }

        private string datatype;

        /// <summary>
        /// get or set the parameter data type
        /// </summary>
        public string Datatype
        {
            get
            {
                return datatype;
            }
            set
            {
                datatype = value;
            }
        }
	
    }
}
