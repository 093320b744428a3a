using System;
using System.Runtime.Serialization;

namespace BeldeLor
{
    /// <summary>
    /// Client fault exception
    /// </summary>
    [Serializable]
    public class MEClientFaultException : MEException
    {
        // //////////////////////////////////////////////////////////////////////
        // Constructors
        // //////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Constructor
        /// </summary>
        public MEClientFaultException() { }

        /// <summary>
        /// Constructor that takes an error message
        /// </summary>
        /// <param name="message">the error message</param>
        public MEClientFaultException(string message) : base(message) { }

        /// <summary>
        /// Constructor that takes an error message and an inner exception
        /// </summary>
        /// <param name="message">the error message</param>
        /// <param name="innerException">the inner exception</param>
        public MEClientFaultException(string message, Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// Constructor that rebuilds the exception on the remoting client
        /// </summary>
        protected MEClientFaultException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
