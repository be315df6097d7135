/*
 * Checks C_FichierIni's section and key parsing and C_Donnee's XML round trip. Each test instance
 * writes one uniquely named temporary file, which Dispose deletes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PrinterManager.Utilitaire;
using Xunit;

namespace PrinterManager.Tests
{
    /// <summary>
    /// Fichier ini de la langue par défaut et listes de données XML des ressources.
    /// </summary>
    public class C_UtilitaireTests : IDisposable
    {
        private readonly string msFichier = Path.Combine(Path.GetTempPath(), "PrinterManagerTests_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // File.Delete does not throw when the file is missing, so cleanup also works for a
            // test that never wrote it.
            File.Delete(msFichier);
        }

        [Fact]
        public void FichierIni_SectionsCleRepeteeEtAbsences()
        {
            // Une clé avant toute section est ignorée sans arrêter la lecture.
            File.WriteAllLines(msFichier, new[] { "Orpheline=1", "[Configuration]", "Language=fr", "", "Language=ar", "[Autre]", "Language=x=y", "[Configuration]", "Theme=1" });

            C_FichierIni objIni = new C_FichierIni(msFichier);

            // The repeated key keeps its last value, "ar", and the blank line between the two
            // values is skipped.
            Assert.Equal("ar", objIni["Configuration", "Language"]);
            // Reopening [Configuration] later adds Theme to the same section instead of replacing
            // it.
            Assert.Equal("1", objIni["Configuration", "Theme"]);
            // Only the first '=' separates key from value, so "x=y" is kept whole.
            Assert.Equal("x=y", objIni["Autre", "Language"]);
            Assert.Equal("", objIni["Absente", "Language"]);
            Assert.Equal("", objIni["Configuration", "Absente"]);
            // A missing file gives empty values instead of an exception.
            Assert.Equal("", new C_FichierIni(msFichier + ".absent")["Configuration", "Language"]);
        }

        [Fact]
        public void Donnee_AllerRetourEtIdRepeteRefuse()
        {
            C_Donnee.Serialise(new Dictionary<int, string> { { 4, "\"control.exe\" printers" }, { 110, "Français" } }, msFichier);

            C_Donnee.Deserialise(msFichier, out Dictionary<string, string> lstDonnee);
            // Integer ids come back as string keys after the round trip.
            Assert.Equal(new Dictionary<string, string> { { "4", "\"control.exe\" printers" }, { "110", "Français" } }, lstDonnee);

            File.WriteAllText(msFichier, "<ArrayOfC_Donnee><C_Donnee><Id>1</Id><Valeur>a</Valeur></C_Donnee>" +
                "<C_Donnee><Id>1</Id><Valeur>b</Valeur></C_Donnee></ArrayOfC_Donnee>");
            // Two entries with the same Id are expected to make deserialization fail with
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => C_Donnee.Deserialise(msFichier, out lstDonnee));
        }
    }
}
