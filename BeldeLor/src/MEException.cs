using System;
using System.Runtime.Serialization;

namespace BeldeLor
{
    /// <summary>
    /// The base class for BeldeLor exceptions
    /// </summary>
    [Serializable]
    public class MEException : Exception
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public MEException() { }

        /// <summary>
        /// Constructor that takes an error message
        /// </summary>
        /// <param name="message">the error message</param>
        public MEException(string message) : base(message) { }

        /// <summary>
        /// Constructor that takes an error message and an inner exception
        /// </summary>
        /// <param name="message">the error message</param>
        /// <param name="innerException">the inner exception</param>
        public MEException(string message, Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// Constructor that rebuilds the exception on the remoting client
        /// </summary>
        protected MEException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
