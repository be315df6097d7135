/*
 * Converts between an int-keyed dictionary and an XML file of Id/Valeur pairs, using XmlSerializer
 * over List<C_Donnee>. Reading back yields string keys, so an Id written as 5 comes back as "5".
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;

namespace PrinterManager.Utilitaire
{
    public class C_Donnee
    {
        private string mnId;
        private string msValeur;

        public string Id
        {
            get { return mnId; }
            set { mnId = value; } 
        }

        public string Valeur
        {
            get { return msValeur; }
            set { msValeur = value; }
        }
        
        /// <summary>
        /// XmlSerializer needs this parameterless constructor to build items when reading.
        /// </summary>
        public C_Donnee()
        {
            mnId = "";
            msValeur = "";
        }

        public C_Donnee(int nId, string sValeur)
        {
            mnId = nId.ToString();
            msValeur = sValeur;
        }

        public static void Serialise(Dictionary<int, string> lstDonnee, string sChemFic)
        {
            List<C_Donnee> lstDonneeXML = new List<C_Donnee>(lstDonnee.Count);
            XmlSerializer objSerialiseur;
            TextWriter objTextWriter;

            foreach (int nCle in lstDonnee.Keys)
            {
                lstDonneeXML.Add(new C_Donnee(nCle, lstDonnee[nCle].ToString()));        
            }

            objSerialiseur = new XmlSerializer(typeof(List<C_Donnee>));
            // StreamWriter creates the file at sChemFic or overwrites it.
            objTextWriter = new StreamWriter(sChemFic);
            objSerialiseur.Serialize(objTextWriter, lstDonneeXML);
            objTextWriter.Close();
            objTextWriter.Dispose();
        }

        /// <summary>
        /// The reader is closed in finally, so a malformed file that makes Deserialize throw still
        /// releases it.
        /// </summary>
        public static void Deserialise(string sChemFic, out Dictionary<string, string> lstDonnee)
        {
            XmlSerializer objSerialiseur = new XmlSerializer(typeof(List<C_Donnee>));
            TextReader objTextReader = new StreamReader(sChemFic);
            List<C_Donnee> lstDonneeXML;
            try
            {
                lstDonneeXML = (List<C_Donnee>)objSerialiseur.Deserialize(objTextReader);
            }
            finally
            {
                objTextReader.Close();
                objTextReader.Dispose();
            }

            lstDonnee = new Dictionary<string, string>();

            // Add throws an ArgumentException if two items in the file share the same Id.
            foreach (C_Donnee objDonnee in lstDonneeXML)
            {
                lstDonnee.Add(objDonnee.Id, objDonnee.Valeur);
            }
        }
    }
}
