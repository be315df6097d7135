using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace PrinterManager.IHM
{
    /// <summary>
    /// Control bouton avec changement d'image entre état : Normal, Survolé et Enfoncé.
    /// </summary>
    public partial class UBTN_BtnImage : Button
    {
        #region Enumérations
        /// <summary>
        /// Liste des états possibles du bouton graphique.
        /// </summary>
        public enum EtatBtn : int { Normal, Enfonce, Dessus }
        #endregion

        #region Constantes
        //Noms des control dans le template "UBTN_BtnImage.xaml"
        const string cst_NOM_IMG_NORMAL = "IMG_Normal";
        /// <summary>
        /// Must match the x:Name values in the template of UBTN_BtnImage.xaml, or GetTemplateChild
        /// returns null and the images are never set.
        /// </summary>
        const string cst_NOM_IMG_ENFONCE = "IMG_Enfonce";
        const string cst_NOM_IMG_DESSUS = "IMG_Dessus";
        #endregion

        #region Variables privées
        //Variables pour les images
        private Image mchpImgNormal;
        /// <summary>
        /// Null until OnApplyTemplate runs; the properties below do nothing before then.
        /// </summary>
        private Image mchpImgEnfonce;
        private Image mchpImgDessus;
        #endregion

        #region Propriètés
        /// <summary>
        /// Modifie la source de l'image normal.
        /// </summary>
        public string SourceImgNormal
        {
            // Write-only; the image is built when the value is assigned, and the string is not
            // kept. Assigning before the template is applied loses the value.
            set { MajSourceImage(mchpImgNormal, value); }
        }
        /// <summary>
        /// Modifie la source de l'image enfoncé.
        /// </summary>
        public string SourceImgEnfonce
        {
            set { MajSourceImage(mchpImgEnfonce, value); }
        }

        /// <summary>
        /// Modifie la source de l'image dessus.
        /// </summary>
        public string SourceImgDessus
        {
            set { MajSourceImage(mchpImgDessus, value); }
        }
        #endregion

        #region Constructeurs

        /// <summary>
        /// Constructeur.
        /// </summary>
        public UBTN_BtnImage()
        {
            this.InitializeComponent();
        }
        #endregion

        #region Méthodes

        #region Méthodes de surcharge

        /// <summary>
        /// Préparation du template.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // A missing template part gives null here, not an exception, and MajSourceImage then
            // skips that image.
            mchpImgNormal = ((Image)(GetTemplateChild(cst_NOM_IMG_NORMAL)));
            mchpImgEnfonce = ((Image)(GetTemplateChild(cst_NOM_IMG_ENFONCE)));
            mchpImgDessus = ((Image)(GetTemplateChild(cst_NOM_IMG_DESSUS)));
        }

        #endregion

        #region Méthodes privées

        /// <summary>
        /// Met à jour la source image d'un control.
        /// </summary>
        /// <param name="chpImage">Le control image</param>
        /// <param name="sFicImage">Le fichier image à assigner</param>
        private void MajSourceImage(Image chpImage, string sFicImage)
        {
            // A null or relative path throws in the Uri constructor; an empty string here would
            // throw rather than clear the image.
            if (chpImage != null)
            {
                BitmapImage img = new BitmapImage();
                img.BeginInit();
                img.UriSource = new System.Uri(sFicImage);
                img.EndInit();
                chpImage.Source = img;
            }
        }
        #endregion
        #endregion
    }
}
