/*
 * Checks that C_Notification rebuilds its typed fields from a raw byte buffer laid out like the
 * pipe's notification structures, and that its own binary form survives a round trip. Each
 * constructor test fills a buffer as large as NotifUnexpectedEvent. It does so either by copying
 * ints and UTF-16 strings to fixed offsets or by marshalling a filled structure into it. The test
 * then hands the buffer to the constructor and reads the properties back. The serialization test
 * writes the expected byte stream by hand with BinaryWriter, deserializes it, and compares
 * Serialise output with those same bytes.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using PrinterManager.Metier;
using Xunit;

namespace PrinterManager.Tests
{
    /// <summary>
    /// Notifications du tube dans leurs deux dispositions mémoire, et leur sérialisation.
    /// </summary>
    public class C_NotificationTests
    {
        // Taille de la plus grande disposition, que C_TubeNotif donne au tableau lu.
        private static readonly int mnTaille = Marshal.SizeOf(typeof(C_Notification.NotifUnexpectedEvent));

        [Fact]
        public void ChangementDeStatut_NiveauMessageEtImprimante()
        {
            // actionID, criticityLevel, messageID, printerID (256 caractères UTF-16), printerName (51).
            byte[] tabContenu = new byte[mnTaille];
            // Offsets follow the field order in the comment above: action at 0, criticity at 4,
            // message at 8, then printerID from 12; action value 1 is expected to map to
            // ChgmtStatut.
            BitConverter.GetBytes(1).CopyTo(tabContenu, 0);
            BitConverter.GetBytes(2).CopyTo(tabContenu, 4);
            BitConverter.GetBytes(42).CopyTo(tabContenu, 8);
            Encoding.Unicode.GetBytes("ID").CopyTo(tabContenu, 12);
            // Each UTF-16 character takes two bytes, so printerName starts 2 × cstTAILLE_ID_IMPR
            // bytes after printerID's offset of 12.
            Encoding.Unicode.GetBytes("P1").CopyTo(tabContenu, 12 + 2 * C_Imprimante.cstTAILLE_ID_IMPR);

            C_Notification objNotif = new C_Notification(tabContenu);

            Assert.Equal(C_Notification.TypeAction.ChgmtStatut, objNotif.IdAction);
            Assert.Equal(2, objNotif.Niveau);
            Assert.Equal(42, objNotif.IdMessNotif);
            Assert.Equal("P1", objNotif.NomImpr);
            Assert.Equal("ID", objNotif.IdImpr);
            // A status change carries no buttons, so the button list is expected to stay null
            // rather than empty.
            Assert.Null(objNotif.ListeBouton);
        }

        [Fact]
        public void EvenementInattendu_BoutonsApplicationsEtFermetures()
        {
            // The structure is filled with distinct values per field so a misplaced offset would
            // show up as a wrong value in one of the assertions below.
            C_Notification.NotifUnexpectedEvent stEvmt = new C_Notification.NotifUnexpectedEvent
            {
                actionID = 2, printerName = "P2", eventID = 7, buttonID1 = 22, buttonID2 = 19, buttonID3 = 16,
                applicationID1 = 5, applicationID2 = 2, applicationID3 = 3, applicationID4 = -1,
                appCloseWnd1 = 0, appCloseWnd2 = 1, appCloseWnd3 = 1, printerDrvTypeID = 1000, printerID = "ID2"
            };
            byte[] tabContenu = new byte[mnTaille];
            // Pinning keeps the array from moving while StructureToPtr writes through its raw
            // address; the handle is freed as soon as the copy is done.
            GCHandle objEpingle = GCHandle.Alloc(tabContenu, GCHandleType.Pinned);
            // The last argument is false because the fresh buffer holds no earlier structure whose
            // contents would need releasing.
            Marshal.StructureToPtr(stEvmt, objEpingle.AddrOfPinnedObject(), false);
            objEpingle.Free();

            C_Notification objNotif = new C_Notification(tabContenu);

            Assert.Equal(C_Notification.TypeAction.EvmtInattendu, objNotif.IdAction);
            Assert.Equal(7, objNotif.IdMessNotif);
            Assert.Equal(new[] { 22, 19, 16 }, objNotif.ListeBouton);
            // A -1 application id is kept as given in the list, not filtered out.
            Assert.Equal(new[] { 5, 2, 3, -1 }, objNotif.ListeAppli);
            Assert.Equal(new[] { 0, 1, 1 }, objNotif.ListeAppCloseWnd);
            Assert.Equal("P2", objNotif.NomImpr);
            Assert.Equal("ID2", objNotif.IdImpr);
            Assert.Equal(1000, objNotif.IdDrvType);
        }

        [Fact]
        public void ActionInconnue_DonneAucunSansAutreChamp()
        {
            byte[] tabContenu = new byte[mnTaille];
            // Action 9 matches no known action, so the constructor is expected to ignore the
            // criticity value written at offset 4.
            BitConverter.GetBytes(9).CopyTo(tabContenu, 0);
            BitConverter.GetBytes(3).CopyTo(tabContenu, 4);

            C_Notification objNotif = new C_Notification(tabContenu);

            Assert.Equal(C_Notification.TypeAction.Aucun, objNotif.IdAction);
            // With an unknown action, the message id keeps -1 and the printer name an empty string
            // instead of being read from the buffer.
            Assert.Equal(-1, objNotif.IdMessNotif);
            Assert.Equal("", objNotif.NomImpr);
        }

        [Fact]
        public void Serialisation_AllerRetourGardeLesNulsEtTronqueDonneNull()
        {
            // Action, message, trois tableaux nuls (-1), deux chaînes nulles (false), niveau, type de pilote.
            MemoryStream objFlux = new MemoryStream();
            BinaryWriter objEcrivain = new BinaryWriter(objFlux);
            // Order written: action 4, message 42, then one length marker per array, where -1
            // stands for a null array.
            foreach (int nValeur in new[] { 4, 42, -1, -1, -1 }) objEcrivain.Write(nValeur);
            // Each string is preceded by a presence flag; false means the string is null and no
            // text follows.
            objEcrivain.Write(false);
            objEcrivain.Write(false);
            objEcrivain.Write(3);
            objEcrivain.Write(1000);
            byte[] tabSerialise = objFlux.ToArray();

            C_Notification objNotif = C_Notification.DeserialiseNotif(tabSerialise);

            Assert.Equal(C_Notification.TypeAction.FinAppli, objNotif.IdAction);
            Assert.Null(objNotif.ListeBouton);
            Assert.Null(objNotif.ListeAppCloseWnd);
            Assert.Null(objNotif.IdImpr);
            Assert.Null(objNotif.NomImpr);
            Assert.Equal(3, objNotif.Niveau);
            // Byte-for-byte equality shows Serialise writes the fields in the same order with the
            // same null markers.
            Assert.Equal(tabSerialise, objNotif.Serialise());
            // Dropping the last byte cuts the final int short; deserialization is expected to
            // return null instead of throwing.
            Assert.Null(C_Notification.DeserialiseNotif(tabSerialise.Take(tabSerialise.Length - 1).ToArray()));
        }
    }
}
