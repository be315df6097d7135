namespace PrinterManager.Service
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;

    using PrinterManager.Metier;

    /// <summary>
    /// Class keeping the known printers and showing the state of the most critical one on the tray icon
    /// </summary>
    public static class C_StatutGest
    {
        // Constants
        /// <summary>
        /// Major states, least to most critical: the index is the criticity level.
        /// </summary>
        private static readonly string[] cstETATS_MAJEURS = { "READY", "WARNING", "ERROR", "OFFLINE" };
        private const int cstID_ICONE_AUCUNE = -1;

        // Members
        /// <summary>
        /// Called from the printer-list thread and from every printer's state thread: every access
        /// goes through this lock.
        /// </summary>
        private static readonly object mobjVerrou = new object();
        private static Dictionary<string, C_Imprimante> mlstImprimante = new Dictionary<string, C_Imprimante>();
        private static int[] mtabValMax = new int[0];        /**< highest level of each criticity band*/
        private static int[] mtabIdIco = new int[0];         /**< icon ID of each criticity band*/

        // Member functions
        /// <summary>
        /// Band i covers the levels after band i-1 up to lstValMax[i], and shows icon lstIdIco[i].
        /// </summary>
        public static void Initialise(StringCollection lstValMax, StringCollection lstIdIco)
        {
            mtabValMax = lstValMax.Cast<string>().Select(int.Parse).ToArray();
            mtabIdIco = lstIdIco.Cast<string>().Select(int.Parse).ToArray();
        }

        /// <summary>
        /// Icon ID of the band holding the level; a level in no band gives -1, the default icon.
        /// </summary>
        public static int DonneIdIcone(int nNiveau)
        {
            int nNiveauMin = 0;
            for (int i = 0; i < mtabValMax.Length; i++)
            {
                if (nNiveau >= nNiveauMin && nNiveau <= mtabValMax[i])
                {
                    return mtabIdIco[i];
                }
                nNiveauMin = mtabValMax[i] + 1;
            }
            return cstID_ICONE_AUCUNE;
        }

        /// <summary>
        /// A new list of the known printer names, which the caller may change.
        /// </summary>
        public static List<string> GetListedPrinters()
        {
            lock (mobjVerrou)
            {
                return new List<string>(mlstImprimante.Keys);
            }
        }

        public static void AddPrinter(string printerName, C_Imprimante printer)
        {
            lock (mobjVerrou)
            {
                mlstImprimante[printerName] = printer;
            }
        }

        /// <summary>
        /// Forgets the printer, shows the most critical printer left, and ends the printer's polling
        /// threads once the lock is released, since a thread being aborted may be waiting for it.
        /// </summary>
        public static void RemovePrinter(string printerName)
        {
            C_Imprimante objImpr;
            lock (mobjVerrou)
            {
                if (!mlstImprimante.TryGetValue(printerName, out objImpr))
                {
                    return;
                }
                mlstImprimante.Remove(printerName);
                AfficheImprPlusCritique();
            }
            objImpr.TerminateThreads();
        }

        public static void ClearPrintersList()
        {
            List<C_Imprimante> lstImpr;
            lock (mobjVerrou)
            {
                lstImpr = mlstImprimante.Values.ToList();
                mlstImprimante.Clear();
            }
            foreach (C_Imprimante objImpr in lstImpr)
            {
                objImpr.TerminateThreads();
            }
        }

        /// <summary>
        /// Stores the state on the printer: its level from the major state (-1 when unknown) and the
        /// minor state as the message ID. A change redraws the tray icon.
        /// </summary>
        public static void NotifyPrinterStates(string printerName, string majorState, string minorState)
        {
            lock (mobjVerrou)
            {
                if (mlstImprimante.TryGetValue(printerName, out C_Imprimante objImpr))
                {
                    int nNiveau = Array.IndexOf(cstETATS_MAJEURS, majorState);
                    if (objImpr.Niveau != nNiveau || objImpr.IdMessChgmt != minorState)
                    {
                        objImpr.Niveau = nNiveau;
                        objImpr.IdMessChgmt = minorState;
                        AfficheImprPlusCritique();
                    }
                }
            }
        }

        /// <summary>
        /// Shows the most critical printer whose state is known; with none, the icon is left as it is.
        /// </summary>
        private static void AfficheImprPlusCritique()
        {
            C_Imprimante objImpr = mlstImprimante.Values.Where(impr => !string.IsNullOrEmpty(impr.IdMessChgmt))
                                                        .OrderByDescending(impr => impr.Niveau).FirstOrDefault();
            if (objImpr != null)
            {
                AfficheImpr(objImpr);
            }
        }

        /// <summary>
        /// The only member that reaches the tray icon.
        /// </summary>
        private static void AfficheImpr(C_Imprimante objImpr)
        {
            C_MenuAppli.MajIcone(DonneIdIcone(objImpr.Niveau), objImpr.IdMessChgmt, objImpr.Nom);
        }
    }
}
