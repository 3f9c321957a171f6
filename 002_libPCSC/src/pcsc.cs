using System;
using System.Linq;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace libPCSC
{
    /// <summary>
    /// Plain settings bundle handed to the logger.
    /// </summary>
    public struct LogInfo { public LogLevel Level; public string LogFileName; public string ApplicationName; public string Description; }
    /// <summary>
    /// Levels rise in verbosity, so a threshold check can compare numerically.
    /// </summary>
    public enum LogLevel
    {
        [Description("No Logging")]
        NoLog = 0,
        [Description("Log Errors")]
        Error = 1,
        [Description("Log Warnings")]
        Warning = 2,
        [Description("Debug Logging")]
        Debug = 3,
        [Description("Log Info")]
        Info = 4,
        [Description("Log all")]
        All = 5
    };

        /// <summary>
        /// Values step by 4, so they can be OR-ed into a select parameter byte as a two-bit field
        /// at bits 2 and 3.
        /// </summary>
        public enum eFileInfo { [Description("File Control Information.")]
                                FileInfo_FCI = 0,	
                                [Description("File Control Parameters.")]
								FileInfo_FCP = 4,
								[Description("FMD.")]
                                FileInfo_FMD = 8,
								[Description("No File Info.")]
								FileInfo_NONE = 12 };

        //https://msdn.microsoft.com/en-us/library/windows/desktop/aa379509(v=vs.85).aspx
        //https://msdn.microsoft.com/en-us/library/system.runtime.interopservices.unmanagedtype%28v=vs.110%29.aspx?f=255&MSPPError=-2147217396
        [Serializable, StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct READERSTATE32
        {
          public String szReader;
          public IntPtr pvUserData;
          public UInt32 dwCurrentState;
          public UInt32 dwEventState;
          /// <summary>
          /// cbAtr says how many of the 36 rgbAtr bytes are valid.
          /// </summary>
          public UInt32 cbAtr;
          [MarshalAs(UnmanagedType.ByValArray, SizeConst=36)] public byte[] rgbAtr;
        }

        /// <summary>
        /// Same record with 64-bit state and length fields, for platforms whose native long is 8
        /// bytes.
        /// </summary>
        [Serializable, StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct READERSTATE64
        {
          public String szReader;
          public IntPtr pvUserData;
          public UInt64 dwCurrentState;
          public UInt64 dwEventState;
          public UInt64 cbAtr;
          [MarshalAs(UnmanagedType.ByValArray, SizeConst=36)] public byte[] rgbAtr;
        }


        /// <summary>
        /// Passed as the scope when a context is established; the user scope is 0.
        /// </summary>
        public enum SCARD_CardScope
        {
            [Description("...")]
            SCARD_SCOPE_USER       = 0,
            [Description("...")]
            SCARD_SCOPE_TERMINAL   = 1,
            [Description("...")]
            SCARD_SCOPE_SYSTEM     = 2
        };

        /// <summary>
        /// Flags: T0 and T1 can be combined, so Tx (3) accepts either protocol.
        /// </summary>
        public enum Protocols
        {
            SCARD_PROTOCOL_UNDEFINED		= 0x0000,
	        SCARD_PROTOCOL_T0		        = 0x0001,
	        SCARD_PROTOCOL_T1				= 0x0002,
	        /// <summary>
	        /// Equals 0x0003, letting the service choose T0 or T1.
	        /// </summary>
	        SCARD_PROTOCOL_Tx				= SCARD_PROTOCOL_T0|SCARD_PROTOCOL_T1,
            SCARD_PROTOCOL_RAW				= 0x10000
        };

        /// <summary>
        /// Direct mode is for talking to the reader itself, for example via control codes, without
        /// a card.
        /// </summary>
        public enum SCARD_ShareMode
        {
            [Description("Die Karte wird exclusiv belegt.")]
            SCARD_SHARE_EXCLUSIVE = 0x0001,
            [Description("Die Karte wird im shared Modus belegt.")]
            SCARD_SHARE_SHARED = 0x0002,
            [Description("...")]
            SCARD_SHARE_DIRECT = 0x0003
        };

        /// <summary>
        /// Tells Disconnect and EndTransAction what to do with the card afterwards; ReaderPoll uses
        /// the reset value.
        /// </summary>
        public enum SCARD_Disposition
        {
            [Description("Karte bleibt in unverändertem Zustand.")]
            SCARD_LEAVE_CARD = 0,
            [Description("Es wird ein Kartenreset durchgeführt.")]
            SCARD_RESET_CARD = 1,
            [Description("...")]
            SCARD_UNPOWER_CARD = 2,
            [Description("...")]
            SCARD_EJECT_CARD = 3
        };

        /// <summary>
        /// Bit flags, so several can be set at once; test with AND rather than equality. UNAWARE
        /// (0) asks for the current state.
        /// </summary>
        public enum CardState : uint
        {
            [Description("Application wants status")]
            UNAWARE	= 0x00,
            [Description("Ignore this reader")]
            IGNORE	= 0x01,
            [Description("State has changed")]
            CHANGED	= 0x02,
            [Description("Reader unknown")]
            UNKNOWN	= 0x04,
            [Description("Status unavailable")]
            UNAVAILABLE	= 0x08,
            [Description("Card removed")]
            EMPTY		= 0x010,
            [Description("Card inserted")]
            PRESENT	= 0x020,
            [Description("ATR matches card")]
            ATRMATCH  = 0x040,
            [Description("Exclusive Mode")]
            EXCLUSIVE = 0x080,
            [Description("Shared Mode")]            
            INUSE		= 0x0100,
            [Description("Unresponsive card")]
            MUTE		= 0x0200,
            [Description("Unpowered card")]
            UNPOWERED	= 0x0400
        };


        /// <summary>
        /// Backed by long because the codes above 0x7FFFFFFF do not fit a signed int; a native
        /// 32-bit result must be converted unsigned before comparing.
        /// </summary>
        public enum PCSC_RETURN : long
        {
	        [Description("No error.")]
            SCARD_S_SUCCESS								    = 0x00000000L,			// No error.
	        [Description("An internal consistency check failed.")]
            SCARD_F_INTERNAL_ERROR							= 0x80100001L,			// An internal consistency check failed.
	        [Description("The action was cancelled by an SCardCancel request.")]
            SCARD_E_CANCELLED								= 0x80100002L,			// The action was cancelled by an SCardCancel request.		
	        [Description("The supplied handle was invalid. ")]
            SCARD_E_INVALID_HANDLE							= 0x80100003L,			// The supplied handle was invalid. 
	        [Description("One or more of the supplied parameters could not be properly interpreted.")]
            SCARD_E_INVALID_PARAMETER						= 0x80100004L,			// One or more of the supplied parameters could not be properly interpreted.
	        [Description("Registry startup information is missing or invalid.")]
            SCARD_E_INVALID_TARGET							= 0x80100005L,			// Registry startup information is missing or invalid.
	        [Description("Not enough memory available to complete this command.")]
            SCARD_E_NO_MEMORY								= 0x80100006L,			// Not enough memory available to complete this command.
	        [Description("An internal consistency timer has expired.")]
            SCARD_F_WAITED_TOO_LONG							= 0x80100007L,			// An internal consistency timer has expired.
	        [Description("The data buffer to receive returned data is too small for the returned data.")]
            SCARD_E_INSUFFICIENT_BUFFER						= 0x80100008L,			// The data buffer to receive returned data is too small for the returned data.
	        [Description("The specified reader name is not recognized.")]
            SCARD_E_UNKNOWN_READER							= 0x80100009L,			// The specified reader name is not recognized.
	        [Description("The user-specified timeout value has expired.")]
            SCARD_E_TIMEOUT									= 0x8010000AL,			// The user-specified timeout value has expired.
	        [Description("The smart card cannot be accessed because of other connections outstanding.")]
            SCARD_E_SHARING_VIOLATION						= 0x8010000BL,			// The smart card cannot be accessed because of other connections outstanding.
	        [Description("The operation requires a Smart Card, but no Smart Card is currently in the device.")]
            SCARD_E_NO_SMARTCARD							= 0x8010000CL,			// The operation requires a Smart Card, but no Smart Card is currently in the device.
	        [Description("The specified smart card name is not recognized.")]
            SCARD_E_UNKNOWN_CARD							= 0x8010000DL,			// The specified smart card name is not recognized.
	        [Description("The system could not dispose of the media in the requested manner.")]
            SCARD_E_CANT_DISPOSE							= 0x8010000EL,			// The system could not dispose of the media in the requested manner.
	        [Description("The requested protocols are incompatible with the protocol currently in use with the smart card.")]
            SCARD_E_PROTO_MISMATCH							= 0x8010000FL,			// The requested protocols are incompatible with the protocol currently in use with the smart card.
	        [Description("The reader or smart card is not ready to accept commands.")]
            SCARD_E_NOT_READY								= 0x80100010L,			// The reader or smart card is not ready to accept commands.
	        [Description("One or more of the supplied parameters values could not be properly interpreted.")]
            SCARD_E_INVALID_VALUE							= 0x80100011L,			// One or more of the supplied parameters values could not be properly interpreted.
	        [Description("The action was cancelled by the system, presumably to log off or shut down.")]
            SCARD_E_SYSTEM_CANCELLED						= 0x80100012L,			// The action was cancelled by the system, presumably to log off or shut down.
	        [Description("An internal communications error has been detected.")]
            SCARD_F_COMM_ERROR								= 0x80100013L,			// An internal communications error has been detected.
	        [Description("An internal error has been detected, but the source is unknown.")]
            SCARD_F_UNKNOWN_ERROR							= 0x80100014L,			// An internal error has been detected, but the source is unknown.
	        [Description("An ATR obtained from the registry is not a valid ATR string.")]
            SCARD_E_INVALID_ATR								= 0x80100015L,			// An ATR obtained from the registry is not a valid ATR string.
	        [Description("An attempt was made to end a non-existent transaction.")]
            SCARD_E_NOT_TRANSACTED							= 0x80100016L,			// An attempt was made to end a non-existent transaction.
	        [Description("The specified reader is not currently available for use.")]
            SCARD_E_READER_UNAVAILABLE						= 0x80100017L,			// The specified reader is not currently available for use.
	        /// <summary>
	        /// Codes from 0x65 up are warnings about the card's state, not failures of the call.
	        /// </summary>
	        [Description("The reader cannot communicate with the card, due to ATR string configuration conflicts.")]
            SCARD_W_UNSUPPORTED_CARD						= 0x80100065L,			// The reader cannot communicate with the card, due to ATR string configuration conflicts.
	        [Description("The smart card is not responding to a reset.")]
            SCARD_W_UNRESPONSIVE_CARD						= 0x80100066L,			// The smart card is not responding to a reset.
	        [Description("Power has been removed from the smart card, so that further communication is not possible.")]
            SCARD_W_UNPOWERED_CARD							= 0x80100067L,			// Power has been removed from the smart card, so that further communication is not possible.
	        [Description("The smart card has been reset, so any shared state information is invalid.")]
            SCARD_W_RESET_CARD								= 0x80100068L,			// The smart card has been reset, so any shared state information is invalid.
	        [Description("The smart card has been removed, so further communication is not possible.")]
            SCARD_W_REMOVED_CARD							= 0x80100069L,			// The smart card has been removed, so further communication is not possible.

	        /// <summary>
	        /// Members are not in numeric order, so do not rely on declaration order.
	        /// </summary>
	        [Description("The PCI Receive buffer was too small.")]
	        SCARD_E_PCI_TOO_SMALL							= 0x80100019L,	// The PCI Receive buffer was too small.
	        [Description("The reader driver does not meet minimal requirements for support.")]
	        SCARD_E_READER_UNSUPPORTED						= 0x8010001AL,	// The reader driver does not meet minimal requirements for support.
	        [Description("The reader driver did not produce a unique reader name.")]
	        SCARD_E_DUPLICATE_READER						= 0x8010001BL,	// The reader driver did not produce a unique reader name.
	        [Description("The smart card does not meet minimal requirements for support.")]
	        SCARD_E_CARD_UNSUPPORTED						= 0x8010001CL,	// The smart card does not meet minimal requirements for support.
	        [Description("The Smart card resource manager is not running.")]
	        SCARD_E_NO_SERVICE								= 0x8010001DL,	// The Smart card resource manager is not running.
	        [Description("The Smart card resource manager has shut down.")]
	        SCARD_E_SERVICE_STOPPED							= 0x8010001EL,	// The Smart card resource manager has shut down.
	        [Description("Cannot find a smart card reader.")]
            SCARD_E_NO_READERS_AVAILABLE					= 0x8010002EL,	// Cannot find a smart card reader.
	        [Description("Card inserted.")]
            SCARD_W_INSERTED_CARD							= 0x8010006AL,	// Card inserted.
	        [Description("Feature not supported")]
            SCARD_E_UNSUPPORTED_FEATURE						= 0x8010001FL
        };
    }    
