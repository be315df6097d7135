using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PrinterManager.Metier;

namespace PrinterManager.Service
{
    public class C_PrinterInstancesThread
    {
        #region Public fields
        public const int VAL_PRINTERINSTANCES_INTERVAL = 2000; // ms
        #endregion

        #region Private fields
        private static bool m_stopped;
        #endregion

        /// <summary>
        /// Cette méthode assure la gestion du cycle d'interrogation du logiciel pour connaître la liste des imprimantes.
        /// </summary>
        /// <param name="pipeName"></param>
        public static void GetPrinterInstances (string pipeName)
        {
            // Polls every 2000 ms, checked in 20 slices of 100 ms, so Stop takes effect within
            // about 100 ms. The loop ends only through Stop or an exception, and any exception
            // ends the polling silently.
            try
            {
                int i = 0;
                int waitInterval = 20;
                bool threadEnded = false;
                while (!threadEnded)
                {
                    RequestPrinterInstances (pipeName);
                    for (i = 0; i < waitInterval; ++i)
                    {
                        if (m_stopped)
                        {
                            // The flag is reset on exit so the loop can be started again after
                            // Stop.
                            m_stopped = false;
                            threadEnded = true;
                            break;
                        }
                        Thread.Sleep (VAL_PRINTERINSTANCES_INTERVAL / waitInterval);
                    }
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Cette méthode permet d'interroger le logiciel et de connaître la liste des imprimantes disponibles.
        /// </summary>
        /// <param name="pipeName"></param>
        private static void RequestPrinterInstances (string pipeName)
        {
            Dictionary<string, string> printerList = new Dictionary<string, string>();
            // On crée un objet C_ESPFDevices qui ne dépend pas d'une imprimante en particulier.
            C_ESPFDevices espfDevice = new C_ESPFDevices(pipeName, "NoPrinterName", "$PM_INTCLID_PRNTHD");
            // On essaye de se connecter au logiciel.
            if (espfDevice.Initialize())
            {
                // La connexion a réussi, on demande la liste directement au logiciel.
                espfDevice.GetList (ref printerList);
            }
            // A failed connection leaves the list empty, which is treated the same as having no
            // printer.
            UpdatePrintersList (printerList);
        }

        private static void UpdatePrintersList(Dictionary<string, string> printers)
        {
            // The icon is reset and the list cleared only on the change from some printers to
            // none, not on every empty poll.
            if (printers.Count() == 0) // On n'a aucune imprimante disponible.
            {
                if (C_StatutGest.GetListedPrinters().Count > 0)
                {
                    C_MenuAppli.InitIcone ();
                    C_StatutGest.ClearPrintersList();
                }
            }
            else // On a au moins une imprimante disponible.
            {
                // Known printers are removed from this list as they are found again, so what
                // remains at the end is the set of printers that disappeared.
                List <string> printersAvailable = C_StatutGest.GetListedPrinters ();
                foreach (string printer in printers.Keys)
                {
                    if (!printersAvailable.Contains(printer)) // la nouvelle imprimante n'était pas connue, il faut l'ajouter à la liste.
                    {
                        // New printers start with icon -1 and an empty message until their state
                        // is known.
                        C_StatutGest.AddPrinter (printer, new C_Imprimante (printer, -1, string.Empty));
                    }
                    else // l'imprimante est déjà connue, il n'y a rien à faire.
                    {
                        printersAvailable.Remove (printer);
                    }
                }

                foreach (string printer in printersAvailable)
                {
                    // Seules les imprimantes qui sont encore dans la liste n'existent plus.
                    C_StatutGest.RemovePrinter (printer);
                }
            }
        }

        public static void Stop ()
        {
            m_stopped = true;
        }
    }
}
