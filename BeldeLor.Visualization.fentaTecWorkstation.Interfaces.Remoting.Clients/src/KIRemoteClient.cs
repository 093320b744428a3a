using System;

using BeldeLor.VisualizationServices.Remoting.Objects;

using System.Runtime.InteropServices;

namespace BeldeLor.Visualization.fentaTecWorkstation.Interfaces.Remoting.Clients
{
    /// <summary>
    /// This interface serves as the publicly exposed methods for managing the remote KIVisSrv object
    /// </summary>
    [Guid("3B3A8A19-0EB5-464e-A854-A528498E4DE4"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IKIRemoteClient
    {   
        /// <summary>
        /// initializes the remote object
        /// </summary>
        /// <param name="strUrl">uri for the remote object</param>
        /// <param name="strEx">exception if any encountered</param>
        /// <returns>true if successful and false otherwise</returns>
        bool Initialize(string strUrl, out string strEx);

        /// <summary>
        /// Gets the key images xml string corresponding to the specified study instance uid
        /// </summary>
        /// <param name="strStudyUID">input study instance uid</param>
        /// <param name="strKeyImages">key images xml string output</param>
        /// <param name="strEx">exception if any encountered</param>
        /// <returns>true if successful and false otherwise</returns>
        bool Load(string strStudyUID, out string strKeyImages, out string strEx);

        /// <summary>
        /// Saves the key images corresponding to the specified study instance uid
        /// </summary>
        /// <param name="strKeyImages">key images xml string output</param>
        /// <param name="strEx">exception if any encountered</param>
        /// <returns>true if successful and false otherwise</returns>
        bool Save(string strKeyImages, out string strEx);

        /// <summary>
        /// Gets the KIVisSrv version information
        /// </summary>
        /// <param name="Major">major version number</param>
        /// <param name="Minor">minor version number</param>
        /// <param name="Build">build number</param>
        /// <param name="Revision">revision number</param>
        /// <param name="strEx">exception if any encountered</param>
        /// <returns>true if successful and false otherwise</returns>
        bool GetKIVisualizationServiceVersion(out int Major, out int Minor, out int Build, out int Revision,
            out string strEx);

        /// <summary>
        /// Loads Key Images Based on Given SeriesID
        /// </summary>
        bool LoadBySeriesID(string strStudyUID, string strSeriesUserID, string strFromDate, string strToDate,
            out string keyImages, out string strEx);
    }

    /// <summary>
    /// COM class identity for KIRemoteClient. This GUID must stay stable for existing COM callers.
    /// </summary>
    [Guid("1D6B1710-3CD2-467f-BE6F-FF69344EA06F")]


    /// <summary>
    /// This class wraps the remote KIVisSrv object and servers as the manager class
    /// </summary>
    public class KIRemoteClient : IKIRemoteClient
    {
        #region -----------------------------------Constructor-----------------------------------------------
        /// <summary>
        /// constructor
        /// </summary>
        public KIRemoteClient()
        {
        }
        #endregion -------------------------------------------------------------------------------------------

        #region -----------------------------------IKIRemoteClient Implementation----------------------------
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
                this.mRemoteObject = null;
                // GetObject does not connect to the server, so a true return from Initialize does
                // not guarantee that the KI service is running at strUri.
                this.mRemoteObject = (IKIRemoteObject)Activator.GetObject(typeof(IKIRemoteObject), strUri);

                if (this.mRemoteObject == null)
                {
                    // A null proxy is reported through the normal error path, with the URI
                    // included in the message.
                    throw new Exception("Unable to create remote object: " + strUri);
                }

                return true;
            }
            catch (Exception ex)
            {
                // The inner exception is appended by its full text. When there is none, the
                // message ends with an empty "Inner:" part.
                strEx = "KIRemoteClient::Initialize --> " + ex.Message + "\nInner: " + ex.InnerException;
            }

            return false;
        }


        /// <summary>
        /// Gets the key images xml string corresponding to the specified study instance uid
        /// </summary>
        /// <param name="strStudyUID">input study instance uid</param>
        /// <param name="strKeyImages">key images xml string output</param>
        /// <param name="strEx">exception if any encountered</param>
        /// <returns>true if successful and false otherwise</returns>
        public bool Load(string strStudyUID, out string strKeyImages, out string strEx)
        {
            // Assigned before the call so the out contract holds on the failure path. Callers get
            // an empty string, not null, when the load fails.
            strKeyImages = String.Empty;
            strEx = String.Empty;

            try
            {
                // Initialize must have succeeded first. Otherwise the null proxy throws, and the
                // call returns false with a null-reference message.
                this.mRemoteObject.Load(strStudyUID, out strKeyImages);
                return true;
            }
            catch (Exception ex)
            {
                strEx = "KIRemoteClient::Load --> " + ex.Message + "\nInner: " + ex.InnerException;
            }

            return false;
        }

        /// <summary>
        /// Saves the key images corresponding to the specified study instance uid
        /// </summary>
        /// <param name="strKeyImages">key images xml string output</param>
        /// <param name="strEx">exception if any encountered</param>
        /// <returns>true if successful and false otherwise</returns>
        public bool Save(string strKeyImages, out string strEx)
        {
            strEx = String.Empty;

            try
            {
                // Only the XML is sent. Any study identity has to be carried inside strKeyImages
                // itself.
                this.mRemoteObject.Save(strKeyImages);
                return true;
            }
            catch (Exception ex)
            {
                strEx = "KIRemoteClient::Save --> " + ex.Message + "\nInner: " + ex.InnerException;
            }

            return false; 
        }

        /// <summary>
        /// Gets the KIVisSrv version information
        /// </summary>
        /// <param name="Major">major version number</param>
        /// <param name="Minor">minor version number</param>
        /// <param name="Build">build number</param>
        /// <param name="Revision">revision number</param>
        /// <param name="strEx">exception if any encountered</param>
        /// <returns>true if successful and false otherwise</returns>
        public bool GetKIVisualizationServiceVersion(out int Major, out int Minor, out int Build, out int Revision,
            out string strEx)
        {
            // Zeroed first, so on failure the version reads 0.0.0.0. Check the return value before
            // using these numbers.
            Major = 0;
            Minor = 0;
            Build = 0;
            Revision = 0;
            strEx = String.Empty;
            try
            {
                this.mRemoteObject.GetKIVisualizationServiceVersion(out Major, out Minor, out Build, out Revision);
                return true;
            }
            catch (Exception ex)
            {
                strEx = "KIRemoteClient::GetKIVisualizationServiceVersion --> " + ex.Message + "\nInner: " + ex.InnerException;
            }
            return false;
        
        }
        
        /// <summary>
        /// Loads Key Images Based on Given SeriesID
        /// </summary>
        /// <param name="strStudyUID">Study Instance UID</param>
        /// <param name="strSeriesUserID">SeriesID as in DICOM Object</param>
        /// <param name="keyImages">Out parameter, as KeyImage xml string</param>
        /// <returns>bool, true is success, false upon error</returns>
        public bool LoadBySeriesID(string strStudyUID, string strSeriesUserID, string strFromDate, string strToDate, 
            out string keyImages, out string strEx)
        {
            // Out values are initialised up front, so keyImages is empty rather than null on
            // error.
            keyImages = String.Empty;
            strEx = String.Empty;
            try
            {
                // This uses the remote Load overload that takes a series id and a date range, not
                // a separate remote method. The date strings are forwarded as given, with no
                // parsing or format checks on this side.
                this.mRemoteObject.Load(strStudyUID, strSeriesUserID, strFromDate, strToDate, out keyImages);
                return true;
            }
            catch (Exception ex)
            {
                strEx = "KIRemoteClient::LoadBySeriesID --> " + ex.Message + "\nInner: " + ex.InnerException;
            }

            return false;
        }
        #endregion -------------------------------------------------------------------------------------------

        #region Private Data
        /// <summary>
        /// The proxy created by Initialize and used by every call. It stays null until Initialize
        /// succeeds.
        /// </summary>
        private IKIRemoteObject mRemoteObject;
        #endregion
    }
}
