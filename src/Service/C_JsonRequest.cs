using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Linq;
using System.Text;

namespace PrinterManager.Service
{
    public class C_JsonRequest
    {
        #region Private fields
        /// <summary>
        /// Valeur des paramètres qui seront envoyés.
        /// </summary>
        private string m_jsonRequest = string.Empty;
        /// <summary>
        /// Nombre maximal d'essais de connexion au logiciel.
        /// </summary>
        private const int cstVAL_PIPECONNECTION_MAXTRIES = 6;
        #endregion

        #region Public methods
        /// <summary>
        /// Cette méthode efface la requête actuelle.
        /// </summary>
        public void Clear()
        {
            m_jsonRequest = "";
        }
        /// <summary>
        /// Cette méthode crée la requête qui sera envoyée à l'imprimante.
        /// </summary>
        /// <param name="method">La méthode qui contient un appel d'API </param>
        /// <param name="parameters">Les paramètres de l'API</param>
        /// <param name="sessionID">ID de la requête, par ex. : $PM_INTID</param>
        /// <returns>Vrai si la requête est valide. Faux sinon.</returns>
        public bool Create(string method, string parameters, string sessionID = "$PM_INTID")
        {
            Dictionary<string, string>  paramList = new Dictionary<string, string>();
			paramList.Add("id", sessionID);
			paramList.Add("jsonrpc", "2.0");
            if (method.Length > 0)
            {
                paramList.Add("method", method);
            }
            if (parameters.Length > 0)
            {
                paramList.Add("params", parameters);
            }

            m_jsonRequest = "{";
            for (int i = 0; i < paramList.Count; ++i)
            {
                string withQuotes = (paramList.ElementAt(i).Key.Contains("params")) ? "" : "\"";
                m_jsonRequest += "\"" + paramList.ElementAt(i).Key + "\":" + withQuotes + paramList.ElementAt(i).Value + withQuotes;
                if (i < paramList.Count - 1)
                {
                    m_jsonRequest += ",";
                }
            }
            m_jsonRequest += "}";

            // The text always contains at least "{...}", so this is always true.
            return (0 < m_jsonRequest.Length);
        }
        /// <summary>
        /// Cette méthode permet d'envoyer la requête déjà créée.
        /// </summary>
        /// <param name="pipeName">Nom du tube partagé</param>
        /// <param name="reply">Le message d'erreur en retour de la requête</param>
        /// <returns>Vrai si la requête a pu être envoyée. Faux Sinon.</returns>
        public bool Send (string pipeName, ref string reply)
        {
            return SendPipeRequest(".", pipeName, m_jsonRequest, ref reply);
        }
        /// <summary>
        /// Cette méthode permet de récupérer dans la réponse de l'imprimante ce qui correspond à ce qu'il y a dans la parenthèse.
        /// Les réponses de l'imprimante ont en général des doubles deux points. Par ex. : {"result":{"content":"OK"}}
        /// </summary>
        /// <param name="input">La réponse de l'imprimante.</param>
        /// <param name="what">Ce qu'il faut aller chercher dans la réponse.</param>
        /// <returns>Le texte là où les doubles deux points sont dans la réponse.</returns>
        private string ExtractInfo(string input, string what)
        {
            string output = string.Empty;
            int indexOfWhat = input.IndexOf(what);
            // A reply without the searched key gives an empty value.
            if (indexOfWhat == -1)
            {
                return (output);
            }
            string strRemoved = input.Remove(0, indexOfWhat + what.Length);
            int indexOfTwoPoints = strRemoved.IndexOf(what.Contains("{\"code\"") ? ':' : '"');
            int indexOfNextSeparator = indexOfTwoPoints;
            if (what.Contains("{\"code\""))
            {
                indexOfNextSeparator = strRemoved.IndexOf(',', indexOfTwoPoints + 1);
            }
            else
            {
                int searchQuotes = strRemoved.IndexOf('"', indexOfTwoPoints + 1);
                while (searchQuotes > 0)
                {
                    if (strRemoved[searchQuotes - 1] == '\\')
                    {
                        searchQuotes = strRemoved.IndexOf('"', searchQuotes + 1);
                    }
                    else
                    {
                        indexOfNextSeparator = searchQuotes;
                        break;
                    }
                }
            }
            // On récupère la sous-chaîne spécifique qui est entre les deux deux-points.
            output = strRemoved.Substring(indexOfTwoPoints + 1, indexOfNextSeparator - indexOfTwoPoints - 1);
            output = output.Replace("\\", string.Empty);

            return (output);
        }
        /// <summary>
        /// Cette méthode permet de vérifier que la réponse de l'imprimante est bien OK.
        /// </summary>
        /// <param name="reply">Réponse de l'imprimante [{"result":{"content":"OK"}}]</param>
        /// <param name="error">Ajoute le code d'erreur et le message d'erreur si la réponse de l'imprimante est une erreur (Ex : {"error":[{"code":10004,"message":"Error on requesting properties."}]}</param>
        /// <returns>Vrai si la réponse est OK, Faux sinon.</returns>
        public bool IsResultOK(string reply, ref Dictionary<string, string> error)
        {
            bool isOK = false;
            if (reply.Length > 0)
            {
                if (reply.Contains("result"))
                {
                    // "result" is tested first, so a reply that contains both words is treated as
                    // a success.
                    isOK = ExtractInfo(reply, "{\"content\":").Contains("OK");
                    error.Clear();
                }
                else if (reply.Contains("error"))
                {
                    // Set rather than added, so a dictionary reused after an error reply takes the
                    // new code and message.
                    error["code"] = ExtractInfo(reply, "{\"code\"");
                    error["message"] = ExtractInfo(reply, "\"message\":");
                }
            }
            return (isOK);
        }
        /// <summary>
        /// Cette méthode permet de déserialiser l'état de l'imprimante.
        /// </summary>
        /// <param name="reply">Réponse de l'imprimante sous forme de chaîne de caractères.</param>
        /// <param name="states"> Les états de l'imprimante</param>
        /// <param name="error">Ajoute le code d'erreur et le message d'erreur si la réponse de l'imprimante est une erreur (Ex : {"error":[{"code":10004,"message":"Error on requesting properties."}]}</param>
        /// <returns>Vrai si la réponse est OK, Faux sinon.</returns>
        public bool DeserializeDeviceStates(string reply, ref Dictionary<string, string> states, ref Dictionary<string, string> error)
        {
            bool isOK = false;
            if (reply.Length > 0)
            {
                // On a bien une réponse.
                if (reply.Contains("result"))
                {
                    states["MajorState"] = ExtractInfo(reply, "{\"MajorState\":");
                    states["MinorState"] = ExtractInfo(reply, "{\"MinorState\":");

                    isOK = true;
                    error.Clear();
                }
                else if (reply.Contains("error"))
                {
                    error["code"] = ExtractInfo(reply, "{\"code\"");
                    error["message"] = ExtractInfo(reply, "\"message\":");

                    states.Clear();
                }
            }
            return (isOK);
        }
        /// <summary>
        /// Cette méthode permet de déserialiser la liste des imprimantes.
        /// </summary>
        /// <param name="reply">Réponse de l'imprimante sous forme de chaîne de caractères.</param>
        /// <param name="list">Liste des imprimantes.</param>
        /// <param name="error">Ajoute le code d'erreur et le message d'erreur si la réponse de l'imprimante est une erreur (Ex : {"error":[{"code":10004,"message":"Error on requesting properties."}]}</param>
        /// <returns>Vrai si la réponse est OK, Faux sinon.</returns>
        public bool DeserializeDevicesList(string reply, ref Dictionary<string, string> list, ref Dictionary<string,string> error)
        {
            bool isOK = false;
            if (reply.Length > 0)
            {
                // On a bien une réponse.
                if (reply.Contains("result"))
                {
                    // On a la liste d'imprimantes sous forme de résultat.
                    int indexOfNextName = 0;
                    // Each printer entry is found by its "{\"DriverName\":" marker, and its Name
                    // is read from the text that follows. A Name that appears again keeps its
                    // last driver name.
                    while (-1 != (indexOfNextName = reply.IndexOf("{\"DriverName\":", indexOfNextName + 1)))
                    {
                        string strRemoved = reply.Substring(indexOfNextName);
                        list[ExtractInfo(strRemoved, "{\"Name\":")] = ExtractInfo(strRemoved, "{\"DriverName\":");
                    }
                    isOK = true;
                    error.Clear();
                }
                else if (reply.Contains("error"))
                {
                    error["code"] = ExtractInfo(reply, "{\"code\"");
                    error["message"] = ExtractInfo(reply, "\"message\":");

                    list.Clear();
                }
            }
            return (isOK);
        }
        /// <summary>
        /// Cette méthode permet de déserialiser l'événement inattendu.
        /// </summary>
        /// <param name="reply">Réponse de l'imprimante sous forme de chaîne de caractères.</param>
        /// <param name="unexEvt">Événement inattendu.</param>
        /// <param name="error">Ajoute le code d'erreur et le message d'erreur si la réponse de l'imprimante est une erreur (Ex : {"error":[{"code":10004,"message":"Error on requesting properties."}]}</param>
        /// <returns>Vrai si la réponse est OK, Faux sinon.</returns>
        public bool DeserializeUnexpectedEvent(string reply, ref Dictionary<string, string> unexEvt, ref Dictionary<string, string> error)
        {
            bool isOK = false;
            if (reply.Length > 0)
            {
                // On a bien une réponse.
                if (reply.Contains("result"))
                {
                    string evt = ExtractInfo(reply, "{\"content\":");
                    if (evt.Contains("NONE"))
                    {
                        unexEvt["EventID"] = "NONE";
                    }
                    else
                    {
                        // The content is expected to look like "id:buttons". With no ':', IndexOf
                        // returns -1 and Substring throws.
                        int indexOfTwoPoints = evt.IndexOf(":");
                        string id = evt.Substring(0, indexOfTwoPoints);
                        string buttons = evt.Substring(indexOfTwoPoints + 1, evt.Length - indexOfTwoPoints - 1);

                        unexEvt["EventID"] = id;
                        unexEvt["Buttons"] = buttons;
                    }
                    isOK = true;
                    error.Clear();
                }
                else if (reply.Contains("error"))
                {
                    error["code"] = ExtractInfo(reply, "{\"code\"");
                    error["message"] = ExtractInfo(reply, "\"message\":");

                    unexEvt.Clear();
                }
            }
            return (isOK);
        }
        /// <summary>
        /// Cette méthode permet de déserialiser l'état de l'imprimante.
        /// </summary>
        /// <param name="reply">Réponse de l'imprimante sous forme de chaîne de caractères.</param>
        /// <param name="error">Ajoute le code d'erreur et le message d'erreur si la réponse de l'imprimante est une erreur (Ex : {"error":[{"code":10004,"message":"Error on requesting properties."}]}</param>
        /// <returns>Vrai si la réponse est OK, Faux sinon.</returns>
        public bool DeserializeUnexpectedEventAction(string reply, ref Dictionary<string, string> error)
        {
            bool isOK = false;
            if (reply.Length > 0)
            {
                // On a bien une réponse.
                if (reply.Contains("result"))
                {
                    isOK = ExtractInfo(reply, "{\"content\":").Contains("OK");
                    error.Clear();
                }
                else if (reply.Contains("error"))
                {
                    error["code"] = ExtractInfo(reply, "{\"code\"");
                    error["message"] = ExtractInfo(reply, "\"message\":");
                }
            }

            return (isOK);
        }
        #endregion // Public methods

        #region Private methods
        /// <summary>
        /// Cette méthode permet d'envoyer la requête créée à l'imprimante.
        /// </summary>
        /// <param name="serverName">Le nom de la machine, toujours "." (machine locale)</param>
        /// <param name="pipeName">Le nom du tube partagé</param>
        /// <param name="request">La requête au format JSON.</param>
        /// <param name="reply">La réponse en retour de la requête. La réponse devrait commencer par { et terminer par }</param>
        /// <returns>Vrai si la requête a pu être envoyée. Faux Sinon.</returns>
        private bool SendPipeRequest(string serverName, string pipeName, string request, ref string reply)
        {
            bool exchangeOK = false;
            NamedPipeClientStream pipeClient;
            pipeClient = new NamedPipeClientStream(serverName, pipeName, PipeDirection.InOut);
            reply = string.Empty;
            try
            {
                // On essaye de se connecter au tube partagé.
                for (int tries = 0; !pipeClient.IsConnected && tries < cstVAL_PIPECONNECTION_MAXTRIES; ++tries)
                {
                    // A try that times out is followed by the next one.
                    try { pipeClient.Connect(1000); } catch (TimeoutException) { }
                }
                // Si la connexion est établie,
                if (pipeClient.IsConnected)
                {
                    // On prend le format binaire de la requête.
                    pipeClient.ReadMode = PipeTransmissionMode.Message;
                    byte[] toSend = Encoding.UTF8.GetBytes(request);
                    // On envoie la requête.
                    pipeClient.Write(toSend, 0, toSend.Length);

                    int dataRead = 0;
                    byte[] data = new byte[4096];
                    do
                    {
                        // On lit les données envoyées en réponse à la requête.
                        dataRead = pipeClient.Read(data, 0, data.Length);
                        // On concatène tous les objets JSON qui y sont envoyés.
                        reply += Encoding.UTF8.GetString(data, 0, dataRead);
                    }
                    while (pipeClient.IsMessageComplete == false);
                    exchangeOK = true;
                }
            }
            catch (Exception) { }    
            finally
            {
                // On ferme la connexion.
                pipeClient.Close();
                pipeClient.Dispose();
            }
            return (exchangeOK);
        }
        #endregion
    }
}
