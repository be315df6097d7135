#region Using_Directives
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using System.Windows;
using System.Drawing;

using PrinterManager.Utilitaire;
using System.Security.AccessControl;
#endregion

namespace PrinterManager.Service
{
    /// <summary>
    /// Classe protégé du service permettant de gérer les ressource du service dans le résumé de l'imprimante
    /// 
    /// </summary>
    public static class C_RessourceGest
    {
        #region ATTRIBUTS

        ///Valeur
        private const string cstVAR_NEW_LINE   = "%NEW_LINE%";     //Saut de ligne
        private const string cstVAR_REP_APPLI  = "%REP_APP%";      //Répertoire de l'application
        private const string cstVAR_CODE_LANG  = "%LANGUE%";       //Code langue
        private const string cstVAR_ID_IMPR    = "%ID_IMPR%";      //Id imprimante
        private const string cstVAR_NOM_IMPR   = "%NOM_IMPR%";     //Nom imprimante
        private const string cstVAR_ID_NOTIF   = "%ID_NOTIF%";     // Id event dans l'état
        private const string cstVAR_ID_BTN     = "%ID_BTN{0}%";    //variable id des boutons
        private const string cstVAR_ID_DRVTYPE = "%ID_DRVTYPE%";   //Version du driver
        private const string cstVAR_ID_DRVTYPEID = "%ID_DRVTYPEID%";   //Version du driver

        //Ids des boutons
        public const int VAL_BUTTON_OK     = 13;
        public const int VAL_BUTTON_CANCEL = 16;
        public const int VAL_BUTTON_RETRY  = 19;
        public const int VAL_BUTTON_HELP   = 22;
        public const int VAL_BUTTON_NONE   = -1;
        //Index des applications
        public const int VAL_APPLICATION_BTN1 = 1;
        private const int VAL_APPLICATION_BTN2 = 2;
        public const int VAL_APPLICATION_BTN3 = 3;
        private const int VAL_APPLICATION_HELP = 5;
        private const int VAL_APPLICATION_NONE = -1;

        //Params application
        private const int VAL_APPLICATION_CLOSEWINDOW_OFF = 0;
        private const int VAL_APPLICATION_CLOSEWINDOW_ON  = 1;
        //variable sur le repertoire de l'application
        private static string msRepAppli;
        ///Valeur du code langue pour l'application
        private static string msLangAppli;

        ///Valeur pour déterminer le nom de fichier pour les message multilangues
        private static string msFormatFicMess;
        /// dictionnaire des messages de l'appli de configuration
        private static Dictionary<string, string> mlstMess;

        ///Valeur pour déterminer le nom de fichier pour la liste des icones
        private static string msFicLstIcone;
        /// dictionnaire des icone de l'appli de configuration
        private static Dictionary<string, string> mlstIcone;

        /// fichier pour la liste des images de l'appli de configuration
        private static string msFicLstImage;
        /// chemin image pour le fond de la visualisation 3D du scanner
        private static string msCheminImageBG;
        ///dictionnaire des images de l'appli
        private static Dictionary<string, string> mlstImage;



        ///Valeur pour déterminer le nom de fichier pour les fenêtre de l'appli
        private static string msFormatFicAppli;

        /// dictionnaire des applications
        private static Dictionary<string, string> mlstAppli;

        /// fichier pour la liste des types des driver
        private static string msFicLstDrvType;
        /// dictionnaire des type des drivers
        private static Dictionary<string, string> mlstDrvType;

        /// liste des notification des évènement non pris en compte par le driver
        public static Dictionary<string, Dictionary<string, int>> mlstUnexEvNotifParams;

        /// le pipeName pour la communication avec l'application
        private static string msPipeName;
        #endregion

        #region METHODES
        /// <summary>
        /// Méthode d'initialisation des ressources du service
        /// </summary>
        public static void Initialise(string sRepAppli, string sLangAppli, string sFormatFicMess, string sFicLstIcone, string sFicLstImage, string sCheminImageBG, string sFicLstAppli, string sFicLstDrvType, string pipeName)
        {
            //Initialisation des données
            msRepAppli          = sRepAppli;
            // The driver type list is loaded first because message and application formatting
            // replaces %ID_DRVTYPE% through DonneDrvTypeNamePrId, which reads mlstDrvType.
            msLangAppli         = sLangAppli;
            msFicLstDrvType     = sFicLstDrvType;
            RecupLstDrvType();
            //Message
            msFormatFicMess = sFormatFicMess;
            RecupLstMess();
            //Icone
            msFicLstIcone       = sFicLstIcone;
            C_Donnee.Deserialise(msFicLstIcone, out mlstIcone);
            //Image
            msFicLstImage       = sFicLstImage;
            // The image list is not loaded here. DonneImagePrId reloads it on every call, because
            // its file name depends on the driver type id.
            msCheminImageBG     = sCheminImageBG;
            //Application
            msFormatFicAppli    = sFicLstAppli;
            RecupLstApp();

            //Récupération des paramètres pour gérer l'affichages des notifications en cas d'évènements non pris en compte par le driver
            LoadUnexEvNotifParams();

            // The pipe name is stored last. GetPipeName returns null until Initialise has
            // finished.
            msPipeName = pipeName;
        }
        
        /// <summary>
        /// Only messages and applications depend on the language, so only those two are reloaded.
        /// Icons, images and driver types stay as they are.
        /// </summary>
        public static void ChangeLangue(string sCodeLang)
        {
            msLangAppli = sCodeLang;
            RecupLstMess();
            RecupLstApp();
        }

        public static string GetPipeName()
        {
            return msPipeName;
        }
        #region Message
        /// <summary>
        /// Méthode de récupération de la liste des message en fonction de la langue 
        /// </summary>
        static private void RecupLstMess()
        {
            // The old dictionary is cleared before being replaced by deserialisation, so any
            // caller still holding a reference to it sees it empty.
            if ( mlstMess != null )
            {
                mlstMess.Clear();
            }

            //Formatage du nom du fichier en fonction de la langue
            string sFichierMess   = FormateChaine(msFormatFicMess);

            //Deserialisation du fichier des messages
            C_Donnee.Deserialise(sFichierMess, out mlstMess);
        }

        /// <summary>
        /// Méthode permettant de renvoyer le message associé à l'identifiant du message passé en parametre
        /// </summary>
        public static string DonneMessPrId(string nIdMess)
        {
            string sMess = DonneMessPrId(nIdMess, string.Empty, string.Empty);

            return sMess;
        }

        /// <summary>
        /// Méthode permettant de renvoyer le message associé à l'identifiant du message passé en parametre
        /// </summary>
        public static string DonneMessPrId(string nIdMess, string nIdMessDef, string sNomImpr)
        {
            // The lookup falls back to nIdMessDef when nIdMess is not found. If neither exists,
            // sMess is null, FormateMess throws internally, and the method returns "". The
            // one-argument overload passes "" as the default id, so a missing id also gives "".
            bool bHasRead = mlstMess.TryGetValue(nIdMess, out string  sMess);

            if ( !bHasRead )
            {
                mlstMess.TryGetValue(nIdMessDef, out sMess);
            }

            sMess = FormateMess(sMess, sNomImpr);

            return sMess;
        }
        #endregion

        #region Icone
        /// <summary>
        /// Méthode permettant de renvoyer l'icon de l'imprimante en fonction des paramètres de l'application
        /// </summary>
        public static string DonneIconePrId(int nIdIcone, int nIdIconeDef)
        {
            // The integer ids are turned into string keys because the deserialised dictionaries
            // are keyed by string.
            bool  bHasRead  = mlstIcone.TryGetValue(nIdIcone.ToString(), out string sFichierIcone);

            if ( !bHasRead )
            {
                mlstIcone.TryGetValue(nIdIconeDef.ToString(), out sFichierIcone);
            }

            // If neither id is found, sFichierIcone is null here and the folder alone is checked.
            sFichierIcone = Path.Combine( msRepAppli, sFichierIcone ?? "" );

            // A path that does not point to an existing file is returned as "", so callers test
            // for an empty string rather than for null.
            if ( !File.Exists(sFichierIcone) )
            {
                sFichierIcone = "";
            }

            return sFichierIcone;
        }


        #endregion

        #region Image
        /// <summary>
        /// Méthode permettant de renvoyer l'image de l'imprimante en fonction du type de driver
        /// </summary>
        public static string DonneImagePrId(int nIdDrvType, string nIdImage, string nIdImageDef)
        {
            // The image dictionary is rebuilt on every call, with one file per driver type.
            // Example: a file name containing %ID_DRVTYPEID% with driver type 7 gives that name
            // with "7" in its place.
            if ( mlstImage != null )
            {
                mlstImage.Clear();
            }

            string sFichierImage = msFicLstImage.Replace(cstVAR_ID_DRVTYPEID, nIdDrvType.ToString());
            
            //Deserialisation du fichier des images
            C_Donnee.Deserialise(sFichierImage, out mlstImage);
            
            bool  bHasRead = mlstImage.TryGetValue(nIdImage, out string sImage);

            if ( !bHasRead )
            {
                mlstImage.TryGetValue(nIdImageDef, out sImage);
            }

            // A missing image gives the same "" result as a missing icon, through the File.Exists
            // check below.
            sImage = Path.Combine( msRepAppli, sImage ?? "" );

            if ( !File.Exists(sImage) )
            {
                sImage = "";
            }

            return sImage;
        }

        public static string DonneImageBG()
        {
            // The background image path is relative to the application folder. It returns "" when
            // the file does not exist.
            string sImage = Path.Combine(msRepAppli, msCheminImageBG);

            if ( !File.Exists(sImage) )
            {
                sImage = "";
            }

            return sImage;
        }
        #endregion

        #region Fenetre de l'appli
        /// <summary>
        /// Méthode permettant récupérer la liste des application suivant le driver et la langue utilisée
        /// </summary>
        private static void RecupLstApp()
        {
            // Called at start-up and again on a language change, since the application file name
            // also contains %LANGUE%.
            if ( mlstAppli != null )
            {
                mlstAppli.Clear();
            }

            //Formatage du nom du fichier en fonction de la langue
            string sFichierAppli  = FormateChaine(msFormatFicAppli);
            
            //Deserialisation du fichier des fenêtre liée à l'application
            C_Donnee.Deserialise(sFichierAppli, out mlstAppli);
        }

        /// <summary>
        /// This table is built in code, not loaded from a file. It holds default button and
        /// application settings for each event name the driver does not handle.
        /// </summary>
        private static void LoadUnexEvNotifParams()
        {
            /// Liste des notification des évènements non pris en compte par le driver
            mlstUnexEvNotifParams = new Dictionary<string, Dictionary<string, int>>();

            /// Liste des stockages des valeurs par défautl des paramètres d'une notification pour les cas addministrés par le driver
            mlstUnexEvNotifParams.Clear();

            //Valeurs par défaut des boutons et actions possibles
            Dictionary<string, int> commonParams = new Dictionary<string, int>();
            commonParams.Clear();
            commonParams.Add("EventHelpID",     VAL_BUTTON_NONE);
            commonParams.Add("ButtonID1",       VAL_BUTTON_HELP);
            commonParams.Add("ButtonID2",       VAL_BUTTON_CANCEL);
            commonParams.Add("ButtonID3",       VAL_BUTTON_NONE);
            commonParams.Add("ApplicationID1",  VAL_APPLICATION_HELP);
            commonParams.Add("ApplicationID2",  VAL_APPLICATION_BTN2);
            commonParams.Add("ApplicationID3",  VAL_APPLICATION_NONE);
            commonParams.Add("ApplicationID4",  VAL_APPLICATION_NONE);
            // A value of 0 keeps the notification window open after the application starts, and 1
            // closes it. Here the help application leaves the window open.
            commonParams.Add("App1Close",       VAL_APPLICATION_CLOSEWINDOW_OFF);
            commonParams.Add("App2Close",       VAL_APPLICATION_CLOSEWINDOW_ON);
            commonParams.Add("App3Close",       VAL_APPLICATION_CLOSEWINDOW_ON);

            //C_RetourErreur.C_NameEvt.C_DRIVER_UNMANAGED
            var eventParams = new Dictionary<string, int>(commonParams);
            eventParams["EventHelpID"] = 200;
            // Dictionary.Add throws on a duplicate key, so each event name may appear only once
            // across both templates.
            mlstUnexEvNotifParams.Add("DEVICE_UNMANAGED", eventParams);

            //C_RetourErreur.C_NameEvt.C_DRIVER_MGT_UNINITIALISED
            eventParams = new Dictionary<string, int>(commonParams);
            eventParams["EventHelpID"] = 314;
            mlstUnexEvNotifParams.Add("DEVICE_MANAGEMENT_UNINITIALIZED", eventParams);

            //C_RetourErreur.C_NameEvt.C_DEVICE_OFFLINE
            eventParams = new Dictionary<string, int>(commonParams);
            eventParams["EventHelpID"] = 201;
            mlstUnexEvNotifParams.Add("DEVICE_OFFLINE", eventParams);

            //C_RetourErreur.C_NameEvt.C_DEVICE_FULL_SLEEP_MODE,   
            eventParams = new Dictionary<string, int>(commonParams);
            eventParams["EventHelpID"] = 260;
            mlstUnexEvNotifParams.Add("DEVICE_FULL_SLEEP_MODE", eventParams);

            //C_RetourErreur.C_NameEvt.C_DEVICE_STATUS_DISABLED
            eventParams = new Dictionary<string, int>(commonParams);
            eventParams["EventHelpID"] = 284;
            mlstUnexEvNotifParams.Add("DEVICE_STATUS_DISABLED", eventParams);

            //C_RetourErreur.C_NameEvt.C_DEVICE_INTERNALERROR
            eventParams = new Dictionary<string, int>(commonParams);
            eventParams["EventHelpID"] = 316;
            mlstUnexEvNotifParams.Add("DEVICE_INTERNALERROR", eventParams);

            //C_RetourErreur.C_NameEvt.C_DEVICE_ERR_MAGNETIC_DATA
            eventParams = new Dictionary<string, int>(commonParams);
            eventParams["EventHelpID"] = 318;
            mlstUnexEvNotifParams.Add("DEVICE_ERR_MAGNETIC_DATA", eventParams);

            //C_RetourErreur.C_NameEvt.C_DEVICE_BUSY,   
            eventParams = new Dictionary<string, int>(commonParams);
            eventParams["EventHelpID"] = 276;
            mlstUnexEvNotifParams.Add("DEVICE_BUSY", eventParams);

            //C_RetourErreur.C_NameEvt.C_SPOOLER_JOB_DELETION
            eventParams = new Dictionary<string, int>(commonParams);
            eventParams["EventHelpID"] = 320;
            mlstUnexEvNotifParams.Add("SPOOLER_JOB_DELETION", eventParams);

            //C_RetourErreur.C_NameEvt.C_AVANSIA_OPT_MAGNETIC
            eventParams = new Dictionary<string, int>(commonParams);
            eventParams["EventHelpID"] = 348;
            mlstUnexEvNotifParams.Add("AVANSIA_OPT_MAGNETIC", eventParams);

            //C_RetourErreur.C_NameEvt.C_AVANSIA_OPT_MAGNETIC_JIS2
            eventParams = new Dictionary<string, int>(commonParams);
            // The same help id may be shared by several events, for example both magnetic option
            // events use 348.
            eventParams["EventHelpID"] = 348;
            mlstUnexEvNotifParams.Add("AVANSIA_OPT_MAGNETIC_JIS2", eventParams);

            //C_RetourErreur.C_NameEvt.C_LAMINATOR_DEF_NO_LAMINATE
            eventParams = new Dictionary<string, int>(commonParams);
            eventParams["EventHelpID"] = 288;
            mlstUnexEvNotifParams.Add("LAMINATOR_DEF_NO_LAMINATE", eventParams);

            //C_RetourErreur.C_NameEvt.C_LAMINATOR_DEF_LAMINATE_END
            eventParams = new Dictionary<string, int>(commonParams);
            eventParams["EventHelpID"] = 294;
            mlstUnexEvNotifParams.Add("LAMINATOR_DEF_LAMINATE_END", eventParams);

            //C_RetourErreur.C_NameEvt.C_LAMINATOR_DEF_LAMINATE_UNSUPPORTED
            eventParams = new Dictionary<string, int>(commonParams);
            eventParams["EventHelpID"] = 298;
            mlstUnexEvNotifParams.Add("LAMINATOR_DEF_LAMINATE_UNSUPPORTED", eventParams);

            //C_RetourErreur.C_NameEvt.C_LAMINATOR_DEF_LAMI_COVER_OPEN
            eventParams = new Dictionary<string, int>(commonParams);
            eventParams["EventHelpID"] = 302;
            mlstUnexEvNotifParams.Add("LAMINATOR_DEF_LAMI_COVER_OPEN", eventParams);

            //C_RetourErreur.C_NameEvt.C_LAMINATOR_INF_LAMI_TEMP_NOT_READY
            eventParams = new Dictionary<string, int>(commonParams);
            eventParams["EventHelpID"] = 304;
            mlstUnexEvNotifParams.Add("LAMINATOR_INF_LAMI_TEMP_NOT_READY", eventParams);

            //C_RetourErreur.C_NameEvt.C_LAMINATOR_DEF_LAMI_HOPPER_FULL
            eventParams = new Dictionary<string, int>(commonParams);
            eventParams["EventHelpID"] = 308;
            mlstUnexEvNotifParams.Add("LAMINATOR_DEF_LAMI_HOPPER_FULL", eventParams);


            //Valeurs par défaut des boutons et actions possibles
            Dictionary<string, int> commonParams3 = new Dictionary<string, int>();
            commonParams3.Clear();
            commonParams3.Add("EventHelpID",     VAL_BUTTON_NONE);
            commonParams3.Add("ButtonID1",       VAL_BUTTON_HELP);
            commonParams3.Add("ButtonID2",       VAL_BUTTON_RETRY);
            commonParams3.Add("ButtonID3",       VAL_BUTTON_CANCEL);
            commonParams3.Add("ApplicationID1",  VAL_APPLICATION_HELP);
            commonParams3.Add("ApplicationID2",  VAL_APPLICATION_BTN2);
            commonParams3.Add("ApplicationID3",  VAL_APPLICATION_BTN3);
            commonParams3.Add("ApplicationID4",  VAL_APPLICATION_NONE);
            commonParams3.Add("App1Close",       VAL_APPLICATION_CLOSEWINDOW_OFF);
            commonParams3.Add("App2Close",       VAL_APPLICATION_CLOSEWINDOW_ON);
            commonParams3.Add("App3Close",       VAL_APPLICATION_CLOSEWINDOW_ON);

            //C_RetourErreur.C_NameEvt.C_AVANSIA_DEF_FEEDER_EMPTY
            eventParams = new Dictionary<string, int>(commonParams3);
            eventParams["EventHelpID"] = 322;
            mlstUnexEvNotifParams.Add("AVANSIA_DEF_FEEDER_EMPTY", eventParams);

            //C_RetourErreur.C_NameEvt.C_AVANSIA_ERR_FEEDER_EMPTY
            eventParams = new Dictionary<string, int>(commonParams3);
            eventParams["EventHelpID"] = 322;
            mlstUnexEvNotifParams.Add("AVANSIA_ERR_FEEDER_EMPTY", eventParams);

            //C_RetourErreur.C_NameEvt.C_AVANSIA_DEF_COVER_OPEN
            eventParams = new Dictionary<string, int>(commonParams3);
            eventParams["EventHelpID"] = 324;
            mlstUnexEvNotifParams.Add("AVANSIA_DEF_COVER_OPEN", eventParams);

            //C_RetourErreur.C_NameEvt.C_AVANSIA_ERR_COVER_OPEN
            eventParams = new Dictionary<string, int>(commonParams3);
            eventParams["EventHelpID"] = 324;
            mlstUnexEvNotifParams.Add("AVANSIA_ERR_COVER_OPEN", eventParams);

            //C_RetourErreur.C_NameEvt.C_AVANSIA_DEF_TEMP_TOOLOW,  
            eventParams = new Dictionary<string, int>(commonParams3);
            eventParams["EventHelpID"] = 326;
            mlstUnexEvNotifParams.Add("AVANSIA_DEF_TEMP_TOOLOW", eventParams);

            //C_RetourErreur.C_NameEvt.C_AVANSIA_DEF_RIBBON_ENDED, 
            eventParams = new Dictionary<string, int>(commonParams3);
            eventParams["EventHelpID"] = 328;
            mlstUnexEvNotifParams.Add("AVANSIA_DEF_RIBBON_ENDED", eventParams);

            //C_RetourErreur.C_NameEvt.C_AVANSIA_ERR_RIBBON_ENDED,    
            eventParams = new Dictionary<string, int>(commonParams3);
            eventParams["EventHelpID"] = 328;
            mlstUnexEvNotifParams.Add("AVANSIA_ERR_RIBBON_ENDED", eventParams);

            //C_RetourErreur.C_NameEvt.C_AVANSIA_DEF_RIBBON_ERROR,    
            eventParams = new Dictionary<string, int>(commonParams3);
            eventParams["EventHelpID"] = 328;
            mlstUnexEvNotifParams.Add("AVANSIA_DEF_RIBBON_ERROR", eventParams);

            //C_RetourErreur.C_NameEvt.C_AVANSIA_ERR_RIBBON_ERROR,    
            eventParams = new Dictionary<string, int>(commonParams3);
            eventParams["EventHelpID"] = 328;
            mlstUnexEvNotifParams.Add("AVANSIA_ERR_RIBBON_ERROR", eventParams);

            //C_RetourErreur.C_NameEvt.C_AVANSIA_DEF_FILM_ENDED,  
            eventParams = new Dictionary<string, int>(commonParams3);
            eventParams["EventHelpID"] = 330;
            mlstUnexEvNotifParams.Add("AVANSIA_DEF_FILM_ENDED", eventParams);

            //C_RetourErreur.C_NameEvt.C_AVANSIA_ERR_FILM_ENDED,  
            eventParams = new Dictionary<string, int>(commonParams3);
            eventParams["EventHelpID"] = 330;
            mlstUnexEvNotifParams.Add("AVANSIA_ERR_FILM_ENDED", eventParams);

            //C_RetourErreur.C_NameEvt.C_AVANSIA_DEF_FILM_ERROR,  
            eventParams = new Dictionary<string, int>(commonParams3);
            eventParams["EventHelpID"] = 330;
            mlstUnexEvNotifParams.Add("AVANSIA_DEF_FILM_ERROR", eventParams);

            //C_RetourErreur.C_NameEvt.C_AVANSIA_ERR_FILM_ERROR,
            eventParams = new Dictionary<string, int>(commonParams3);
            eventParams["EventHelpID"] = 330;
            mlstUnexEvNotifParams.Add("AVANSIA_ERR_FILM_ERROR", eventParams);

            //C_RetourErreur.C_NameEvt.C_AVANSIA_DEF_RIBBON_FILM_ENDED,   
            eventParams = new Dictionary<string, int>(commonParams3);
            eventParams["EventHelpID"] = 332;
            mlstUnexEvNotifParams.Add("AVANSIA_DEF_RIBBON_FILM_ENDED", eventParams);

            //C_RetourErreur.C_NameEvt.C_AVANSIA_ERR_RIBBON_FILM_ENDED,   
            eventParams = new Dictionary<string, int>(commonParams3);
            eventParams["EventHelpID"] = 332;
            mlstUnexEvNotifParams.Add("AVANSIA_ERR_RIBBON_FILM_ENDED", eventParams);

            //C_RetourErreur.C_NameEvt.C_AVANSIA_ERR_CARD_JAM,    
            eventParams = new Dictionary<string, int>(commonParams3);
            eventParams["EventHelpID"] = 334;
            mlstUnexEvNotifParams.Add("AVANSIA_ERR_CARD_JAM", eventParams);

            //C_RetourErreur.C_NameEvt.C_AVANSIA_ERR_SERVICE_CALL,    
            eventParams = new Dictionary<string, int>(commonParams3);
            eventParams["EventHelpID"] = 336;
            mlstUnexEvNotifParams.Add("AVANSIA_ERR_SERVICE_CALL", eventParams);

            //C_RetourErreur.C_NameEvt.C_AVANSIA_ERR_READ_MAGNETIC,   
            eventParams = new Dictionary<string, int>(commonParams3);
            eventParams["EventHelpID"] = 338;
            mlstUnexEvNotifParams.Add("AVANSIA_ERR_READ_MAGNETIC", eventParams);

            //C_RetourErreur.C_NameEvt.C_AVANSIA_ERR_WRITE_MAGNETIC,  
            eventParams = new Dictionary<string, int>(commonParams3);
            eventParams["EventHelpID"] = 340;
            mlstUnexEvNotifParams.Add("AVANSIA_ERR_WRITE_MAGNETIC", eventParams);

            //C_RetourErreur.C_NameEvt.C_AVANSIA_ERR_IC_ERROR,    
            eventParams = new Dictionary<string, int>(commonParams3);
            eventParams["EventHelpID"] = 342;
            mlstUnexEvNotifParams.Add("AVANSIA_ERR_IC_ERROR", eventParams);

            //C_RetourErreur.C_NameEvt.C_AVANSIA_INF_UNKNOWN_RIBBON,  
            eventParams = new Dictionary<string, int>(commonParams3);
            eventParams["EventHelpID"] = 344;
            mlstUnexEvNotifParams.Add("AVANSIA_INF_UNKNOWN_RIBBON", eventParams);

            //C_RetourErreur.C_NameEvt.C_AVANSIA_ERR_MANUAL_REQUIRED, 
            eventParams = new Dictionary<string, int>(commonParams3);
            eventParams["EventHelpID"] = 346;
            mlstUnexEvNotifParams.Add("AVANSIA_ERR_MANUAL_REQUIRED", eventParams);

            //C_RetourErreur.C_NameEvt.C_LAMINATOR_ERR_LAMINATE_END
            eventParams = new Dictionary<string, int>(commonParams3);
            eventParams["EventHelpID"] = 294;
            mlstUnexEvNotifParams.Add("LAMINATOR_ERR_LAMINATE_END", eventParams);

            //C_RetourErreur.C_NameEvt.C_LAMINATOR_ERR_LAMINATE
            eventParams = new Dictionary<string, int>(commonParams3);
            eventParams["EventHelpID"] = 296;
            mlstUnexEvNotifParams.Add("LAMINATOR_ERR_LAMINATE", eventParams);

            //C_RetourErreur.C_NameEvt.C_LAMINATOR_ERR_LAMI_MECHANICAL
            eventParams = new Dictionary<string, int>(commonParams3);
            eventParams["EventHelpID"] = 300;
            mlstUnexEvNotifParams.Add("LAMINATOR_ERR_LAMI_MECHANICAL", eventParams);

            //C_RetourErreur.C_NameEvt.C_LAMINATOR_ERR_LAMI_COVER_OPEN
            eventParams = new Dictionary<string, int>(commonParams3);
            eventParams["EventHelpID"] = 310;
            mlstUnexEvNotifParams.Add("LAMINATOR_ERR_LAMI_COVER_OPEN", eventParams);

            //C_RetourErreur.C_NameEvt.C_LAMINATOR_ERR_LAMI_TEMPERATURE
            eventParams = new Dictionary<string, int>(commonParams3);
            eventParams["EventHelpID"] = 306;
            mlstUnexEvNotifParams.Add("LAMINATOR_ERR_LAMI_TEMPERATURE", eventParams);
        }

        /// <summary>
        /// Méthode permettant de renvoyer l'application associé à l'identifiant d'une application passé en parametre
        /// </summary>
        public static string DonneAppliPrId(int nIdAppli)
        {
            // With no list loaded for the current language, mlstAppli is null and TryGetValue
            // throws.
            string sPathExe = DonneAppliPrId(nIdAppli, "", "", 0, 0, "", null);

            return sPathExe;
        }

        /// <summary>
        /// Méthode permettant de renvoyer l'application associé à l'identifiant d'une application passé en parametre
        /// </summary>
        public static string DonneAppliPrId(int nIdAppli, string sIdImpr, string sNomImpr, int nIdDrvType, int nIdDrvTypeDef, string nIdNotif, List<int> tabIdBtn)
        {
            // An unknown application id gives "". Otherwise the command line is formatted with the
            // printer, notification and button values given.
            string sPathExe;
            bool   bHasRead = mlstAppli.TryGetValue(nIdAppli.ToString(), out sPathExe);

            if ( bHasRead )
            {
                sPathExe = FormateChaine(sPathExe, sIdImpr, sNomImpr, nIdDrvType, nIdDrvTypeDef, nIdNotif, tabIdBtn);
            }
            else
            {
                sPathExe = "";
            }

            return sPathExe;
        }
        #endregion

        #region TypeDriver
        /// <summary>
        /// Méthode de récupération de la liste des types de driver
        /// </summary>
        private static void RecupLstDrvType()
        {
            if ( mlstDrvType != null )
            {
                mlstDrvType.Clear();
            }

            //Deserialisation du fichier des types de driver
            C_Donnee.Deserialise(msFicLstDrvType, out mlstDrvType);
        }

        /// <summary>
        /// Méthode permettant de renvoyer le nom du type de driver associé à l'identifiant passé en parametre
        /// </summary>
        public static string DonneDrvTypeNamePrId(int nIdDrvType, int nIdDrvTypeDef)
        {
            // The default id is tried only when the main id is missing. If both are missing the
            // result is "", never null.
            bool bHasRead = mlstDrvType.TryGetValue(nIdDrvType.ToString(), out string sDrvTypeFormate);
            if ( !bHasRead && !mlstDrvType.TryGetValue(nIdDrvTypeDef.ToString(), out sDrvTypeFormate) )
            {
                sDrvTypeFormate = "";
            }
            return sDrvTypeFormate;
        }
        #endregion

        #region Utilitaire
        /// <summary>
        /// Méthode de formatage des chaio n de caractères pour le message
        /// </summary>
        private static string FormateMess(string sFormatMess, string sNomImpr )
        {
            // Messages are formatted with only the printer name and the current language. The
            // printer id is set to "" and the notification id is left as it is.
            string sMess = FormateChaine(sFormatMess, string.Empty, sNomImpr, 0, 0, "", null);

            return sMess;
        }

        /// <summary>
        /// Méthode de formatage des chaio n de caractères pour le message
        /// </summary>
        private static string FormateChaine(string sFormat )
        {
            string sChaine   = FormateChaine(sFormat, string.Empty, string.Empty, 0, 0, "", null);

            return sChaine;
        }

        /// <summary>
        /// Méthode de formatage des chaio n de caractères pour le message
        /// </summary>
        public static string FormateChaine(string sFormat, string sCodeLang)
        {
            // The explicit language overrides msLangAppli. Driver type filling is turned off, so
            // this overload works before the driver types are loaded.
            string sChaine   = FormateChaine(sFormat, sCodeLang, string.Empty, string.Empty, 0, 0, "", null, false);

            return sChaine;
        }

        /// <summary>
        /// Méthode de formatage des chaio n de caractères pour le message
        /// </summary>
        private static string FormateChaine(string sFormat, string sIdImpr, string sNomImpr, int nIdDrvType, int nIdDrvTypeDef, string nIdNotif, List<int> tabIdBtn)
        {
            string sChaine   = FormateChaine(sFormat, msLangAppli, sIdImpr, sNomImpr, nIdDrvType, nIdDrvTypeDef, nIdNotif, tabIdBtn, true);

            return sChaine;
        }

       /// <summary>
        /// Méthode de formatage des chaio n de caractères pour le message
        /// </summary>
        private static string FormateChaine(string sFormat, string sCodeLang, string sIdImpr, string sNomImpr, int nIdDrvType, int nIdDrvTypeDef, string nIdNotif, List<int> tabIdBtn, bool bFillDrvType)
        {
            // Every path ends in a string: any exception while formatting (a null format, or a
            // null language, printer id or printer name passed to Replace) is swallowed and gives
            // "". So a missing message or application entry shows as an empty string rather than
            // an error.
            string sChaine;

            try
            {
                sChaine = sFormat;

                // Each %NEW_LINE% marker becomes Environment.NewLine. Example:
                // "A%NEW_LINE%B%NEW_LINE%C" splits into 3 parts and is rebuilt as "A" + NewLine +
                // "B" + NewLine + "C". With no marker the split gives one part and the text is
                // kept unchanged.
                string[] tabDecoup = sChaine.Split( new string[]{cstVAR_NEW_LINE}, StringSplitOptions.None);
                int      nNbStrDec = tabDecoup.Count();

                if ( nNbStrDec > 1 )
                {
                    sChaine = "";

                    // The last part is appended outside the loop so that no newline is added after
                    // it. A marker at the very end leaves an empty last part, so the result ends
                    // with exactly one newline.
                    for ( int nIndex = 0; nIndex < tabDecoup.Count() - 1; nIndex++)
                    {
                        sChaine += tabDecoup[nIndex] + Environment.NewLine;
                    }

                    sChaine += tabDecoup[tabDecoup.Count() - 1];
                }

                // The newline step runs before the substitutions, so a %NEW_LINE% that appears
                // inside a substituted value (folder, printer name, driver type name) is kept as
                // literal text.
                sChaine = sChaine.Replace(cstVAR_REP_APPLI , msRepAppli);
                sChaine = sChaine.Replace(cstVAR_CODE_LANG , sCodeLang);
                sChaine = sChaine.Replace(cstVAR_ID_IMPR   , sIdImpr);
                sChaine = sChaine.Replace(cstVAR_NOM_IMPR  , sNomImpr);

                // %ID_NOTIF% is replaced only when a notification id is given. With "" the
                // placeholder stays in the output as it is, unlike the printer id and name, which
                // are replaced even when empty. A null id throws here and the result becomes "".
                if ( nIdNotif.Length > 0 )
                {
                    sChaine = sChaine.Replace(cstVAR_ID_NOTIF  , nIdNotif);
                }

                if ( tabIdBtn != null )
                {
                    // Buttons are numbered from 1 in the placeholders: tabIdBtn[0] fills
                    // %ID_BTN1%, tabIdBtn[1] fills %ID_BTN2%. Example: {22, 16} turns
                    // "%ID_BTN1%,%ID_BTN2%" into "22,16". Placeholders beyond the list length are
                    // left untouched.
                    for ( int nIndex = 0; nIndex < tabIdBtn.Count(); nIndex++ )
                    {
                        sChaine = sChaine.Replace(string.Format(cstVAR_ID_BTN, nIndex+1), tabIdBtn[nIndex].ToString());
                    }
                }

                // Only the overloads that use the current language pass true here. The public
                // overload with an explicit language code leaves %ID_DRVTYPE% unresolved.
                if ( bFillDrvType )
                {
                    // The driver type name is looked up in mlstDrvType, which must already be
                    // loaded. The lookup falls back to nIdDrvTypeDef, then to "".
                    sChaine = sChaine.Replace(cstVAR_ID_DRVTYPE , DonneDrvTypeNamePrId(nIdDrvType, nIdDrvTypeDef));
                }
            }
            catch
            {
                sChaine = "";
            }

            return sChaine;
        }
        #endregion
        #endregion
    }
}
