/*
 * Starts a single-instance tray application. Main takes a named mutex and runs App only for its
 * first holder. OnStartup then loads settings and picks the display language, creates the tray
 * icon and starts the background threads. The language comes from the LanguageID registry value,
 * with a fallback taken from the INI file beside the assembly or "en". A code counts only if it is
 * listed and its message file exists. ChangeLangue switches language later, and OnExit or
 * DeclencheFermeture stop the watchers and remove the icon.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Collections.Specialized;
using Microsoft.Win32;
using PrinterManager.Properties;
using PrinterManager.Service;
using PrinterManager.Utilitaire;

namespace PrinterManager
{
    public class App : Application
    {
        public const string cstNOM_APPLI = "Printer Manager";
        public const string cstNOM_FIC_INI = "PrinterManager.ini";
        public const string cstSECT_CONFIG = "Configuration";
        public const string cstCLE_LANGUE = "Language";
        public const string cstLANGUE_DEF = "en";
        public const string cstERR_LANG_INVALIDE = "The application cannot be started.\n" +
            "An internal error occurred.";
        public const string cstERR_EXCEPTION = "An internal error occurred.\n" +
            "Please restart the application.";

        private string msRepAppli;
        /// <summary>
        /// Path pattern of the per-language message file; it is formatted with a language code, and
        /// the resulting file must exist for that code to be accepted.
        /// </summary>
        private static string msFormatFicMess;
        /// <summary>
        /// Codes accepted as languages; CtrlLangue rejects any code not in this list.
        /// </summary>
        private static StringCollection mlstLangue;
        private static StringCollection mlstRighToLeftIDLangList;
        private string msLangueDef;
        private string msLangue;

        private bool msIsLanguageRightToLeft;

        public string Langue
        {
            get { return msLangue; }
        }

        public bool IsLanguageRightToLeft
        {
            get { return msIsLanguageRightToLeft; }
            set { msIsLanguageRightToLeft = value; }
        }

        /// <summary>
        /// Pipe name built from the configured prefix plus AppUniqueID, passed to the resource
        /// manager and to the printer-instances thread.
        /// </summary>
        private string msNomTube;
        private int mnIdConnectTube;

        //objets permettant gestion des threads (connexion tube, scrutation UI)
        private Thread mobjThreadTube;
        private Thread mobjThreadCheckUI;
        private static Thread m_printerInstancesThread;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Lance();
        }

        /// <summary>
        /// Initialise runs first, so the tray icon and the background threads start with settings,
        /// language and resources already in place.
        /// </summary>
        private void Lance()
        {
            Initialise();
            C_MenuAppli.CreeIcone();
            CheckUIChange();
            GetPrintersList();
        }

        /// <summary>
        /// Fields are set in dependency order: DonneLangueDef reads msRepAppli, mlstLangue and
        /// msFormatFicMess, so those must be assigned before it, and MajLangue needs msLangueDef as
        /// its fallback.
        /// </summary>
        private void Initialise()
        {
            //recup répertoire appli
            msRepAppli = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            mlstLangue = Settings.Default.LstCodeLang;
            mlstRighToLeftIDLangList = Settings.Default.RighToLeftIDLangList;
            msFormatFicMess = Settings.Default.CheminFicLstMess;
            msLangueDef = DonneLangueDef();
            //recup valeur de la langue
            RegistryKey regKey = Registry.CurrentUser.CreateSubKey("Software\\" +
                Settings.Default.AppRegPath + "\\EPS\\User");
            object valLang = regKey.GetValue("LanguageID");
            // On a first run for this user the key has no LanguageID yet, so the default is stored
            // and read back, which leaves valLang non-null for the ToString below.
            if (valLang == null)
            {
                regKey.SetValue("LanguageID", msLangueDef);
                valLang = regKey.GetValue("LanguageID");
            }
            // The key is closed before MajLangue, which opens it again to store the checked code;
            // an invalid stored value is replaced there by msLangueDef.
            regKey.Close();
            //affectation langue
            MajLangue(valLang.ToString());

            // objets liés au tube
            msNomTube = Settings.Default.NomTubeNomme + Settings.Default.AppUniqueID;
            mnIdConnectTube = Settings.Default.IdConnectTubeNomme;

            // Runs after MajLangue, so the resource manager receives the checked language rather
            // than the raw registry value.
            C_RessourceGest.Initialise(msRepAppli, msLangue, msFormatFicMess,
                Settings.Default.CheminFicLstIcone,
                Settings.Default.CheminFicLstImage, Settings.Default.CheminImageFond,
                Settings.Default.CheminFicLstAppli, Settings.Default.CheminFicLstDrvType, msNomTube);

            C_MenuAppli.Initialise(Settings.Default.IdIcoStatutDefaut,
                Settings.Default.IdMessStatutDefaut, Settings.Default.LstIdAppliMenu,
                Settings.Default.LstIdLibAppliMenu,
                Settings.Default.IdLibMenuLang, mlstLangue, Settings.Default.LstIdLibLang,
                Settings.Default.IdLibMenuQuitter, Settings.Default.IdMessQuitter);

            C_StatutGest.Initialise(Settings.Default.LstTrancheCriticValMax, Settings.Default.LstTrancheCriticIdIco);
            C_EvmtGest.Initialise(Settings.Default.IdImgEvmtDefaut, Settings.Default.IdMessEvmtDefaut, Settings.Default.IdImgBtnDefaut, Settings.Default.IdDrvTypeDefaut);
        }
        
        /// <summary>
        /// The watcher gets the same registry path that holds LanguageID, plus this App instance;
        /// as a background thread it does not keep the process alive.
        /// </summary>
        private void CheckUIChange()
        {
            C_CheckUIChange.Initialise("Software\\" + Settings.Default.AppRegPath + "\\EPS\\User", this);
            mobjThreadCheckUI = new Thread(C_CheckUIChange.Check);
            mobjThreadCheckUI.IsBackground = true;
            mobjThreadCheckUI.Start();
        }

        private void EcouteNamedPipe()
        {
            C_TubeNotif.Initialise(msNomTube, mnIdConnectTube);
            mobjThreadTube = new Thread(C_TubeNotif.Ecoute);
            mobjThreadTube.IsBackground = true;
            mobjThreadTube.Start();
        }

        /// <summary>
        /// The lambda reads msNomTube when the thread runs; as a background thread it is never
        /// joined and ends with the process.
        /// </summary>
        private void GetPrintersList()
        {
            m_printerInstancesThread = new Thread(() => {C_PrinterInstancesThread.GetPrinterInstances(msNomTube);});
            m_printerInstancesThread.IsBackground = true;
            m_printerInstancesThread.Start();
        }

        /// <summary>
        /// Example: Language=fr in the Configuration section gives "fr" if "fr" is listed and its
        /// message file exists. A missing key gives "", which fails the check and falls back to
        /// "en". If "en" fails too, the exception is thrown out of Initialise.
        /// </summary>
        private string DonneLangueDef()
        {
            string sCodeLang;
            C_FichierIni objFichierIni = new C_FichierIni(Path.Combine(msRepAppli, cstNOM_FIC_INI));
            
            sCodeLang = objFichierIni[cstSECT_CONFIG,cstCLE_LANGUE];
            if (!CtrlLangue(sCodeLang))
            {
                sCodeLang = cstLANGUE_DEF;
                if (!CtrlLangue(cstLANGUE_DEF)) throw new Exception(cstERR_LANG_INVALIDE);
            }

            return sCodeLang;
        }

        /// <summary>
        /// True only if the code is non-empty, listed in mlstLangue and its formatted message-file
        /// path exists; the cheap checks run first, so no path is built for an unknown code.
        /// </summary>
        private bool CtrlLangue(string sCodeLang)
        {
            bool bResult = false;

            if (sCodeLang != string.Empty && mlstLangue.Contains(sCodeLang))
            {
                string sFicMess = C_RessourceGest.FormateChaine(msFormatFicMess, sCodeLang);
                if (File.Exists(sFicMess)) bResult = true; 
            }

            return bResult;
        }

        private void MajLangue(string sCodeLang)
        {
            // On the first call msLangue is still null, so any code passes this test; asking again
            // for the current language does nothing, including no registry write.
            if (sCodeLang != msLangue)
            {
                msLangue = sCodeLang;
                if (!CtrlLangue(msLangue)) msLangue = msLangueDef;

                RegistryKey regKey = Registry.CurrentUser.CreateSubKey("Software\\" +
                    Settings.Default.AppRegPath + "\\EPS\\User");
                regKey.SetValue("LanguageID", msLangue);
                regKey.Close();

                msIsLanguageRightToLeft = mlstRighToLeftIDLangList.Contains(msLangue);
            }
        }

        /// <summary>
        /// Uses msLangue after MajLangue rather than sCodeLang, so a rejected code refreshes
        /// resources and menu with the fallback language.
        /// </summary>
        public void ChangeLangue(string sCodeLang)
        {
            MajLangue(sCodeLang);

            C_RessourceGest.ChangeLangue(msLangue);
            C_MenuAppli.MajIconeText();
            C_MenuAppli.MajMenu();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            Ferme();
        }

        public void Ferme()
        {
            Finalise();
        }

        /// <summary>
        /// Each watcher is told to stop only if its thread was created; the tray icon is removed in
        /// every case.
        /// </summary>
        private void Finalise()
        {
            if (mobjThreadTube != null) C_TubeNotif.Stoppe();
            if (mobjThreadCheckUI != null) C_CheckUIChange.Stoppe();

            C_MenuAppli.SupprIcone();
        }
        
        public void DeclencheFermeture(Exception objExcept)
        {
            MessageBox.Show(cstERR_EXCEPTION, cstNOM_APPLI, MessageBoxButton.OK, MessageBoxImage.Error,
                MessageBoxResult.None, MessageBoxOptions.DefaultDesktopOnly);
            Ferme();
        }

        [STAThread]
        public static void Main()
        {
            App objApp = null;
            Mutex objMutexAppli = null;

            try
            {
                bool bPremiereRef;
                // initiallyOwned is true and bPremiereRef tells whether this call created the
                // mutex; a second instance with the same AppUniqueID gets false and returns
                // without running.
                objMutexAppli = new Mutex(true, cstNOM_APPLI + Settings.Default.AppUniqueID, out bPremiereRef);
                if (bPremiereRef)
                {
                    objApp = new App();
                    objApp.Run();
                }
            }
            catch (Exception objExcept)
            {
                // Reached only if an exception escapes Run or construction; objApp is null if the
                // failure happened before or inside new App(), and there is nothing to close.
                if (objApp != null) objApp.DeclencheFermeture(objExcept);
            }
            finally
            {
                if (objMutexAppli != null) objMutexAppli.Dispose();
            }
        }
    }
}
