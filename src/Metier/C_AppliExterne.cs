using System;
using System.Diagnostics;

namespace PrinterManager.Metier
{
    /// <summary>
    /// Contient les informations nécessaires pour le lancement d'une application externe à PrinterManager.
    /// </summary>
    public class C_AppliExterne
    {
        #region Variables privées
        private int mnId;
        private string msLigneCde;
        private int mnIdLibelle;
        #endregion

        #region Propriétés

        /// <summary>
        /// Id de l'application externe.
        /// </summary>
        public int Id
        {
            get { return mnId; }
        }

        /// <summary>
        /// Ligne de commande à exécuter afin de démarrer l'application externe.
        /// </summary>
        public string LigneCde
        {
            get { return msLigneCde; }
            set { msLigneCde = value; }
        }

        /// <summary>
        /// Identifiant du libellé de la ligne de commande à exécuter afin de démarrer l'application externe.
        /// </summary>
        public int IdLibelle
        {
            get { return mnIdLibelle; }
        }
        #endregion

        #region Constructeurs

        /// <summary>
        /// Constructeur par défaut.
        /// </summary>
        public C_AppliExterne()
        {
            // -1 marks an entry built without an id; the empty command line makes the pop-up hide
            // the matching button.
            mnId = -1;
            msLigneCde = "";
            mnIdLibelle = -1;
        }

        /// <summary>
        /// Constructeur.
        /// </summary>
        /// <param name="nIdAppli">Id de l'application.</param>
        /// <param name="sLigneCde">Ligne de commande.</param>
        /// <param name="nIdLib">Id du libellé.</param>
        public C_AppliExterne(int nIdAppli, string sLigneCde, int nIdLib)
        {
            mnId = nIdAppli;
            msLigneCde = sLigneCde;
            mnIdLibelle = nIdLib;
        }
        #endregion

        #region Méthodes

        /// <summary>
        /// Démarre le programme associé.
        /// </summary>
        /// <param name="isShowWindow">Indique si la fenêtre du programme doit être affichée.</param>
        public void Lance(bool isShowWindow)
        {
            try
            {
                ProcessStartInfo psInfo = new ProcessStartInfo();
                string sFichier;
                string sParam;

                // Only a line that starts with a quote has a quoted file name, and the search starts
                // at index 1, so only a closing quote counts. For "\"C:\\a b.exe\" -x", the file is
                // C:\a b.exe and the arguments are "-x".
                if (!msLigneCde.StartsWith("\"") || msLigneCde.IndexOf("\"", 1) == -1)
                    sFichier = "";
                else
                    sFichier = msLigneCde.Substring(1, msLigneCde.IndexOf("\"", 1) - 1);

                // No quoted file name: a line holding a quoted argument ends its file name at the
                // first space; otherwise the whole line is used as the file name with no
                // arguments, so an unquoted line with unquoted arguments will not start.
                if (sFichier == "")
                {
                    int nEspace = msLigneCde.Contains("\"") ? msLigneCde.IndexOf(' ') : -1;
                    sFichier = (nEspace > 0) ? msLigneCde.Substring(0, nEspace) : msLigneCde;
                    sParam = (nEspace > 0) ? msLigneCde.Substring(nEspace + 1) : "";
                }
                else
                {
                    // Length minus 2 means the line is just the quoted path; otherwise the
                    // arguments start two characters after the closing quote, skipping the quote
                    // and one separator.
                    if (sFichier.Length == msLigneCde.Length - 2)
                        sParam = "";
                    else
                        sParam = msLigneCde.Substring(msLigneCde.IndexOf("\"", 1) + 2, msLigneCde.Length - (msLigneCde.IndexOf("\"", 1) + 2));
                }

                psInfo.FileName = sFichier;
                psInfo.Arguments = sParam;
                psInfo.CreateNoWindow = true;
                if (isShowWindow)
                    psInfo.WindowStyle = ProcessWindowStyle.Normal;
                else
                    psInfo.WindowStyle = ProcessWindowStyle.Hidden;
                // Any failure, including a line shorter than two characters, is swallowed, so the
                // caller never learns whether the tool started.
                Process.Start(psInfo);
            }
            catch
            {
                // On ne fait rien en cas d'échec
            }
        }
        #endregion
    }
}
