using System;
using System.Linq;

namespace libPCSC.pcscWrapper
{
    /// <summary>
    /// IpcscWrapper is the basic interface to the PCSC services.
    /// </summary>
    public interface IpcscWrapper
    {
        /// <summary>
        /// Are we remoting? (Testing only.)
        /// </summary>
        bool IsRemotingClass
        {
            // The remote test variant returns true; the local wrapper returns false.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get;
        }

		/// <summary>
		/// Call SCardEstablishContext with default scope
		/// </summary>
		/// <returns></returns>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		UIntPtr EstablishContext();

        /// <summary>
        /// Call SCardEstablishContext, returning the handle to the caller, or throwing
        /// an exception.
        /// </summary>
        /// <param name="Scope"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        UIntPtr EstablishContext(UIntPtr Scope);

        /// <summary>
        /// Call SCardReleaseContext with provided handle.
        /// </summary>
        /// <param name="hContext"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        UIntPtr ReleaseContext(UIntPtr hContext);

        /// <summary>
        /// Calls SCardIsValidContext, returning IntPtr.Zero if the
        /// Context is invalid.
        /// </summary>
        /// <returns>IntPtr</returns>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        UIntPtr IsValidContext(UIntPtr hContext, UIntPtr hCard);

        /// <summary>
        /// Call SCardListReaders with provided handle; yields a list 
        /// of supported readers, or an exception.
        /// </summary>
        /// <param name="hContext"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        string[] ListReaders(UIntPtr hContext);

        /// <summary>
        /// Does the named reader exist?
        /// </summary>
        /// <param name="ReaderName"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        bool ReaderExists(UIntPtr hContext, string ReaderName);

        /// <summary>
        /// Is the reader there but empty?
        /// </summary>
        /// <param name="sReader"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        bool ReaderEmpty(UIntPtr hContext, string sReader);

        /// <summary>
        /// Has the user put an accepted card in there?
        /// </summary>
        /// <param name="sReader"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        bool ReaderValidCard(UIntPtr hContext, string sReader);

        /// <summary>
        /// Basic PINPad Features - VerifyPin, ModifyPin
        /// </summary>
        /// <param name="hCard"></param>
        /// <returns></returns>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		TerminalFeatures getTerminalFeatures(UIntPtr hCard);

		/// <summary>
		/// SCardControl functions.
		/// </summary>
		/// <param name="hCard"></param>
		/// <param name="CTLCODE"></param>
		/// <param name="Command"></param>
		/// <param name="CommandLength"></param>
		/// <returns></returns>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
 		byte[] SCardControl(UIntPtr hCard, UIntPtr CTLCODE, byte[] Command, UIntPtr CommandLength);
                
		/// <summary>
		/// Call SCardGetStatusChange to determine when a reader has become 
		/// available, disconnected, etc. Returns an array with a transition, 
		/// which is what Java calls "ReaderChange."
		/// </summary>
		/// <param name="hContext"></param>
		/// <returns></returns>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        readerChange[] watchReaders(UIntPtr hContext);

        /// <summary>
        /// Is the card operational?
        /// </summary>
        /// <param name="hContext"></param>
        /// <returns></returns>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        object getReaderState(UIntPtr hContext, string sReader);

        /// <summary>
        /// Connect to the specified reader
        /// </summary>
        /// <param name="hContext"></param>
        /// <param name="sReader"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        UIntPtr Connect(UIntPtr hContext, string sReader);

        /// <summary>
        /// Connect to specified card in specified reader with specified sharing and transmission characteristics
        /// </summary>
        /// <param name="hContext"></param>
        /// <param name="sReader"></param>
        /// <param name="dwShareMode"></param>
        /// <param name="sProtocol"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        UIntPtr Connect(UIntPtr hContext, 
					string sReader, 
					UIntPtr dwShareMode, 
					ref UIntPtr dwProtocol);

        /// <summary>
        /// Disconnect the card from the reader with the specified disposition action.
        /// </summary>
        /// <param name="hCard"></param>
        /// <param name="dwDisposition"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        UIntPtr Disconnect(UIntPtr hCard, UIntPtr dwDisposition);

        /// <summary>
        /// Create cryptographically-secured transaction.
        /// </summary>
        /// <param name="hCard"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        UIntPtr BeginTransAction(UIntPtr hCard);

        /// <summary>
        /// End cryptographically-secured transaction.
        /// </summary>
        /// <param name="hCard"></param>
        /// <param name="dwDisposition"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        UIntPtr EndTransAction(UIntPtr hCard, UIntPtr dwDisposition);

        /// <summary>
        /// SCardTransmit lets us pass byte[] back and forth as an array 
        /// of APDUs.
        /// </summary>
        /// <param name="hCard"></param>
        /// <param name="Command"></param>
        /// <param name="dwProtocol"></param>
        /// <returns></returns>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        byte[] Transmit(UIntPtr hCard, byte[] Command, UIntPtr dwProtocol);

        /// <summary>
        /// This is really just a PATCH to try to get the remoting to poll-up if
        /// the card is removed from the slot.
        /// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		void ReaderPoll(UIntPtr hCard);


		/// <summary>
		/// Active protocol of the current connection, as a Protocols value.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        UIntPtr GetProtocol();

        /// <summary>
        /// Does the reader support extended length APDUs?
        /// </summary>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        bool SupportsExtendedLength();
    }
}
