using System;
using System.Collections.Generic;
using System.Threading;
using libPCSC;
using libPCSC.pcscWrapper;
using libSmartCard.UI;

namespace libSmartCard
{
    /// <summary>
    /// Finds readers and cards. All factories share one PC/SC context (opened on first use) and one card per
    /// reader, so a transaction held by one caller is seen by all.
    /// </summary>
    public class CardFactory
    {
        private static readonly IpcscWrapper pcsc = new pcscWrapperLocal();
        private static readonly Dictionary<string, SmartCard> cards = new Dictionary<string, SmartCard>();
        private static UIntPtr context;
        private Thread monitor;

        /// <summary>Login state kept for the caller (CardManager clears it on a reader change).</summary>
        public object myListLogin;

        /// <summary>Raised (on the monitor thread) when a card is inserted or removed or a reader comes or goes.</summary>
        public event EventHandler<ReaderChangedArgs> ReaderChanged;

        private static UIntPtr Context
        {
            get
            {
                lock (cards)
                {
                    if (context == UIntPtr.Zero || pcsc.IsValidContext(context, UIntPtr.Zero) == UIntPtr.Zero)
                    {
                        cards.Clear();
                        context = pcsc.EstablishContext();
                    }
                    return context;
                }
            }
        }

        /// <summary>All readers with their empty state, without connecting.</summary>
        public ReaderList ListReaders()
        {
            UIntPtr h = Context;
            ReaderList list = new ReaderList();
            foreach (string name in pcsc.ListReaders(h)) list.Add(new ReaderListItem(name, pcsc.ReaderEmpty(h, name)));
            return list;
        }

        public List<string> ListSmartCardReaders { get { return new List<string>(pcsc.ListReaders(Context)); } }

        /// <summary>The card in the first reader that holds one; null when there is none (or no PC/SC service).</summary>
        public SmartCard GetSharedCard()
        {
            try
            {
                foreach (string name in pcsc.ListReaders(Context))
                {
                    SmartCard c = GetSharedSmartCard(name);
                    if (c != null) return c;
                }
            }
            catch (InvalidOperationException) { }
            return null;
        }

        /// <summary>The card in the named reader (connected shared, kept per reader); null when the reader is missing or empty.</summary>
        public SmartCard GetSharedSmartCard(string readerName)
        {
            try
            {
                UIntPtr h = Context;
                lock (cards)
                {
                    SmartCard c;
                    if (cards.TryGetValue(readerName, out c) && c.IsValid) return c;
                    cards.Remove(readerName);
                    if (c != null) pcsc.Disconnect(c.hCard, (UIntPtr)SCARD_Disposition.SCARD_LEAVE_CARD);
                    if (!pcsc.ReaderExists(h, readerName) || !pcsc.ReaderValidCard(h, readerName)) return null;
                    return cards[readerName] = new SmartCard_ISO7816(pcsc, h, readerName);
                }
            }
            catch (InvalidOperationException) { return null; }
        }

        /// <summary>Starts a background thread that watches the readers and raises ReaderChanged.</summary>
        public void InitMonitor()
        {
            if (monitor != null) return;
            IpcscWrapper w = new pcscWrapperLocal();
            UIntPtr h = UIntPtr.Zero;
            try
            {
                h = w.EstablishContext();
                w.watchReaders(h); // the first call records the current states: changes from now on are reported
            }
            catch (InvalidOperationException) { h = UIntPtr.Zero; w = new pcscWrapperLocal(); } // no PC/SC service yet: the thread retries
            monitor = new Thread(() => Watch(w, h)) { IsBackground = true, Name = "ReaderMonitor" };
            monitor.Start();
        }

        private void Watch(IpcscWrapper w, UIntPtr h)
        {
            const CardState seen = CardState.PRESENT | CardState.EMPTY | CardState.UNKNOWN;
            while (true)
            {
                try
                {
                    if (h == UIntPtr.Zero) h = w.EstablishContext();
                    foreach (readerChange c in w.watchReaders(h))
                        if (c.OldState == CardState.UNAWARE || ((c.OldState ^ c.NewState) & seen) != 0)
                            try { ReaderChanged?.Invoke(this, new ReaderChangedArgs(c)); }
                            catch (Exception e) { System.Diagnostics.Trace.WriteLine(e); } // a failing handler ends neither the monitor nor its context
                }
                catch (InvalidOperationException)
                {
                    // pcscd gone or restarted: open a new context after a pause
                    if (h != UIntPtr.Zero) w.ReleaseContext(h);
                    h = UIntPtr.Zero;
                    w = new pcscWrapperLocal();
                    Thread.Sleep(1000);
                }
            }
        }
    }
}
