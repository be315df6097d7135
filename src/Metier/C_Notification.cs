/*
 * Turns raw notification packets into C_Notification objects and converts those objects to and
 * from a compact binary form. The public constructor pins the received bytes and marshals them
 * into a native-layout struct. It first reads only the leading action code, then copies either the
 * status-change fields or the unexpected-event fields into private members. Serialise and
 * DeserialiseNotif write and read the same members in one fixed order with BinaryWriter and
 * BinaryReader, so a change to one must be made the same way in the other. Both return null
 * instead of throwing when conversion fails.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace PrinterManager.Metier
{
    [Serializable]
    public class C_Notification
    {
        #region Enumérations

        /// <summary>
        /// Values after ChgmtStatut follow on: EvmtInattendu is 2, FinEvmt 3 and FinAppli 4. Aucun
        /// stands for any packet action code that is not one of these, such as 0 or 5.
        /// </summary>
        public enum TypeAction : int { Aucun = -1, ChgmtStatut = 1, EvmtInattendu, FinEvmt, FinAppli };
        #endregion

        #region Structures

        /// <summary>
        /// Native layout of a status-change packet. With CharSet.Unicode each ByValTStr is an
        /// inline buffer of SizeConst UTF-16 characters, so printerID takes 512 bytes and
        /// printerName takes 102. actionID must stay first, at offset 0 as in NotifUnexpectedEvent,
        /// because the constructor reads the action code through that other struct before knowing
        /// which layout applies.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct NotifStatusChange
        {
            [MarshalAs(UnmanagedType.U4)]
            public int actionID;
            [MarshalAs(UnmanagedType.U4)]
            public int criticityLevel;
            [MarshalAs(UnmanagedType.U4)]
            public int messageID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = C_Imprimante.cstTAILLE_ID_IMPR)]
            public string printerID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = C_Imprimante.cstTAILLE_NOM_IMPR)]
            public string printerName;
        }

        /// <summary>
        /// Native layout of an unexpected-event packet. Sequential layout aligns each int on 4
        /// bytes, so after actionID (4 bytes) and printerName (102 bytes) eventID starts at offset
        /// 108, not 106. The numbered button, application and close-window fields are looked up by
        /// name through reflection, so renaming one makes GetField return null in
        /// ChargeEvmtInattendu.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct NotifUnexpectedEvent
        {
            #region Action
            [MarshalAs(UnmanagedType.U4)]
            public int actionID;
            #endregion

            #region Imprimante
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = C_Imprimante.cstTAILLE_NOM_IMPR)]
            public string printerName;
            #endregion

            #region EvtInattendu
            [MarshalAs(UnmanagedType.U4)]
            public int eventID;
            [MarshalAs(UnmanagedType.U4)]
            public int buttonID1;
            [MarshalAs(UnmanagedType.U4)]
            public int buttonID2;
            [MarshalAs(UnmanagedType.U4)]
            public int buttonID3;
            [MarshalAs(UnmanagedType.U4)]
            public int applicationID1;
            [MarshalAs(UnmanagedType.U4)]
            public int applicationID2;
            [MarshalAs(UnmanagedType.U4)]
            public int applicationID3;
            [MarshalAs(UnmanagedType.U4)]
            public int applicationID4;
            [MarshalAs(UnmanagedType.U4)]
            public int appCloseWnd1;
            [MarshalAs(UnmanagedType.U4)]
            public int appCloseWnd2;
            [MarshalAs(UnmanagedType.U4)]
            public int appCloseWnd3;
            [MarshalAs(UnmanagedType.U4)]
            public int printerDrvTypeID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = C_Imprimante.cstTAILLE_ID_IMPR)]
            public string printerID;
            #endregion
        }
        #endregion

        #region Constantes
        /// <summary>
        /// Counts and name patterns used by ChargeEvmtInattendu. The counts must match the numbered
        /// struct fields, and {0} takes 1-based indexes, so cstNB_APPLI = 4 reads applicationID1 to
        /// applicationID4.
        /// </summary>
        const int cstNB_BTN = 3;
        const int cstNB_APPLI = 4;
        const string cstMBRE_BTN = "buttonID{0}";
        const string cstMBRE_APPLI = "applicationID{0}";
        const string cstMBRE_APPLCLOSEWND = "appCloseWnd{0}";
        #endregion

        #region Variables privées

        private TypeAction meIdAction; //1=Changement statut imprimante" ,2=Notif Popup , 3=Fini Notif, 4=Fini application en cours

        private int mnIdMessNotif;

        /// <summary>
        /// Filled only for EvmtInattendu, with 3, 4 and 3 entries. For every other action they stay
        /// null, which the binary form records as a length of -1.
        /// </summary>
        private int[] mtabIdBtn;
        private int[] mtabIdAppli;
        private int[] mtabAppCloseWnd;

        private string msIdImpr;
        private string msNomImpr;

        /// <summary>
        /// Set only by ChargeChgmtStatut; mnIdDrvType is set only by ChargeEvmtInattendu. For any
        /// other action both keep the 0 from Initialise.
        /// </summary>
        private int mnNivCritic;

        private int mnIdDrvType;

        #endregion

        #region Propriétés

        public TypeAction IdAction
        {
            get { return meIdAction; }
        }

        public int IdMessNotif
        {
            get { return mnIdMessNotif; }
        }

        public string IdImpr
        {
            get { return msIdImpr; }
        }

        public string NomImpr
        {
            get { return msNomImpr; }
        }

        public int Niveau
        {
            get { return mnNivCritic; }
        }

        public int IdDrvType
        {
            get { return mnIdDrvType; }
        }

        /// <summary>
        /// Returns the array itself, not a copy, so a caller that changes an entry changes this
        /// notification.
        /// </summary>
        public int[] ListeBouton
        {
            get { return mtabIdBtn; }
        }

        public int[] ListeAppli
        {
            get { return mtabIdAppli; }
        }

        public int[] ListeAppCloseWnd
        {
            get { return mtabAppCloseWnd; }
        }
        #endregion

        #region Constructeur
        /// <summary>
        /// The packet is first marshalled as NotifUnexpectedEvent only to read actionID at offset
        /// 0. For ChgmtStatut the same bytes are then marshalled again as NotifStatusChange.
        /// FinEvmt, FinAppli and unknown codes load nothing else and keep the defaults from
        /// Initialise. Marshalling reads a whole struct from the start of tabContenu, so the array
        /// must be at least as large as the struct being read.
        /// </summary>
        public C_Notification(byte[] tabContenu)
        {
            //Réinitialise
            Initialise();

            NotifUnexpectedEvent notifStruct = ByteArrayToNotifUnexpectedEvent(tabContenu);
            // IsDefined receives a boxed int, which matches the enum's int underlying type. For
            // example, 3 maps to FinEvmt and 5 falls back to Aucun.
            if (Enum.IsDefined(typeof(TypeAction), notifStruct.actionID))
            {
                meIdAction = (TypeAction)notifStruct.actionID;
            }
            else
            {
                meIdAction = TypeAction.Aucun;
            }

            switch (meIdAction)
            {
                case C_Notification.TypeAction.ChgmtStatut:
                    ChargeChgmtStatut(ByteArrayToNotifStatusChange(tabContenu));
                    break;
                case C_Notification.TypeAction.EvmtInattendu:
                    ChargeEvmtInattendu(notifStruct);
                    break;
            }
        }

        /// <summary>
        /// Constructeur utilisé lors de la désérialisation.
        /// </summary>
        private C_Notification()
        {
            Initialise();
        }
        #endregion

        #region Méthodes de conversion

        /// <summary>
        /// Convertit un tableau de byte en struct NotifStatusChange
        /// </summary>
        /// <param name="bytes">tableau de byte sérialisé</param>
        /// <returns>struct NotifStatusChange</returns>
        private static NotifStatusChange ByteArrayToNotifStatusChange(byte[] bytes)
        {
            // Pinning stops the garbage collector from moving the array while PtrToStructure reads
            // from its address. The handle is freed straight after, because the returned struct
            // holds values built by the marshaller and not pointers into the array.
            GCHandle pinnedPacket = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            NotifStatusChange packet = (NotifStatusChange)Marshal.PtrToStructure(pinnedPacket.AddrOfPinnedObject(), typeof(NotifStatusChange));
            pinnedPacket.Free();
            return packet;
        }

        /// <summary>
        /// Convertit un tableau de byte en struct NotifUnexpectedEvent
        /// </summary>
        /// <param name="bytes">tableau de byte sérialisé</param>
        /// <returns>struct NotifUnexpectedEvent</returns>
        private static NotifUnexpectedEvent ByteArrayToNotifUnexpectedEvent(byte[] bytes)
        {
            GCHandle pinnedPacket = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            NotifUnexpectedEvent packet = (NotifUnexpectedEvent)Marshal.PtrToStructure(pinnedPacket.AddrOfPinnedObject(), typeof(NotifUnexpectedEvent));
            pinnedPacket.Free();
            return packet;
        }
        #endregion

        #region Méthodes

        /// <summary>
        /// Initialise les propriétés de la classe.
        /// </summary>
        private void Initialise()
        {
            meIdAction = TypeAction.Aucun;
            mnIdMessNotif = -1;
            mtabIdBtn = null;
            mtabIdAppli = null;
            mtabAppCloseWnd = null;

            msIdImpr = "";
            msNomImpr = "";

            mnNivCritic = 0;

            mnIdDrvType = 0;
        }

        /// <summary>
        /// Extrait les informations du tableau de caractères dans le cas Changement de statut
        /// </summary>
        /// <param name="stInfoNotif">Structure de la notification de changement de statut</param>
        private void ChargeChgmtStatut(NotifStatusChange stInfoNotif)
        {
            mnNivCritic = stInfoNotif.criticityLevel;
            mnIdMessNotif = stInfoNotif.messageID;
            msIdImpr = stInfoNotif.printerID;
            msNomImpr = stInfoNotif.printerName;
        }

        /// <summary>
        /// Puts the event id into mnIdMessNotif, so IdMessNotif holds a message id for status
        /// changes and an event id here. Criticality is not part of this layout and stays 0.
        /// </summary>
        private void ChargeEvmtInattendu(NotifUnexpectedEvent stInfoNotif)
        {
            mnIdMessNotif = stInfoNotif.eventID;
            mtabIdBtn = new int[cstNB_BTN];
            for (int i = 0; i < mtabIdBtn.Count(); i++)
            {
                // With i = 0 the name is buttonID1. GetValue works on a boxed copy of the struct.
                // A field name that does not exist gives a null FieldInfo, and the next line
                // throws.
                FieldInfo myFieldInfoBtn = stInfoNotif.GetType().GetField(string.Format(cstMBRE_BTN, (i + 1)));
                mtabIdBtn[i] = (int)myFieldInfoBtn.GetValue(stInfoNotif);
            }
            mtabIdAppli = new int[cstNB_APPLI];
            for (int i = 0; i < mtabIdAppli.Count(); i++)
            {
                FieldInfo myFieldInfoAppliId = stInfoNotif.GetType().GetField(string.Format(cstMBRE_APPLI, (i + 1)));
                mtabIdAppli[i] = (int)myFieldInfoAppliId.GetValue(stInfoNotif);
            }
            mtabAppCloseWnd = new int[cstNB_BTN];
            for (int i = 0; i < mtabAppCloseWnd.Count(); i++)
            {
                FieldInfo myFieldInfoWndCloseId = stInfoNotif.GetType().GetField(string.Format(cstMBRE_APPLCLOSEWND, (i + 1)));
                mtabAppCloseWnd[i] = (int)myFieldInfoWndCloseId.GetValue(stInfoNotif);
            }
            msIdImpr = stInfoNotif.printerID;
            msNomImpr = stInfoNotif.printerName;
            mnIdDrvType = stInfoNotif.printerDrvTypeID;
        }

        /// <summary>
        /// Sérialisation de la notification (C_Notification).
        /// </summary>
        /// <returns>Tableau de bytes sérialisé.</returns>
        public byte[] Serialise()
        {
            // Written order: action and message id as Int32; then the three arrays, each as a
            // length (or -1 for null) followed by its items; then the two strings, each as a
            // presence flag and a length-prefixed UTF-8 string; then criticality and driver type.
            // For example, a ChgmtStatut with message 7, id "A", name "P1" and no arrays takes
            // 4+4+12+3+4+8 = 35 bytes.
            MemoryStream ms = null;

            try
            {
                ms = new MemoryStream();
                BinaryWriter writer = new BinaryWriter(ms);
                writer.Write((int)meIdAction);
                writer.Write(mnIdMessNotif);
                EcritTableau(writer, mtabIdBtn);
                EcritTableau(writer, mtabIdAppli);
                EcritTableau(writer, mtabAppCloseWnd);
                EcritChaine(writer, msIdImpr);
                EcritChaine(writer, msNomImpr);
                writer.Write(mnNivCritic);
                writer.Write(mnIdDrvType);
                writer.Flush();
                return ms.ToArray();
            }
            catch
            {
                // Any write failure gives null rather than an exception, so callers must check the
                // result.
                return null;
            }
            finally
            {
                if (ms != null)
                {
                    ms.Close();
                    ms.Dispose();
                }
            }
        }

        /// <summary>
        /// Deséerialisation de la notification.
        /// </summary>
        /// <param name="tabNotifBin">Tableau de bytes.</param>
        /// <returns>C_Notification.</returns>
        public static C_Notification DeserialiseNotif(byte[] tabNotifBin)
        {
            // Reads back in exactly the order Serialise writes, because any difference shifts
            // every later field. The action code is cast as read, so it keeps whatever integer was
            // written.
            MemoryStream memStream = null;

            try
            {
                memStream = new MemoryStream(tabNotifBin);
                BinaryReader reader = new BinaryReader(memStream);
                // The private constructor runs Initialise first, so the object starts from known
                // defaults before each field is overwritten from the stream.
                C_Notification objNotif = new C_Notification();
                objNotif.meIdAction = (TypeAction)reader.ReadInt32();
                objNotif.mnIdMessNotif = reader.ReadInt32();
                objNotif.mtabIdBtn = LitTableau(reader);
                objNotif.mtabIdAppli = LitTableau(reader);
                objNotif.mtabAppCloseWnd = LitTableau(reader);
                objNotif.msIdImpr = LitChaine(reader);
                objNotif.msNomImpr = LitChaine(reader);
                objNotif.mnNivCritic = reader.ReadInt32();
                objNotif.mnIdDrvType = reader.ReadInt32();
                return objNotif;
            }
            catch
            {
                // A truncated array makes the reader throw EndOfStreamException, which ends here
                // and gives null.
                return null;
            }
            finally
            {
                if (memStream != null)
                {
                    memStream.Close();
                    memStream.Dispose();
                }
            }
        }

        /// <summary>
        /// Ecrit un tableau d'entiers (éventuellement nul) dans le flux.
        /// </summary>
        private static void EcritTableau(BinaryWriter writer, int[] tabValeurs)
        {
            if (tabValeurs == null)
            {
                // -1 marks null so LitTableau can tell it from an empty array, which is written as
                // length 0 with no items.
                writer.Write(-1);
                return;
            }
            writer.Write(tabValeurs.Length);
            foreach (int nValeur in tabValeurs)
            {
                writer.Write(nValeur);
            }
        }

        /// <summary>
        /// Lit un tableau d'entiers (éventuellement nul) depuis le flux.
        /// </summary>
        private static int[] LitTableau(BinaryReader reader)
        {
            int nTaille = reader.ReadInt32();
            // Any negative size is read as null, matching the -1 that EcritTableau writes for a
            // null array.
            if (nTaille < 0)
            {
                return null;
            }
            int[] tabValeurs = new int[nTaille];
            for (int i = 0; i < nTaille; i++)
            {
                tabValeurs[i] = reader.ReadInt32();
            }
            return tabValeurs;
        }

        /// <summary>
        /// Ecrit une chaîne (éventuellement nulle) dans le flux.
        /// </summary>
        private static void EcritChaine(BinaryWriter writer, string sValeur)
        {
            // The presence flag is needed because BinaryWriter.Write(string) throws on null. An
            // empty string is written as true followed by a zero length, so it reads back as ""
            // and not as null.
            writer.Write(sValeur != null);
            if (sValeur != null)
            {
                writer.Write(sValeur);
            }
        }

        /// <summary>
        /// Lit une chaîne (éventuellement nulle) depuis le flux.
        /// </summary>
        private static string LitChaine(BinaryReader reader)
        {
            if (!reader.ReadBoolean())
            {
                return null;
            }
            return reader.ReadString();
        }
        #endregion
    }
}
