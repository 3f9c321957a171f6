/*
 * Reads a reader's feature list into one control code per feature and tells callers which PIN-pad
 * and PACE operations they can use. The list is a run of tag, length and value entries. The
 * constructor walks them and stores each code it recognises in a private field. The boolean
 * properties then check which of those fields are non-zero. The struct gives the byte layout of a
 * PIN verify block for SCardControl.
 */
using System;


namespace libPCSC
{
	#region PIN Verify Structure for SCardControl
	/// <summary>
	/// Must match the CCID verify block the reader expects byte for byte, so field order and sizes
	/// cannot change, and no padding comes between the fields.
	/// </summary>
	[Serializable,System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential,CharSet=System.Runtime.InteropServices.CharSet.Auto,Pack=1)]
	public struct CCID_PIN_VERIFY_STRUCTURE
	{
		public byte		bTimeOut;         //timeout is seconds
		public byte		bTimeOut2;        //timeout in seconds after first key stroke
		public byte		bmFormatString;   //formatting options
		public byte		bmPINBlockString; //bits 7-4 bit size of PIN length in APDU,
		public byte		bmPINLengthFormat;//bits 7-5 0b000, bits 4 set if system units are bytes
		public Int16	wPINMaxExtraDigit;//0x0401
		public byte		bEntryValidationCondition;//0x02
		public byte		bNumberMessage;//0x02
		public Int16	wLangId;//0x0409
		public byte		bMsgIndex;//0x00
		/// <summary>
		/// Marshalled inline as a fixed 36-byte run between bMsgIndex and ulDataLength.
		/// </summary>
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst=36)]
		public byte[]	bTeoPrologue;
		public Int32	ulDataLength;			//length of Data to be sent to the ICC
        /// <summary>
        /// Marshalled as a fixed 256-byte run, so the block always ends with 256 data bytes after
        /// the four-byte ulDataLength.
        /// </summary>
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 256)]
        public byte[]	abData;		//Data to send to the ICC		
	};
	#endregion
}

namespace libPCSC.pcscWrapper
{
	/// <summary>
	/// Holds one control code per reported feature. A code is zero when its tag never appeared, so
	/// a default-constructed instance reports no features at all.
	/// </summary>
	public class TerminalFeatures
	{
		#region private_field
		/// <summary>
		/// Each field stays UIntPtr.Zero until the parser meets its tag, and zero is exactly what
		/// the boolean properties test for.
		/// </summary>
		private UIntPtr Verify_Pin_Start;
		private UIntPtr Verify_Pin_Finish;
		private UIntPtr Modify_Pin_Start;
		private UIntPtr Modify_Pin_Finish;
		private UIntPtr Get_Key_Pressed;
		private UIntPtr Verify_Pin_Direct;
		private UIntPtr Modify_Pin_Direct;
		private UIntPtr MCT_Reader_Direct;
		private UIntPtr MCT_Universal;
		private UIntPtr IFD_Pin_Prop;
		private UIntPtr Execute_Pace;
		private UIntPtr Abort;
		#endregion
        #region readonly_property
        
        public UIntPtr pExecute_Pace
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining )]
			get{return Execute_Pace;}
		}
		public UIntPtr pGet_Key_Pressed
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining )]
			get{return Get_Key_Pressed;}
		}
		public UIntPtr pModifyPinDirect
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining )]
			get{return Modify_Pin_Direct;}
		}
		public UIntPtr pModifyPinStart
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining )]
			get{return Modify_Pin_Start;}
		}
		public UIntPtr pModifyPinFinish
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining )]
			get{return Modify_Pin_Finish;}
		}
		public UIntPtr pVerifyPinDirect
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining )]
			get{return Verify_Pin_Direct;}
		}
		public UIntPtr pVerifyPinStart
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining )]
			get{return Verify_Pin_Start;}
		}
		public UIntPtr pVerifyPinFinish
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining )]
			get{return Verify_Pin_Finish;}
		}
		/// <summary>
		/// True only when both halves of the two-step verify were reported; one alone is not
		/// enough.
		/// </summary>
		public bool VerifyPin
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining )]
			get
			{
				if ( (Verify_Pin_Start!=UIntPtr.Zero) && (Verify_Pin_Finish!= UIntPtr.Zero) )
					return true;
				else
					return false;
			}
		}
		public bool ModifyPin
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining )]
			get
			{
				if ((Modify_Pin_Start!=UIntPtr.Zero)&&( Modify_Pin_Finish!= UIntPtr.Zero) )
					return true;
				else
					return false;
			}
		}
		public bool GetKeyPressed
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining )]
			get
			{
				if ( Get_Key_Pressed != UIntPtr.Zero )
					return true;
				else
					return false;
			}
		}
		/// <summary>
		/// True only when the direct code is present and neither two-step code is. A reader
		/// reporting all three gives VerifyPin true and VerifyPinDirect false, so the two are never
		/// both true.
		/// </summary>
		public bool VerifyPinDirect
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining )]
			get
			{
				if ( Verify_Pin_Start == UIntPtr.Zero && Verify_Pin_Finish== UIntPtr.Zero && Verify_Pin_Direct!= UIntPtr.Zero )
					return true;
				else
					return false;
			}
		}
		public bool ModifyPinDirect
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining )]
			get
			{
				if ( Modify_Pin_Start==UIntPtr.Zero && Modify_Pin_Finish== UIntPtr.Zero && Modify_Pin_Direct != UIntPtr.Zero )
					return true;
				else
					return false;
			}
		}
		/// <summary>
		/// Needs both the PACE code and the abort code to be non-zero.
		/// </summary>
		public bool PACE
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining )]
			get
			{
				if ( Execute_Pace != UIntPtr.Zero && Abort != UIntPtr.Zero)
					return true;
				else
					return false;
			}
		}
		#endregion
		#region constructors
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining )]
		public TerminalFeatures()
		{
			
		}
        
		/// <summary>
		/// Parses only when iLenData equals the array length. Otherwise nothing is read, every code
		/// stays zero and all feature flags read false.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining )]
		public TerminalFeatures( byte[] bData, UIntPtr iLenData )
		{
			UInt32 dwOffs = 0;
			if ( bData.Length == (int) iLenData )
			{
				// Each pass consumes one whole entry, known or not, so the offset only moves
				// forward. Every entry must lie fully inside bData.
				while ( dwOffs < (uint) iLenData)
				{
					// The mask clears bit 3 of the tag, so tag 0x0D is handled as 0x05 and 0x0B as
					// 0x03.
					switch (bData[dwOffs] & 0xF7)	// Let us try to ignore the Modified Latest Personalization algorithm support
					{
						case 0x01: Execute_Pace = Code(bData, ref dwOffs);
							break;
						case 0x02: Abort = Code(bData, ref dwOffs);
							break;
						case 0x03: Get_Key_Pressed = Code(bData, ref dwOffs);
							break;
						case 0x05: Verify_Pin_Start = Code(bData, ref dwOffs);
							break;
						case 0x06: Verify_Pin_Finish = Code(bData, ref dwOffs);
							break;
						case 0x07: Modify_Pin_Start = Code(bData, ref dwOffs);
							break;
						case 0x08: Modify_Pin_Finish = Code(bData, ref dwOffs);
							break;
						case 0x09: Execute_Pace = Code(bData, ref dwOffs);
							break;
						case 0x10: Verify_Pin_Direct = Code(bData, ref dwOffs);
							break;
						case 0x11: Modify_Pin_Direct = Code(bData, ref dwOffs);
							break;
						case 0x20: MCT_Universal = Code(bData, ref dwOffs);
							break;
						case 0x21: MCT_Reader_Direct = Code(bData, ref dwOffs);
							break;
						case 0x22: Abort = Code(bData, ref dwOffs);
							break;
						case 0x30: IFD_Pin_Prop = Code(bData, ref dwOffs);
							break;
						default:
							// Unknown tags are stepped over by their length byte plus the two
							// header bytes. For example, tag 0x40 with length 4 moves the offset
							// by 6.
							dwOffs += (uint)(bData[dwOffs + 1] + 2);
							break;
					}
				}
			}
		}

		/// <summary>
		/// The control code of the entry at dwOffs (tag, length, then the code big-endian, PC/SC part 10);
		/// dwOffs moves on to the next entry.
		/// </summary>
		private static UIntPtr Code(byte[] bData, ref UInt32 dwOffs)
		{
			// Folds the value bytes in big-endian: the entry 06 04 42 33 00 12 gives 0x42330012.
			uint code = 0;
			for (int i = 0; i < bData[dwOffs + 1]; i++)
				code = code << 8 | bData[dwOffs + 2 + i];
			// Skips the header and the value so the caller's loop lands on the next tag. A length
			// of 0 yields code 0 and advances the offset by 2.
			dwOffs += (uint)(bData[dwOffs + 1] + 2);
			return (UIntPtr)code;
		}
		#endregion
	}
}
