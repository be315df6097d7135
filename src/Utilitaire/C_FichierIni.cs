/*
 * Reads a simple INI file once, at construction, into a section-to-key-to-value map and serves
 * lookups through the indexer. Lookups never throw and give "" for anything absent. Header lines
 * open a section, key=value lines go into the current section, and other lines are ignored.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace PrinterManager.Utilitaire
{
    public class C_FichierIni
    {
        /// <summary>
        /// Takes the text between a '[' that starts the line and the next ']' as the section name,
        /// so a key line whose value holds brackets stays a key line.
        /// </summary>
        private const string cstEXPR_REG_SECTION = @"^\s*\[([^]]+)]";
        /// <summary>
        /// Key is everything before the first '=' and value everything after it, with no trimming:
        /// "Language = fr" gives key "Language " and value " fr".
        /// </summary>
        private const string cstEXPR_REG_PARAM = @"^([^\=]+)\=(.*)$";

        private string msChemin;
        private Dictionary<string, Dictionary<string, string>> mlstParam;

        private C_FichierIni()
        {
            msChemin = "";
            mlstParam = new Dictionary<string, Dictionary<string, string>>();
        }

        /// <summary>
        /// An empty path leaves the map empty, so every lookup returns "".
        /// </summary>
        public C_FichierIni(string sChemin)
            : this()
        {
            msChemin = sChemin;
            if (msChemin != string.Empty) RecupParam();
        }

        /// <summary>
        /// Section and key names match case-sensitively, since the dictionaries use the default
        /// string comparer.
        /// </summary>
        public string this[string sSection, string sMotCle]
        {
            get
            {
                string sValeur = "";
                if (!string.IsNullOrEmpty(sSection) && !string.IsNullOrEmpty(sMotCle) &&
                    mlstParam.ContainsKey(sSection) && mlstParam[sSection].ContainsKey(sMotCle))
                {
                    sValeur = mlstParam[sSection][sMotCle];
                }
                return sValeur;
            }
        }

        private void RecupParam()
        {
            StreamReader objFic = null;

            // Any read error is swallowed; lines parsed before the error stay in the map.
            try
            {
                // A missing file is not an error and simply yields an empty map.
                if (File.Exists(msChemin))
                {
                    string sLigne;
                    Regex objExprReg = new Regex(cstEXPR_REG_SECTION);
                    Regex objExprRegParam = new Regex(cstEXPR_REG_PARAM);
                    // Keys that come before any section header belong to section "", which is never
                    // added, so they are skipped.
                    string sSection = "";

                    objFic = new StreamReader(msChemin);
                    while ((sLigne = objFic.ReadLine()) != null)
                    {
                        if (sLigne.Trim() != string.Empty)
                        {
                            // A header repeated later in the file reopens the same section, so its
                            // keys are merged.
                            if (objExprReg.IsMatch(sLigne))
                            {
                                sSection = objExprReg.Match(sLigne).Groups[1].Value;
                                if (!mlstParam.ContainsKey(sSection))
                                {
                                    mlstParam.Add(sSection, new Dictionary<string, string>());
                                }
                            }
                            else if (objExprRegParam.IsMatch(sLigne) && mlstParam.ContainsKey(sSection))
                            {
                                string sCle = objExprRegParam.Match(sLigne).Groups[1].Value;
                                string sValeur = objExprRegParam.Match(sLigne).Groups[2].Value;
                                // A key repeated within a section keeps its last value.
                                if (!mlstParam[sSection].ContainsKey(sCle))
                                {
                                    mlstParam[sSection].Add(sCle, sValeur);
                                }
                                else mlstParam[sSection][sCle] = sValeur;
                            }
                        }
                    }
                }
            }
            catch {}
            finally
            {
                if (objFic != null) objFic.Close();
            }
        }

        /// <summary>
        /// The finaliser only empties the map; the reader was already closed in RecupParam.
        /// </summary>
        ~C_FichierIni()
        {
            mlstParam.Clear();
        }
    }
}
