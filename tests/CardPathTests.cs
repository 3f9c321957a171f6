using System;
using System.Linq;
using System.Text;
using System.Threading;
using libPCSC;
using libPCSC.pcscWrapper;
using libSmartCard;
using Security.Tests.Support;
using Xunit;

namespace Security.Tests
{
    /// <summary>libSmartCard -> libPCSC -> pcscd -> vpcd -> the card stand-in (stubs/VirtualCard/card.profile).</summary>
    public class CardPathTests
    {
        const string CardReader = "Virtual PCD 00 00", EmptyReader = "Virtual PCD 00 01", Pkcs15 = "D27600006601";

        /// <summary>
        /// Connects by reader name rather than to whichever card the factory picks, and fails the
        /// test at once when no card is there.
        /// </summary>
        static SmartCard Card()
        {
            var card = new CardFactory().GetSharedSmartCard(CardReader);
            Assert.NotNull(card);
            return card;
        }

        [Fact]
        public void ListReadersShowsTheCardAndTheEmptyReader()
        {
            var list = new CardFactory().ListReaders();
            Assert.False(list.Single(r => r.ReaderName == CardReader).IsEmpty);
            Assert.True(list.Single(r => r.ReaderName == EmptyReader).IsEmpty);
        }

        [Fact]
        public void ConnectReadsCardNumberAndAtr()
        {
            var card = new CardFactory().GetSharedCard();
            Assert.NotNull(card);
            Assert.Equal("1234567890ABCDEF", card.getCardNumber());
            Assert.StartsWith("3B", card.getATRAsString());
            // The ATR must contain the hex of the ASCII text VCARD 3.0, the same text getCardType
            // returns.
            Assert.Contains(HelperClass.HexValuesToHexString(Encoding.ASCII.GetBytes("VCARD 3.0")), card.getATRAsString());
            Assert.Equal("VCARD 3.0", card.getCardType());
            Assert.Equal(3, card.getMajorVersion());
        }

        [Fact]
        public void TransmitReturnsTheCardsAnswer()
        {
            var card = Card();
            // Raw ISO 7816 APDUs: SELECT by AID (Lc 06 plus the six-byte AID), SELECT EF 4001,
            // then READ BINARY of 5 bytes, which returns Hello followed by status 9000.
            Assert.Equal("9000", Hex(card.Transmit(HelperClass.HexStringToByte("00A4040C06" + Pkcs15))));
            Assert.Equal("9000", Hex(card.Transmit(HelperClass.HexStringToByte("00A4020C024001"))));
            Assert.Equal(HelperClass.HexValuesToHexString(Encoding.ASCII.GetBytes("Hello")) + "9000", Hex(card.Transmit(HelperClass.HexStringToByte("00B0000005"))));
        }

        [Fact]
        public void SelectApplicationAndReadTransparentEfAndRecords()
        {
            var card = Card();
            Assert.True(card.SelectApplicationbyAppID(Pkcs15).Success);
            Assert.True(card.SelectFilebyID("4001").Success);
            var r = card.readBinaryFile();
            Assert.True(r.Success);
            Assert.Equal(32, r.Response.Length);
            Assert.StartsWith("Hello from the VCARD test card", Encoding.ASCII.GetString(r.Response));
            Assert.True(card.SelectFilebyID("C000").Success);
            r = card.readBinaryFile();
            Assert.Equal(1200, r.Response.Length);
            // EF C000 is 1200 bytes, but only its first 867 form the DER certificate; the bytes
            // after it are not parsed.
            Assert.Equal(867, new System.Security.Cryptography.X509Certificates.X509Certificate2(r.Response.Take(867).ToArray()).RawData.Length);
            Assert.True(card.SelectFilebyID("C100").Success);
            Assert.Equal("Record two", Encoding.ASCII.GetString(card.readRecord(2).Response));
            // Record 1 of the record EF C100 holds the same 867 certificate bytes as EF C000.
            Assert.Equal(r.Response.Take(867), card.readRecord(1).Response);
        }

        [Fact]
        public void UnknownOrEmptyReaderGivesNull()
        {
            Assert.Null(new CardFactory().GetSharedSmartCard("No such reader"));
            Assert.Null(new CardFactory().GetSharedSmartCard(EmptyReader));
        }

        [Fact]
        public void MissingFileGives6A82()
        {
            var card = Card();
            Assert.True(card.SelectApplicationbyAppID(Pkcs15).Success);
            var r = card.SelectFilebyID("4F4F");
            Assert.False(r.Success);
            // SW is a short, so the expected status word is cast before comparing.
            Assert.Equal(unchecked((short)0x6A82), r.SW);
        }

        [Fact]
        public void PinPadFeatureListGivesTheControlCodes()
        {
            // a reader's feature list: tag, length 4, the control code big-endian
            byte[] list = Convert.FromHexString("10044233000611044233000C");
            var features = new TerminalFeatures(list, (UIntPtr)list.Length);
            // Traced: 10 04 42330006 gives the verify code, and 11 04 4233000C gives the modify
            // code, each read big-endian.
            Assert.Equal((0x42330006u, 0x4233000Cu), ((uint)features.pVerifyPinDirect, (uint)features.pModifyPinDirect));
            // the verify block sent with the code has no padding: the 16-bit field follows the five bytes before it
            Assert.Equal(5, (int)System.Runtime.InteropServices.Marshal.OffsetOf<CCID_PIN_VERIFY_STRUCTURE>("wPINMaxExtraDigit"));
        }

        [Fact]
        public void RemovingTheCardRaisesReaderChanged()
        {
            var factory = new CardFactory();
            // Makes sure the card is present before monitoring starts, so a later EMPTY state is a
            // real change.
            Card();
            using var removed = new ManualResetEventSlim();
            factory.ReaderChanged += (s, e) =>
            {
                // Only a change of the card reader to a state with the EMPTY bit set counts; other
                // readers and states are ignored.
                if (e.Changed.ReaderName == CardReader && (e.Changed.NewState & CardState.EMPTY) != 0) removed.Set();
            };
            factory.InitMonitor();
            try
            {
                CardStandIn.Stop();
                Assert.True(removed.Wait(TimeSpan.FromSeconds(10)));
                Assert.Null(factory.GetSharedSmartCard(CardReader));
            }
            finally
            {
                // Restarting in finally keeps the card up for the other tests even when an
                // assertion above fails.
                CardStandIn.Restart();
            }
            Assert.Equal("1234567890ABCDEF", Card().getCardNumber());
        }

        static string Hex(byte[] b) => HelperClass.HexValuesToHexString(b);
    }
}
