/*
 * Holds one outgoing message as a plain string for the send queue, which stores these and writes
 * each one's text to the service pipe.
 */
namespace belriNix
{
    #region NamedPipeQueueMessaging
    public class NamedPipeQueuedMessage
    {
        //-------------------------------------------------------------------
        public string message;


        #region Methods
        //-------------------------------------------------------------------
        public NamedPipeQueuedMessage(string msg)
        {
            this.message = msg;
        }
        #endregion
    }
    #endregion // NamedPipeQueueMessaging
}
