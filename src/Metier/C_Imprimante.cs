using PrinterManager.Service;
using System.Threading;

namespace PrinterManager.Metier
{
    /// <summary>
    /// Contient les informations d'une imprimante
    /// </summary>
    public class C_Imprimante
    {
        #region Constantes

        /// <summary>
        /// Taille maximum du Nom de l'imprimante.
        /// </summary>
        public const int cstTAILLE_NOM_IMPR = 51;

        /// <summary>
        /// Taille maximum de l'Id de l'imprimante.
        /// </summary>
        public const int cstTAILLE_ID_IMPR = 256;

        #endregion

        #region Variables privées

        /// <summary>
        /// Set only by the constructor; Copie carries it to the copy.
        /// </summary>
        private string msNom;

        private int mnNivCritic;

        /// <summary>
        /// Each printer runs two background threads that are started in the constructor and run
        /// until TerminateThreads or process exit.
        /// </summary>
        private Thread m_printerStatesThread;

        private Thread m_unexpectedEventThread;

        private string mnIdMessChgmt;

        #endregion

        #region Propriétés

        /// <summary>
        /// Nom de l'imprimante
        /// </summary>
        public string Nom
        {
            get { return msNom; }
        }

        /// <summary>
        /// Niveau de criticité
        /// </summary>
        public int Niveau
        {
            get { return mnNivCritic; }
            set { mnNivCritic = value; }
        }

        /// <summary>
        /// Id du Message de changement à notifier
        /// </summary>
        public string IdMessChgmt
        {
            get { return mnIdMessChgmt; }
            set { mnIdMessChgmt = value; }
        }

        #endregion

        #region Constructeur

        /// <summary>
        /// Constructeur de la classe
        /// </summary>
        /// <param name="sNom">Nom de l'imprimante</param>
        /// <param name="nNiveau">Niveau de criticité</param>
        /// <param name="nIdMessChgmt">Id du message de changement</param>
        public C_Imprimante(string sNom, int nNiveau, string nIdMessChgmt)
        {
            msNom = sNom;
            mnNivCritic = nNiveau;
            mnIdMessChgmt = nIdMessChgmt;

            C_PrinterStatesThread printerStatesThread = new C_PrinterStatesThread();
            m_printerStatesThread = new Thread(new ParameterizedThreadStart(printerStatesThread.GetPrinterStates));
            // Background threads do not keep the process alive when the application exits.
            m_printerStatesThread.IsBackground = true;
            m_printerStatesThread.Start(msNom);

            C_UnexpectedEventThread unexpectedEventThread = new C_UnexpectedEventThread();
            m_unexpectedEventThread = new Thread(new ParameterizedThreadStart(unexpectedEventThread.GetPrintingUnexpectedEvent));
            m_unexpectedEventThread.IsBackground = true;
            m_unexpectedEventThread.Start(msNom);
        }
        #endregion

        #region Méthodes
        /// <summary>
        /// Copie l'imprimante courante
        /// </summary>
        /// <returns>Copie de l'imprimante courante</returns>
        public C_Imprimante Copie()
        {
            // Runs the constructor again, so the copy starts its own pair of polling threads; each
            // copy needs TerminateThreads too.
            C_Imprimante objImprCopie = new C_Imprimante(msNom, mnNivCritic, mnIdMessChgmt);

            return objImprCopie;
        }

        /// <summary>
        /// Stops both polling threads with Thread.Abort; they do not exit on their own.
        /// </summary>
        public void TerminateThreads()
        {
            m_printerStatesThread.Abort();
            m_unexpectedEventThread.Abort();
        }
        #endregion
    }
}
