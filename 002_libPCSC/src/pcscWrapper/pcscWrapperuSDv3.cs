/*
 * Talks to a card through the configured reader and its writer. Each request is a text line of
 * CTCommand, a timestamp, the card handle in hex and an APDU, and every write is followed by a
 * Read that returns a CommandArgs. Init stores the configuration and subscribes CTCommand to the
 * reader's command events, and DeInit removes that subscription. ReaderPoll sleeps for a period,
 * sends two fixed APDUs, and on status 6283 disconnects with a reset and loops again. The context
 * and card handles are static, so all instances share them.
 */
using System;
using System.Diagnostics;
using System.IO;
using libPCSC.pcscRemote;
using libPCSC.pcscWrapper;
using System.Runtime.CompilerServices;
using System.Threading;
using Microsoft.Win32;
using System.Runtime.InteropServices.ComTypes;

#pragma warning disable SYSLIB1054
#pragma warning disable CA1016
#pragma warning disable CA2101
#pragma warning disable SYSLIB1054

namespace libPCSC.pcscWrapper
{
    public partial class pcscWrapperuSDv3 : IpcscWrapper
    {
        #region file_fields

        const FileOptions FileFlagNoBuffering = (FileOptions)0x20000000;
        private microSdConfiguration myConfig;
        private pcscLogging myLogger;
        
        #endregion

        #region static_fields

        /// <summary>
        /// Static, so every instance compares against the same handle; the static constructor
        /// zeroes them.
        /// </summary>
        private static UIntPtr myContextHandle;
        private static UIntPtr myCardHandle;
        private static string fdata;

        #endregion

        #region ro_properties
        const int iSDCardComLength = 4096;
        /// <summary>
        /// Are we remoting? (Testing only.)
        /// </summary>
        public bool IsRemotingClass
        {
            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return false;
            }
        }


        /// <summary>
        /// Throws without a configuration. An empty DataFile in the configuration falls back to the
        /// SDCardFile application setting.
        /// </summary>
        private string DataFile
        {
            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (myConfig == null)
                {
                    throw new ArgumentException("No configuration");
                }
                if (String.IsNullOrEmpty(myConfig.DataFile))
                {
                    return pcscSolvaNix.Properties.Settings.Default.SDCardFile;
                }
                return myConfig.DataFile;
            }
        }
        #endregion

        public enum Platform
        {
            Windows,
            Linux,
            MacOS,
            Unknown
        }

        #region public_functions

        [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
        public pcscWrapperuSDv3()
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
        public pcscWrapperuSDv3(microSdConfiguration c)
        {
            Init(c);
        }
        private object thisLock = new object();

        [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
        public void ReaderPoll(UIntPtr hCard)
        {
            // Init or the configured constructor must run first, or polling throws here.
            if (myConfig == null)
            {
                throw new ArgumentException("No Driver Configuration");
            }
            try
            {
                // Only the card whose handle matches the stored one is probed; any other handle
                // just waits one period.
                if (myCardHandle == hCard)
                {
                    bool bCardRemoved = false;
					do
					{
						// After a removal, the same two APDUs are sent once before the next sleep.
						if (bCardRemoved)
						{
							Trace.WriteLine("Removing Card...");
							myConfig.Reader.myWriter.write(myConfig.CTCommand + " " + DateTime.Now.ToString("yyyyMMdd_HHmmss.fff") + " " + hCard.ToString("X") + " 00A4040200");
							myConfig.Reader.myWriter.Read();
							myConfig.Reader.myWriter.write(myConfig.CTCommand + " " + DateTime.Now.ToString("yyyyMMdd_HHmmss.fff") + " " + hCard.ToString("X") + " 00A444000C506F7765724F464600000201");
							myConfig.Reader.myWriter.Read();

							bCardRemoved = false;
						}

						// The setting is in seconds; multiplying by 1000 gives the milliseconds
						// Thread.Sleep expects.
						Thread.Sleep(1000 * pcscSolvaNix.Properties.Settings.Default.periodicVoltageUpdate);
                        myConfig.Reader.myWriter.write(myConfig.CTCommand + " " + DateTime.Now.ToString("yyyyMMdd_HHmmss.fff") + " " + hCard.ToString("X") + " 00A4040200");
                        myConfig.Reader.myWriter.Read();
                        myConfig.Reader.myWriter.write(myConfig.CTCommand + " " + DateTime.Now.ToString("yyyyMMdd_HHmmss.fff") + " " + hCard.ToString("X") + " 00A444000C506F7765724F464600000201");
						// The reply to the second APDU decides whether the loop repeats.
						CommandArgs x = myConfig.Reader.myWriter.Read();

						// card removed detection, but if the card has been reinserted in the mean time, we send it a RESET on it
						if (x.responseAPDU == "6283")
						{
							Trace.WriteLine("##### card removed?");
							try
							{
								// Errors are only traced, so a failed disconnect still marks the
								// card as removed.
								Disconnect(myCardHandle, (uint)SCARD_Disposition.SCARD_RESET_CARD);
							}
							catch (Exception e)
							{
								Trace.WriteLine("Problems with Disconnect: " + e.ToString());
							}
							// Keeps the do-while going; it ends only when the probe no longer
							// answers 6283.
							bCardRemoved = true;
						}
					} while (bCardRemoved);
                }
                else
                {
                    // Sleeping here too keeps callers that poll in a loop from spinning.
                    Thread.Sleep(1000 * pcscSolvaNix.Properties.Settings.Default.periodicVoltageUpdate);
                }
            }
            catch
            {
                Trace.WriteLine("Io!");
            }
        }


        [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
        public void Init(microSdConfiguration c)
        {
            myConfig = c;
            myLogger = pcscLogging.Instance;
            // With no CTCommand text, no handler is attached.
            if (string.IsNullOrEmpty(c.CTCommand) == false)
            {
                myConfig.Reader.onCommand += CTCommand;
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
        public void DeInit()
        {
            // Detaches what Init attached, so the reader no longer calls this wrapper.
            if (myConfig != null)
                myConfig.Reader.onCommand -= CTCommand;
        }
        #endregion


        #region wrapper_calls
        [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
        static pcscWrapperuSDv3()
        {
            // Runs once per type, before first use, so both shared handles start at zero.
            myContextHandle = 0;
            myCardHandle = 0;
        }
        static bool bCancelling = false;
        private DriveInfo myDrive;

        #endregion

        /// <summary>
        /// Matches iSDCardComLength at 4096 bytes.
        /// </summary>
        private static int BLOCK_SIZE = 4096;
        private FileStream myStream;

        public bool bCardV3Present = false;
    }
}
