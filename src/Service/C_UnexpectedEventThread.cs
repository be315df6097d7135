using System;
using System.Threading;
using System.Collections.Generic;

namespace PrinterManager.Service
{
    public class C_UnexpectedEventThread
    {
        #region Public fields
        public const int VAL_UNEXPECTEDEVENT_INTERVAL = 500; // ms
        #endregion

        #region Private fields
        private string m_printerName = string.Empty;
        private const string cstSTR_EVENTID = "EventID";
        private const string cstSTR_NONE = "NONE";
        #endregion

        /// <summary>
        /// printerName is an object so the method fits a ParameterizedThreadStart. It polls every
        /// 500 ms until C_Imprimante.TerminateThreads aborts it, and any exception ends the thread
        /// silently.
        /// </summary>
        public void GetPrintingUnexpectedEvent (object printerName)
        {
            try
            {
                m_printerName = (string)printerName;

                while (true)
                {
                    RequestUnexpectedEvent (C_RessourceGest.GetPipeName());
                    Thread.Sleep (VAL_UNEXPECTEDEVENT_INTERVAL);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// "NONE" closes this printer's popup, any other event opens it; a failed exchange changes
        /// nothing.
        /// </summary>
        private void RequestUnexpectedEvent (string pipeName)
        {
            Dictionary<string, string> unexEvt = new Dictionary<string, string>();
            // On essaye de se connecter au logiciel.
            C_ESPFPrint print = new C_ESPFPrint (pipeName, m_printerName, "$PM_INTCLID_UEVTHD");
            if (print.Initialize() && print.GetUnexpectedEvent (ref unexEvt))
            {
                if (unexEvt[cstSTR_EVENTID] == cstSTR_NONE)
                {
                    C_EvmtGest.NotifyUnexpectedEvent(m_printerName, false, "");
                }
                else
                {
                    C_EvmtGest.NotifyUnexpectedEvent(m_printerName, true, unexEvt[cstSTR_EVENTID]);
                }
            }
        }
    }
}
