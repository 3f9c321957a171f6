using System;
using System.Linq;
using System.Threading;
using CardManager.Classes;
using CardManager.ViewModels;
using CardManager.Views;
using CardManager.Views.Popups;
using libSmartCard;
using MauiHost;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Security.Tests.Support;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The PIN handling page as the shell creates it (stubs/MauiHost), with its popups, on a fresh card stand-in
    /// (card.profile: PIN 01 "PIN" = 123456, PUK 02 = 12345678, 82 "Transport PIN" in its transport state, lengths 6..8).
    /// </summary>
    public class PinHandlingTests
    {
        PinHandling page;
        PinHandlingViewModel model;

        /// <summary>A fresh card (the profile's state), Global on it, the page shown and loaded from it, a PIN picked.</summary>
        void Open(string pin)
        {
            CardManagerHost.Start();
            var global = Global.Instance;
            var old = global.MyCard;
            // The handler sets this once Global holds a card other than the one it held before, so
            // an event left over from the previous card cannot count as the new one.
            using var inserted = new ManualResetEventSlim();
            // handlers run in order: Global's own (new card, page refreshed) comes before this one
            EventHandler<ReaderChangedArgs> seen = (s, e) => { if (global.MyCard != null && global.MyCard != old) inserted.Set(); };
            // Subscribed before the restart, so the insertion event cannot fire before anyone is
            // listening; the finally block unsubscribes it either way.
            global.MyFactory.ReaderChanged += seen;
            try
            {
                CardStandIn.Restart();
                Assert.True(inserted.Wait(TimeSpan.FromSeconds(20)), "the new card was not seen");
            }
            finally { global.MyFactory.ReaderChanged -= seen; }
            page = (PinHandling)CardManagerHost.Show("PinHandlingItem");
            model = (PinHandlingViewModel)page.BindingContext;
            // Set only after the new card is in Global, so the page loads the fresh card's PIN
            // states rather than the previous card's.
            Ui(() => page.GlobalIni = global);
            // Single throws unless exactly one entry's text equals the name, so the names the page
            // lists must be unique.
            Ui(() => page.FindByName<Picker>("PickerPin").SelectedItem = model.PinAndCrKeyInfos.Single(o => o.ToString() == pin));
            Assert.Equal(pin, model.SelectedPinDescription);
        }

        static void Ui(Action a) => HostDispatcher.Instance.Dispatch(a);

        static bool WaitFor(Func<bool> condition, int seconds = 10)
        {
            // Polls every 50 ms; the default 10 seconds gives 200 polls. The check after the loop
            // still counts a condition that became true during the last sleep.
            for (int i = 0; i < seconds * 20 && !condition(); i++) Thread.Sleep(50);
            return condition();
        }

        void Click(string button) => Ui(() => page.FindByName<Button>(button).SendClicked());

        /// <summary>The popup of type T that the page shows (it sits over the page's content).</summary>
        T Popup<T>() where T : BasePopup
        {
            T p = null;
            // The assignment inside the lambda keeps the popup found on the poll that succeeded.
            Assert.True(WaitFor(() => (p = page.GetVisualTreeDescendants().OfType<T>().FirstOrDefault()) != null), typeof(T).Name + " not shown");
            return p;
        }

        static void Type(BasePopup popup, string entry, string text) => Ui(() => popup.FindByName<Entry>(entry).Text = text);

        static void Press(BasePopup popup, string text) =>
            Ui(() => popup.GetVisualTreeDescendants().OfType<Button>().First(b => b.Text == text).SendClicked());

        /// <summary>
        /// Compares by reference, so this waits for this particular popup to leave the tree, not
        /// for every popup of its type.
        /// </summary>
        bool Closed(BasePopup popup) => WaitFor(() => !page.GetVisualTreeDescendants().Contains(popup));

        string Label(string name) => page.FindByName<Label>(name).Text;

        /// <summary>Verify through LoginPopup; waits until the result label is set.</summary>
        void Verify(string pin)
        {
            // A wrong PIN leaves "" here rather than null, so null is cleared first to make the
            // wait below see this verify's result and not an earlier one.
            Ui(() => model.PinVerifyResult = null);
            Click("ButtonPinEnter");
            var login = Popup<LoginPopup>();
            Type(login, "PinEntry", pin);
            Press(login, "OK");
            Assert.True(Closed(login));
            Assert.True(WaitFor(() => model.PinVerifyResult != null), "no verify result");
        }

        void CloseTextPopups()
        {
            // ToList takes a snapshot because pressing OK removes the popup from the tree being
            // enumerated.
            foreach (var t in page.GetVisualTreeDescendants().OfType<TextPopup>().ToList()) Press(t, "OK");
        }

        [Fact]
        public void Verify_RightPinGivesOk_WrongPinCountsDown()
        {
            Open("PIN");
            Assert.Equal("3 tries left", Label("LabelPinProtectionText"));

            Verify("111111");
            // A wrong PIN clears the result label and costs one try.
            Assert.Equal("", Label("LabelPinVerifyResult"));
            Assert.Equal("2 tries left", Label("LabelPinProtectionText"));

            Verify("123456");
            Assert.Equal("OK", Label("LabelPinVerifyResult"));
            Assert.Equal("verified", Label("LabelPinProtectionText"));
        }

        [Fact]
        public void Change_ThenVerifyWithTheNewPin()
        {
            Open("PIN");
            Click("ButtonPinChange");
            var change = Popup<ChangePinPopup>();
            Type(change, "OldPinEntry", "123456");
            Type(change, "NewPinEntry", "24681357");
            Type(change, "NewPin2Entry", "24681357");
            Press(change, "OK");
            Assert.True(WaitFor(() => model.PinChangeResult == "OK"), "change failed: " + model.PinChangeResult);

            Verify("123456");
            Assert.Equal("", model.PinVerifyResult);
            Verify("24681357");
            Assert.Equal("OK", model.PinVerifyResult);
        }

        [Fact]
        public void BlockByWrongTries_UnlockWithThePuk()
        {
            Open("PIN");
            // Three wrong tries, starting from three left, use up the counter.
            for (int i = 0; i < 3; i++) Verify("000000");
            Assert.Equal("blocked", Label("LabelPinProtectionText"));
            Assert.True(page.FindByName<Label>("LabelPinLock").IsVisible);
            Assert.False(page.FindByName<Button>("ButtonPinEnter").IsEnabled);
            // The status word the card reports for the blocked PIN, read directly from the card.
            Assert.Equal(0x6983, Global.Instance.MyCard.getPinStatus(0x01).statusword);

            // With the PIN blocked, this button opens the PUK popup.
            Click("ButtonPinBlock");
            var reset = Popup<ResetPinPopup>();
            Type(reset, "ResetPinEntry", "12345678");
            Type(reset, "NewPinEntry", "654987");
            Type(reset, "NewPin2Entry", "654987");
            Press(reset, "OK");
            Assert.True(WaitFor(() => model.PinResetCountResult == "OK"), "unlock failed");
            Assert.Equal("3 tries left", Label("LabelPinProtectionText"));
            Assert.False(page.FindByName<Label>("LabelPinLock").IsVisible);

            Verify("654987");
            Assert.Equal("OK", model.PinVerifyResult);
        }

        [Fact]
        public void Unlock_WithAWrongPukFailsAndLeavesThePinBlocked()
        {
            Open("PIN");
            for (int i = 0; i < 3; i++) Verify("000000");
            Click("ButtonPinBlock");
            var reset = Popup<ResetPinPopup>();
            Type(reset, "ResetPinEntry", "87654321");
            Type(reset, "NewPinEntry", "654987");
            Type(reset, "NewPin2Entry", "654987");
            Press(reset, "OK");
            // A refused PUK sets the result to "" rather than "OK", and the PIN stays blocked.
            Assert.True(WaitFor(() => model.PinResetCountResult == ""), "no unlock result");
            Assert.Equal("blocked", Label("LabelPinProtectionText"));
        }

        [Fact]
        public void Unlock_APinUnblockedByTheChallengeResponseKey()
        {
            Open("Admin PIN"); // 83 = 111111, unblocked by the key 90
            for (int i = 0; i < 3; i++) Verify("000000");
            Assert.Equal("blocked", Label("LabelPinProtectionText"));

            // For a PIN unblocked by a key, the block button asks for the key first and only then
            // opens the popup for the new PIN, which has no PUK field.
            Click("ButtonPinBlock");
            var auth = Popup<AuthenticateCRPopup>();
            Type(auth, "CREntry", "00112233445566778899AABBCCDDEEFF");
            Press(auth, "OK");
            Assert.True(Closed(auth));
            var reset = Popup<ResetPinCRPopup>();
            Type(reset, "NewPinEntry", "777888");
            Type(reset, "NewPin2Entry", "777888");
            Press(reset, "OK");
            Assert.True(WaitFor(() => model.PinResetCountResult == "OK"), "unlock failed");
            Assert.Equal("3 tries left", Label("LabelPinProtectionText"));

            Verify("777888");
            Assert.Equal("OK", model.PinVerifyResult);
        }

        [Fact]
        public void Init_TransportPinGetsItsFirstPin()
        {
            Open("Transport PIN");
            Assert.Equal("transport state: initialise it", Label("LabelPinProtectionText"));
            Assert.True(page.FindByName<Button>("ButtonPinInit").IsVisible);
            // In the transport state, verifying stays disabled until a first PIN is set.
            Assert.False(page.FindByName<Button>("ButtonPinEnter").IsEnabled);

            Click("ButtonPinInit");
            var init = Popup<InitPinPopup>();
            Type(init, "NewPinEntry", "112233");
            Type(init, "NewPin2Entry", "112233");
            Press(init, "OK");
            Assert.True(WaitFor(() => model.PinResetCountResult == "OK"), "init failed");
            Assert.Equal("3 tries left", Label("LabelPinProtectionText"));
            Assert.False(page.FindByName<Button>("ButtonPinInit").IsVisible);

            Verify("112233");
            Assert.Equal("OK", model.PinVerifyResult);
        }

        [Fact]
        public void PinShorterThanTheMinimum_IsRefusedByThePopup()
        {
            Open("PIN");
            Click("ButtonPinEnter");
            var login = Popup<LoginPopup>();
            // Three digits are below the profile's minimum length of 6.
            Type(login, "PinEntry", "123");
            Press(login, "OK");
            Assert.True(login.FindByName<Label>("PinEntryError").IsVisible);
            Assert.Contains("at least 6", login.FindByName<Label>("PinEntryError").Text);
            Assert.Contains(login, page.GetVisualTreeDescendants());
            Press(login, "Cancel");
            Assert.True(Closed(login));
            // Still three tries left, so the popup refused the PIN without sending it.
            Assert.Equal(0x63C3, Global.Instance.MyCard.getPinStatus(0x01).statusword); // the card saw no try
            // Cancelled, so no verify result was ever set.
            Assert.Null(model.PinVerifyResult);
        }

        [Fact]
        public void Cancel_LeavesTheCardUnchanged()
        {
            Open("PIN");
            Click("ButtonPinChange");
            var change = Popup<ChangePinPopup>();
            Type(change, "OldPinEntry", "123456");
            Type(change, "NewPinEntry", "99999999");
            Type(change, "NewPin2Entry", "99999999");
            Press(change, "Cancel");
            Assert.True(Closed(change));
            // Cancel leaves the result unset; the verify below proves the old PIN still works.
            Assert.Null(model.PinChangeResult);

            Verify("123456");
            Assert.Equal("OK", model.PinVerifyResult);
        }

        [Fact]
        public void CrKey_AuthenticateAndChangeIt()
        {
            Open("CR");
            // changing the key before it is authenticated: the card refuses, the refusal is shown
            Click("ButtonCrKeyChange");
            var refused = Popup<ChangeCrKeyPopup>();
            Type(refused, "CREntry", "0F0E0D0C0B0A09080706050403020100");
            Type(refused, "CR2Entry", "0F0E0D0C0B0A09080706050403020100");
            Press(refused, "OK");
            // A refused change sets "" and opens a TextPopup showing the card's status word.
            Assert.True(WaitFor(() => model.CrKeyChangeResult == ""), "no change result");
            Assert.Contains("6982", Popup<TextPopup>().FindByName<Editor>("TextEditor").Text);
            // Closed so the refusal popup does not stay over the page during the steps that
            // follow.
            CloseTextPopups();

            Click("ButtonCrKeyEnter");
            var auth = Popup<AuthenticateCRPopup>();
            Type(auth, "CREntry", "00112233445566778899AABBCCDDEEFF");
            Press(auth, "OK");
            // Key authentication reports through the verify result, not through a result of its
            // own.
            Assert.True(WaitFor(() => model.PinVerifyResult == "OK"), "authentication failed");

            Click("ButtonCrKeyChange");
            var change = Popup<ChangeCrKeyPopup>();
            Type(change, "CREntry", "0F0E0D0C0B0A09080706050403020100");
            Type(change, "CR2Entry", "0F0E0D0C0B0A09080706050403020100");
            // Clears the "" left by the refused attempt, so the result checked belongs to this
            // change.
            Ui(() => model.CrKeyChangeResult = null);
            Press(change, "OK");
            Assert.True(WaitFor(() => model.CrKeyChangeResult == "OK"), "key change failed");

            // The old key is checked first: the card refuses it and counts a try, which shows up
            // as 0x63C2. The new key is then tried and succeeds.
            Assert.Equal(unchecked((short)0x63C2), Global.Instance.MyCard.AuthenticateCrKey(0x90, libPCSC.HelperClass.HexStringToByte("00112233445566778899AABBCCDDEEFF")).SW);
            Assert.True(Global.Instance.MyCard.AuthenticateCrKey(0x90, libPCSC.HelperClass.HexStringToByte("0F0E0D0C0B0A09080706050403020100")).Success);
        }

        [Fact]
        public void CrKey_ANonHexKeyIsRefusedAndNotSent()
        {
            Open("CR");
            Click("ButtonCrKeyEnter");
            var auth = Popup<AuthenticateCRPopup>();
            Type(auth, "CREntry", "00112233445566778899AABBCCDDEEFG");
            Press(auth, "OK");
            // The key is not hex, so the app shows 6A80 itself; the counter check below shows that
            // nothing reached the card.
            Assert.Contains("6A80", Popup<TextPopup>().FindByName<Editor>("TextEditor").Text);
            CloseTextPopups();
            Assert.Equal(0x63C3, Global.Instance.MyCard.getPinStatus(0x90).statusword); // the card saw no try
        }

        [Fact]
        public void PinPad_VerifyOnAReaderWithoutPadFailsAndTheAppGoesOn()
        {
            Open("PIN");
            // UsePinPad is process-wide, so the finally block turns it off again for the verify
            // below and for later tests.
            Global.AppGlobalSettings.UsePinPad = true;
            try
            {
                Click("ButtonPinEnter");
                var error = Popup<TextPopup>();
                // A reader without a pad fails the pad verify with 6F00, and this is shown as an
                // error popup.
                Assert.Contains("6F00", error.FindByName<Editor>("TextEditor").Text);
                Press(error, "OK");
                Assert.True(Closed(error));
            }
            finally { Global.AppGlobalSettings.UsePinPad = false; }
            // The page still works after the failure.
            Verify("123456");
            Assert.Equal("OK", model.PinVerifyResult);
        }
    }
}
