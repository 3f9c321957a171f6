using System;
using libPCSC;
using libSmartCard.Types;

namespace libSmartCard
{
    /// <summary>
    /// File and record commands that libCustomUI's CertificateManager uses (ISO 7816-4 SELECT, READ/UPDATE BINARY,
    /// READ/UPDATE/APPEND/ERASE RECORD, CREATE FILE, DELETE FILE). Record numbers come as decimal strings.
    /// </summary>
    public partial class SmartCard
    {
        /// <summary>
        /// Selects a file by its path from the MF, FIDs separated by "/" (a leading 3F00 may be given).
        /// </summary>
        public CardResponse SelectFilePath(string path)
        {
            string p = path.Replace("/", "").ToUpperInvariant();
            if (p.StartsWith("3F00")) p = p.Substring(4);
            if (p.Length == 0) return Send(0x00, 0xA4, 0x00, 0x0C, new byte[] { 0x3F, 0x00 });
            return Send(0x00, 0xA4, 0x08, 0x0C, HelperClass.HexStringToByte(p));
        }

        /// <summary>
        /// Selects a file of the current DF (as SelectFilebyID(string)) and asks for the file information given (FCP, FCI, FMD or none).
        /// </summary>
        public CardResponse SelectFilebyID(string fid, eFileInfo info)
        {
            return Send(0x00, 0xA4, 0x00, (byte)info, HelperClass.HexStringToByte(fid), info == eFileInfo.FileInfo_NONE ? -1 : 0);
        }

        /// <summary>
        /// Reads the first length bytes (at most 256) of the current EF.
        /// </summary>
        public CardResponse readBinaryFile(int length)
        {
            return Send(0x00, 0xB0, 0x00, 0x00, null, length);
        }

        /// <summary>
        /// Writes data to the EF fid of the current DF; an EF smaller than data is deleted and created again at the
        /// size of data with its other parameters kept.
        /// </summary>
        public CardResponse writeBinaryFileResize(byte[] data, byte[] fid)
        {
            CardResponse r = SelectFilebyID(HelperClass.HexValuesToHexString(fid), eFileInfo.FileInfo_FCP);
            if (!r.Success) return r;
            FCP fcp = getFCPFromData(r.Response);
            if (fcp != null && fcp.FileSize < data.Length)
            {
                fcp.FileSize = data.Length;
                if (!(r = deleteFile()).Success || !(r = createFile(fcp)).Success) return r;
            }
            return writeBinaryFile(data);
        }

        /// <summary>
        /// Creates an EF in the current DF; the card makes it the current file.
        /// </summary>
        public CardResponse createFile(FCP fcp)
        {
            return Send(0x00, 0xE0, 0x00, 0x00, fcp.ToBytes());
        }

        /// <summary>
        /// FCP of a transparent EF. shareable sets the shareable bit of the descriptor; the SFI is written only with withSFI.
        /// </summary>
        public FCP createBinaryFCP(short size, ushort fid, byte sfi, LifeCycleStatus lcs, InternalFileType type, bool shareable, bool withSFI, ACL acl)
        {
            return new FCP { FileSize = size, FID = fid, FileDescriptor = (byte)((byte)type | (shareable ? 0x40 : 0)),
                SFI = withSFI ? sfi : (byte)0, LifeCycle = (byte)lcs, SecurityAttributes = FCP.Attributes(acl) };
        }

        public FCP getFCPFromData(byte[] data)
        {
            return FCP.Parse(data);
        }

        /// <summary>
        /// Deletes the current file; its parent DF becomes current.
        /// </summary>
        public CardResponse deleteFile()
        {
            return Send(0x00, 0xE4, 0x00, 0x00);
        }

        public CardResponse deleteFile(string fid)
        {
            return Send(0x00, 0xE4, 0x00, 0x00, HelperClass.HexStringToByte(fid));
        }

        /// <summary>
        /// Overwrites the whole EF fid of the current DF with zeros.
        /// </summary>
        public CardResponse emptyFile(string fid)
        {
            CardResponse r = SelectFilebyID(fid, eFileInfo.FileInfo_FCP);
            if (!r.Success) return r;
            FCP fcp = getFCPFromData(r.Response);
            if (fcp == null) return new CardResponse(0x6F, 0x00, null, "No FCP", "emptyFile");
            return writeBinaryFile(new byte[fcp.FileSize]);
        }

        public CardResponse updateRecord(string recordNumber, byte[] data)
        {
            return updateRecord(Convert.ToInt32(recordNumber), data);
        }

        public CardResponse updateRecordIntNr(string recordNumber, byte[] data)
        {
            return updateRecord(Convert.ToInt32(recordNumber), data);
        }

        public CardResponse readRecordIntNr(string recordNumber)
        {
            return readRecord(Convert.ToInt32(recordNumber));
        }

        public CardResponse eraseRecord(string recordNumber)
        {
            return Send(0x00, 0x0C, (byte)Convert.ToInt32(recordNumber), 0x04);
        }

        public CardResponse appendRecord(byte[] data)
        {
            return Send(0x00, 0xE2, 0x00, 0x00, data);
        }

        /// <summary>
        /// True for a signature card of OS version 2, whose certificate files are written as they are (never resized).
        /// </summary>
        public bool IsSignatureCard2
        {
            get { return getMajorVersion() == 2 && getCardType().StartsWith("SIG"); }
        }
    }
}
