/*
 * Checks C_RessourceGest's lookup and formatting rules against small XML lists written into a
 * temporary directory. xUnit builds a new instance per test, so each test gets its own directory,
 * which the constructor creates and Dispose deletes. InitialiseAvecListes writes the application
 * and image lists under names that match the path templates it passes to Initialise after %LANGUE%
 * and %ID_DRVTYPEID% are substituted. The message, icon and driver-type lists still come from the
 * real settings. The assembly attribute turns off parallel tests because resources are set through
 * static calls shared by every test class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PrinterManager.Properties;
using PrinterManager.Service;
using PrinterManager.Utilitaire;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PrinterManager.Tests
{
    /// <summary>
    /// Règles de C_RessourceGest : repli sur l'id par défaut, formatage des variables, fichiers absents.
    /// </summary>
    public class C_RessourceGestTests : IDisposable
    {
        /// <summary>
        /// The GUID in "N" format has no hyphens and makes the directory unique per test instance.
        /// </summary>
        private readonly string msRepTest = Path.Combine(Path.GetTempPath(), "PrinterManagerTests_" + Guid.NewGuid().ToString("N"));

        public C_RessourceGestTests()
        {
            Directory.CreateDirectory(msRepTest);
        }

        public void Dispose()
        {
            // The recursive delete also removes the XML lists written by the test.
            Directory.Delete(msRepTest, true);
        }

        /// <summary>
        /// Initialise les ressources comme App, avec ses propres listes d'applications et d'images.
        /// </summary>
        private void InitialiseAvecListes(Dictionary<int, string> lstAppli, Dictionary<int, string> lstImage)
        {
            // "en" is the language passed to Initialise below, so this file is what the %LANGUE%
            // template resolves to.
            C_Donnee.Serialise(lstAppli, Path.Combine(msRepTest, "Applis_en.xml"));
            // Driver type 7 is the one used by the image lookups in the tests, so this file is
            // what %ID_DRVTYPEID% resolves to.
            C_Donnee.Serialise(lstImage, Path.Combine(msRepTest, "Images_7.xml"));
            // The background image path names a file that is never created, which is why
            // DonneImageBG is expected to return an empty string.
            C_RessourceGest.Initialise(C_TravauxTests.RepAppli, "en", Settings.Default.CheminFicLstMess,
                Settings.Default.CheminFicLstIcone,
                Path.Combine(msRepTest, "Images_%ID_DRVTYPEID%.xml"), Path.Combine(msRepTest, "Absent.png"),
                Path.Combine(msRepTest, "Applis_%LANGUE%.xml"), Settings.Default.CheminFicLstDrvType, "Tube");
        }

        [Fact]
        public void Formatage_VariablesDesLignesDeCommande()
        {
            InitialiseAvecListes(new Dictionary<int, string> {
                { 1, "\"%REP_APP%/aide\" %LANGUE% %NOM_IMPR% %ID_NOTIF% %ID_BTN1%,%ID_BTN2%,%ID_BTN3% %ID_DRVTYPE%%NEW_LINE%" } },
                new Dictionary<int, string>());

            // Traced: %REP_APP% becomes RepAppli, %LANGUE% "en", %NOM_IMPR% "P2", %ID_NOTIF%
            // "296". Buttons 22 and 16 fill only BTN1 and BTN2, so BTN3 stays. Driver type 1000
            // gives "Card printer", and %NEW_LINE% becomes Environment.NewLine.
            Assert.Equal("\"" + C_TravauxTests.RepAppli + "/aide\" en P2 296 22,16,%ID_BTN3% Card printer" + Environment.NewLine,
                C_RessourceGest.DonneAppliPrId(1, "", "P2", 1000, 0, "296", new List<int> { 22, 16 }));
            // Sans id de notification ni boutons, leurs variables restent ; un type de pilote inconnu prend le défaut.
            Assert.Equal("\"" + C_TravauxTests.RepAppli + "/aide\" en  %ID_NOTIF% %ID_BTN1%,%ID_BTN2%,%ID_BTN3% Generic card printer" + Environment.NewLine,
                C_RessourceGest.DonneAppliPrId(1, "", "", 7, 0, "", null));
            // Id 2 is not in the application list, and no fallback id is given, so the result is
            // empty.
            Assert.Equal("", C_RessourceGest.DonneAppliPrId(2));
            // Both the requested driver type and the fallback are unknown, so no name is found.
            Assert.Equal("", C_RessourceGest.DonneDrvTypeNamePrId(7, 8));
            // La langue explicite ne remplit pas le type de pilote.
            Assert.Equal("fr %ID_DRVTYPE%", C_RessourceGest.FormateChaine("%LANGUE% %ID_DRVTYPE%", "fr"));
        }

        [Fact]
        public void Messages_RepliSurLIdParDefautPuisVide()
        {
            InitialiseAvecListes(new Dictionary<int, string>(), new Dictionary<int, string>());

            // An unknown id falls back to the default event message; the "_MSG" variant shows the
            // printer name being inserted.
            Assert.Equal("Printer event", C_RessourceGest.DonneMessPrId("INCONNU", Settings.Default.IdMessEvmtDefaut, "P2"));
            Assert.Equal("P2 reported an event.", C_RessourceGest.DonneMessPrId("INCONNU_MSG", Settings.Default.IdMessEvmtDefaut + "_MSG", "P2"));
            // When the fallback id is unknown too, the result is an empty string, not an
            // exception.
            Assert.Equal("", C_RessourceGest.DonneMessPrId("INCONNU", "INCONNU_AUSSI", "P2"));
            Assert.Equal("", C_RessourceGest.DonneMessPrId("INCONNU"));
        }

        [Fact]
        public void IconesEtImages_RepliSurLeDefautEtVidePourUnFichierAbsent()
        {
            InitialiseAvecListes(new Dictionary<int, string>(),
                new Dictionary<int, string> { { 1, "Resources/Images/Evmt.png" }, { 2, "Resources/Images/Absente.png" } });

            // An unknown icon id resolves to the same path as the default icon.
            Assert.Equal(C_RessourceGest.DonneIconePrId(0, 0), C_RessourceGest.DonneIconePrId(99, Settings.Default.IdIcoStatutDefaut));
            // Image id 99 is absent from the list, so the fallback id 1 is used and gives
            // Evmt.png.
            Assert.EndsWith("Evmt.png", C_RessourceGest.DonneImagePrId(7, "99", "1"));
            // Id 2 is listed but its file does not exist; the result is empty rather than the
            // fallback image.
            Assert.Equal("", C_RessourceGest.DonneImagePrId(7, "2", "1"));
            Assert.Equal("", C_RessourceGest.DonneIconePrId(99, 98));
            Assert.Equal("", C_RessourceGest.DonneImagePrId(7, "99", "98"));
            Assert.Equal("", C_RessourceGest.DonneImageBG());
        }
    }
}
