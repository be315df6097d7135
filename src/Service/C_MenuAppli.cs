/*
 * Builds and maintains the WPF application's system-tray icon and its context menu, keeping all
 * state in static fields shared by every method. Initialise must run first: it stores resource ids
 * and fills the dictionaries of external applications and languages. CreeIcone then creates the
 * NotifyIcon, sets its icon and tooltip, and attaches a menu. The menu holds one item per
 * application, a language submenu and a quit item. Items get fixed names, so MajMenu and the
 * language handlers can find them again to relabel or recheck them after a language change.
 * MajIcone and InitIcone change the icon and tooltip, and MajIconeText re-renders the tooltip text
 * alone.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Specialized;
using System.Linq;
using PrinterManager.Metier;
using PrinterManager.IHM;

namespace PrinterManager.Service
{
    // Gestion des menus de l'application
    public static class C_MenuAppli
    {
        #region Constantes privées

        /// <summary>
        /// MajIconeText and ConfigIcone keep the tooltip within this length, ellipsis included.
        /// </summary>
        private const int   cstTAILLE_INFO_BULLE = 63; // Windows tronque à 63 le texte appliqué sur une icône
        private const string cstELLIPSE = "..."; // Symbole d'ellipse pour la taille carractères de l'info bulle
        private const string cstLIB_APPLI_DEF = "Application {0}"; // Libellé du menu application défini par défaut
        private const string cstLIB_LANG_DEF = "{0} {1}"; // Libellé du sous-menu langue défini par défaut
        /// <summary>
        /// Item names built from these formats are the keys MajMenu and OPT_Langue_Click use to
        /// find items again, so creation and lookup must build the same name.
        /// </summary>
        private const string cstNOM_OPT_APPLI = "OPT_Appli_{0}"; // Nom d'une option du menu application de l'icône
        private const string cstNOM_MENU_LANG = "OPT_LANGUE"; // Nom du sous-menu langue
        private const string cstNOM_OPT_LANG = "OPT_Lang_{0}"; // Nom d'une option du sous-menu langue
        private const string cstNOM_OPT_QUITTER = "OPT_Quitter"; // Nom d'une option du menu de l'icône

        #endregion

        #region Variables privées

        // Appli
        private static App                              mobjAppli;         // Objet de l'application WPF
        // Icone
        private static NotifyIcon                       mobjIcone;         // Icône de barre système
        /// <summary>
        /// Kept by ConfigIcone so MajIconeText can rebuild the tooltip without receiving a new
        /// status.
        /// </summary>
        private static string                           nIdMessCourant;    // Id du message de l'info-bulle de l'icône
        private static string                           sNomImprCourant;   // Nom de l'imprimante de l'info-bulle de l'icône
        // Icone - Statut
        private static int                              mnIdIcoStatutDef;   // Id du ficher icône par défaut
        private static string                           mnIdMessStatutDef;  // Id du message par défaut
        // Menu Applications
        private static Dictionary<int, C_AppliExterne>  mlstAppliMenu;     // Liste des options pour le menu application
        // Menu Langue
        private static int                              mnIdLibMenuLang;   // Libellé d'ouverture du sous-menu des langues proposées
        private static Dictionary<string, int>          mlstLangue;        // Liste des langues proposées
        /// <summary>
        /// Left null by AjouteMenuLang when no language is configured; MajMenuLangue and
        /// MajMenuLangueEx work on it.
        /// </summary>
        public static ToolStripMenuItem                 objMenuLng;        // Option d'ouverture du sous-menu des langues proposées
        // Menu Options
        private static int                              mnIdLibMenuQuitter; // Libellé de la commande de fermeture
        private static int                              mnIdMessQuitter;    // Message d'avertissement de fermeture du logiciel

        #endregion

        /// <summary>
        /// Casts Application.Current to App, so it needs the WPF application to exist, and it must
        /// run before CreeIcone, whose menu builders read the dictionaries filled here. The
        /// application and language lists are parallel collections read by index: each label
        /// collection needs at least as many entries as its id or code collection, and every id and
        /// label must parse as an int, or int.Parse throws.
        /// </summary>
        public static void Initialise(  int nIdIcoStatutDef, string IdMessStatutDef,                                                                            // Icônes
                                        StringCollection lstIdAppli, StringCollection lstIdLibAppli,                                                            // Applications
                                        int nIdLibMenuLang, StringCollection lstCodeLang, StringCollection lstIdLibLang,                                        // Langue
                                        int nIdLibMenuQuitter, int nIdMessQuitter)                                                                              // Libellé du menu quitter
        {
            // Référence de l'appli WPF
            mobjAppli = ((App)(System.Windows.Application.Current));   

            // Icone - Statut
            mnIdIcoStatutDef = nIdIcoStatutDef;
            mnIdMessStatutDef = IdMessStatutDef;

            // Menu Applications
            mlstAppliMenu = new Dictionary<int, C_AppliExterne>();
            for (int i = 0; i < lstIdAppli.Count; i++)
            {
                int id = int.Parse(lstIdAppli[i]); 
                C_AppliExterne objAppliExt = new C_AppliExterne (id, C_RessourceGest.DonneAppliPrId(id), int.Parse(lstIdLibAppli[i]));
                // An application whose command line resolves to an empty string gets no menu item;
                // a repeated id makes the Add below throw.
                if (objAppliExt.LigneCde != "") // l'application est disponible dans le menu
                {
                    mlstAppliMenu.Add(objAppliExt.Id, objAppliExt);
                }
            }
            
            // Menu Langue
            mnIdLibMenuLang = nIdLibMenuLang;
            mlstLangue = new Dictionary<string, int>();
            for (int i = 0; i < lstCodeLang.Count; i++)
            {
                // A repeated language code makes Add throw.
                mlstLangue.Add(lstCodeLang[i], int.Parse(lstIdLibLang[i]));
            }

            // Menu Options
            mnIdLibMenuQuitter = nIdLibMenuQuitter;
            mnIdMessQuitter = nIdMessQuitter;

        }

        #region Gestion de l'icône de notification

        public static void CreeIcone()
        {
            // The NotifyIcon must exist before InitIcone, which reads and replaces its Icon; the
            // menu is attached before the icon is made visible.
            mobjIcone = new NotifyIcon();
            mobjIcone.DoubleClick += new EventHandler(notifyIcon_DoubleClick);
            InitIcone();
            mobjIcone.ContextMenuStrip = CreeMenu();
            mobjIcone.Visible = true;
        }

        /// <summary>
        /// Launches the application stored under id 4, only when that id is in the menu, then
        /// brings the popup forward in every case.
        /// </summary>
        private static void notifyIcon_DoubleClick(object sender, EventArgs e)
        {
            if (mlstAppliMenu.ContainsKey(4))
            {
                mlstAppliMenu[4].Lance(true);
            }
            C_EvmtGest.BringToFrontPopup();
        }

        public static void InitIcone()
        {
            // Uses icon id -1 with an empty message and printer name; C_RessourceGest chooses the
            // file, with the default icon id passed as a second argument.
            ConfigIcone(-1, "", "", false);
        }

        /// <summary>
        /// Rebuilds only the tooltip from the message and printer stored by the last ConfigIcone
        /// call, so the text can follow a language change without touching the icon.
        /// </summary>
        public static void MajIconeText()
        {
            string strBullet = C_RessourceGest.DonneMessPrId(nIdMessCourant, mnIdMessStatutDef, sNomImprCourant);
            // Right-to-left languages put the printer name after the message, other languages put
            // it before. With the message "Ready" and printer "P1", the result is "Ready :P1" or
            // "P1: Ready". An empty name adds nothing.
            if (mobjAppli.IsLanguageRightToLeft)
            {
                if (sNomImprCourant != "")
                {
                    strBullet += " :" + sNomImprCourant;
                }
            }
            else
            { 
                if (sNomImprCourant != "")
                {
                    strBullet = sNomImprCourant + ": " + strBullet;
                }
            }

            if (strBullet.Length <= cstTAILLE_INFO_BULLE)
            {
                mobjIcone.Text = strBullet;
            }
            else
            {
                // Example: a 70-character text keeps its first 60 characters plus "...", 63
                // characters in all.
                mobjIcone.Text = strBullet.Substring(0, cstTAILLE_INFO_BULLE - cstELLIPSE.Length) + cstELLIPSE;
            }

        }

        public static void MajIcone(int nIdIcone, string nIdMess, string sNomImpr)
        {
            ConfigIcone(nIdIcone, nIdMess, sNomImpr, true);
        }

        /// <summary>
        /// Stores the message and printer for MajIconeText, swaps the icon file, then sets the
        /// tooltip with the same layout and length rule as MajIconeText.
        /// </summary>
        private static void ConfigIcone(int nIdIcone, string nIdMess, string sNomImpr, bool bAfficheBulle)
        {
            nIdMessCourant = nIdMess;
            sNomImprCourant = sNomImpr;

            string strNomFichIco;
            strNomFichIco = C_RessourceGest.DonneIconePrId (nIdIcone, mnIdIcoStatutDef);

            // Libère les ressources gérées par l'icône
            if (mobjIcone.Icon != null)
            {
                // The previous Icon is disposed before the new one is assigned, so its handle is
                // released.
                mobjIcone.Icon.Dispose();
            }

            mobjIcone.Icon = new Icon(strNomFichIco);

            // Affecte le nouveau message
            string strBullet = C_RessourceGest.DonneMessPrId(nIdMess, mnIdMessStatutDef, sNomImpr);
            if (mobjAppli.IsLanguageRightToLeft)
            {
                if (sNomImpr != "")
                {
                    strBullet += " :" + sNomImpr;
                }
            }
            else
            {
                if (sNomImpr != "")
                {
                    strBullet = sNomImpr + ": " + strBullet;
                }
            }

            if (strBullet.Length <= cstTAILLE_INFO_BULLE)
            {
                mobjIcone.Text = strBullet;
            }
            else
            {
                mobjIcone.Text = strBullet.Substring(0, cstTAILLE_INFO_BULLE - cstELLIPSE.Length) + cstELLIPSE;
            }

        }

        /// <summary>
        /// Hides the icon before disposing it; called before CreeIcone, it does nothing.
        /// </summary>
        public static void SupprIcone()
        {
            if (mobjIcone != null)
            {
                mobjIcone.Visible = false;
                if (mobjIcone != null)
                {
                    mobjIcone.Dispose();
                }
            }
        }

        /// <summary>
        /// The strip takes the language direction current at creation; later direction changes come
        /// from MajMenuLangueEx and OPT_Langue_Click. Groups are added in order: applications,
        /// languages, then quit.
        /// </summary>
        private static ContextMenuStrip CreeMenu()
        {
            ContextMenuStrip objMenu = new ContextMenuStrip();

            if (mobjAppli.IsLanguageRightToLeft)
            {
                objMenu.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            }

            AjouteMenuAppli(objMenu);
            AjouteMenuLang(objMenu);
            AjouteMenuQuitter(objMenu);

            return(objMenu);

        }

        private static void AjouteMenuAppli(ContextMenuStrip objMenu)
        {

            // The separator is added only after at least one application item.
            if (mlstAppliMenu.Count() > 0)
            {
                foreach(KeyValuePair<int, C_AppliExterne> objAppliMenu in mlstAppliMenu)
                {
                    ToolStripMenuItem objOpt = new ToolStripMenuItem();
                    objOpt.Name = string.Format(cstNOM_OPT_APPLI, objAppliMenu.Value.Id);
                    objOpt.Text = DonneLibMenu(objAppliMenu.Value.IdLibelle, TypeLibMenu.Application, objAppliMenu.Value.Id);
                    // Tag carries the application id, which OPT_Application_Click uses as the
                    // dictionary key.
                    objOpt.Tag = objAppliMenu.Value.Id;
                    objOpt.Click += new EventHandler(OPT_Application_Click);

                    objMenu.Items.Add(objOpt);
                }

                objMenu.Items.Add(new ToolStripSeparator());
            }

        }

        private static void AjouteMenuLang(ContextMenuStrip objMenu)
        {

            ToolStripMenuItem objMenuLang = null;

            if (mlstLangue.Count() > 0)
            {
                // This resolved label becomes the first format argument for any language item
                // whose own label is missing.
                string strLibLang = DonneLibMenu(mnIdLibMenuLang, TypeLibMenu.Classique, null);
                
                objMenuLang = new ToolStripMenuItem(C_RessourceGest.DonneMessPrId(mnIdLibMenuLang.ToString()), null, null, cstNOM_MENU_LANG);
                objMenu.Items.Add(objMenuLang);                

                foreach (KeyValuePair<string, int> objLang in mlstLangue)
                {
                    ToolStripMenuItem objOpt = new ToolStripMenuItem();
                    objOpt.Name = string.Format(cstNOM_OPT_LANG, objLang.Key);
                    objOpt.Text = DonneLibMenu(objLang.Value, TypeLibMenu.Langue, strLibLang, objLang.Key);
                    objOpt.Tag = objLang.Key;
                    objOpt.Click += new EventHandler(OPT_Langue_Click);
                    // Only the item for the application's current language starts checked.
                    if (objLang.Key == mobjAppli.Langue)
                    {
                        objOpt.Checked = true;
                    }

                    objMenuLang.DropDownItems.Add(objOpt);
                }

                objMenu.Items.Add(new ToolStripSeparator());
            }
            // Stays null when no languages are configured.
            objMenuLng = objMenuLang;
        }

        private static void AjouteMenuQuitter(ContextMenuStrip objMenu)
        {

            ToolStripMenuItem objOpt = new ToolStripMenuItem();
            objOpt.Name = cstNOM_OPT_QUITTER;
            objOpt.Text = DonneLibMenu(mnIdLibMenuQuitter, TypeLibMenu.Classique, null);
            objOpt.Click += new EventHandler(OPT_Quitter_Click);
            objMenu.Items.Add(objOpt);

        }

        /// <summary>
        /// Relabels every item from the resources after a language change, finding each item by its
        /// built name, and reloads each application's command line. Items are neither added nor
        /// removed here.
        /// </summary>
        public static void MajMenu()
        {
            ToolStripItemCollection lstMenu = mobjIcone.ContextMenuStrip.Items;
            
            foreach (KeyValuePair<int, C_AppliExterne> objAppli in mlstAppliMenu)
            {
                ToolStripMenuItem objMenuAppli = (ToolStripMenuItem)lstMenu[string.Format(cstNOM_OPT_APPLI, objAppli.Value.Id)];
                objMenuAppli.Text = DonneLibMenu(objAppli.Value.IdLibelle, TypeLibMenu.Application, objAppli.Value.Id);
                objAppli.Value.LigneCde = C_RessourceGest.DonneAppliPrId(objAppli.Value.Id);
            }

            ToolStripMenuItem objMenuLang = (ToolStripMenuItem)lstMenu[cstNOM_MENU_LANG];
            string strLibLang = DonneLibMenu(mnIdLibMenuLang, TypeLibMenu.Classique, null);
            objMenuLang.Text = strLibLang;
            foreach (KeyValuePair<string, int> objLang in mlstLangue)
            {
                ToolStripMenuItem objMenuOpt = (ToolStripMenuItem)objMenuLang.DropDownItems[string.Format(cstNOM_OPT_LANG, objLang.Key)];
                objMenuOpt.Text = DonneLibMenu(objLang.Value, TypeLibMenu.Langue, strLibLang, objLang.Key);
            }

            ToolStripMenuItem objMenuQuit = (ToolStripMenuItem)lstMenu[cstNOM_OPT_QUITTER];
            objMenuQuit.Text = DonneLibMenu(mnIdLibMenuQuitter, TypeLibMenu.Classique, null);

        }

        /// <summary>
        /// Unchecks every language item, then checks the one whose Tag equals the code; an
        /// unmatched code leaves no item checked.
        /// </summary>
        public static void MajMenuLangue(string sCodeLang)
        {
            for (int i = 0; i < objMenuLng.DropDownItems.Count; i++)
            {
                if (((ToolStripMenuItem)objMenuLng.DropDownItems[i]).Checked == true)
                {
                    ((ToolStripMenuItem)objMenuLng.DropDownItems[i]).Checked = false;
                }
                if ((string)objMenuLng.DropDownItems[i].Tag == sCodeLang)
                {
                    ((ToolStripMenuItem)objMenuLng.DropDownItems[i]).Checked = true;
                }
            }
        }
        
        /// <summary>
        /// Sets the direction of the strip that owns the language submenu to match the current
        /// language.
        /// </summary>
        public static void MajMenuLangueEx()
        {
            if (mobjAppli.IsLanguageRightToLeft)
            {
                objMenuLng.Owner.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            }
            else
            {
                objMenuLng.Owner.RightToLeft = System.Windows.Forms.RightToLeft.No;
            }

        }

        private enum TypeLibMenu {
            Classique = 1,
            Application = 2,
            Langue = 3
        }

        /// <summary>
        /// Returns the resource label for the id; Classique returns it as is. For Application and
        /// Langue an empty label falls back to a built text: application 3 gives "Application 3",
        /// and the menu label "Langue" with code "fr" gives "Langue fr". An unknown type gives an
        /// empty string.
        /// </summary>
        private static string DonneLibMenu(int nIdLib, TypeLibMenu eTypeLib, params object[] lstInfoCompl)
        {
            string  strLib;
            switch (eTypeLib)
            {
                case TypeLibMenu.Classique:
                    strLib = C_RessourceGest.DonneMessPrId(nIdLib.ToString());
                    break;

                case TypeLibMenu.Application:
                        
                    strLib = C_RessourceGest.DonneMessPrId(nIdLib.ToString());
                    if (strLib == "")
                    {
                        strLib = string.Format (cstLIB_APPLI_DEF, lstInfoCompl[0]);
                    }
                    break;

                case TypeLibMenu.Langue:
                        
                    strLib = C_RessourceGest.DonneMessPrId(nIdLib.ToString());
                    if (strLib == "")
                    {
                        // The whole array is passed as the format arguments, so element 0 fills
                        // {0} and element 1 fills {1}.
                        strLib = string.Format (cstLIB_LANG_DEF, lstInfoCompl);
                    }
                    break;

                default:
                    strLib = "";
                    break;
            }

            return strLib;

        }

        #endregion

        #region Gestion des événements de menu

        private static void OPT_Application_Click (Object Sender, EventArgs e)
        {
            ToolStripMenuItem objItemMenu = (ToolStripMenuItem)Sender;
            // The Tag set in AjouteMenuAppli is also the key in mlstAppliMenu.
            mlstAppliMenu[(int)objItemMenu.Tag].Lance(true);
        }

        private static void OPT_Langue_Click (Object Sender, EventArgs e)
        {
            ToolStripMenuItem objLang = (ToolStripMenuItem)Sender;

            ToolStripMenuItem objLangOwner = (ToolStripMenuItem)objLang.OwnerItem;
            // The old item is found through the language before the change, because ChangeLangue
            // updates mobjAppli.Langue.
            ToolStripMenuItem objItemLngOld = (ToolStripMenuItem)objLangOwner.DropDownItems[string.Format(cstNOM_OPT_LANG, mobjAppli.Langue)];
            objItemLngOld.Checked = false;

            string sLangueCible = (string)objLang.Tag;
            mobjAppli.ChangeLangue(sLangueCible);

            // The new check follows the language the application reports after ChangeLangue, not
            // the clicked Tag.
            ToolStripMenuItem objItemLngNew = (ToolStripMenuItem)objLangOwner.DropDownItems[string.Format(cstNOM_OPT_LANG, mobjAppli.Langue)];
            objItemLngNew.Checked = true;

            // The whole context strip flips direction to match the new language.
            if (mobjAppli.IsLanguageRightToLeft)
            {
                objLangOwner.Owner.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            }
            else
            {
                objLangOwner.Owner.RightToLeft = System.Windows.Forms.RightToLeft.No;
            }
        }

        private static void OPT_Quitter_Click (Object Sender, EventArgs e)
        {

            DialogResult dlgChx;
            // No is the default button, so pressing Enter does not quit; right-to-left languages
            // add right alignment and RTL reading.
            if (mobjAppli.IsLanguageRightToLeft)
            {
                dlgChx = MessageBox.Show(C_RessourceGest.DonneMessPrId(mnIdMessQuitter.ToString()), App.cstNOM_APPLI, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2, MessageBoxOptions.DefaultDesktopOnly | MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
            }
            else
            {
                dlgChx = MessageBox.Show(C_RessourceGest.DonneMessPrId(mnIdMessQuitter.ToString()), App.cstNOM_APPLI, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2, MessageBoxOptions.DefaultDesktopOnly);
            }

            if (dlgChx == DialogResult.Yes)
            {
                // The application shuts down only on Yes.
                mobjAppli.Shutdown();
            }

        }

        #endregion // Gestion des événements de menu

    }
}
