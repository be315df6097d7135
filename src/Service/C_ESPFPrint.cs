/*
 * Reads and answers unexpected print events for one printer through requests sent over a named
 * pipe. GetUnexpectedEvent fetches the printer's pending event into a caller-supplied dictionary,
 * and SetUnexpectedEvent sends the action chosen for an event. Both build a fresh C_JsonRequest
 * and go through Create, Send and a parsing step, returning false at the first step that fails.
 * Initialize only records whether the pipe name, printer name and client ID are all non-empty, and
 * neither request method consults that state.
 */
using System.Collections.Generic;

namespace PrinterManager.Service
{
    /// <summary>
    /// Class in charge of print procedures in ESPF (PrintProcess, ResetPrintProcess, ...)
    /// </summary>
    public class C_ESPFPrint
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
        public C_ESPFPrint(string pipeName, string printerName, string clientID)
        {
            m_currentObjectStateID = ObjectStateID.OSID_UNKNOWN;

            m_pipeName      = pipeName;
            m_clientID      = clientID;
            m_printerName   = printerName;
        }

        public bool Initialize()
        {
            bool bRetVal = false;

            // A second call after success returns true without checking the fields again; a failed
            // check leaves the state at OSID_UNKNOWN so a later call retries it.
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
        /// GetUnexpectedEvents_Execute implementation
        /// </summary>
        public bool GetUnexpectedEvent(ref Dictionary<string, string> unexEvt)
        {
            bool bRetVal = false;

            string printerName  = m_printerName;
            // Backslashes are escaped first and quotes second, so the backslash added for a quote
            // is not doubled; A\B"C is sent as A\\B\"C.
            printerName         = printerName.Replace("\\", "\\\\").Replace("\"", "\\\"");

            C_JsonRequest jsonRequest = new C_JsonRequest();

            string parameters = "{\"content\" : \"" + printerName + "\"}";

            if (jsonRequest.Create("PrintSlice.GetUnexpectedEvent", parameters, "$PM_INTID_GETUEV"))
            {
                string tmpResponse = "";

                if (jsonRequest.Send(m_pipeName, ref tmpResponse))
                {
                    Dictionary<string, string> error = new Dictionary<string, string>();

                    // The result is whatever DeserializeUnexpectedEvent reports for the reply; the
                    // error map is built and then dropped.
                    bRetVal = jsonRequest.DeserializeUnexpectedEvent(tmpResponse, ref unexEvt, ref error);
                }
            }

            return bRetVal;
        }

        public bool SetUnexpectedEvent(string eventID, string actionID)
        {
            bool bRetVal = false;

            string printerName  = m_printerName;
            printerName         = printerName.Replace("\\", "\\\\").Replace("\"", "\\\"");

            C_JsonRequest jsonRequest = new C_JsonRequest();

            // contentMap is an array of three single-key objects in the order DeviceName, Event,
            // Action; e.g. printer P1, event ABC and action OK give [{ "DeviceName" : "P1" }, {
            // "Event" : "ABC" }, { "Action" : "OK" }].
            string parameters = "{\"contentMap\" : " +
                                        "[{ \"DeviceName\" : \"" + printerName  +"\" }, " +
                                        "{ \"Event\" : \""     + eventID       + "\" }, " +
                                        "{ \"Action\" : \""    + actionID      + "\" }]}";

            if (jsonRequest.Create("PrintSlice.SetUnexpectedEventAction", parameters, "$PM_INTID_SETUEV"))
            {
                string tmpResponse = "";

                if (jsonRequest.Send(m_pipeName, ref tmpResponse))
                {
                    Dictionary<string, string> error = new Dictionary<string, string>();

                    // The result depends only on how the response parses; the error map is
                    // dropped.
                    bRetVal = jsonRequest.DeserializeUnexpectedEventAction(tmpResponse, ref error);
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
            // Requires non-null fields, since Length is read on each; any empty one makes
            // Initialize return false.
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
