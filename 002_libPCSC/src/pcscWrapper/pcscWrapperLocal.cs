/*
 * Wraps the native PC/SC API behind IpcscWrapper. Each call picks one of three P/Invoke classes
 * (winscard, the macOS framework or pcsc-lite) from platform flags fixed when the type loads.
 * Context and card handles are plain UIntPtr values passed back and forth with callers. The
 * instance keeps only the last context, the protocol from the last Connect, and the reader states
 * watchReaders has recorded. Most calls go through Check, which throws on any nonzero result;
 * ReleaseContext, Disconnect and the transaction calls return the raw code instead.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace libPCSC.pcscWrapper
{
    /// <summary>
    /// One reader state transition reported by watchReaders (states masked to their flag bits).
    /// </summary>
    public class readerChange
    {
        public string ReaderName;
        public CardState OldState;
        public CardState NewState;
        /// <summary>
        /// Left null for a reader reported as removed, since no status call covers it.
        /// </summary>
        public byte[] Atr;
    }

    /// <summary>
    /// The local wrapper: P/Invoke to the platform's PC/SC library (winscard.dll, the PCSC framework or
    /// libpcsclite.so.1), chosen at run time. DWORD-sized values travel as UIntPtr: on 64-bit Linux they
    /// are 8 bytes, elsewhere 4 bytes passed in an 8-byte slot; result codes are read as 32 bits.
    /// </summary>
    public class pcscWrapperLocal : IpcscWrapper
    {
        /// <summary>
        /// Win and Mac are tested in this order on every call; any other platform goes to the
        /// pcsc-lite bindings in L.
        /// </summary>
        static readonly bool Win = RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
        static readonly bool Mac = RuntimeInformation.IsOSPlatform(OSPlatform.OSX);
        /// <summary>pcsc-lite on 64-bit Linux: 8-byte DWORD, READERSTATE64, 16-byte SCARD_IO_REQUEST.</summary>
        static readonly bool Long64 = !Win && !Mac && IntPtr.Size == 8;
        /// <summary>
        /// This reader name asks SCardGetStatusChange to watch for readers being added or removed,
        /// not for a card.
        /// </summary>
        const string PnP = "\\\\?PnP?\\Notification";
        const uint Infinite = 0xFFFFFFFF;

        /// <summary>
        /// Set by EstablishContext; every public method still takes its context as an argument.
        /// </summary>
        private UIntPtr myContextHandle;
        /// <summary>
        /// Written by Connect and returned by GetProtocol, so it reflects only the most recent
        /// connection.
        /// </summary>
        private UIntPtr myProtocol;
        /// <summary>Last seen event state (counter included) per reader, for watchReaders.</summary>
        private Dictionary<string, ulong> watched;

        public bool IsRemotingClass { get { return false; } }

        /// <summary>
        /// Uses user scope; the overload below throws through Check if the context cannot be made.
        /// </summary>
        public UIntPtr EstablishContext() { return EstablishContext((UIntPtr)(uint)SCARD_CardScope.SCARD_SCOPE_USER); }

        public UIntPtr EstablishContext(UIntPtr Scope)
        {
            UIntPtr h;
            Check("SCardEstablishContext", Win ? W.SCardEstablishContext(Scope, IntPtr.Zero, IntPtr.Zero, out h)
                : Mac ? M.SCardEstablishContext(Scope, IntPtr.Zero, IntPtr.Zero, out h) : L.SCardEstablishContext(Scope, IntPtr.Zero, IntPtr.Zero, out h));
            // The new handle is stored and returned, so a second call replaces the stored one.
            return myContextHandle = h;
        }

        public UIntPtr ReleaseContext(UIntPtr hContext)
        {
            // Returns the result code as a UIntPtr instead of throwing, so a caller can ignore a
            // failed release.
            return (UIntPtr)Rc(Win ? W.SCardReleaseContext(hContext) : Mac ? M.SCardReleaseContext(hContext) : L.SCardReleaseContext(hContext));
        }

        /// <summary>
        /// Returns zero when the context is invalid, or (when hCard is not zero) when the card handle is no
        /// longer usable (card removed or reset: SCardStatus fails); otherwise the context handle.
        /// </summary>
        public UIntPtr IsValidContext(UIntPtr hContext, UIntPtr hCard)
        {
            // Rc reduces the native result to 32 bits, and any nonzero code counts as an invalid
            // context.
            if (Rc(Win ? W.SCardIsValidContext(hContext) : Mac ? M.SCardIsValidContext(hContext) : L.SCardIsValidContext(hContext)) != 0)
                return UIntPtr.Zero;
            // Status returns nonzero once the card handle is unusable, which makes the card check
            // here a liveness test.
            if (hCard != UIntPtr.Zero && Status(hCard) != 0)
                return UIntPtr.Zero;
            return hContext;
        }

        /// <summary>The reader names; empty when there is none.</summary>
        public string[] ListReaders(UIntPtr hContext)
        {
            UIntPtr len = UIntPtr.Zero;
            // The first call passes a null buffer and gets back only the length needed.
            uint rc = ListReadersRaw(hContext, null, ref len);
            // No readers is a normal empty result here, not an error, on both the sizing call and
            // the reading call.
            if (rc == (uint)PCSC_RETURN.SCARD_E_NO_READERS_AVAILABLE) return new string[0];
            Check("SCardListReaders", rc);
            // On Windows the W entry point counts UTF-16 characters, so the byte buffer is twice
            // the reported length; elsewhere the length is already in bytes.
            byte[] buf = new byte[(int)(uint)len * (Win ? 2 : 1)];
            rc = ListReadersRaw(hContext, buf, ref len);
            if (rc == (uint)PCSC_RETURN.SCARD_E_NO_READERS_AVAILABLE) return new string[0];
            Check("SCardListReaders", rc);
            // The result is a multi-string: names separated by NUL with a trailing double NUL.
            // RemoveEmptyEntries drops the empty pieces the terminators leave behind.
            return (Win ? Encoding.Unicode : Encoding.UTF8).GetString(buf).Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Lists every reader each time and compares names exactly, case included.
        /// </summary>
        public bool ReaderExists(UIntPtr hContext, string ReaderName) { return Array.IndexOf(ListReaders(hContext), ReaderName) >= 0; }

        /// <summary>
        /// State throws through Check if the reader name is unknown, so this method does not simply
        /// return false.
        /// </summary>
        public bool ReaderEmpty(UIntPtr hContext, string sReader) { return (State(hContext, sReader).NewState & CardState.EMPTY) != 0; }

        public bool ReaderValidCard(UIntPtr hContext, string sReader)
        {
            CardState s = State(hContext, sReader).NewState;
            // A card counts as usable only when PRESENT is set and none of MUTE, UNAVAILABLE or
            // UNKNOWN is.
            return (s & CardState.PRESENT) != 0 && (s & (CardState.MUTE | CardState.UNAVAILABLE | CardState.UNKNOWN)) == 0;
        }

        /// <summary>Reader features from CM_IOCTL_GET_FEATURE_REQUEST; none when the reader has no feature list.</summary>
        public TerminalFeatures getTerminalFeatures(UIntPtr hCard)
        {
            byte[] outBuf = new byte[256];
            UIntPtr got;
            uint code = Win ? 0x313520u : 0x42000D48u; // SCARD_CTL_CODE(3400)
            // Any control failure yields an empty TerminalFeatures rather than an exception.
            if (Control(hCard, (UIntPtr)code, new byte[0], outBuf, out got) != 0) return new TerminalFeatures();
            // The buffer is trimmed to the bytes the reader actually returned before it is parsed.
            Array.Resize(ref outBuf, (int)(uint)got);
            return new TerminalFeatures(outBuf, got);
        }

        public byte[] SCardControl(UIntPtr hCard, UIntPtr CTLCODE, byte[] Command, UIntPtr CommandLength)
        {
            // Only CommandLength bytes of Command are sent; if CommandLength exceeds
            // Command.Length, Array.Copy throws before any native call.
            byte[] cmd = new byte[(int)(uint)CommandLength], outBuf = new byte[65548];
            Array.Copy(Command, cmd, cmd.Length);
            UIntPtr got;
            Check("SCardControl", Control(hCard, CTLCODE, cmd, outBuf, out got));
            Array.Resize(ref outBuf, (int)(uint)got);
            // The output buffer is trimmed to the bytes the driver wrote.
            return outBuf;
        }

        /// <summary>
        /// Waits (up to one second, so that a caller can loop and stop) for a change of any reader, a reader
        /// added or removed; returns one readerChange per reader whose state changed, empty on timeout.
        /// The first call only records the current states.
        /// </summary>
        public readerChange[] watchReaders(UIntPtr hContext)
        {
            // The first call has no recorded states yet, so it polls without waiting and reports
            // nothing.
            bool first = watched == null;
            if (first) watched = new Dictionary<string, ulong>();
            List<readerChange> changes = new List<readerChange>();
            List<string> names = new List<string>(ListReaders(hContext));
            // A copy of the keys is iterated because entries are removed from watched inside the
            // loop.
            foreach (string gone in new List<string>(watched.Keys))
                if (!names.Contains(gone))
                {
                    // A vanished reader is reported with its last flags (CHANGED cleared) as
                    // OldState and UNKNOWN as NewState, then forgotten.
                    changes.Add(new readerChange { ReaderName = gone, OldState = (CardState)(watched[gone] & 0xFFFF) & ~CardState.CHANGED, NewState = CardState.UNKNOWN });
                    watched.Remove(gone);
                }
            // Removals are returned at once, without waiting on the remaining readers.
            if (changes.Count > 0) return changes.ToArray();
            // One slot beyond the readers is kept for the PnP entry. A reader not yet recorded
            // starts at 0, so its first poll returns immediately.
            ulong[] cur = new ulong[names.Count + 1];
            for (int i = 0; i < names.Count; i++) { ulong v; cur[i] = watched.TryGetValue(names[i], out v) ? v : 0; }
            // The PnP entry's current state carries the number of readers above the low 16 flag
            // bits.
            cur[names.Count] = (ulong)names.Count << 16;
            names.Add(PnP);
            ulong[] ev = new ulong[names.Count];
            byte[][] atr = new byte[names.Count][];
            // The first call uses a zero timeout to read the present states; later calls wait up
            // to 1000 ms.
            uint rc = StatusChange(hContext, first ? 0 : 1000u, names.ToArray(), cur, ev, atr);
            // A timeout means nothing changed, so an empty array is returned instead of throwing.
            if (rc == (uint)PCSC_RETURN.SCARD_E_TIMEOUT) return new readerChange[0];
            Check("SCardGetStatusChange", rc);
            // The loop stops before the last entry, the PnP one, which is never stored in watched.
            for (int i = 0; i < names.Count - 1; i++)
            {
                // Readers without the CHANGED bit are skipped, unless their current state was 0
                // (newly seen) and so must still be recorded.
                if ((ev[i] & (uint)CardState.CHANGED) == 0 && cur[i] != 0) continue;
                // The full event state is stored, upper counter bits included, and becomes the
                // next call's current state.
                watched[names[i]] = ev[i];
                // OldState and NewState keep only the low 16 flag bits, with CHANGED removed; for
                // a new reader OldState is 0.
                if (!first)
                    changes.Add(new readerChange { ReaderName = names[i], OldState = (CardState)(cur[i] & 0xFFFF) & ~CardState.CHANGED, NewState = (CardState)(ev[i] & 0xFFFF) & ~CardState.CHANGED, Atr = atr[i] });
            }
            return changes.ToArray();
        }

        /// <summary>The reader's current state as a readerChange (OldState UNAWARE, NewState the state flags, Atr the card's ATR).</summary>
        public object getReaderState(UIntPtr hContext, string sReader) { return State(hContext, sReader); }

        public UIntPtr Connect(UIntPtr hContext, string sReader)
        {
            // Shared mode with SCARD_PROTOCOL_Tx leaves the choice of protocol to the card and
            // reader.
            UIntPtr proto = (UIntPtr)(uint)Protocols.SCARD_PROTOCOL_Tx;
            return Connect(hContext, sReader, (UIntPtr)(uint)SCARD_ShareMode.SCARD_SHARE_SHARED, ref proto);
        }

        public UIntPtr Connect(UIntPtr hContext, string sReader, UIntPtr dwShareMode, ref UIntPtr dwProtocol)
        {
            UIntPtr h, active = UIntPtr.Zero;
            Check("SCardConnect", Win ? W.SCardConnect(hContext, sReader, dwShareMode, dwProtocol, out h, ref active)
                : Mac ? M.SCardConnect(hContext, sReader, dwShareMode, dwProtocol, out h, ref active) : L.SCardConnect(hContext, sReader, dwShareMode, dwProtocol, out h, ref active));
            // The active protocol is both stored for GetProtocol and handed back through the ref
            // argument.
            myProtocol = dwProtocol = (UIntPtr)(uint)active; // 4-byte DWORD platforms leave the upper half as set
            return h;
        }

        /// <summary>
        /// Returns the raw result code and does not throw.
        /// </summary>
        public UIntPtr Disconnect(UIntPtr hCard, UIntPtr dwDisposition)
        {
            return (UIntPtr)Rc(Win ? W.SCardDisconnect(hCard, dwDisposition) : Mac ? M.SCardDisconnect(hCard, dwDisposition) : L.SCardDisconnect(hCard, dwDisposition));
        }

        /// <summary>
        /// The result code is returned, not checked, so a caller must test it to know whether it
        /// holds the card.
        /// </summary>
        public UIntPtr BeginTransAction(UIntPtr hCard)
        {
            return (UIntPtr)Rc(Win ? W.SCardBeginTransaction(hCard) : Mac ? M.SCardBeginTransaction(hCard) : L.SCardBeginTransaction(hCard));
        }

        /// <summary>
        /// Like BeginTransAction, returns the raw code; dwDisposition says what happens to the card
        /// when the transaction ends.
        /// </summary>
        public UIntPtr EndTransAction(UIntPtr hCard, UIntPtr dwDisposition)
        {
            return (UIntPtr)Rc(Win ? W.SCardEndTransaction(hCard, dwDisposition) : Mac ? M.SCardEndTransaction(hCard, dwDisposition) : L.SCardEndTransaction(hCard, dwDisposition));
        }

        /// <summary>Sends a C-APDU; returns the R-APDU (data and SW1 SW2). Throws on a PC/SC failure.</summary>
        public byte[] Transmit(UIntPtr hCard, byte[] Command, UIntPtr dwProtocol)
        {
            // n is the size of one field of the SCARD_IO_REQUEST: 8 bytes for pcsc-lite on 64-bit
            // Linux, else 4.
            int n = Long64 ? 8 : 4;
            byte[] pci = new byte[2 * n], recv = new byte[65538];
            // Only the low byte of the protocol field is written; the other bytes of the zeroed
            // array stay 0.
            pci[0] = (byte)(uint)dwProtocol;
            // The second field holds the structure length, e.g. 8 on Windows (n 4) and 16 on
            // 64-bit Linux (n 8).
            pci[n] = (byte)(2 * n);
            UIntPtr len = (UIntPtr)(uint)recv.Length;
            UIntPtr sl = (UIntPtr)(uint)Command.Length;
            // Check with a nonzero code always throws, so an empty command raises
            // InvalidOperationException and never reaches the native call.
            if (Command.Length == 0) Check("SCardTransmit", (uint)PCSC_RETURN.SCARD_E_INVALID_PARAMETER); // no command: pcsc-lite would hand it on and vpcd wait for an answer for ever
            Check("SCardTransmit", Rc(Win ? W.SCardTransmit(hCard, pci, Command, sl, IntPtr.Zero, recv, ref len)
                : Mac ? M.SCardTransmit(hCard, pci, Command, sl, IntPtr.Zero, recv, ref len) : L.SCardTransmit(hCard, pci, Command, sl, IntPtr.Zero, recv, ref len)));
            // len comes back as the number of bytes received, which includes SW1 SW2.
            Array.Resize(ref recv, (int)(uint)len);
            return recv;
        }

        /// <summary>Waits one poll period; a card found removed is disconnected (reset).</summary>
        public void ReaderPoll(UIntPtr hCard)
        {
            // The fixed one-second sleep makes a caller's loop poll about once per second.
            Thread.Sleep(1000);
            // Only the removed-card code triggers the reset disconnect; other status failures are
            // ignored.
            if (Status(hCard) == (uint)PCSC_RETURN.SCARD_W_REMOVED_CARD)
                Disconnect(hCard, (UIntPtr)(uint)SCARD_Disposition.SCARD_RESET_CARD);
        }

        public UIntPtr GetProtocol() { return myProtocol; }

        /// <summary>pcsc-lite and WinSCard pass extended-length APDUs (up to 64 KB) through; the card answers for itself.</summary>
        public bool SupportsExtendedLength() { return true; }

        #region helpers
        /// <summary>
        /// Takes the low 32 bits of the native result, whatever width the platform returns.
        /// </summary>
        private static uint Rc(nint r) { return (uint)(ulong)(long)r; }

        private static void Check(string fn, nint r) { Check(fn, Rc(r)); }

        private static void Check(string fn, uint rc)
        {
            if (rc == 0) return;
            // The code is mapped to the PCSC_RETURN member with that value. An unknown code gives
            // a name with no matching field, so f is null.
            var f = typeof(PCSC_RETURN).GetField(((PCSC_RETURN)rc).ToString());
            var d = f == null ? null : (DescriptionAttribute)Attribute.GetCustomAttribute(f, typeof(DescriptionAttribute));
            // The message reads "<function>: <description or 'PC/SC error'> (0x<code as 8 hex
            // digits>)".
            throw new InvalidOperationException(fn + ": " + (d != null ? d.Description : "PC/SC error") + " (0x" + rc.ToString("X8") + ")");
        }

        private uint ListReadersRaw(UIntPtr hContext, byte[] buf, ref UIntPtr len)
        {
            // The null groups argument asks for readers of every group.
            return Rc(Win ? W.SCardListReaders(hContext, null, buf, ref len) : Mac ? M.SCardListReaders(hContext, null, buf, ref len) : L.SCardListReaders(hContext, null, buf, ref len));
        }

        private static uint Status(UIntPtr hCard)
        {
            // Null name and ATR buffers with zero lengths ask only for the result code; the state
            // values are discarded.
            UIntPtr nl = UIntPtr.Zero, st = UIntPtr.Zero, pr = UIntPtr.Zero, al = UIntPtr.Zero;
            return Rc(Win ? W.SCardStatus(hCard, null, ref nl, ref st, ref pr, null, ref al) : Mac ? M.SCardStatus(hCard, null, ref nl, ref st, ref pr, null, ref al)
                : L.SCardStatus(hCard, null, ref nl, ref st, ref pr, null, ref al));
        }

        private static uint Control(UIntPtr hCard, UIntPtr code, byte[] cmd, byte[] outBuf, out UIntPtr got)
        {
            got = UIntPtr.Zero;
            // The lengths come from the arrays themselves, so the whole output buffer is offered
            // to the driver.
            UIntPtr il = (UIntPtr)(uint)cmd.Length, ol = (UIntPtr)(uint)outBuf.Length;
            return Rc(Win ? W.SCardControl(hCard, code, cmd, il, outBuf, ol, ref got) : Mac ? M.SCardControl(hCard, code, cmd, il, outBuf, ol, ref got)
                : L.SCardControl(hCard, code, cmd, il, outBuf, ol, ref got));
        }

        private readerChange State(UIntPtr hContext, string sReader)
        {
            ulong[] ev = new ulong[1];
            byte[][] atr = new byte[1][];
            // A zero timeout and a current state of 0 make the call return the present state at
            // once; any failure, such as an unknown reader, throws.
            Check("SCardGetStatusChange", StatusChange(hContext, 0, new[] { sReader }, new ulong[1], ev, atr));
            // OldState is always UNAWARE here; NewState keeps the low 16 flag bits without
            // CHANGED.
            return new readerChange { ReaderName = sReader, OldState = CardState.UNAWARE, NewState = (CardState)(ev[0] & 0xFFFF) & ~CardState.CHANGED, Atr = atr[0] };
        }

        /// <summary>
        /// Fills ev and atr in the order of names, leaving the choice of structure layout to the
        /// platform.
        /// </summary>
        private static uint StatusChange(UIntPtr hContext, uint timeout, string[] names, ulong[] cur, ulong[] ev, byte[][] atr)
        {
            uint rc;
            // On 64-bit Linux the reader state structure has 64-bit fields, so READERSTATE64 is
            // used; every other platform takes READERSTATE32.
            if (Long64)
            {
                READERSTATE64[] rs = new READERSTATE64[names.Length];
                // Each entry gets a fresh ATR buffer for the native side to fill.
                for (int i = 0; i < rs.Length; i++) { rs[i].szReader = names[i]; rs[i].dwCurrentState = cur[i]; rs[i].rgbAtr = new byte[36]; }
                rc = Rc(L.SCardGetStatusChange(hContext, (UIntPtr)timeout, rs, (UIntPtr)(uint)rs.Length));
                // Results are copied back even after a failed call; callers inspect rc before
                // trusting them.
                for (int i = 0; i < rs.Length; i++) { ev[i] = rs[i].dwEventState; atr[i] = Sub(rs[i].rgbAtr, (int)rs[i].cbAtr); }
            }
            else
            {
                READERSTATE32[] rs = new READERSTATE32[names.Length];
                // The current state is narrowed to 32 bits, dropping any bits above them.
                for (int i = 0; i < rs.Length; i++) { rs[i].szReader = names[i]; rs[i].dwCurrentState = (uint)cur[i]; rs[i].rgbAtr = new byte[36]; }
                // pcsc-lite outside 64-bit Linux binds the same native function under the name
                // SCardGetStatusChange32, with the 32-bit layout.
                rc = Rc(Win ? W.SCardGetStatusChange(hContext, (UIntPtr)timeout, rs, (UIntPtr)(uint)rs.Length)
                    : Mac ? M.SCardGetStatusChange(hContext, (UIntPtr)timeout, rs, (UIntPtr)(uint)rs.Length) : L.SCardGetStatusChange32(hContext, (UIntPtr)timeout, rs, (UIntPtr)(uint)rs.Length));
                for (int i = 0; i < rs.Length; i++) { ev[i] = rs[i].dwEventState; atr[i] = Sub(rs[i].rgbAtr, (int)rs[i].cbAtr); }
            }
            return rc;
        }

        private static byte[] Sub(byte[] b, int n)
        {
            // The length is clamped to [0, buffer length]: e.g. n 40 with a 36-byte buffer copies
            // 36 bytes, and a negative n gives an empty array.
            byte[] r = new byte[Math.Min(Math.Max(n, 0), b.Length)];
            Array.Copy(b, r, r.Length);
            return r;
        }
        #endregion

        #region native
        /// <summary>
        /// Bindings for pcsc-lite, with DWORDs as UIntPtr and strings in the default narrow
        /// encoding.
        /// </summary>
        private static class L
        {
            const string Lib = "libpcsclite.so.1";
            [DllImport(Lib)] internal static extern nint SCardEstablishContext(UIntPtr scope, IntPtr r1, IntPtr r2, out UIntPtr ctx);
            [DllImport(Lib)] internal static extern nint SCardReleaseContext(UIntPtr ctx);
            [DllImport(Lib)] internal static extern nint SCardIsValidContext(UIntPtr ctx);
            [DllImport(Lib)] internal static extern nint SCardListReaders(UIntPtr ctx, byte[] groups, byte[] readers, ref UIntPtr len);
            [DllImport(Lib)] internal static extern nint SCardGetStatusChange(UIntPtr ctx, UIntPtr timeout, [In, Out] READERSTATE64[] rs, UIntPtr n);
            [DllImport(Lib, EntryPoint = "SCardGetStatusChange")] internal static extern nint SCardGetStatusChange32(UIntPtr ctx, UIntPtr timeout, [In, Out] READERSTATE32[] rs, UIntPtr n);
            [DllImport(Lib, CharSet = CharSet.Ansi)] internal static extern nint SCardConnect(UIntPtr ctx, string reader, UIntPtr share, UIntPtr proto, out UIntPtr card, ref UIntPtr active);
            [DllImport(Lib)] internal static extern nint SCardDisconnect(UIntPtr card, UIntPtr disp);
            [DllImport(Lib)] internal static extern nint SCardBeginTransaction(UIntPtr card);
            [DllImport(Lib)] internal static extern nint SCardEndTransaction(UIntPtr card, UIntPtr disp);
            [DllImport(Lib)] internal static extern nint SCardTransmit(UIntPtr card, byte[] sendPci, byte[] send, UIntPtr sendLen, IntPtr recvPci, byte[] recv, ref UIntPtr recvLen);
            [DllImport(Lib)] internal static extern nint SCardControl(UIntPtr card, UIntPtr code, byte[] inBuf, UIntPtr inLen, byte[] outBuf, UIntPtr outLen, ref UIntPtr got);
            [DllImport(Lib)] internal static extern nint SCardStatus(UIntPtr card, byte[] names, ref UIntPtr namesLen, ref UIntPtr state, ref UIntPtr proto, byte[] atr, ref UIntPtr atrLen);
        }

        /// <summary>
        /// Bindings for the macOS PC/SC framework; only the 32-bit reader state layout is declared
        /// here.
        /// </summary>
        private static class M
        {
            const string Lib = "/System/Library/Frameworks/PCSC.framework/PCSC";
            [DllImport(Lib)] internal static extern nint SCardEstablishContext(UIntPtr scope, IntPtr r1, IntPtr r2, out UIntPtr ctx);
            [DllImport(Lib)] internal static extern nint SCardReleaseContext(UIntPtr ctx);
            [DllImport(Lib)] internal static extern nint SCardIsValidContext(UIntPtr ctx);
            [DllImport(Lib)] internal static extern nint SCardListReaders(UIntPtr ctx, byte[] groups, byte[] readers, ref UIntPtr len);
            [DllImport(Lib)] internal static extern nint SCardGetStatusChange(UIntPtr ctx, UIntPtr timeout, [In, Out] READERSTATE32[] rs, UIntPtr n);
            [DllImport(Lib, CharSet = CharSet.Ansi)] internal static extern nint SCardConnect(UIntPtr ctx, string reader, UIntPtr share, UIntPtr proto, out UIntPtr card, ref UIntPtr active);
            [DllImport(Lib)] internal static extern nint SCardDisconnect(UIntPtr card, UIntPtr disp);
            [DllImport(Lib)] internal static extern nint SCardBeginTransaction(UIntPtr card);
            [DllImport(Lib)] internal static extern nint SCardEndTransaction(UIntPtr card, UIntPtr disp);
            [DllImport(Lib)] internal static extern nint SCardTransmit(UIntPtr card, byte[] sendPci, byte[] send, UIntPtr sendLen, IntPtr recvPci, byte[] recv, ref UIntPtr recvLen);
            /// <summary>
            /// SCardControl is bound to the framework's SCardControl132 export rather than one
            /// named SCardControl.
            /// </summary>
            [DllImport(Lib, EntryPoint = "SCardControl132")] internal static extern nint SCardControl(UIntPtr card, UIntPtr code, byte[] inBuf, UIntPtr inLen, byte[] outBuf, UIntPtr outLen, ref UIntPtr got);
            [DllImport(Lib)] internal static extern nint SCardStatus(UIntPtr card, byte[] names, ref UIntPtr namesLen, ref UIntPtr state, ref UIntPtr proto, byte[] atr, ref UIntPtr atrLen);
        }

        /// <summary>
        /// Bindings for winscard.dll. The string functions use their W entry points, which is why
        /// ListReaders decodes UTF-16 on Windows.
        /// </summary>
        private static class W
        {
            const string Lib = "winscard.dll";
            [DllImport(Lib)] internal static extern nint SCardEstablishContext(UIntPtr scope, IntPtr r1, IntPtr r2, out UIntPtr ctx);
            [DllImport(Lib)] internal static extern nint SCardReleaseContext(UIntPtr ctx);
            [DllImport(Lib)] internal static extern nint SCardIsValidContext(UIntPtr ctx);
            [DllImport(Lib, EntryPoint = "SCardListReadersW")] internal static extern nint SCardListReaders(UIntPtr ctx, byte[] groups, byte[] readers, ref UIntPtr len);
            [DllImport(Lib, EntryPoint = "SCardGetStatusChangeW")] internal static extern nint SCardGetStatusChange(UIntPtr ctx, UIntPtr timeout, [In, Out] READERSTATE32[] rs, UIntPtr n);
            /// <summary>
            /// CharSet.Unicode marshals the reader name as UTF-16 to match SCardConnectW.
            /// </summary>
            [DllImport(Lib, EntryPoint = "SCardConnectW", CharSet = CharSet.Unicode)] internal static extern nint SCardConnect(UIntPtr ctx, string reader, UIntPtr share, UIntPtr proto, out UIntPtr card, ref UIntPtr active);
            [DllImport(Lib)] internal static extern nint SCardDisconnect(UIntPtr card, UIntPtr disp);
            [DllImport(Lib)] internal static extern nint SCardBeginTransaction(UIntPtr card);
            [DllImport(Lib)] internal static extern nint SCardEndTransaction(UIntPtr card, UIntPtr disp);
            [DllImport(Lib)] internal static extern nint SCardTransmit(UIntPtr card, byte[] sendPci, byte[] send, UIntPtr sendLen, IntPtr recvPci, byte[] recv, ref UIntPtr recvLen);
            [DllImport(Lib)] internal static extern nint SCardControl(UIntPtr card, UIntPtr code, byte[] inBuf, UIntPtr inLen, byte[] outBuf, UIntPtr outLen, ref UIntPtr got);
            /// <summary>
            /// SCardStatusW is bound although Status passes no name buffer and reads only its
            /// return code.
            /// </summary>
            [DllImport(Lib, EntryPoint = "SCardStatusW")] internal static extern nint SCardStatus(UIntPtr card, byte[] names, ref UIntPtr namesLen, ref UIntPtr state, ref UIntPtr proto, byte[] atr, ref UIntPtr atrLen);
        }
        #endregion
    }
}
