/*
 * Exposes the program's fixed configuration through one shared instance. Each property reads its
 * value by name through the ApplicationSettingsBase indexer, which returns its DefaultSettingValue
 * text converted to the property's type, and the getter casts it back. No property has a setter,
 * so every value is read-only at run time, and changing one means changing its attribute text.
 * Lists are StringCollections of text, so any numbers in them are parsed by the code that uses
 * them.
 */
using System.Collections.Specialized;
using System.Configuration;

namespace PrinterManager.Properties
{
    /// <summary>
    /// Paramètres de l'application, tous de portée application avec leur valeur par défaut, sans app.config.
    /// Les chemins sont relatifs au répertoire de travail, qui doit être celui de l'application.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized marks this instance so that access through its indexer is locked, and it
        /// returns the same object, which is why the cast back to Settings holds.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        #region Listes

        /// <summary>
        /// A StringCollection default is written as a serialized string array. Each string element
        /// becomes one entry, in order, so this list has three entries.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("<ArrayOfString><string>en</string><string>fr</string><string>ar</string></ArrayOfString>")]
        public StringCollection LstCodeLang
        {
            get { return ((StringCollection)(this["LstCodeLang"])); }
        }

        /// <summary>
        /// Its single default entry, ar, is also one of the LstCodeLang codes above.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("<ArrayOfString><string>ar</string></ArrayOfString>")]
        public StringCollection RighToLeftIDLangList
        {
            get { return ((StringCollection)(this["RighToLeftIDLangList"])); }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("<ArrayOfString><string>101</string><string>102</string><string>103</string></ArrayOfString>")]
        public StringCollection LstIdLibLang
        {
            get { return ((StringCollection)(this["LstIdLibLang"])); }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("<ArrayOfString><string>4</string></ArrayOfString>")]
        public StringCollection LstIdAppliMenu
        {
            get { return ((StringCollection)(this["LstIdAppliMenu"])); }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("<ArrayOfString><string>110</string></ArrayOfString>")]
        public StringCollection LstIdLibAppliMenu
        {
            get { return ((StringCollection)(this["LstIdLibAppliMenu"])); }
        }

        /// <summary>
        /// Upper bounds of the criticity bands, in ascending order, as text. When these are given
        /// to C_StatutGest.Initialise, int.Parse reads each one, so a non-numeric entry throws
        /// there. Band i then runs from the previous bound plus one up to entry i. With 0, 1, 3:
        /// READY (0) is band 0, WARNING (1) is band 1, ERROR and OFFLINE (2, 3) are band 2, and -1,
        /// an unknown major state, falls in no band.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("<ArrayOfString><string>0</string><string>1</string><string>3</string></ArrayOfString>")]
        public StringCollection LstTrancheCriticValMax
        {
            get { return ((StringCollection)(this["LstTrancheCriticValMax"])); }
        }

        /// <summary>
        /// Icon IDs matched to LstTrancheCriticValMax by position, so both lists need the same
        /// count, since C_StatutGest.DonneIdIcone reads this array at every index it reaches in the
        /// bounds array. With the defaults, READY shows icon 1, WARNING icon 2, and ERROR or
        /// OFFLINE icon 3.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("<ArrayOfString><string>1</string><string>2</string><string>3</string></ArrayOfString>")]
        public StringCollection LstTrancheCriticIdIco
        {
            get { return ((StringCollection)(this["LstTrancheCriticIdIco"])); }
        }

        #endregion

        #region Chaînes

        /// <summary>
        /// The getter does no substitution, so %LANGUE% stays in the returned text for the caller
        /// to replace, as do the placeholders in CheminFicLstImage and CheminFicLstAppli.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("Resources/Messages/Messages_%LANGUE%.xml")]
        public string CheminFicLstMess
        {
            get { return ((string)(this["CheminFicLstMess"])); }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("Resources/Icones/Icones.xml")]
        public string CheminFicLstIcone
        {
            get { return ((string)(this["CheminFicLstIcone"])); }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("Resources/Images/Images_%ID_DRVTYPEID%.xml")]
        public string CheminFicLstImage
        {
            get { return ((string)(this["CheminFicLstImage"])); }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("Resources/Images/Fond.png")]
        public string CheminImageFond
        {
            get { return ((string)(this["CheminImageFond"])); }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("Resources/Applis/Applis_%LANGUE%.xml")]
        public string CheminFicLstAppli
        {
            get { return ((string)(this["CheminFicLstAppli"])); }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("Resources/TypesDriver.xml")]
        public string CheminFicLstDrvType
        {
            get { return ((string)(this["CheminFicLstDrvType"])); }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("PrinterManager")]
        public string AppRegPath
        {
            get { return ((string)(this["AppRegPath"])); }
        }

        /// <summary>
        /// Only a name prefix: C_TubeNotif.Initialise appends the connection ID it is given, so
        /// with IdConnectTubeNomme it listens on PrintService_1.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("PrintService_")]
        public string NomTubeNomme
        {
            get { return ((string)(this["NomTubeNomme"])); }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("PrinterManager")]
        public string AppUniqueID
        {
            get { return ((string)(this["AppUniqueID"])); }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("STATUT_DEFAUT")]
        public string IdMessStatutDefaut
        {
            get { return ((string)(this["IdMessStatutDefaut"])); }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("EVMT_DEFAUT")]
        public string IdMessEvmtDefaut
        {
            get { return ((string)(this["IdMessEvmtDefaut"])); }
        }

        #endregion

        #region Entiers

        [ApplicationScopedSetting]
        [DefaultSettingValue("1")]
        public int IdConnectTubeNomme
        {
            get { return ((int)(this["IdConnectTubeNomme"])); }
        }

        /// <summary>
        /// This is an icon ID, separate from the -1 that C_StatutGest.DonneIdIcone returns for a
        /// level in no band.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("0")]
        public int IdIcoStatutDefaut
        {
            get { return ((int)(this["IdIcoStatutDefaut"])); }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("100")]
        public int IdLibMenuLang
        {
            get { return ((int)(this["IdLibMenuLang"])); }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("120")]
        public int IdLibMenuQuitter
        {
            get { return ((int)(this["IdLibMenuQuitter"])); }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("121")]
        public int IdMessQuitter
        {
            get { return ((int)(this["IdMessQuitter"])); }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("1")]
        public int IdImgEvmtDefaut
        {
            get { return ((int)(this["IdImgEvmtDefaut"])); }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("10")]
        public int IdImgBtnDefaut
        {
            get { return ((int)(this["IdImgBtnDefaut"])); }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("0")]
        public int IdDrvTypeDefaut
        {
            get { return ((int)(this["IdDrvTypeDefaut"])); }
        }

        #endregion
    }
}
