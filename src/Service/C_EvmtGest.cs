/*
 * Shows at most one unexpected-event notification window at a time and closes it on request.
 * NotifyUnexpectedEvent compares the call with the recorded printer and event to decide whether to
 * ignore it, replace the current window, open a new one or close it. Opening packs the event's
 * button, application and close settings into a PopupInfo and starts a background STA thread
 * running OuvrePopup, which resolves texts and images through C_RessourceGest and shows
 * FP_NotifEvmt modally. DenotifieEvmt and BringToFrontPopup queue work on the window's own
 * dispatcher, because the window belongs to the popup thread while the static fields are shared
 * with callers.
 */
namespace PrinterManager.Service
{
    using System;
    using System.Threading;
    using System.Linq;
    using System.Windows;
    using System.Windows.Threading;
    using System.Collections.Generic;

    using PrinterManager.Metier;
    using PrinterManager.IHM;
    
    /// <summary>
    /// Class defining event management
    /// </summary>
    public static class C_EvmtGest
    {
        // Constants
        private const int cstINCR_DESC_EVMT = 1;
        /// <summary>
        /// Offsets from a button's image ID to its Enfonce and Dessus images; e.g. button 40 uses
        /// images 40, 41 and 42, and the default button image ID gets the same +1 and +2.
        /// </summary>
        private const int cstINCR_BTN_ENFONCE = 1;
        private const int cstINCR_BTN_DESSUS = 2;
        private const int cstAVA_DRV_TYPE_ID = 1000;

        // Members
        private static int mnIdImgEvmtDef;                /**< image ID for event frame notification*/
        private static string mnIdMessEvmtDef;            /**< Message  ID for event notification*/
        private static int mnIdImgBtnDef;                 /**< image ID for button frame notification*/
        /// <summary>
        /// Set and cleared on the popup thread but read from other threads; the window itself is
        /// only touched through its Dispatcher.
        /// </summary>
        private static Window mobjPopupNotif = null;
        private delegate void MethodeSansParam();         /**< methode delegate*/
        /// <summary>
        /// True from the moment a popup thread is started until that thread's finally block runs;
        /// while true, no second popup thread is started.
        /// </summary>
        private static bool bisObjPopupNotif = false;     /**< is the event popup object build*/

        private static int mnIdDrvTypeDef;      /**< driver type for applications*/
        /// <summary>
        /// Everything OuvrePopup needs, passed as the thread start argument; the struct is boxed as
        /// a copy, but its lists are shared by reference.
        /// </summary>
        private struct PopupInfo
        {
            public string printerName;
            public bool popupWindow;
            public string unexEventID;
            public int unexEventHelpID;
            public List<int> buttonsList;
            public List<int> listOfAppID;
            public List<int> appCloseLst;
        }
        /// <summary>
        /// Event and printer of the popup last started, empty when none. While the printer name is
        /// set, notifications for other printers are ignored; DenotifieEvmt clears both only when a
        /// window exists.
        /// </summary>
        private static string m_latestUnexEvID;
        private static string m_latestUnexEvPrinterName;

        // Member functions
        /// <summary>
        /// Update desired default parameters
        /// </summary>
        public static void Initialise(int nIdImgEvmtDef, string nIdMessEvmtDef, int nIdImgBtnDef, int nIdDrvTypeDef)
        {
            // Static strings start as null and NotifyUnexpectedEvent reads
            // m_latestUnexEvPrinterName.Length, so this must run before the first notification.
            bisObjPopupNotif = false;
            m_latestUnexEvID = string.Empty;
            m_latestUnexEvPrinterName = string.Empty;

            mnIdImgEvmtDef      = nIdImgEvmtDef;
            mnIdMessEvmtDef     = nIdMessEvmtDef;

            mnIdImgBtnDef       = nIdImgBtnDef;
            mnIdDrvTypeDef      = nIdDrvTypeDef;
        }

        /// <summary>
        /// Erreur manager notify
        /// </summary>
        public static bool NotifieEvmtInattendu(C_Notification objNotif)
        {
            bool bRetVal = true;

            return bRetVal;
        }

        /// <summary>
        /// Unexpected event notify
        /// </summary>
        public static bool NotifyUnexpectedEvent(string printerName, bool popup, string eventID)
        {
            bool bRetVal = true;

            //Notify only if no unexpected event has been notified or if unexpected event concerns the same printer
            if (m_latestUnexEvPrinterName.Length == 0 || printerName.Equals(m_latestUnexEvPrinterName)) //RAZ case
            {
                // Call the notification popup if the parameter popup is true
                if (popup)
                {
                    // A different event on the printer already shown closes the current window.
                    // The close is only queued on the popup's dispatcher, so bisObjPopupNotif can
                    // still be true at the next check; then this call opens nothing, and a later
                    // notification opens the new event.
                    if (bisObjPopupNotif && printerName.Equals(m_latestUnexEvPrinterName) && (eventID.Equals(m_latestUnexEvID) == false))
                    {
                        DenotifieEvmt();
                    }
                    if (!(bisObjPopupNotif))
                    {
                        // The flag and the recorded event are set before the thread starts, so a
                        // later call already sees the popup as in progress.
                        bisObjPopupNotif = true;
                        m_latestUnexEvID = eventID;
                        m_latestUnexEvPrinterName = printerName;
                        // Set notification popup in thread
                        Thread threadPopup = new Thread(OuvrePopup);
                        threadPopup.IsBackground = true;
                        // WPF windows need an STA thread; as a background thread it does not keep
                        // the process alive.
                        threadPopup.SetApartmentState(ApartmentState.STA);

                        PopupInfo popupInfo;
                        List<int> buttonsLst = new List<int>();
                        List<int> appLst = new List<int>();
                        List<int> appCloseLst = new List<int>();
                        popupInfo.printerName = printerName;
                        popupInfo.popupWindow = popup;
                        popupInfo.unexEventID = eventID;
                        popupInfo.buttonsList = buttonsLst;
                        popupInfo.listOfAppID = appLst;
                        popupInfo.appCloseLst = appCloseLst;
                        popupInfo.unexEventHelpID = -1;
                        // Unknown event IDs leave the lists empty and the help ID at -1, so the
                        // popup gets no buttons or applications; known IDs give three buttons,
                        // four application IDs and three close flags.
                        if (C_RessourceGest.mlstUnexEvNotifParams.ContainsKey(eventID))
                        {
                            buttonsLst.Add(C_RessourceGest.mlstUnexEvNotifParams[eventID]["ButtonID1"]);
                            buttonsLst.Add(C_RessourceGest.mlstUnexEvNotifParams[eventID]["ButtonID2"]);
                            buttonsLst.Add(C_RessourceGest.mlstUnexEvNotifParams[eventID]["ButtonID3"]);
                            appLst.Add(C_RessourceGest.mlstUnexEvNotifParams[eventID]["ApplicationID1"]);
                            appLst.Add(C_RessourceGest.mlstUnexEvNotifParams[eventID]["ApplicationID2"]);
                            appLst.Add(C_RessourceGest.mlstUnexEvNotifParams[eventID]["ApplicationID3"]);
                            appLst.Add(C_RessourceGest.mlstUnexEvNotifParams[eventID]["ApplicationID4"]);
                            appCloseLst.Add(C_RessourceGest.mlstUnexEvNotifParams[eventID]["App1Close"]);
                            appCloseLst.Add(C_RessourceGest.mlstUnexEvNotifParams[eventID]["App2Close"]);
                            appCloseLst.Add(C_RessourceGest.mlstUnexEvNotifParams[eventID]["App3Close"]);
                            popupInfo.unexEventHelpID = C_RessourceGest.mlstUnexEvNotifParams[eventID]["EventHelpID"];
                        }

                        threadPopup.Start(popupInfo);
                    }
                }
                else
                {
                    DenotifieEvmt();
                    // The only false result: with popup false, any open window is closed.
                    bRetVal = false;
                }
            } //if block for RAZ

            return bRetVal;
        }

        /// <summary>
        /// Open the notification popup
        /// </summary>
        /// <param name="popupInfo">Popup information</param>
        private static void OuvrePopup(object popupInfo)
        {
            try
            {
                PopupInfo stInfoPopup = (PopupInfo)popupInfo;
                if (stInfoPopup.popupWindow)
                {
                    string strImgEvmt = C_RessourceGest.DonneImagePrId(cstAVA_DRV_TYPE_ID, stInfoPopup.unexEventID, mnIdImgEvmtDef.ToString());
                    string strImgEvmtBGd = C_RessourceGest.DonneImageBG();
                    string strTextEvmt = C_RessourceGest.DonneMessPrId(stInfoPopup.unexEventID, mnIdMessEvmtDef, stInfoPopup.printerName);
                    // Detail text key is the event ID plus _MSG, or the default message ID plus
                    // _MSG when the event ID is empty; e.g. ABC gives ABC_MSG, looked up with the
                    // default's _MSG key as the fallback argument.
                    string unexEventMessage = (stInfoPopup.unexEventID.Length == 0) ? (mnIdMessEvmtDef + "_MSG") : (stInfoPopup.unexEventID + "_MSG");
                    string strMorePrinterInfos = C_RessourceGest.DonneMessPrId(unexEventMessage, mnIdMessEvmtDef + "_MSG", stInfoPopup.printerName);

                    int nIdx = 0;
                    int nNumSuivant = 0;
                    // One row per button and one column per EtatBtn value; the enum values serve
                    // directly as column indexes.
                    string[,] strImages = new string[stInfoPopup.buttonsList.Count(), Enum.GetNames(typeof(UBTN_BtnImage.EtatBtn)).Count()];
                    foreach (int nButton in stInfoPopup.buttonsList)
                    {
                        strImages[nIdx, (int)UBTN_BtnImage.EtatBtn.Normal] = C_RessourceGest.DonneImagePrId(cstAVA_DRV_TYPE_ID, nButton.ToString(), mnIdImgBtnDef.ToString());
                        // A negative button ID is not offset: -1 is looked up for the Enfonce and
                        // Dessus images, while the offset default IDs are still passed as the
                        // third argument.
                        nNumSuivant = (nButton >= 0) ? (nButton + cstINCR_BTN_ENFONCE) : -1;
                        strImages[nIdx, (int)UBTN_BtnImage.EtatBtn.Enfonce] = C_RessourceGest.DonneImagePrId(cstAVA_DRV_TYPE_ID, nNumSuivant.ToString(), (mnIdImgBtnDef + cstINCR_BTN_ENFONCE).ToString());
                        nNumSuivant = (nButton >= 0) ? (nButton + cstINCR_BTN_DESSUS) : -1;
                        strImages[nIdx, (int)UBTN_BtnImage.EtatBtn.Dessus] = C_RessourceGest.DonneImagePrId(cstAVA_DRV_TYPE_ID, nNumSuivant.ToString(), (mnIdImgBtnDef + cstINCR_BTN_DESSUS).ToString());
                        nIdx = nIdx + 1;
                    }

                    C_AppliExterne[] tabAppli = new C_AppliExterne[stInfoPopup.listOfAppID.Count()];
                    nIdx = 0;
                    foreach (int appId in stInfoPopup.listOfAppID)
                    {
                        // IDs outside VAL_APPLICATION_BTN1..VAL_APPLICATION_BTN3 are resolved by
                        // DonneAppliPrId; IDs inside that range become an action reply built from
                        // the button at the same position.
                        if (appId < C_RessourceGest.VAL_APPLICATION_BTN1 || appId > C_RessourceGest.VAL_APPLICATION_BTN3)
                        {
                            tabAppli[nIdx] = new C_AppliExterne(appId, C_RessourceGest.DonneAppliPrId(appId, "", stInfoPopup.printerName, cstAVA_DRV_TYPE_ID, mnIdDrvTypeDef, stInfoPopup.unexEventHelpID.ToString(), stInfoPopup.buttonsList), -1);
                        }
                        else
                        {
                            // The button at position nIdx picks the action: VAL_BUTTON_OK gives
                            // OK, VAL_BUTTON_CANCEL gives CANCEL, anything else RETRY; e.g.
                            // printer P1, event ABC and a cancel button yield JSON:P1,ABC,CANCEL.
                            string actionName = stInfoPopup.buttonsList[nIdx] == C_RessourceGest.VAL_BUTTON_OK ? "OK" : (stInfoPopup.buttonsList[nIdx] == C_RessourceGest.VAL_BUTTON_CANCEL ? "CANCEL" : "RETRY");
                            string Parametres = "JSON:" + stInfoPopup.printerName + "," + stInfoPopup.unexEventID + "," + actionName;
                            tabAppli[nIdx] = new C_AppliExterne(appId, Parametres, -1);
                        }
                        nIdx = nIdx + 1;
                    }
                    int[] appCloseLst = new int[stInfoPopup.appCloseLst.Count()];
                    nIdx = 0;
                    foreach (int nClose in stInfoPopup.appCloseLst)
                    {
                        appCloseLst[nIdx] = nClose;
                        nIdx = nIdx + 1;
                    }

                    mobjPopupNotif = new FP_NotifEvmt(stInfoPopup.printerName, strTextEvmt, strMorePrinterInfos, strImgEvmt, strImgEvmtBGd, strImages, tabAppli, appCloseLst);
                    // Blocks this thread until the window closes, whether by the user or by
                    // FermePopup.
                    mobjPopupNotif.ShowDialog();
                }
            }
            catch (Exception) { }
            finally
            {
                // Runs however the window ends, including after exceptions caught by the empty
                // catch, so a later notification can open a new popup.
                mobjPopupNotif = null;
                bisObjPopupNotif = false;
            }
        }

        /// <summary>
        /// Membre de fermeture de la fenetre
        /// </summary>
        public static void DenotifieEvmt()
        {
            // Read once, since the popup thread's finally block can clear it at any time.
            Window objPopupNotif = mobjPopupNotif;
            if (objPopupNotif != null)
            {
                // Indique dans le dispatcher d'utilisateur permet de lancer un delegate en faisant passer par la pompe,
                // en utilisant l'Etat.NORMAL on garanti que la fenetre se fermera.
                objPopupNotif.Dispatcher.BeginInvoke(new MethodeSansParam(FermePopup), DispatcherPriority.Normal, null);
                // Clearing the record lets the next notification from any printer through.
                m_latestUnexEvID = string.Empty;
                m_latestUnexEvPrinterName = string.Empty;
            }
        }

        public static void BringToFrontPopup()
        {
            if (mobjPopupNotif != null)
            {
                // Activation is queued on the window's own dispatcher because the window belongs
                // to the popup thread.
                mobjPopupNotif.Dispatcher.BeginInvoke(new MethodeSansParam(ActivatePopup), DispatcherPriority.Normal, null);
            }
        }

        /// <summary>
        /// Fermeture de la fenetre
        /// </summary>
        private static void FermePopup()
        {
            // mobjPopupNotif can be cleared before this runs, by an earlier close or by the popup
            // thread's finally block.
            if (mobjPopupNotif != null) mobjPopupNotif.Close();
            mobjPopupNotif = null;
        }

        /// <summary>
        /// Activation de la fenetre
        /// </summary>
        private static void ActivatePopup()
        {
            mobjPopupNotif.Activate();
        }
    }
}
