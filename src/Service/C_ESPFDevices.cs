/*
 * Fetches the list of devices known to the service behind a named pipe and adds it to a
 * caller-supplied dictionary. GetList builds one C_JsonRequest with no parameters, sends it and
 * parses the reply, and any failed step yields false. Initialize requires the pipe name, printer
 * name and client ID to be non-empty, but GetList itself uses only the pipe name and does not
 * check the object state.
 */
using System.Collections.Generic;

namespace PrinterManager.Service
{
    /// <summary>
    /// Class in charge of devices list retrieving in ESPF (GetProductListProcess)
    /// </summary>
    public class C_ESPFDevices
    {
        // Members
        private string                  m_pipeName;
        private string                  m_printerName;
        private string                  m_clientID;
        private ObjectStateID           m_currentObjectStateID;

        // Object life
        /// <summary>
        /// Constructor
        /// </summary>
        public C_ESPFDevices(string pipeName, string printerName, string clientID)
        {
            m_currentObjectStateID  = ObjectStateID.OSID_UNKNOWN;

            m_pipeName              = pipeName;
            m_clientID              = clientID;
            m_printerName           = printerName;
        }

        public bool Initialize()
        {
            bool    bRetVal = false;

            if (!(bRetVal = IsInitialized()))
            {
                // After a successful first call this returns true without checking again;
                // otherwise it succeeds only if all three fields are non-empty, and only then
                // records OSID_INITIALIZED.
                if(bRetVal = IsRequiredParametersDefined())
                {
                    m_currentObjectStateID  = ObjectStateID.OSID_INITIALIZED;
                }
            }

            return bRetVal;
        }

        #region Public methods
        /// <summary>
        /// GetProductListProcess_Execute implementation
        /// </summary>
        public bool GetList(ref Dictionary<string, string> list)
        {
            bool bRetVal = false;

            C_JsonRequest jsonRequest = new C_JsonRequest();

            // The request carries an empty parameter string, so m_printerName plays no part in
            // what is asked for.
            if (jsonRequest.Create("DevicesSlice.GetList", "", "$PM_INTID_PRNLST"))
            {
                string  tmpResponse = "";

                if (jsonRequest.Send(m_pipeName, ref tmpResponse))
                {
                    Dictionary<string, string> error    = new Dictionary<string, string>();

                    // Only list is handed back to the caller; the error map is filled and then
                    // dropped.
                    bRetVal = jsonRequest.DeserializeDevicesList(tmpResponse, ref list, ref error);
                }
            }

            return bRetVal;
        }
        #endregion

        #region Private methods

        private bool IsInitialized()
        {
            return (ObjectStateID.OSID_INITIALIZED == this.m_currentObjectStateID);
        }

        private bool IsRequiredParametersDefined()
        {
            // All three fields must be non-null because Length is read on each.
            return (!(this.m_pipeName.Length    == 0) &&
                    !(this.m_printerName.Length == 0) &&
                    !(this.m_clientID.Length    == 0));
        }

        #endregion

        #region Private definitions
        // List of authorized object state ID
        private enum ObjectStateID {
            OSID_UNKNOWN     = 0,
            OSID_INITIALIZED = 1
        };
        #endregion
    }
}
