namespace BeldeLor
{
    /// <summary>
    /// Profile not found exception.  This should usually be caught and replaced with a more generic exception.
    /// </summary>
    public class MEProfileNotFoundException : MEException
    {
        /// <summary>
        /// Constructor that takes an error message
        /// </summary>
        /// <param name="message">the error message</param>
        public MEProfileNotFoundException(string message) : base(message) { }
    }
}
