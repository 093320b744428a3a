namespace BeldeLor
{
    /// <summary>
    /// Summary description for METransactionException.
    /// </summary>
    public class METransactionException
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public METransactionException() { }
    }
}
