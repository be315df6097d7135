using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using PrinterManager.Service;
using Xunit;

namespace PrinterManager.Tests
{
    /// <summary>
    /// Texte des requêtes, réponses d'erreur et vides sous la forme du service d'impression de remplacement.
    /// </summary>
    public class C_JsonRequestTests
    {
        private const string cstERREUR = "{\"id\":\"$PM_INTID_GETSTS\",\"jsonrpc\":\"2.0\",\"error\":[{\"code\":10002,\"message\":\"Unknown printer.\"}]}";

        private static string TexteRequete(C_JsonRequest objRequete)
        {
            // GetField returns null when no field has that name, so renaming m_jsonRequest makes
            // every caller here throw a NullReferenceException.
            return (string)typeof(C_JsonRequest).GetField("m_jsonRequest", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(objRequete);
        }

        [Fact]
        public void Create_ParametresSansGuillemetsEtOmisQuandVides()
        {
            C_JsonRequest objRequete = new C_JsonRequest();

            // Params are inserted exactly as given, spacing included, without added quotes. The
            // empty params of the second request drop the params key altogether.
            Assert.True(objRequete.Create("DeviceSlice.State_Get", "{\"content\" : \"P1\"}", "$PM_INTID_GETSTS"));
            Assert.Equal("{\"id\":\"$PM_INTID_GETSTS\",\"jsonrpc\":\"2.0\",\"method\":\"DeviceSlice.State_Get\",\"params\":{\"content\" : \"P1\"}}",
                TexteRequete(objRequete));

            Assert.True(objRequete.Create("DevicesSlice.GetList", "", "$PM_INTID_PRNLST"));
            Assert.Equal("{\"id\":\"$PM_INTID_PRNLST\",\"jsonrpc\":\"2.0\",\"method\":\"DevicesSlice.GetList\"}", TexteRequete(objRequete));
        }

        [Fact]
        public void Deserialize_ReponseDErreurDonneCodeEtMessage()
        {
            C_JsonRequest objRequete = new C_JsonRequest();
            // Each method gets its own error dictionary, so the final loop proves that all five of
            // them filled in both code and message.
            Dictionary<string, string>[] tabErreurs = new Dictionary<string, string>[5];
            for (int i = 0; i < tabErreurs.Length; i++) tabErreurs[i] = new Dictionary<string, string>();
            Dictionary<string, string> lstValeurs = new Dictionary<string, string> { { "Ancienne", "valeur" } };

            Assert.False(objRequete.IsResultOK(cstERREUR, ref tabErreurs[0]));
            Assert.False(objRequete.DeserializeDeviceStates(cstERREUR, ref lstValeurs, ref tabErreurs[1]));
            Assert.Empty(lstValeurs);
            // A failed parse empties the value dictionary it was handed, which is why Ancienne is
            // added back before each call.
            lstValeurs.Add("Ancienne", "valeur");
            Assert.False(objRequete.DeserializeDevicesList(cstERREUR, ref lstValeurs, ref tabErreurs[2]));
            Assert.Empty(lstValeurs);
            lstValeurs.Add("Ancienne", "valeur");
            Assert.False(objRequete.DeserializeUnexpectedEvent(cstERREUR, ref lstValeurs, ref tabErreurs[3]));
            Assert.Empty(lstValeurs);
            Assert.False(objRequete.DeserializeUnexpectedEventAction(cstERREUR, ref tabErreurs[4]));

            foreach (Dictionary<string, string> lstErreur in tabErreurs)
            {
                Assert.Equal("10002", lstErreur["code"]);
                Assert.Equal("Unknown printer.", lstErreur["message"]);
            }
        }

        [Fact]
        public void Deserialize_DictionnairesReutilisesRemplaces()
        {
            C_JsonRequest objRequete = new C_JsonRequest();
            Dictionary<string, string> lstErreur = new Dictionary<string, string>();
            Dictionary<string, string> lstValeurs = new Dictionary<string, string>();

            objRequete.IsResultOK(cstERREUR, ref lstErreur);
            // Code 10004 proves that the second call replaced the error left by IsResultOK rather
            // than keeping it.
            Assert.False(objRequete.DeserializeUnexpectedEventAction(cstERREUR.Replace("10002", "10004"), ref lstErreur));
            Assert.Equal("10004", lstErreur["code"]);
            // Parsing twice into the same value dictionary must not throw on keys that are already
            // there.
            for (int i = 0; i < 2; i++)
            {
                Assert.True(objRequete.DeserializeDeviceStates("{\"result\":{\"contentMap\":[{\"MajorState\":\"READY\"},{\"MinorState\":\"DEVICE_READY\"}]}}",
                    ref lstValeurs, ref lstErreur));
            }
            Assert.Equal("DEVICE_READY", lstValeurs["MinorState"]);
            lstValeurs.Clear();
            for (int i = 0; i < 2; i++)
            {
                Assert.True(objRequete.DeserializeUnexpectedEvent("{\"result\":{\"content\":\"DEVICE_BUSY:CANCEL\"}}", ref lstValeurs, ref lstErreur));
            }
            // The content splits at the colon, and EventID takes the part before it.
            Assert.Equal("DEVICE_BUSY", lstValeurs["EventID"]);
        }

        [Fact]
        public void Deserialize_CleAbsenteDonneVide()
        {
            C_JsonRequest objRequete = new C_JsonRequest();
            Dictionary<string, string> lstErreur = new Dictionary<string, string>();
            Dictionary<string, string> lstEtat = new Dictionary<string, string>();

            // A result that holds no content object counts as a failure.
            Assert.False(objRequete.IsResultOK("{\"result\":1}", ref lstErreur));
            Assert.True(objRequete.DeserializeDeviceStates("{\"result\":{\"contentMap\":[{\"MajorState\":\"READY\"}]}}", ref lstEtat, ref lstErreur));
            Assert.Equal("READY", lstEtat["MajorState"]);
            // A key missing from contentMap is still added, with an empty value.
            Assert.Equal("", lstEtat["MinorState"]);
        }

        [Fact]
        public void Send_ReessaieTantQueLeTubeNEstPasPret()
        {
            // A pipe name made from a new GUID keeps this test away from any other pipe.
            string sTube = "PMT" + Guid.NewGuid().ToString("N").Substring(0, 8);
            bool bConnecte = false;
            Thread objServeur = new Thread(() =>
            {
                // Le tube n'existe qu'après le premier essai d'une seconde.
                Thread.Sleep(1500);
                // The Asynchronous option lets WaitForConnectionAsync run, so the 8000 ms bound
                // can end the wait if no client ever comes.
                using (NamedPipeServerStream objTube = new NamedPipeServerStream(sTube, PipeDirection.InOut, 1,
                    PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                {
                    // Le client peut fermer avant la fin de l'acceptation : une attente terminée suffit.
                    bConnecte = Task.WaitAny(new Task[] { objTube.WaitForConnectionAsync() }, 8000) == 0;
                }
            });
            objServeur.Start();
            C_JsonRequest objRequete = new C_JsonRequest();
            string sReponse = "";

            objRequete.Create("DevicesSlice.GetList", "", "$PM_INTID_PRNLST");
            // The first attempt fails during the 1500 ms before the pipe exists, so only a retry
            // can connect. The reply itself is not checked.
            objRequete.Send(sTube, ref sReponse);
            // bConnecte is written on the server thread, so the thread must finish before it is
            // read.
            objServeur.Join();

            Assert.True(bConnecte);
        }

        [Fact]
        public void Deserialize_ReponseVideEchoueSansRienChanger()
        {
            C_JsonRequest objRequete = new C_JsonRequest();
            Dictionary<string, string> lstErreur = new Dictionary<string, string>();
            Dictionary<string, string> lstValeurs = new Dictionary<string, string>();

            // An empty response is neither a result nor an error: every method returns false and
            // adds nothing to either dictionary.
            Assert.False(objRequete.IsResultOK("", ref lstErreur));
            Assert.False(objRequete.DeserializeDeviceStates("", ref lstValeurs, ref lstErreur));
            Assert.False(objRequete.DeserializeDevicesList("", ref lstValeurs, ref lstErreur));
            Assert.False(objRequete.DeserializeUnexpectedEvent("", ref lstValeurs, ref lstErreur));
            Assert.False(objRequete.DeserializeUnexpectedEventAction("", ref lstErreur));
            Assert.Empty(lstValeurs);
            Assert.Empty(lstErreur);
        }

        [Fact]
        public void IsResultOK_VraiSeulementPourLeContenuOK()
        {
            // Seeded with a code entry to show that a successful check clears the error
            // dictionary.
            Dictionary<string, string> lstErreur = new Dictionary<string, string> { { "code", "1" } };

            Assert.True(new C_JsonRequest().IsResultOK("{\"result\":{\"content\":\"OK\"}}", ref lstErreur));
            Assert.Empty(lstErreur);
            Assert.False(new C_JsonRequest().IsResultOK("{\"result\":{\"content\":\"BUSY\"}}", ref lstErreur));
        }

        [Fact]
        public void Initialize_RefuseTubeImprimanteOuClientVide()
        {
            // Each pair sets one argument to empty, the pipe for C_ESPFDevices, the printer for
            // C_ESPFDeviceState and the client ID for C_ESPFPrint, and that change alone turns
            // true into false.
            Assert.True(new C_ESPFDevices("Tube", "NoPrinterName", "$PM_INTCLID_PRNTHD").Initialize());
            Assert.False(new C_ESPFDevices("", "NoPrinterName", "$PM_INTCLID_PRNTHD").Initialize());
            Assert.True(new C_ESPFDeviceState("Tube", "P1", "$PM_INTCLID_STSTHD").Initialize());
            Assert.False(new C_ESPFDeviceState("Tube", "", "$PM_INTCLID_STSTHD").Initialize());
            Assert.True(new C_ESPFPrint("Tube", "P1", "$PM_INTCLID_UEVTHD").Initialize());
            Assert.False(new C_ESPFPrint("Tube", "P1", "").Initialize());
        }
    }
}
