using System.Collections.Generic;
using System.Reflection;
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
            return (string)typeof(C_JsonRequest).GetField("m_jsonRequest", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(objRequete);
        }

        [Fact]
        public void Create_ParametresSansGuillemetsEtOmisQuandVides()
        {
            C_JsonRequest objRequete = new C_JsonRequest();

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
            Dictionary<string, string>[] tabErreurs = new Dictionary<string, string>[5];
            for (int i = 0; i < tabErreurs.Length; i++) tabErreurs[i] = new Dictionary<string, string>();
            Dictionary<string, string> lstValeurs = new Dictionary<string, string> { { "Ancienne", "valeur" } };

            Assert.False(objRequete.IsResultOK(cstERREUR, ref tabErreurs[0]));
            Assert.False(objRequete.DeserializeDeviceStates(cstERREUR, ref lstValeurs, ref tabErreurs[1]));
            Assert.Empty(lstValeurs);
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
        public void Deserialize_ReponseVideEchoueSansRienChanger()
        {
            C_JsonRequest objRequete = new C_JsonRequest();
            Dictionary<string, string> lstErreur = new Dictionary<string, string>();
            Dictionary<string, string> lstValeurs = new Dictionary<string, string>();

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
            Dictionary<string, string> lstErreur = new Dictionary<string, string> { { "code", "1" } };

            Assert.True(new C_JsonRequest().IsResultOK("{\"result\":{\"content\":\"OK\"}}", ref lstErreur));
            Assert.Empty(lstErreur);
            Assert.False(new C_JsonRequest().IsResultOK("{\"result\":{\"content\":\"BUSY\"}}", ref lstErreur));
        }

        [Fact]
        public void Initialize_RefuseTubeImprimanteOuClientVide()
        {
            Assert.True(new C_ESPFDevices("Tube", "NoPrinterName", "$PM_INTCLID_PRNTHD").Initialize());
            Assert.False(new C_ESPFDevices("", "NoPrinterName", "$PM_INTCLID_PRNTHD").Initialize());
            Assert.True(new C_ESPFDeviceState("Tube", "P1", "$PM_INTCLID_STSTHD").Initialize());
            Assert.False(new C_ESPFDeviceState("Tube", "", "$PM_INTCLID_STSTHD").Initialize());
            Assert.True(new C_ESPFPrint("Tube", "P1", "$PM_INTCLID_UEVTHD").Initialize());
            Assert.False(new C_ESPFPrint("Tube", "P1", "").Initialize());
        }
    }
}
