using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using PrinterManager.IHM;
using PrinterManager.Metier;
using PrinterManager.Service;


namespace PrinterManager.IHM
{
    /// <summary>
    /// Classe de la fenêtre des notifications d'événements.
    /// </summary>
    public partial class FP_NotifEvmt : Window
    {
        /// <summary>
        /// Name of the fade-out storyboard in the window resources; FermeFenetre looks it up by
        /// this key, so both must match.
        /// </summary>
        private const string cstANIM_FERMETURE = "PopupFerme";
        private const int cstNB_BTN_ACTION = 3;
        /// <summary>
        /// Format of the button names in the XAML; index i gives "BTN_Action{i+1}", so buttons are
        /// numbered 1 to 3, never 0.
        /// </summary>
        private const string cstNOM_BTN_ACTION = "BTN_Action{0}";
        private static App mobjAppli = null;
        private bool mbAnimFermeFin;
        private bool mbActionExecute;
        private string msFicImageEvmt;
        private string msTitreEvmt;
        private string msDescEvmt;
        private string msNomImpr;
        /// <summary>
        /// Indexed [button 0..2, image 0..2] with image 0 normal, 1 pressed, 2 hover; ChargeInfo
        /// reads all nine cells, so the array must be at least 3 by 3.
        /// </summary>
        private string[,] mtabBouton; //2 dimension contenant 1er : N° bouton, 2e : Fich img difft état norm, enfonce et dessus
        private C_AppliExterne[] mtabAppli = null;
        /// <summary>
        /// One entry per button, 0-based; a value of 1 closes the pop-up after that button's tool
        /// is launched.
        /// </summary>
        private int[] mtabAppCloseWnd = null;

        #region Constructeurs

        /// <summary>
        /// Constructeur par défaut.
        /// </summary>
        private FP_NotifEvmt()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Constructeur.
        /// </summary>
        /// <param name="sNomImpr">Nom de l'Imprimante</param>
        /// <param name="sTitre">Titre de la fenêtre notification</param>
        /// <param name="sDescriptif">Descriptif du message de la fenêtre notification</param>
        /// <param name="sFicImage">Fichier contenant l'image</param>
        /// <param name="sFicImageBG">Fichier contenant l'image de fond</param>
        /// <param name="tabBouton">Tableau des boutons</param>
        /// <param name="tabAppli">Tableau des Applications</param>
        /// <param name="tabAppCloseWnd">Tableau des fermetures de fenêtre</param>
        public FP_NotifEvmt(string sNomImpr, string sTitre, string sDescriptif, string sFicImage, string sFicImageBG,
                            string[,] tabBouton, C_AppliExterne[] tabAppli, int[] tabAppCloseWnd)
            : this()
        {
            // Static and overwritten by every new pop-up; all pop-ups share the same App instance,
            // so the last write is harmless.
            mobjAppli = (App)Application.Current;

            if (mobjAppli.IsLanguageRightToLeft)
            {
                this.FlowDirection = FlowDirection.RightToLeft;
            }
            else
            {
                this.FlowDirection = FlowDirection.LeftToRight;
            }

            msNomImpr = sNomImpr;
            msTitreEvmt = sTitre;
            msDescEvmt = sDescriptif;
            msFicImageEvmt = sFicImage;
            mtabBouton = tabBouton;
            mtabAppli = tabAppli;
            mtabAppCloseWnd = tabAppCloseWnd;

            // Runs before Loaded so that size and position are set before the window is first
            // shown.
            InitFenetre(sFicImageBG);
        }
        #endregion

        #region Méthodes

        #region Méthodes évènementielles

        /// <summary>
        /// Méthode traitant l'événement Loaded de la fenêtre.
        /// </summary>
        private void W_NotifEvmt_Loaded(object sender, RoutedEventArgs e)
        {
            Cursor = Cursors.Wait;

            ChargeInfo();

            Cursor = null;
        }

        /// <summary>
        /// Méthode traitant l'événement MouseLeftButtonUp de la fenêtre.
        /// </summary>
        private void W_NotifEvmt_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Cursor = Cursors.Wait;

            // A click anywhere on the window acts as a fourth action, index 3, so mtabAppli and
            // mtabAppCloseWnd need four entries or this throws.
            ExecuteAction(4);

            Cursor = null;
        }

        /// <summary>
        /// Méthode traitant l'événement Completed de l'animation PopupFerme.
        /// </summary>
        private void PopupFerme_Completed(object sender, EventArgs e)
        {
            Cursor = Cursors.Wait;

            // Set before Close so that the Closing handler lets this second close go through
            // instead of restarting the fade.
            mbAnimFermeFin = true;
            Close();

            Cursor = null;
        }

        /// <summary>
        /// Méthode traitant l'événement Closing de la fenêtre.
        /// </summary>
        private void W_NotifEvmt_Closing(object sender, CancelEventArgs e)
        {
            Cursor = Cursors.Wait;

            // The first close request is cancelled and replaced by the fade; PopupFerme_Completed
            // then closes the window for real.
            FermeFenetre(e);

            Cursor = null;
        }

        /// <summary>
        /// Méthode traitant l'événement Click du premier bouton de la fenêtre.
        /// </summary>
        private void BTN_Action1_Click(object sender, RoutedEventArgs e)
        {
            Cursor = Cursors.Wait;

            ExecuteAction(1);

            Cursor = null;
        }

        /// <summary>
        /// Méthode traitant l'événement Click du second bouton de la fenêtre.
        /// </summary>
        private void BTN_Action2_Click(object sender, RoutedEventArgs e)
        {
            Cursor = Cursors.Wait;

            ExecuteAction(2);

            Cursor = null;
        }

        /// <summary>
        /// Méthode traitant l'événement Click du troisième bouton de la fenêtre.
        /// </summary>
        private void BTN_Action3_Click(object sender, RoutedEventArgs e)
        {
            Cursor = Cursors.Wait;

            ExecuteAction(3);

            Cursor = null;
        }
        #endregion

        #region Méthodes privées

        /// <summary>
        /// Initialise la fenêtre.
        /// </summary>
        /// <param name="sFicImageBG">Nom du fichier image de fond</param>
        private void InitFenetre(string sFicImageBG)
        {
            mbAnimFermeFin = false;
            mbActionExecute = false;

            // 10 DIP of margin around the 300x130 grid, so the window is 310x140.
            Width = GR_Popup.Width + 10;
            Height = GR_Popup.Height + 10;




            // Screen.WorkingArea is in physical pixels; the DPI of the screen device context
            // converts it to WPF units. At 120 DPI, a bottom edge of 1040 px gives 1040*96/120 =
            // 832.
            System.Drawing.Graphics g = System.Drawing.Graphics.FromHwnd(System.IntPtr.Zero);
            if (mobjAppli.IsLanguageRightToLeft)
            {
                // Vertical placement uses DpiY and horizontal uses DpiX.
                Top = (int)(System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Bottom * 96d / g.DpiY) - Height;
                // In right-to-left layout the pop-up sits 10 px in from the left edge of the
                // working area instead of in the right corner.
                this.Left = (int)((System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Left + 10) * 96d / g.DpiX);
            }
            else
            {
                Top = (int)(System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Bottom * 96d / g.DpiY) - Height;
                this.Left = (int)(System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Right * 96d / g.DpiX) - Width;
            }
            g.Dispose();

            //Positionne l'image de fond.
            if (sFicImageBG != "")
            {
                BitmapImage bimTmp = new BitmapImage();
                bimTmp.BeginInit();
                bimTmp.UriSource = new Uri(sFicImageBG);
                bimTmp.EndInit();

                GR_Popup.Background = new ImageBrush(bimTmp);
            }
        }

        /// <summary>
        /// Ferme la fenêtre.
        /// </summary>
        /// <param name="e">Evénement CancelEventArgs</param>
        private void FermeFenetre(CancelEventArgs e)
        {
            // Cancels the close and starts the fade. PopupFerme_Completed sets mbAnimFermeFin and
            // closes again, and that call is let through.
            if (!mbAnimFermeFin)
            {
                Storyboard objAnimFerme = (Storyboard)this.FindResource(cstANIM_FERMETURE);
                objAnimFerme.Begin();

                e.Cancel = true;
            }
        }

        /// <summary>
        /// Charge les informations à afficher dans la notification.
        /// </summary>
        private void ChargeInfo()
        {
            TB_Titre.Text = msNomImpr;
            TB_TitreEvmt.Text = msTitreEvmt;
            TB_DescEvmt.Text = msDescEvmt;
            // The Uri constructor needs an absolute path or URI; a relative file name throws here.
            if (msFicImageEvmt != "")
            {
                //Positionne l'image fournie
                BitmapImage bimTmp = new BitmapImage();
                bimTmp.BeginInit();
                bimTmp.UriSource = new Uri(msFicImageEvmt);
                bimTmp.EndInit();

                // Flips the icon horizontally around x=0 in right-to-left languages, so it mirrors
                // the layout.
                if (mobjAppli.IsLanguageRightToLeft)
                {
                    TransformedBitmap tbTmp = new TransformedBitmap();
                    tbTmp.BeginInit();
                    tbTmp.Source = bimTmp;
                    ScaleTransform st = new ScaleTransform(-1, 1, 0, 0);
                    tbTmp.Transform = st;
                    tbTmp.EndInit();
                    IMG_Evmt.Source = tbTmp;
                }
                else
                {
                    IMG_Evmt.Source = bimTmp;
                }

            }

            //Chargement des boutons
            for (int i = 0; i < cstNB_BTN_ACTION; i++)
            {
                // Images are set in Loaded, after the button templates are applied; set earlier,
                // the template images are still null and MajSourceImage silently does nothing.
                UBTN_BtnImage objBtnAction = (UBTN_BtnImage)GR_Popup.FindName(string.Format(cstNOM_BTN_ACTION, i + 1));

                objBtnAction.SourceImgNormal = mtabBouton[i, (int)UBTN_BtnImage.EtatBtn.Normal];
                objBtnAction.SourceImgEnfonce = mtabBouton[i, (int)UBTN_BtnImage.EtatBtn.Enfonce];
                objBtnAction.SourceImgDessus = mtabBouton[i, (int)UBTN_BtnImage.EtatBtn.Dessus];
            }

            GereAffich();
        }

        /// <summary>
        /// Hides a button whose command line is empty. A null entry leaves its button visible.
        /// </summary>
        private void GereAffich()
        {
            for (int i = 0; i < cstNB_BTN_ACTION; i++)
            {
                UBTN_BtnImage objBtnAction = (UBTN_BtnImage)GR_Popup.FindName(string.Format(cstNOM_BTN_ACTION, i + 1));

                if (mtabAppli[i] != null)
                {
                    if (mtabAppli[i].LigneCde == "")
                    {
                        objBtnAction.Visibility = Visibility.Hidden;
                    }
                }
            }
        }

        /// <summary>
        /// Execute la commande associée au bouton choisi.
        /// </summary>
        /// <param name="nNumBtn">Numéro du bouton choisi</param>
        private void ExecuteAction(int nNumBtn)
        {
            // Buttons are numbered from 1, the arrays from 0; the window click passes 4 and uses
            // index 3.
            int numApp = nNumBtn - 1;
            // Set once an action has closed the window, so no further action runs while the fade
            // plays. A null entry, whose button stays visible, does nothing.
            if (!mbActionExecute && mtabAppli[numApp] != null)
            {
                // Format "JSON:printerName,eventId,button". Everything after the first colon is
                // split on commas and needs at least three fields. A printer name that contains a
                // comma shifts the fields.
                if (mtabAppli[numApp].LigneCde.StartsWith("JSON"))
                {
                    int posParams = mtabAppli[numApp].LigneCde.IndexOf(":");
                    List<string> paramsEvt = mtabAppli[numApp].LigneCde.Substring(posParams + 1).Split(',').ToList();
                    // Sends the answer without closing the window or setting mbActionExecute, so
                    // the same answer can be sent again.
                    SetUnexpectedEventAction(paramsEvt[0], paramsEvt[1], paramsEvt[2]);
                    //JSON:printerName,eventId,1
                }
                else
                {
                    if (mtabAppli[numApp].LigneCde != "")
                    {
                        // false launches the tool with a hidden window.
                        mtabAppli[numApp].Lance(false);
                        if (mtabAppCloseWnd[numApp] == 1)
                        {
                            mbActionExecute = true;
                            Close();
                        }
                    }
                }
            }
        }

        private void SetUnexpectedEventAction(string printerName, string eventID, string button)
        {
            // Opens a connection to the print service per answer. If Initialize fails, the answer
            // is dropped without a message.
            C_ESPFPrint objPrint = new C_ESPFPrint(C_RessourceGest.GetPipeName(), printerName, "$PM_INTCLID_SETUEACT");
            if (objPrint.Initialize() == true)
            {
                objPrint.SetUnexpectedEvent(eventID, button);
            }
        }
        #endregion
        #endregion
    }
}
