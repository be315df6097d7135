// Stand-in for the local print service that PrinterManager queries; it is not that service.
// It serves the print service's named pipe and answers the four JSON requests that PrinterManager
// sends (DevicesSlice.GetList, DeviceSlice.State_Get, PrintSlice.GetUnexpectedEvent and
// PrintSlice.SetUnexpectedEventAction) from the printers of Imprimantes.txt, read again on every
// request. Start: ServiceImpression.exe [pipe name], before PrinterManager.
using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading;

namespace ServiceImpression
{
    public static class C_ServiceImpression
    {
        #region Constantes
        // NomTubeNomme + AppUniqueID of PrinterManager's settings
        private const string cstNOM_TUBE_DEF = "PrintService_PrinterManager";
        private const string cstFIC_IMPRIMANTES = "Imprimantes.txt";
        private const string cstAUCUN = "NONE";
        private const int cstTAILLE_LECTURE = 4096;
        // Champs d'une ligne du fichier : nom;pilote;état majeur;état mineur;événement en attente
        private const int cstCHAMP_NOM = 0;
        private const int cstCHAMP_PILOTE = 1;
        private const int cstCHAMP_MAJEUR = 2;
        private const int cstCHAMP_MINEUR = 3;
        private const int cstCHAMP_EVMT = 4;
        // Codes d'erreur renvoyés
        private const int cstERR_METHODE = 10001;
        private const int cstERR_IMPRIMANTE = 10002;
        private const int cstERR_EVMT = 10003;
        #endregion

        #region Variables privées
        private static readonly object mobjVerrou = new object();
        private static string msFicImprimantes;
        #endregion

        public static void Main(string[] args)
        {
            string sNomTube = (args.Length > 0) ? args[0] : cstNOM_TUBE_DEF;
            msFicImprimantes = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, cstFIC_IMPRIMANTES);
            // Message mode exists on Windows only, where the client expects it.
            PipeTransmissionMode eMode = (Environment.OSVersion.Platform == PlatformID.Win32NT) ? PipeTransmissionMode.Message : PipeTransmissionMode.Byte;

            Console.WriteLine("Print service stand-in: pipe " + sNomTube + ", printers from " + msFicImprimantes);
            while (true)
            {
                NamedPipeServerStream objTube = new NamedPipeServerStream(sNomTube, PipeDirection.InOut,
                    NamedPipeServerStream.MaxAllowedServerInstances, eMode);
                objTube.WaitForConnection();
                ThreadPool.QueueUserWorkItem(Sert, objTube);
            }
        }

        /// <summary>
        /// Lit la requête, écrit la réponse, puis attend que le client ferme le tube.
        /// </summary>
        private static void Sert(object objEtat)
        {
            using (NamedPipeServerStream objTube = (NamedPipeServerStream)objEtat)
            {
                try
                {
                    byte[] tabReponse = Encoding.UTF8.GetBytes(Repond(LitRequete(objTube)));
                    objTube.Write(tabReponse, 0, tabReponse.Length);
                    objTube.Flush();
                    while (objTube.Read(new byte[1], 0, 1) > 0) { }
                }
                catch (Exception objExcept)
                {
                    Console.WriteLine(objExcept.Message);
                }
            }
        }

        /// <summary>
        /// La requête est un objet JSON : elle est lue jusqu'à ce que ses accolades soient refermées.
        /// </summary>
        private static string LitRequete(Stream objTube)
        {
            StringBuilder sbRequete = new StringBuilder();
            byte[] tabLecture = new byte[cstTAILLE_LECTURE];
            int nLu;
            while (!EstComplet(sbRequete.ToString()) && (nLu = objTube.Read(tabLecture, 0, tabLecture.Length)) > 0)
            {
                sbRequete.Append(Encoding.UTF8.GetString(tabLecture, 0, nLu));
            }
            return sbRequete.ToString();
        }

        private static bool EstComplet(string sJson)
        {
            int nProfondeur = 0;
            bool bChaine = false;
            for (int i = 0; i < sJson.Length; i++)
            {
                char c = sJson[i];
                if (bChaine)
                {
                    if (c == '\\') i++;
                    else if (c == '"') bChaine = false;
                }
                else if (c == '"') bChaine = true;
                else if (c == '{') nProfondeur++;
                else if (c == '}' && --nProfondeur == 0) return true;
            }
            return false;
        }

        /// <summary>
        /// Calcule la réponse à une requête à partir du fichier des imprimantes.
        /// </summary>
        private static string Repond(string sRequete)
        {
            string sId = LitValeur(sRequete, "id");
            string sMethode = LitValeur(sRequete, "method");

            lock (mobjVerrou)
            {
                string[] tabLignes = File.ReadAllLines(msFicImprimantes, Encoding.UTF8);
                int nLigne;
                string[] tabChamps;

                switch (sMethode)
                {
                    case "DevicesSlice.GetList":
                        string sListe = string.Join(",", tabLignes.Where(EstImprimante).Select(sLigne => sLigne.Split(';'))
                            .Select(tab => "{\"DriverName\":\"" + Echappe(tab[cstCHAMP_PILOTE]) + "\"},{\"Name\":\"" + Echappe(tab[cstCHAMP_NOM]) + "\"}"));
                        return Resultat(sId, "{\"contentMap\":[" + sListe + "]}");

                    case "DeviceSlice.State_Get":
                        if ((nLigne = TrouveImprimante(tabLignes, LitValeur(sRequete, "content"))) < 0) break;
                        tabChamps = tabLignes[nLigne].Split(';');
                        return Resultat(sId, "{\"contentMap\":[{\"MajorState\":\"" + Echappe(tabChamps[cstCHAMP_MAJEUR]) +
                            "\"},{\"MinorState\":\"" + Echappe(tabChamps[cstCHAMP_MINEUR]) + "\"}]}");

                    case "PrintSlice.GetUnexpectedEvent":
                        if ((nLigne = TrouveImprimante(tabLignes, LitValeur(sRequete, "content"))) < 0) break;
                        tabChamps = tabLignes[nLigne].Split(';');
                        return Resultat(sId, "{\"content\":\"" + Echappe(tabChamps[cstCHAMP_EVMT]) + "\"}");

                    case "PrintSlice.SetUnexpectedEventAction":
                        if ((nLigne = TrouveImprimante(tabLignes, LitValeur(sRequete, "DeviceName"))) < 0) break;
                        tabChamps = tabLignes[nLigne].Split(';');
                        string sEvmt = LitValeur(sRequete, "Event");
                        if (tabChamps[cstCHAMP_EVMT] == cstAUCUN || tabChamps[cstCHAMP_EVMT].Split(':')[0] != sEvmt)
                        {
                            return Erreur(sId, cstERR_EVMT, "No such pending event.");
                        }
                        // L'événement traité est effacé du fichier.
                        tabChamps[cstCHAMP_EVMT] = cstAUCUN;
                        tabLignes[nLigne] = string.Join(";", tabChamps);
                        File.WriteAllLines(msFicImprimantes, tabLignes, new UTF8Encoding(false));
                        Console.WriteLine(tabChamps[cstCHAMP_NOM] + ": " + sEvmt + " answered " + LitValeur(sRequete, "Action"));
                        return Resultat(sId, "{\"content\":\"OK\"}");

                    default:
                        return Erreur(sId, cstERR_METHODE, "Unknown method.");
                }
                return Erreur(sId, cstERR_IMPRIMANTE, "Unknown printer.");
            }
        }

        #region Utilitaires
        private static bool EstImprimante(string sLigne)
        {
            return sLigne.Trim().Length > 0 && !sLigne.StartsWith("#");
        }

        private static int TrouveImprimante(string[] tabLignes, string sNom)
        {
            return Array.FindIndex(tabLignes, sLigne => EstImprimante(sLigne) && sLigne.Split(';')[cstCHAMP_NOM] == sNom);
        }

        /// <summary>
        /// Valeur de chaîne qui suit la première clé "sCle" de la requête, sans ses échappements ; null sans clé.
        /// </summary>
        private static string LitValeur(string sJson, string sCle)
        {
            int nPos = sJson.IndexOf("\"" + sCle + "\"");
            if (nPos < 0) return null;
            nPos = sJson.IndexOf('"', sJson.IndexOf(':', nPos + sCle.Length + 2)) + 1;
            StringBuilder sbValeur = new StringBuilder();
            for (; nPos < sJson.Length && sJson[nPos] != '"'; nPos++)
            {
                if (sJson[nPos] == '\\') nPos++;
                sbValeur.Append(sJson[nPos]);
            }
            return sbValeur.ToString();
        }

        private static string Echappe(string sValeur)
        {
            return sValeur.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }

        private static string Resultat(string sId, string sContenu)
        {
            return "{\"id\":\"" + Echappe(sId) + "\",\"jsonrpc\":\"2.0\",\"result\":" + sContenu + "}";
        }

        /// <summary>
        /// Réponse d'erreur ; son texte ne contient jamais "result", que le client cherche en premier.
        /// </summary>
        private static string Erreur(string sId, int nCode, string sMessage)
        {
            return "{\"id\":\"" + Echappe(sId) + "\",\"jsonrpc\":\"2.0\",\"error\":[{\"code\":" + nCode + ",\"message\":\"" + sMessage + "\"}]}";
        }
        #endregion
    }
}
