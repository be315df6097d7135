using System;
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using PrinterManager.Metier;

namespace PrinterManager.Service
{
    /// <summary>
    /// Écoute les notifications que le logiciel pousse sur le tube nommé
    /// </summary>
    public static class C_TubeNotif
    {
        // Taille des lectures dans le tube
        private const int cstTAILLE_LECTURE = 4096;

        private static string msNomTube;
        private static int mnIdConnectTube;
        private static bool mbContinu;

        /// <summary>
        /// Initialisation de l'objet
        /// </summary>
        /// <param name="sNomTube">Nom du tube du logiciel</param>
        /// <param name="nIdConnectTube">Id de connexion, ajouté au nom du tube</param>
        public static void Initialise(string sNomTube, int nIdConnectTube)
        {
            msNomTube = sNomTube;
            mnIdConnectTube = nIdConnectTube;
        }

        /// <summary>
        /// Méthode de thread d'écoute du tube : chaque message lu en entier devient une notification
        /// transmise suivant son action. Toute exception termine l'écoute sans message.
        /// </summary>
        public static void Ecoute()
        {
            try
            {
                mbContinu = true;
                while (mbContinu)
                {
                    using (NamedPipeServerStream objTube = new NamedPipeServerStream(msNomTube + mnIdConnectTube,
                        PipeDirection.In, 1, PipeTransmissionMode.Message))
                    {
                        objTube.WaitForConnection();
                        byte[] tabMessage;
                        while (mbContinu && (tabMessage = LitMessage(objTube)).Length > 0)
                        {
                            Transmet(new C_Notification(tabMessage));
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Lit un message entier ; le tableau a au moins la taille de la plus grande structure que
        /// C_Notification y lit. Un tableau vide indique la fin de la connexion.
        /// </summary>
        private static byte[] LitMessage(NamedPipeServerStream objTube)
        {
            MemoryStream objMessage = new MemoryStream();
            byte[] tabLecture = new byte[cstTAILLE_LECTURE];
            int nLu;
            do
            {
                nLu = objTube.Read(tabLecture, 0, tabLecture.Length);
                objMessage.Write(tabLecture, 0, nLu);
            }
            while (nLu > 0 && !objTube.IsMessageComplete);

            if (objMessage.Length == 0) return new byte[0];
            byte[] tabContenu = new byte[Math.Max(objMessage.Length, Marshal.SizeOf(typeof(C_Notification.NotifUnexpectedEvent)))];
            objMessage.ToArray().CopyTo(tabContenu, 0);
            return tabContenu;
        }

        private static void Transmet(C_Notification objNotif)
        {
            switch (objNotif.IdAction)
            {
                case C_Notification.TypeAction.ChgmtStatut:
                    C_MenuAppli.MajIcone(C_StatutGest.DonneIdIcone(objNotif.Niveau), objNotif.IdMessNotif.ToString(), objNotif.NomImpr);
                    break;
                case C_Notification.TypeAction.EvmtInattendu:
                    C_EvmtGest.NotifieEvmtInattendu(objNotif);
                    break;
                case C_Notification.TypeAction.FinEvmt:
                    C_EvmtGest.DenotifieEvmt();
                    break;
                case C_Notification.TypeAction.FinAppli:
                    C_FinAppGest.NotifieFinAppli();
                    break;
            }
        }

        /// <summary>
        /// Méthode permettant l'arrêt de la boucle while 
        /// </summary>
        public static void Stoppe()
        {
            mbContinu = false;
        }
    }
}
