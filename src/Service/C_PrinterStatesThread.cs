/*
 * Polls one printer's state over the shared pipe every 500 ms and passes the major and minor
 * states to C_StatutGest. GetPrinterStates takes the printer name as an object, so it can serve as
 * a thread entry point; Stop sets a flag that the wait loop checks between short sleeps.
 */
using System;
using System.Threading;
using PrinterManager.Metier;
using System.Collections.Generic;

namespace PrinterManager.Service
{
    public class C_PrinterStatesThread
    {
        #region Public fields
        public const int VAL_PRINTERSTATES_INTERVAL = 500; // ms
        #endregion

        #region Private fields
        private string m_printerName = string.Empty;
        private const string cstSTR_MAJORSTATE = "MajorState";
        private const string cstSTR_MINORSTATE = "MinorState";
        private bool m_stopped = false;
        #endregion

        public void GetPrinterStates (object printerName)
        {
            try
            {
                int i = 0;
                // 500 / 5 gives five sleeps of 100 ms, so Stop is seen within about 100 ms.
                int waitInterval = 5;
                bool threadEnded = false;
                
                // A non-string argument throws here; the outer catch then ends the thread
                // silently.
                m_printerName = (string)printerName;

                while (!threadEnded)
                {
                    RequestPrinterStates (C_RessourceGest.GetPipeName());
                    for (i = 0; i < waitInterval; ++i)
                    {
                        if (m_stopped)
                        {
                            // The flag is reset so the same instance can poll again later.
                            m_stopped = false;
                            threadEnded = true;
                            break;
                        }
                        Thread.Sleep (VAL_PRINTERSTATES_INTERVAL / waitInterval);
                    }
                }
            }
            catch (Exception) { }
        }

        private void RequestPrinterStates (string pipeName)
        {
            Dictionary<string, string> printerState = new Dictionary<string, string>();
            // On essaye de se connecter au logiciel.
            C_ESPFDeviceState state = new C_ESPFDeviceState (pipeName, m_printerName, "$PM_INTCLID_STSTHD");
            // When the connection fails, the dictionary stays empty and UpdatePrinterStates does
            // nothing.
            if (state.Initialize())
            {
                // La connexion a réussi, on demande l'état directement au logiciel.
                state.Get (ref printerState);
            }
            UpdatePrinterStates (printerState);
        }

        private void UpdatePrinterStates(Dictionary<string, string> states)
        {
            // Notifies only when both keys exist and both values are non-empty.
            if (states.Count != 0)
            {
                if (states.ContainsKey(cstSTR_MAJORSTATE))
                {
                    if (states.ContainsKey(cstSTR_MINORSTATE))
                    {
                        if (states[cstSTR_MAJORSTATE].Length > 0)
                        {
                            if (states[cstSTR_MINORSTATE].Length > 0)
                            {
                                C_StatutGest.NotifyPrinterStates(m_printerName, states[cstSTR_MAJORSTATE], states[cstSTR_MINORSTATE]);
                            }
                        }
                    }
                }
            }
        }

        public void Stop ()
        {
            m_stopped = true;
        }

    }
}
