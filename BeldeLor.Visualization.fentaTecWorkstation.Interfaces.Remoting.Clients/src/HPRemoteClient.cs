using System;

using BeldeLor.VisualizationServices.Remoting.Objects;

using System.Runtime.InteropServices;

namespace BeldeLor.Visualization.fentaTecWorkstation.Interfaces.Remoting.Clients
{
    /// <summary>
    /// This interface serves as the publicly exposed methods for managing the remote HPVisSrv object
    /// </summary>
    [Guid("A20EAD33-D527-444b-86EC-DD7876620A20"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IHPRemoteClient
    {
        /// <summary>
        /// initializes the remote object
        /// </summary>
        /// <param name="strUri">uri for the remote object</param>
        /// <param name="strEx">exception if any encountered</param>
        /// <returns>true if successful and false otherwise</returns>
        bool Initialize(string strUri, out string strEx);

        /// <summary>
        /// gets protocols given the CMOVE xml
        /// </summary>
        /// <param name="strCMOVEXML">xml string representing the CMOVE</param>
        /// <param name="strProtocolListXML">on successful return contains the xml representation for the protocol list</param>
        /// <param name="strEx">exception if any encountered</param>
        /// <returns>true if successful and false otherwise</returns>
        bool GetProtocolsByCriteria(string strCMOVEXML, out string strProtocolListXML, out string strEx);

        /// <summary>
        /// deletes a protocol given its uid
        /// </summary>
        /// <param name="strProtocolUID">uid of the protocol</param>
        /// <param name="strEx">exception if any encountered</param>
        /// <returns>true if successful and false otherwise</returns>
        bool DeleteProtocolByUID(string strProtocolUID, out string strEx);

        /// <summary>
        /// saves the protocol list
        /// </summary>
        /// <param name="strProtocolListXML">xml representation for the protocol list to be saved</param>
        /// <param name="strEx">exception if any encountered</param>
        /// <returns>true if successful and false otherwise</returns>
        bool SaveProtocols(string strProtocolListXML, out string strEx);

        /// <summary>
        /// associate user with protocol
        /// </summary>
        /// <param name="strUserName">user name</param>
        /// <param name="strProtocolUID">protocol UID</param>
        /// <param name="strEx">exception if any encountered</param>
        /// <returns>true if successful and false otherwise</returns>
        bool AssociateUserWithProtocol(string strUserName, string strProtocolUID, out string strEx);
        
        /// <summary>
        /// dissociate user from protocol
        /// </summary>
        /// <param name="strUserName">user name</param>
        /// <param name="strProtocolUID">protocol UID</param>
        /// <param name="strEx">exception if any encountered</param>
        /// <returns>true if successful and false otherwise</returns>
        bool DissociateUserFromProtocol(string strUserName, string strProtocolUID, out string strEx);

        /// <summary>
        /// update most recently used protocol by user
        /// </summary>
        /// <param name="strUserName">user name</param>
        /// <param name="strProtocolUID">protocol UID</param>
        /// <param name="strEx">exception if any encountered</param>
        /// <returns>true if successful and false otherwise</returns>
        bool UpdateMRUProtocolByUser(string strUserName, string strProtocolUID, out string strEx);

        /// <summary>
        /// gets the hpVisSrv version
        /// </summary>
        /// <param name="Major">major version number</param>
        /// <param name="Minor">minor version number</param>
        /// <param name="Build">build number</param>
        /// <param name="Revision">revision number</param>
        /// <param name="strEx">exception if any encountered</param>
        /// <returns>true if successful and false otherwise</returns>
        bool GetHPVisualizationServiceVersion(out int Major, out int Minor, out int Build, out int Revision,
            out string strEx);

        /// <summary>
        /// Inserts the new protocol list
        /// </summary>
        /// <param name="strProtocolListXML">input protocol list</param>
        /// <param name="strEx">Exception is any</param>
        /// <returns>true if successful and false otherwise</returns>
        bool InsertProtocols(string strProtocolListXML, out string strEx);
        
        /// <summary>
        /// Get Modality and Protocol Alias Table
        /// </summary>
        /// <param name="strAliasTableXML">output alias table</param>
        /// <param name="strEx">Exception is any</param>
        /// <returns>true if successful and false otherwise</returns>
        bool GetAliasTable(out string strAliasTableXML, out string strEx);
    }

    /// <summary>
    /// COM class identity for HPRemoteClient. COM clients bind to this GUID, so changing it breaks
    /// every caller that creates the class by its CLSID.
    /// </summary>
    [Guid("D66EBC1A-50DD-4c6b-B22F-268A67318E0A")]

    /// <summary>
    /// This class wraps the remote hpVisSrv object and servers as the manager class
    /// </summary>
    public class HPRemoteClient : IHPRemoteClient
    {
        #region -----------------------------------Constructor-----------------------------------------------
        /// <summary>
        /// constructor
        /// </summary>
        public HPRemoteClient()
        {
        }
        #endregion -------------------------------------------------------------------------------------------

        #region -----------------------------------IHPRemoteClient Implementation----------------------------
        /// <summary>
        /// initializes the remote object
        /// </summary>
        /// <param name="strUri">uri for the remote object</param>
        /// <param name="strEx">exception if any encountered</param>
        /// <returns>true if successful and false otherwise</returns>
        public bool Initialize(string strUri, out string strEx)
        {
            strEx = String.Empty;

            try
            {
                // The field is cleared before the new proxy is assigned. If the cast or GetObject
                // throws, the client is left without a proxy rather than holding one for the
                // previous URI.
                this.mRemoteObject = null;
                // Activator.GetObject only builds a transparent proxy from the type and URI and
                // does not contact the server. A true result here therefore does not prove that
                // the service is reachable. An unreachable or wrong URI surfaces only on the first
                // remote call, as a false return with its error text.
                this.mRemoteObject = (IHPRemoteObject) Activator.GetObject(typeof (IHPRemoteObject), strUri);

                // A null proxy is turned into an exception so that it follows the same error path
                // as any other failure and the caller always receives a message that includes the
                // URI.
                if (this.mRemoteObject == null)
                {
                    throw new Exception("Unable to create remote object: " + strUri);
                }

                return true;
            }
            catch (Exception ex)
            {
                // If there is no inner exception, the text ends with an empty "Inner:" part.
                // Otherwise the whole inner exception text, including its stack trace, is
                // appended. Callers should treat strEx as free text for display or logging, not as
                // something to parse.
                strEx = "HPRemoteClient::Initialize --> " + ex.Message + "\nInner: " + ex.InnerException;
            }

            // Reached only through the catch block. Every public method here follows the same
            // contract: it never throws, returns false on any failure, and leaves strEx empty on
            // success.
            return false;
        }


        /// <summary>
        /// gets protocols given the CMOVE xml
        /// </summary>
        /// <param name="strCMOVEXML">xml string representing the CMOVE</param>
        /// <param name="strProtocolListXML">on successful return contains the xml representation for the protocol list</param>
        /// <param name="strEx">exception if any encountered</param>
        /// <returns>true if successful and false otherwise</returns>
        public bool GetProtocolsByCriteria(string strCMOVEXML, out string strProtocolListXML, out string strEx)
        {
            // The out values are set before the try block because C# requires every out parameter
            // to be assigned on every path, including the catch. On failure the caller gets an
            // empty list string, not null.
            strProtocolListXML = String.Empty;
            strEx = String.Empty;

            try
            {
                // Initialize must have succeeded first. Otherwise mRemoteObject is null, and the
                // resulting NullReferenceException is caught and reported as false. The same
                // precondition applies to every method below.
                this.mRemoteObject.GetProtocolsByCriteria(strCMOVEXML, out strProtocolListXML);
                return true;
            }
            catch (Exception ex)
            {
                strEx = "HPRemoteClient::GetProtocolsByCriteria --> " + ex.Message + "\nInner: " + ex.InnerException;
            }

            return false;
        }
        

        /// <summary>
        /// deletes a protocol given its uid
        /// </summary>
        /// <param name="strProtocolUID">uid of the protocol</param>
        /// <param name="strEx">exception if any encountered</param>
        /// <returns>true if successful and false otherwise</returns>
        public bool DeleteProtocolByUID(string strProtocolUID, out string strEx)
        {
            strEx = String.Empty;

            try
            {
                // Success only means the remote call returned without an exception. Whether the
                // server reports a missing UID as an error depends on the remote object.
                this.mRemoteObject.DeleteProtocolByUID(strProtocolUID);
                return true;
            }
            catch (Exception ex)
            {
                strEx = "HPRemoteClient::DeleteProtocolByUID --> " + ex.Message + "\nInner: " + ex.InnerException;
            }

            return false;   
        }


        /// <summary>
        /// saves the protocol list
        /// </summary>
        /// <param name="strProtocolListXML">xml representation for the protocol list to be saved</param>
        /// <param name="strEx">exception if any encountered</param>
        /// <returns>true if successful and false otherwise</returns>
        public bool SaveProtocols(string strProtocolListXML, out string strEx)
        {
            strEx = String.Empty;

            try
            {
                // The XML is passed through unchanged. Any validation or parse error comes back
                // from the server as an exception and ends up in strEx.
                this.mRemoteObject.SaveProtocols(strProtocolListXML);
                return true;
            }
            catch (Exception ex)
            {
                strEx = "HPRemoteClient::SaveProtocols --> " + ex.Message + "\nInner: " + ex.InnerException;
            }

            return false;   
        }

        /// <summary>
        /// Same wrapper pattern as the methods above: a remote call inside try, and a false return
        /// with a method-tagged message on any exception.
        /// </summary>
        public bool AssociateUserWithProtocol(string strUserName, string strProtocolUID, out string strEx)
        {
            strEx = String.Empty;

            try
            {
                this.mRemoteObject.AssociateUserWithProtocol(strUserName, strProtocolUID);
                return true;
            }
            catch (Exception ex)
            {
                strEx = "HPRemoteClient::AssociateUserWithProtocol --> " + ex.Message + "\nInner: " + ex.InnerException;
            }

            return false;
        }

        /// <summary>
        /// The method name is included in strEx so that the caller's log shows which remote
        /// operation failed.
        /// </summary>
        public bool DissociateUserFromProtocol(string strUserName, string strProtocolUID, out string strEx)
        {
            strEx = String.Empty;

            try
            {
                this.mRemoteObject.DissociateUserFromProtocol(strUserName, strProtocolUID);
                return true;
            }
            catch (Exception ex)
            {
                strEx = "HPRemoteClient::DissociateUserFromProtocol --> " + ex.Message + "\nInner: " + ex.InnerException;
            }

            return false;
        }

        /// <summary>
        /// MRU stands for most recently used, following the interface documentation. The user name
        /// and protocol UID are forwarded to the server without any local checks.
        /// </summary>
        public bool UpdateMRUProtocolByUser(string strUserName, string strProtocolUID, out string strEx)
        {
            strEx = String.Empty;

            try
            {
                this.mRemoteObject.UpdateMRUProtocolByUser(strUserName, strProtocolUID);
                return true;
            }
            catch (Exception ex)
            {
                strEx = "HPRemoteClient::UpdateMRUProtocolByUser --> " + ex.Message + "\nInner: " + ex.InnerException;
            }

            return false;
        }

        public bool GetHPVisualizationServiceVersion(out int Major, out int Minor, out int Build, out int Revision,
            out string strEx)
        {
            Major = 0;
            Minor = 0;
            Build = 0;
            Revision = 0;
            strEx = String.Empty;
            try
            {
                // The out parameters are passed on as out parameters to the remote call, which
                // overwrites the zero values on success.
                this.mRemoteObject.GetHPVisualizationServiceVersion(out Major, out Minor, out Build, out Revision);
                return true;
            }
            catch (Exception ex)
            {
                strEx = "HPRemoteClient::GetHPVisualizationServiceVersion --> " + ex.Message + "\nInner: " + ex.InnerException;
            }
            return false;
        }
        /// <summary>
        /// Kept separate from SaveProtocols because the server exposes insert and save as two
        /// distinct operations. This client does not show how they differ.
        /// </summary>
        public bool InsertProtocols(string strProtocolListXML, out string strEx)
        {
            strEx = String.Empty;
            try
            {
                this.mRemoteObject.InsertProtocols(strProtocolListXML);
                return true;
            }
            catch (Exception ex)
            {
                strEx = "HPRemoteClient::InsertProtocols --> " + ex.Message + "\nInner: " + ex.InnerException;
            }
            return false;
        }

        public bool GetAliasTable (out string strAliasTableXML, out string strEx)
        {
            // If the call fails, the alias table stays an empty string, never null.
            strAliasTableXML = String.Empty ;
            strEx = String.Empty ;
            try
            {
                this.mRemoteObject.GetAliasTable (out  strAliasTableXML);
                return true ;
            }
            catch (Exception ex)
            {
                strEx = "HPRemoteClient::GetAliasTable --> " + ex.Message + "\nInner: " + ex.InnerException;
            }
            return false ;
        }


        #endregion -------------------------------------------------------------------------------------------

        #region Private Data
        /// <summary>
        /// This is the only state. The proxy is set by Initialize and shared by every call on this
        /// instance. Calling Initialize again replaces it.
        /// </summary>
        private IHPRemoteObject mRemoteObject;
        #endregion
    }
}
