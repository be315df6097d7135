using System;
using System.Threading;
using System.Windows;
using Microsoft.Win32;
using PrinterManager.IHM;

namespace PrinterManager.Service
{
    /// <summary>
    /// Vérifie les mises à jour de la langue de l'utilisateur
    /// </summary>
    public static class C_CheckUIChange
    {
        // Temps d'attente entre deux vérifications de la langue de l'utilisateur
        public const int cstTPS_POLLING_WAIT = 1000; // En millisecondes

        private static string msNomClefRegLng;
        private static bool mbContinu;
        private static App mMyApp;

        /// <summary>
        /// Initialisation de l'objet
        /// </summary>
        /// <param name="sNomClefRegLng">Nom de la clé de registre contenant la langue</param>
        /// <param name="myApp">Application courante</param>
        public static void Initialise(string sNomClefRegLng, App myApp)
        {
            msNomClefRegLng = sNomClefRegLng;
            mMyApp = myApp;
        }

        /// <summary>
        /// Méthode de thread sur le changement de langue
        /// </summary>
        public static void Check()
        {
            try
            {
                mbContinu = true;
                while (mbContinu)
                {
                    // The check runs once a second, so a language change shows within about a
                    // second.
                    Thread.Sleep(cstTPS_POLLING_WAIT);

                    // Vérification si changement de langue
                    RegistryKey objRegKeyCLTLng = Registry.CurrentUser.CreateSubKey(msNomClefRegLng);
                    // CreateSubKey creates the key if it is missing. With no "LanguageID" value,
                    // GetValue returns null and the language is left as it is.
                    object objCodeLngCLT = objRegKeyCLTLng.GetValue("LanguageID");
                    objRegKeyCLTLng.Close();
                    if (objCodeLngCLT != null && objCodeLngCLT.ToString() != mMyApp.Langue)
                    {
                        // Modification de la langue du header PrinterManager
                        mMyApp.Dispatcher.BeginInvoke(new MethodeAvecParam(C_MenuAppli.MajMenuLangue), objCodeLngCLT.ToString());

                        //Modification de la langue du soft
                        mMyApp.Dispatcher.BeginInvoke(new MethodeAvecParam(mMyApp.ChangeLangue), objCodeLngCLT.ToString());

                        // Modification de la langue du menu Exit
                        mMyApp.Dispatcher.BeginInvoke(new MethodeSansParam(C_MenuAppli.MajMenuLangueEx));
                    }

                }
            }
            catch (Exception ex)
            {
                // Invoke, not BeginInvoke, so the exception is thrown again on the UI thread while
                // this thread waits.
                Application.Current.Dispatcher.Invoke(new MethodeAvecException(TransfereException), ex);
            }
        }

        private delegate void MethodeAvecException(Exception ex);

        private static void TransfereException(Exception ex)
        {
            // Thrown again on the UI thread. throw ex replaces the original stack trace.
            throw ex;
        }

        private delegate void MethodeAvecParam(string sCodeLang);
        private delegate void MethodeSansParam();

        /// <summary>
        /// Méthode permettant l'arrêt de la boucle while 
        /// </summary>
        public static void Stoppe()
        {
            // Read by the loop only after its sleep, so stopping can take up to one polling
            // interval. The field is not volatile.
            mbContinu = false;
        }
    }
}
