/*
 * Sends two device-state requests for one printer over a named pipe: Refresh asks the service to
 * refresh the printer's state, and Get reads the states into a caller-supplied dictionary. Each
 * call builds a fresh C_JsonRequest and runs Create, then Send, then a response check, returning
 * false at the first step that fails. Initialize only records in m_currentObjectStateID whether
 * the pipe name, printer name and client ID are all non-empty; Refresh and Get do not look at that
 * state.
 */
using System.Collections.Generic;

namespace PrinterManager.Service
{
    /// <summary>
    /// Class in charge of device state in ESPF (GetDeviceStateProcess)
    /// </summary>
    public class C_ESPFDeviceState
    {
        #region Members
        private string                  m_pipeName;
        private string                  m_printerName;
        private string                  m_clientID;
        private ObjectStateID           m_currentObjectStateID;
        #endregion

        #region Object life
        /// <summary>
        /// Constructor
        /// </summary>
        public C_ESPFDeviceState(string pipeName, string printerName, string clientID)
        {
            // Starts uninitialized; the arguments are stored as given and are only checked later
            // by Initialize.
            m_currentObjectStateID = ObjectStateID.OSID_UNKNOWN;

            m_pipeName      = pipeName;
            m_clientID      = clientID;
            m_printerName   = printerName;
        }

        public bool Initialize()
        {
            bool bRetVal = false;

            // Once initialized, this returns true without checking the fields again; otherwise the
            // result is whether all three fields are non-empty, and only that success moves the
            // state to OSID_INITIALIZED.
            if (!(bRetVal = IsInitialized()))
            {
                if (bRetVal = IsRequiredParametersDefined())
                {
                    m_currentObjectStateID = ObjectStateID.OSID_INITIALIZED;
                }
            }

            return bRetVal;
        }
        #endregion
        #region Public methods
        /// <summary>
        /// GetDeviceStateProcess_Execute implementation
        /// </summary>
        public bool Refresh()
        {
            bool bRetVal = false;

            string printerName  = m_printerName;
            // Backslashes are doubled before quotes are escaped, so the backslash added for a
            // quote is not doubled again; e.g. A\B"C becomes A\\B\"C inside the JSON string.
            printerName         = printerName.Replace("\\", "\\\\").Replace("\"", "\\\"");

            C_JsonRequest jsonRequest = new C_JsonRequest();

            string parameters   = "{\"contentMap\" : [{\"Name\" : \"" + printerName + "\"}]}";

            if (jsonRequest.Create("DeviceSlice.State_Refresh", parameters, "$PM_INTID_REFSTS"))
            {
                string tmpResponse = "";

                if (jsonRequest.Send(m_pipeName, ref tmpResponse))
                {
                    Dictionary<string, string> error = new Dictionary<string, string>();

                    // True only when Send got a reply and IsResultOK accepted it; the error
                    // details are discarded.
                    bRetVal = jsonRequest.IsResultOK(tmpResponse, ref error);
                }
            }

            return bRetVal;
        }

        public bool Get(ref Dictionary<string, string> states)
        {
            bool bRetVal = false;

            string printerName  = m_printerName;
            printerName         = printerName.Replace("\\", "\\\\").Replace("\"", "\\\"");

            C_JsonRequest jsonRequest = new C_JsonRequest();

            string parameters   = "{\"content\" : \"" + printerName + "\"}";

            if (jsonRequest.Create("DeviceSlice.State_Get", parameters, "$PM_INTID_GETSTS"))
            {
                string tmpResponse = "";

                if (jsonRequest.Send(m_pipeName, ref tmpResponse))
                {
                    Dictionary<string, string> error    = new Dictionary<string, string>();

                    // The states are added to the caller's dictionary; the error map is not
                    // returned.
                    bRetVal = jsonRequest.DeserializeDeviceStates(tmpResponse, ref states, ref error);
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
            // Length is read on each field, so all three must be non-null; an empty string in any
            // one of them makes Initialize return false.
            return (!(this.m_pipeName.Length    == 0) &&
                    !(this.m_printerName.Length == 0) &&
                    !(this.m_clientID.Length    == 0));
        }
        #endregion
        #region Private definitions
        // List of authorized object state ID
        private enum ObjectStateID {
            OSID_UNKNOWN        = 0,
            OSID_INITIALIZED    = 1
        };
        #endregion
    }
}
