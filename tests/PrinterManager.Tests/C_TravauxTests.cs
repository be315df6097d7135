/*
 * Runs one test per job of the program, joining its real classes the way App does: resources come
 * from the real Settings and the files shipped in the output directory. Most tests first
 * initialise C_RessourceGest, then parse a JSON-RPC response built by Resultat through
 * C_JsonRequest. They feed the extracted keys into the C_RessourceGest or C_StatutGest lookups and
 * check the resulting texts, icons, images or command lines. These classes are used through static
 * members, so the tests depend on the non-parallel setting declared in the assembly attribute.
 * RepAppli is also used by C_RessourceGestTests.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using PrinterManager.Metier;
using PrinterManager.Properties;
using PrinterManager.Service;
using PrinterManager.Utilitaire;
using Xunit;

namespace PrinterManager.Tests
{
    /// <summary>
    /// Un test par travail du programme, par ses propres classes jointes comme App les joint : réglages réels, fichiers
    /// livrés dans le répertoire de sortie, réponses sous la forme qu'envoie le service d'impression de remplacement.
    /// </summary>
    public class C_TravauxTests
    {
        /// <summary>
        /// Resources are resolved relative to the directory of the assembly containing
        /// C_RessourceGest, where the test build places the shipped files.
        /// </summary>
        internal static readonly string RepAppli = Path.GetDirectoryName(typeof(C_RessourceGest).Assembly.Location);

        internal static void InitialiseRessources(string sLangue)
        {
            // The pipe name is the configured base name with the unique application id appended.
            C_RessourceGest.Initialise(RepAppli, sLangue, Settings.Default.CheminFicLstMess,
                Settings.Default.CheminFicLstIcone,
                Settings.Default.CheminFicLstImage, Settings.Default.CheminImageFond,
                Settings.Default.CheminFicLstAppli, Settings.Default.CheminFicLstDrvType,
                Settings.Default.NomTubeNomme + Settings.Default.AppUniqueID);
        }

        private static string Resultat(string sContenu)
        {
            // Wraps the given content as the "result" member of a JSON-RPC 2.0 reply with a fixed
            // id.
            return "{\"id\":\"$PM_INTID\",\"jsonrpc\":\"2.0\",\"result\":" + sContenu + "}";
        }

        [Fact]
        public void Demarrage_LangueDuFichierIniLibellesDuMenuEtIconeParDefaut()
        {
            // App.DonneLangueDef et CtrlLangue : langue de l'ini, listée et dont le fichier de messages existe.
            string sLangue = new C_FichierIni(Path.Combine(RepAppli, App.cstNOM_FIC_INI))[App.cstSECT_CONFIG, App.cstCLE_LANGUE];
            Assert.Equal("en", sLangue);
            Assert.True(Settings.Default.LstCodeLang.Contains(sLangue));
            // FormateChaine replaces the language variable in the message file path template, so
            // this checks the English message file exists.
            Assert.True(File.Exists(C_RessourceGest.FormateChaine(Settings.Default.CheminFicLstMess, sLangue)));

            InitialiseRessources(sLangue);

            Assert.Equal("Language", C_RessourceGest.DonneMessPrId(Settings.Default.IdLibMenuLang.ToString()));
            // Each language's label id is looked up so the menu shows every language in its own
            // name.
            Assert.Equal(new[] { "English", "Français", "العربية" },
                Settings.Default.LstIdLibLang.Cast<string>().Select(C_RessourceGest.DonneMessPrId).ToArray());
            Assert.Equal("Printers folder", C_RessourceGest.DonneMessPrId(Settings.Default.LstIdLibAppliMenu[0]));
            Assert.Equal("Quit", C_RessourceGest.DonneMessPrId(Settings.Default.IdLibMenuQuitter.ToString()));
            Assert.Equal("Do you want to quit Printer Manager?", C_RessourceGest.DonneMessPrId(Settings.Default.IdMessQuitter.ToString()));
            // C_MenuAppli.InitIcone : icône -1 et message "" donnent l'icône et le message par défaut.
            Assert.Equal("No printer", C_RessourceGest.DonneMessPrId("", Settings.Default.IdMessStatutDefaut, ""));
            // The Icon constructor reads the file at the returned path; -1 is not a listed icon,
            // so the default icon id decides the file.
            using (Icon objIcone = new Icon(C_RessourceGest.DonneIconePrId(-1, Settings.Default.IdIcoStatutDefaut)))
            {
                Assert.Equal(16, objIcone.Width);
            }
        }

        [Fact]
        public void ListeImprimantes_AjoutEtRetraitDesImprimantes()
        {
            Dictionary<string, string> lstImpr = new Dictionary<string, string>();
            Dictionary<string, string> lstErreur = new Dictionary<string, string>();
            // contentMap is a list of one-key objects; the expected keys show only the "Name"
            // entries become printers and the "DriverName" entries are skipped.
            Assert.True(new C_JsonRequest().DeserializeDevicesList(Resultat("{\"contentMap\":[{\"DriverName\":\"D\"},{\"Name\":\"P1\"}," +
                "{\"DriverName\":\"D\"},{\"Name\":\"P2\"}]}"), ref lstImpr, ref lstErreur));
            Assert.Equal(new[] { "P1", "P2" }, lstImpr.Keys);

            // Sous Mono, un thread interrompu pendant la première ouverture d'un tube la fait échouer pour tout le
            // processus : elle a lieu ici, avant les threads des imprimantes que RemovePrinter interrompt.
            new NamedPipeServerStream("PMT" + Guid.NewGuid().ToString("N").Substring(0, 8)).Dispose();
            // C_PrinterInstancesThread.UpdatePrintersList : les nouvelles sont ajoutées, les disparues retirées.
            foreach (string sImpr in lstImpr.Keys)
            {
                C_StatutGest.AddPrinter(sImpr, new C_Imprimante(sImpr, -1, string.Empty));
            }
            List<string> lstConnues = C_StatutGest.GetListedPrinters();
            // The assertion that follows checks that removing a name from the returned list leaves
            // the manager's own list unchanged.
            lstConnues.Remove("P1");
            Assert.Equal(new[] { "P1", "P2" }, C_StatutGest.GetListedPrinters().OrderBy(s => s));

            C_StatutGest.RemovePrinter("P2");
            // Removing a name that was never added is expected to leave the list untouched without
            // throwing.
            C_StatutGest.RemovePrinter("Inconnue");
            Assert.Equal(new[] { "P1" }, C_StatutGest.GetListedPrinters());
            C_StatutGest.ClearPrintersList();
            Assert.Empty(C_StatutGest.GetListedPrinters());
        }

        [Fact]
        public void EtatImprimante_TexteEtIconeDeSaTranche()
        {
            InitialiseRessources("en");
            // The criticity ranges and their icon ids come from the settings; DonneIdIcone uses
            // them below.
            C_StatutGest.Initialise(Settings.Default.LstTrancheCriticValMax, Settings.Default.LstTrancheCriticIdIco);
            Dictionary<string, string> lstEtat = new Dictionary<string, string>();
            Dictionary<string, string> lstErreur = new Dictionary<string, string>();

            Assert.True(new C_JsonRequest().DeserializeDeviceStates(
                Resultat("{\"contentMap\":[{\"MajorState\":\"ERROR\"},{\"MinorState\":\"LAMINATOR_ERR_LAMINATE\"}]}"), ref lstEtat, ref lstErreur));

            Assert.Equal("ERROR", lstEtat["MajorState"]);
            // The minor state string is used directly as a message id, with the default status
            // message as fallback.
            Assert.Equal("Lamination error", C_RessourceGest.DonneMessPrId(lstEtat["MinorState"], Settings.Default.IdMessStatutDefaut, "P2"));
            // READY 0, WARNING 1, ERROR 2, OFFLINE 3 ; un niveau hors de toute tranche donne -1, l'icône par défaut.
            Assert.Equal(new[] { 1, 2, 3, 3, -1, -1 }, new[] { 0, 1, 2, 3, 4, -1 }.Select(C_StatutGest.DonneIdIcone));
            // Level 2 (ERROR) falls in the range whose icon file ends in Erreur.ico.
            Assert.EndsWith("Erreur.ico", C_RessourceGest.DonneIconePrId(C_StatutGest.DonneIdIcone(2), Settings.Default.IdIcoStatutDefaut));
            Assert.EndsWith("Defaut.ico", C_RessourceGest.DonneIconePrId(C_StatutGest.DonneIdIcone(-1), Settings.Default.IdIcoStatutDefaut));
        }

        [Fact]
        public void EvenementInattendu_ContenuDeLaFenetre()
        {
            InitialiseRessources("en");
            Dictionary<string, string> lstEvmt = new Dictionary<string, string>();
            Dictionary<string, string> lstErreur = new Dictionary<string, string>();

            Assert.True(new C_JsonRequest().DeserializeUnexpectedEvent(
                Resultat("{\"content\":\"LAMINATOR_ERR_LAMINATE:RETRY,CANCEL\"}"), ref lstEvmt, ref lstErreur));
            // The content "id:buttons" is split at the colon into the EventID and Buttons entries.
            string sEvmt = lstEvmt["EventID"];
            Assert.Equal("RETRY,CANCEL", lstEvmt["Buttons"]);
            // "NONE" ferme la fenêtre de l'imprimante.
            Dictionary<string, string> lstAucun = new Dictionary<string, string>();
            Assert.True(new C_JsonRequest().DeserializeUnexpectedEvent(Resultat("{\"content\":\"NONE\"}"), ref lstAucun, ref lstErreur));
            // "NONE" has no colon, so only an EventID entry is produced.
            Assert.Equal(new[] { "EventID" }, lstAucun.Keys);
            Assert.Equal("NONE", lstAucun["EventID"]);

            // C_EvmtGest.NotifyUnexpectedEvent et OuvrePopup : boutons, textes et images de la fenêtre.
            Dictionary<string, int> lstParam = C_RessourceGest.mlstUnexEvNotifParams[sEvmt];
            // The first button is the help button, followed by the buttons the event's parameters
            // assign.
            Assert.Equal(new[] { C_RessourceGest.VAL_BUTTON_HELP, C_RessourceGest.VAL_BUTTON_RETRY, C_RessourceGest.VAL_BUTTON_CANCEL },
                new[] { lstParam["ButtonID1"], lstParam["ButtonID2"], lstParam["ButtonID3"] });
            Assert.Equal("Lamination error", C_RessourceGest.DonneMessPrId(sEvmt, Settings.Default.IdMessEvmtDefaut, "P2"));
            Assert.Equal("P2 could not laminate the card." + Environment.NewLine + "Check the laminator, then choose Retry or Cancel.",
                C_RessourceGest.DonneMessPrId(sEvmt + "_MSG", Settings.Default.IdMessEvmtDefaut + "_MSG", "P2"));
            // Driver type 1000 and the event id select the image, with the default event image id
            // as fallback.
            Assert.EndsWith("Evmt.png", C_RessourceGest.DonneImagePrId(1000, sEvmt, Settings.Default.IdImgEvmtDefaut.ToString()));
            Assert.EndsWith("Fond.png", C_RessourceGest.DonneImageBG());
            for (int nEtat = 0; nEtat < 3; nEtat++)
            {
                // Each button has three images at consecutive ids starting from its button id,
                // each with a matching consecutive default id.
                Assert.True(File.Exists(C_RessourceGest.DonneImagePrId(1000, (lstParam["ButtonID1"] + nEtat).ToString(),
                    (Settings.Default.IdImgBtnDefaut + nEtat).ToString())));
            }
        }

        [Fact]
        public void ReponseFenetre_ActionAcceptéeEtAideAvecSonId()
        {
            InitialiseRessources("en");
            Dictionary<string, string> lstErreur = new Dictionary<string, string>();

            // A reply whose content is "OK" is accepted as a successful action.
            Assert.True(new C_JsonRequest().DeserializeUnexpectedEventAction(Resultat("{\"content\":\"OK\"}"), ref lstErreur));

            // Bouton d'aide : application 5 avec l'id d'aide de l'événement ; une application absente cache son bouton.
            Dictionary<string, int> lstParam = C_RessourceGest.mlstUnexEvNotifParams["LAMINATOR_ERR_LAMINATE"];
            // Traced: application 5's template launches the help page through cmd.exe, with the
            // event's help id 296 appended as the "#296" fragment.
            Assert.Equal("\"cmd.exe\" /c start \"\" \"file:///" + RepAppli + "/Resources/Aide/Aide_en.html#296\"",
                C_RessourceGest.DonneAppliPrId(lstParam["ApplicationID1"], "", "P2", 1000, Settings.Default.IdDrvTypeDefaut,
                    lstParam["EventHelpID"].ToString(), new List<int> { 22, 19, 16 }));
            Assert.True(File.Exists(Path.Combine(RepAppli, "Resources/Aide/Aide_en.html")));
            Assert.Equal("", C_RessourceGest.DonneAppliPrId(lstParam["ApplicationID4"], "", "P2", 1000, 0, "296", null));
        }

        [Fact]
        public void Applications_LaLigneDeCommandeLanceSonProgramme()
        {
            InitialiseRessources("en");
            // Application 4 needs no variables, so the one-argument overload returns its command
            // line as stored.
            Assert.Equal("\"control.exe\" printers", C_RessourceGest.DonneAppliPrId(4));

            string sFichier = Path.Combine(Path.GetTempPath(), "PrinterManagerTests_" + Guid.NewGuid().ToString("N"));
            // Programme entre guillemets, puis programme sans guillemets suivi d'un argument entre guillemets.
            foreach (string sProgramme in new[] { "\"/bin/sh\"", "/bin/sh" })
            {
                // The shell writes "lance" to a temporary file, so the file appearing proves the
                // command line was split and the program started.
                new C_AppliExterne(4, sProgramme + " -c \"echo lance > " + sFichier + "\"", 110).Lance(true);

                // Polls up to 50 times at 100 ms, about 5 seconds, for the launched shell to
                // create the file.
                for (int i = 0; i < 50 && !File.Exists(sFichier); i++) Thread.Sleep(100);
                // The file can exist before the shell has finished writing, so a further pause
                // comes before reading it.
                Thread.Sleep(100);
                Assert.Equal("lance", File.ReadAllText(sFichier).Trim());
                // Deleting the file makes the next iteration's poll wait for a new launch instead
                // of seeing the old file.
                File.Delete(sFichier);
            }
        }

        [Fact]
        public void ChangementDeLangue_RechargeMessagesEtApplications()
        {
            InitialiseRessources("en");
            Assert.Equal("Ready", C_RessourceGest.DonneMessPrId("DEVICE_READY"));

            // Changing language reloads the messages and the language-dependent application list,
            // as the two assertions below show.
            C_RessourceGest.ChangeLangue("fr");

            Assert.Equal("Prête", C_RessourceGest.DonneMessPrId("DEVICE_READY"));
            // Application 5's command now points to the French help page.
            Assert.Contains("Aide_fr.html", C_RessourceGest.DonneAppliPrId(5, "", "P2", 1000, 0, "296", null));
            Assert.True(Settings.Default.RighToLeftIDLangList.Contains("ar"));
            Assert.False(Settings.Default.RighToLeftIDLangList.Contains("fr"));
        }
    }
}
