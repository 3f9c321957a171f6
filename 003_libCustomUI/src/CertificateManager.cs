using System;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using System.IO;
using libSmartCard;
using libPCSC;
using libSmartCard.Types;
using System.Collections.Generic;

namespace libCustomUI
{
    /// <summary>
    /// manages certificate operations (loading existing cert, renew current cert, import new cert)
    /// </summary>
    public class CertificateManager
    {
        private SmartCard myCard;
        private Languages myLanguage;
        private Control myParent;

        /// <summary>
        /// set or get current language
        /// </summary>
        public Languages MyLanguage
        {
            get { return myLanguage; }
            set { myLanguage = value; }
        }
        
        /// <summary>
        /// create a new Certificate Manager
        /// </summary>
        /// <param name="Card">SmartCard of this session</param>
        /// <param name="l">Current language Identifier</param>
        /// <param name="p">Windows.Forms.Control of current session, usually the parent form</param>
        public CertificateManager(SmartCard Card, Languages l, Control p)
        {

            myCard = Card;
            myLanguage = l;
            myParent = p;
        }
        /// <summary>
        /// Load an X509 Certificate
        /// </summary>
        /// <param name="k">KeyInfo structure</param>
        /// <param name="cert">Certificate</param>
        /// <returns>X509 Certificate</returns>
        public X509Certificate2 LoadCert(KeyInfo k, byte[] cert = null)
        {
            // The record number is passed only for record-oriented keys, so an empty string
            // selects the binary-file read.
            return LoadCert(myCard, k.Aid, k.CertificateFile, (k.RecordOriented) ? k.CertificateRecord : "", cert);
        }

        /// <summary>
        /// load an X509 certificate
        /// </summary>
        /// <param name="AID">DF of card file</param>
        /// <param name="FID">Card file ID in DF</param>
        /// <returns></returns>
        public X509Certificate2 LoadCert(string AID, string FID)
        {
            return LoadCert(myCard, AID, FID);
        }

        /// <summary>
        /// load an X509 certificate
        /// </summary>
        /// <param name="Path">path in card (starting from root directory), each part separated by "/"</param>
        /// <returns></returns>
        public X509Certificate2 LoadCert(string Path)
        {
            return LoadCert(myCard, Path);
        }

        /// <summary>
        /// overwrite existing certificate from card with a file
        /// </summary>
        /// <param name="AID">DF of card file</param>
        /// <param name="FID">Card file ID in DF</param>
        /// <returns></returns>
        public bool Overwrite(string AID, string FID)
        {
            return Overwrite(myLanguage, myCard, AID, FID);
        }


        /// <summary>
        /// display file dialog for certificate file selection
        /// </summary>
        /// <returns></returns>
        public X509Certificate2 getCertificateFromFile()
        {
            return getCertificateFromFile(myLanguage);
        }

        /// <summary>
        /// write raw data of certificate to existing card file
        /// </summary>
        /// <param name="Cert">certificate</param>
        /// <param name="AID">DF of card file</param>
        /// <param name="FID">Card file ID in DF</param>
        /// <returns>CardResponse</returns>
        public CardResponse writeCertificateToExistingFile(X509Certificate2 Cert, string AID, string FID)
        {
            return writeCertificateToExistingFile(Cert, myCard, AID, FID);
        }

        /// <summary>
        /// create a new file and install certificate to it 
        /// </summary>
        /// <param name="Cert">certfificate to be installed</param>
        /// <param name="AID">DF of card file</param>
        /// <param name="FID">Card file ID in DF</param>
        /// <param name="FileFCP">File Control Parameter for new file</param>
        /// <returns>CardResponse</returns>
        public CardResponse writeCertificateToNewFile(X509Certificate2 Cert, string AID, string FID, libSmartCard.Types.FCP FileFCP)
        {
            return writeCertificateToNewFile(Cert, myCard, AID, FID, FileFCP);
        }

        /// <summary>
        /// import certificate from disk. 
        /// </summary>
        /// <param name="AID">Application ID of card file for certificate storage</param>
        /// <param name="FID">File ID of card file for certificate storage</param>
        /// <param name="FIDPublic">File ID of card file holding public key</param>
        /// <param name="RNR">Record number if necessary</param>
        /// <returns>true if successful</returns>
        /// <param name="deletable">specify, if certificate needs to be deleted (file recreated</param>
        /// <param name="kInfo">KeyInfo structure (allows faster RSA key import, optional)</param>
        public bool importCert(string AID, string FID, string FIDPublic, string RNR, bool deletable, KeyInfo kInfo)
        {
            return importCert(myLanguage, myCard, AID, FID, FIDPublic, RNR, deletable, kInfo);
        }
        /// <summary>
        /// import certificate to card. 
        /// </summary>
        /// <param name="Cert">certificate to import</param>
        /// <param name="AID">Application ID of card file for certificate storage</param>
        /// <param name="FID">File ID of card file for certificate storage</param>
        /// <param name="FIDPublic">File ID of card file holding public key</param>
        /// <param name="RNR">Record number if necessary</param>
        /// <returns>true if successful</returns>
        /// <param name="deletable">specify, if certificate needs to be deleted (file recreated</param>
        public bool importCert(X509Certificate2 Cert, string AID, string FID, string FIDPublic, string RNR, bool deletable)
        {
            return importCert(Cert, myLanguage, myCard, AID, FID, FIDPublic, RNR, deletable);
        }

        /// <summary>
        /// wrapper for saveing certificate to disk
        /// </summary>
        /// <param name="myX509Cert">Certificate to be saved</param>
        public void saveCert(X509Certificate2 myX509Cert)
        {
            saveCert(myLanguage, myX509Cert);
        }

        /// <summary>
        /// Delete certificate from card file
        /// </summary>
        /// <param name="AID">DF of card file</param>
        /// <param name="FID">Card file ID in DF</param>
        /// <param name="RNR">Record number if necessary</param>
        /// <param name="CertDeletable">true if certificate file/record can only be deleted in transparent mode (dedicated files)</param>
        /// <returns>true if successful</returns>
        public bool DeleteCert(string AID, string FID, string RNR, bool CertDeletable)
        {
            return DeleteCert(AID, FID, RNR, CertDeletable, false);
        }

        /// <summary>
        /// Delete certificate from card file
        /// </summary>
        /// <param name="AID">DF of card file</param>
        /// <param name="FID">Card file ID in DF</param>
        /// <param name="RNR">Record number if necessary</param>
        /// <param name="CertDeletable">true if certificate file/record can only be deleted in transparent mode (dedicated files)</param>
        /// <param name="bSilent">If true no message shown</param>
        /// <returns>true if successful</returns>
        public bool DeleteCert(string AID, string FID, string RNR, bool CertDeletable, bool bSilent)
        {
            return DeleteCert(myLanguage, myCard, AID, FID, RNR, CertDeletable, bSilent);
        }

        public static string getCNFromSubject(string Subject)
        {
            try
            {
                if ((Subject != null) && (Subject.Contains("CN=")))
                {
                    string s = null;
                    int iStart = Subject.IndexOf("CN=");
                    // Takes everything after the first "CN=", so a subject like "OU=XCN=a" would
                    // match inside another attribute value.
                    s = Subject.Substring(iStart + 3);
                    // A quoted value runs to the closing quote, so commas inside the quotes stay
                    // part of the name. A missing closing quote makes IndexOf return -1, Substring
                    // throws, and the whole subject is returned.
                    if (s.StartsWith("\"")) // remove quotes
                    {
                        s = s.Substring(1);
                        int iEnd = s.IndexOf("\"");
                        s = s.Substring(0, iEnd);
                        return s;
                    }
                    else // get content until next comma
                    {
                        // Without a comma the rest of the string is taken; for "CN=Max" the result
                        // is "Max".
                        if (s.Contains(","))
                        {
                            int iEnd = s.IndexOf(",");
                            s = s.Substring(0, iEnd);
                        }
                        return s;
                    }
                }
            }
            catch (Exception) { }
            // Null, a subject without "CN=", or a parse error all return the input unchanged.
            return Subject;
        }

        public static bool Overwrite(Languages l, SmartCard myCard, string AID, string FID)
        {
            return OverwriteEx(l,myCard,AID,FID,true);
        }
        /// <summary>
        /// uses X509 dialog to load file. Checks if file is a valid X509 Certificate file. Overwrites on-card certificate. Shows UI.
        /// </summary>
        /// <param name="l">Language</param>
        /// <param name="myCard">SmartCard instance</param>
        /// <param name="AID">Application ID of card file for certificate storage</param>
        /// <param name="FID">File ID of card file for certificate storage</param>
        /// <returns>true if successful</returns>
        public static bool OverwriteEx(Languages l, SmartCard myCard, string AID, string FID,bool bReCreate)
        {
            X509Certificate2 curCert = LoadCert(myCard, AID, FID);
            X509Certificate2 newCert = getCertificateFromFile(l);
            // Nothing is written and false is returned if the user cancels the dialog or the
            // current card certificate can't be loaded.
            if ((newCert != null) && (curCert != null))
            {

                if (curCert == null)
                    return false;
                // Compares only the encoded public key values, not the whole certificates, so a
                // renewed certificate for the same key passes without a prompt.
                if (!CertHelper.equalByteArray(newCert.PublicKey.EncodedKeyValue.RawData, curCert.PublicKey.EncodedKeyValue.RawData))
                {
                    // Only German and English ask; any other language value overwrites on a key
                    // mismatch without asking.
                    if ((l == Languages.German) && (MessageBox.Show("Der öffentliche Schlüssel passt nicht zum Zertifikat. Trotzdem überschreiben?", "Öffentlicher Schlüssel passt nicht", MessageBoxButtons.OKCancel, MessageBoxIcon.Error) != DialogResult.OK))
                        return false;
                    if ((l == Languages.English) && (MessageBox.Show("The public key doesn't fit! Renew anyway?", "Public Key mismatch", MessageBoxButtons.OKCancel, MessageBoxIcon.Error) != DialogResult.OK))
                        return false;
                }

                CardResponse resp;
                // bReCreate writes the data through writeCertificateToExistingFile (which may
                // resize). Otherwise the certificate is padded into a fixed 4095-byte buffer and
                // written over the file.
                if (bReCreate)
                {
                    resp = writeCertificateToExistingFile(newCert, myCard, AID, FID);
                }
                else
                    resp = OverwriteCertificateToExistingFile(newCert, myCard, AID, FID,4095);

                if (resp.Success)
                {
                    if (l == Languages.German)
                        MessageBox.Show("Zertifikat erfolgreich überschrieben !");
                    else if (l == Languages.English)
                        MessageBox.Show("Certificate successfully overridden");
                    return true;
                }
                else
                {
                    if (l == Languages.German)
                        MessageBox.Show(resp.Info + resp.Function, "Überschreiben des Zertifikats fehlgeschlagen !");
                    else if (l == Languages.English)
                        MessageBox.Show(resp.Info + resp.Function, "Override of certificate failed!");
                }
            }
            return false;
        }

        /// <summary>
        /// Load an X509 Cert from Smartcard using its path (starting from Root)
        /// </summary>
        /// <param name="myCard">SmartCard of current session</param>
        /// <param name="sPath">path in card (starting from root directory)</param>
        /// <returns>X509 Certificate</returns>
        public static X509Certificate2 LoadCert(SmartCard myCard, string sPath)
        {
            // Only an empty path is rejected here; a null path is passed to SelectFilePath.
            if ((myCard == null) || (sPath == ""))
                return null;

            try
            {
                myCard.BeginTransaction();
                if (!myCard.SelectFilePath(sPath).Success)
                    return null;
                CardResponse cr = myCard.readBinaryFile();
                if (!cr.Success) return null;
                // The whole binary file is read; CertGenerator cuts away the padding after the
                // certificate.
                return CertGenerator(cr.Response);
            }
            catch (Exception) { }
            finally { myCard.EndTransaction(); }
            return null;
        }
        /// <summary>
        /// Load an X509 Cert from Smartcard
        /// </summary>
        /// <param name="myCard">SmartCard of current session</param>
        /// <param name="AID">DF of card file</param>
        /// <param name="FID">Card file ID in DF</param>
        /// <param name="cert">Certificate</param>
        /// <returns>X509 Certificate</returns>
        public static X509Certificate2 LoadCert(SmartCard myCard, string AID, string FID, byte[] cert)
        {
            return LoadCert(myCard, AID, FID, "", cert);
        }

        /// <summary>
        /// Load an X509 Cert from Smartcard
        /// </summary>
        /// <param name="myCard">SmartCard of current session</param>
        /// <param name="AID">DF of card file</param>
        /// <param name="FID">Card file ID in DF</param>
        /// <returns>X509 Certificate</returns>
        public static X509Certificate2 LoadCert(SmartCard myCard, string AID, string FID)
        {
            return LoadCert(myCard, AID, FID, "", null);
        }

        /// <summary>
        /// Load an X509 Cert from Smartcard
        /// </summary>
        /// <param name="myCard">SmartCard of current session</param>
        /// <param name="AID">DF of card file</param>
        /// <param name="FID">Card file ID in DF</param>
        /// <param name="RNR">Record number (optional in case File is record oriented)</param>
        /// <param name="cert">cert bytes to load the cert from</param>
        /// <returns>X509 Certificate</returns>
        public static X509Certificate2 LoadCert(SmartCard myCard, string AID, string FID, string RNR,byte[] cert = null)
        {
            // Empty AID or FID returns null even when cert bytes are given, so supplied bytes are
            // parsed only if the IDs are non-empty.
            if ((myCard == null) || (AID == "") || (FID == ""))
                return null;

            try
            {
                myCard.BeginTransaction();
                // With cert bytes given, the card isn't read at all; only the transaction is
                // opened and closed.
                if (cert == null)
                {
                    if (!myCard.SelectApplicationbyAppID(SBConvert.HexStringToByte(AID)).Success)
                        return null;

                    if (!myCard.SelectFilebyID(SBConvert.HexStringToByte(FID)).Success)
                        return null;

                    CardResponse cr;
                    // An empty RNR means a transparent file. Otherwise RNR is a decimal record
                    // number for Convert.ToInt32, and a bad value throws and yields null.
                    if (RNR.Length == 0)
                        cr = myCard.readBinaryFile();
                    else
                        cr = myCard.readRecord(Convert.ToInt32(RNR));

                    if (!cr.Success) return null;

                    return CertGenerator(cr.Response);
                }
                else
                    return CertGenerator(cert);
            }
            catch (Exception) { }
            finally { myCard.EndTransaction(); }
            return null;
        }

        /// <summary>
        /// check if a certificate is stored on the card
        /// </summary>
        /// <param name="myCard">SmartCard instance</param>
        /// <param name="AID">Application Identifier</param>
        /// <param name="FID">File Identifier</param>
        /// <returns>Is there a certificate stored on card ?</returns>
        public static bool CertThere(SmartCard myCard, string AID, string FID)
        {
            if ((myCard == null) || (AID == "") || (FID == ""))
                return false;

            try
            {
                myCard.BeginTransaction();

                if (!myCard.SelectApplicationbyAppID(SBConvert.HexStringToByte(AID)).Success)
                    return false;

                if (!myCard.SelectFilebyID(SBConvert.HexStringToByte(FID)).Success)
                    return false;

                // The whole file is read: CertOK needs the full encoded length.
                CardResponse cr = myCard.readBinaryFile();
                if (!cr.Success) return false;

                return CertOK(cr.Response);
            }
            catch (Exception) { }
            finally { myCard.EndTransaction(); }
            return false;
        }

        /// <summary>
        /// check if a byte array is a X509 Certificate
        /// </summary>
        /// <param name="bCert">Byte array which is intended to be a Certificate</param>
        /// <returns>true if input is a X509 Certificate</returns>
        public static bool CertOK(byte[] bCert)
        {
            if (bCert == null)
                return false;
            try
            {
                // A DER certificate starts with a SEQUENCE tag 0x30; anything else is reported as
                // no certificate.
                if (bCert[0] != 0x30)
                    return false;
                int iLen = 0;
                // Reads the length as the two bytes after the tag and adds 4 for tag, length-form
                // byte and the two length bytes. Example: 30 82 04 1A gives 0x041A + 4 = 1054
                // bytes. Shorter length forms are not handled here.
                iLen += (bCert[2] << 8) + bCert[3] + 4;

                // Truncating to the encoded length only changes the local copy; callers get just
                // the bool back. An input shorter than the encoded length makes the copy throw,
                // which ends up as false.
                if (bCert.Length != iLen)
                {
                    byte[] resp = new byte[iLen];
                    for (int n = 0; n < resp.Length; n++)
                        resp[n] = bCert[n];
                    bCert = resp;
                }
                return true;
            }
            catch (Exception) { }
            return false;
        }

        /// <summary>
        /// generate an X509 certificate from byte array
        /// </summary>
        /// <param name="bCert">Byte array which is intended to be a Certificate</param>
        /// <returns>X509 Certificate, or null if invalid</returns>
        public static X509Certificate2 CertGenerator(byte[] bCert)
        {
            if (bCert == null)
                return null;
            try
            {
                if (bCert[0] != 0x30)
                    return null;
                int iLen = 0;
                // Same length rule as in CertOK: 0x30, a two-byte length form, then the length.
                // Example: 30 82 03 00 gives 0x0300 + 4 = 772 bytes.
                iLen += (bCert[2] << 8) + bCert[3] + 4;

                byte[] resp;
                // Card files are often larger than the certificate and padded, so the read data is
                // cut to the encoded length before parsing. Data shorter than that length throws
                // and yields null.
                if (bCert.Length != iLen)
                {
                    resp = new byte[iLen];
                    for (int n = 0; n < resp.Length; n++)
                        resp[n] = bCert[n];
                    bCert = resp;
                }
                // If an OID object (06 03 55 04 24) follows the outer header, the certificate is
                // wrapped. The inner certificate starts at offset 9 and its length is read from
                // offsets 11 and 12 by the same two-byte rule.
                if ((bCert[4] == 0x06) && (bCert[5] == 0x03) && (bCert[6] == 0x55) && (bCert[7] == 0x04) && (bCert[8] == 0x24))
                {
                    // Example: inner header 30 82 02 00 at offset 9 gives 0x0200 + 4 = 516 bytes
                    // copied from offset 9.
                    iLen = (bCert[11] << 8) + bCert[12] + 4;
                    resp = new byte[iLen];
                    for (int n = 0; n < resp.Length; n++)
                        resp[n] = bCert[n + 9];
                    bCert = resp;
                }
                // Any parse failure, index overrun or constructor exception ends in null, never in
                // an exception to the caller.
                return new X509Certificate2(bCert);
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// override raw data of certificate to existing file, does not recreate file but overwrite existing on-card files
        /// </summary>
        /// <param name="Cert">certificate to save</param>
        /// <param name="myCard">SmartCard instance</param>
        /// <param name="AID">Application Identifier</param>
        /// <param name="FID">File Identifier</param>
        /// <returns>CardResponse structure</returns>
        public static CardResponse OverwriteCertificateToExistingFile(X509Certificate2 Cert, SmartCard myCard, string AID, string FID, int iLenBytes)
        {
            try
            {
                // The whole file length is written; the zero padding after the certificate clears
                // any older, longer content. A certificate longer than iLenBytes is refused before
                // the card is touched.
                byte[] padData = new byte[iLenBytes];
                if (Cert.RawData.Length <= iLenBytes)
                    Cert.RawData.CopyTo(padData, 0);
                else
                    return new CardResponse(0x00, 0x00, null, "File too smal!",
                         "OverwriteCertificateToExistingFile");
                // The transaction begins after the size check, but finally still calls
                // EndTransaction on the early return.
                myCard.BeginTransaction();
                CardResponse resp = myCard.SelectApplicationbyAppID(AID);
                if (!resp.Success)
                    return resp;
                resp = myCard.SelectFilebyID(FID);
                if (!resp.Success)
                    return resp;
                resp = myCard.writeBinaryFile(padData);
                return resp;
            }
            catch (Exception)
            {
                return new CardResponse(0x00, 0x00, null, "An Exception occured!",
                     "writeCertificateToExistingFile");
            }
            finally { myCard.EndTransaction(); }
        }

        /// <summary>
        /// save raw data of certificate to existing file
        /// </summary>
        /// <param name="Cert">certificate to save</param>
        /// <param name="myCard">SmartCard instance</param>
        /// <param name="AID">Application Identifier</param>
        /// <param name="FID">File Identifier</param>
        /// <returns>CardResponse structure</returns>
        public static CardResponse writeCertificateToExistingFile(X509Certificate2 Cert, SmartCard myCard, string AID, string FID)
        {
            try
            {
                myCard.BeginTransaction();

                CardResponse resp = myCard.SelectApplicationbyAppID(AID);
                if (!resp.Success)
                    return resp;

                resp = myCard.SelectFilebyID(FID);
                if (!resp.Success)
                    return resp;
                // IsSignatureCard2 cards get a plain write; others go through
                // writeBinaryFileResize, which is also given the FID as bytes.
                if (myCard.IsSignatureCard2)
                    return myCard.writeBinaryFile(Cert.RawData);
                else
                    return myCard.writeBinaryFileResize(Cert.RawData, SBConvert.HexStringToByte(FID));
            }
            catch (Exception)
            {
                return new CardResponse(0x00, 0x00, null, "An Exception occured!",
                     "writeCertificateToExistingFile");
            }
            finally { myCard.EndTransaction(); }
        }

        /// <summary>
        /// create a new file and install certificate to it 
        /// </summary>
        /// <param name="Cert">certfificate to save</param>
        /// <param name="myCard">SmartCard instance</param>
        /// <param name="AID">Application ID of card file</param>
        /// <param name="FID">Card file ID in DF</param>
        /// <param name="FileFCP">Ffile Control Parameter for new file</param>
        /// <returns>CardResponse structure</returns>
        public static CardResponse writeCertificateToNewFile(X509Certificate2 Cert, SmartCard myCard, string AID, string FID, FCP FileFCP)
        {
            CardResponse resp = null;
            try
            {
                if ((Cert == null) || (myCard == null) || (FileFCP == null))
                    return new CardResponse(0x00, 0x00, null, "Invalid parameters!",
                    "writeCertificateToNewFile");
                // Parameters are checked before the transaction starts; finally still ends a
                // transaction on that early return.
                myCard.BeginTransaction();

                if (!(resp = myCard.SelectApplicationbyAppID(AID)).Success)
                    return resp;
                // A successful select means the FID is already in use, so the method stops with
                // "File exists!" instead of overwriting.
                if ((resp = myCard.SelectFilebyID(FID)).Success)
                    return new CardResponse(0xA4, 0x00, null, "File exists!",
                        "writeCertificateToNewFile");
                // createFile must come before the write; the write then targets the file just made
                // from FileFCP.
                if (!(resp = myCard.createFile(FileFCP)).Success)
                    return resp;

                resp = myCard.writeBinaryFileResize(Cert.RawData, SBConvert.HexStringToByte(FID));
                return resp;
            }
            catch (Exception)
            {
                return new CardResponse(0x00, 0x00, null, "An Exception occured!",
                     "writeCertificateToNewFile");
            }
            finally { myCard.EndTransaction(); }
        }

        /// <summary>
        /// save a certificate to a record
        /// </summary>
        /// <param name="Cert">Certificate to save</param>
        /// <param name="myCard">SmartCard instance</param>
        /// <param name="AID">Application Identifier</param>
        /// <param name="FID">File Identifier</param>
        /// <param name="RNR">Record number</param>
        /// <returns>CardResponse structure</returns>
        public static CardResponse writeCertificateToExistingRecord(X509Certificate2 Cert, SmartCard myCard, string AID, string FID, string RNR)
        {
            try
            {
                myCard.BeginTransaction();

                CardResponse resp = myCard.SelectApplicationbyAppID(AID);
                if (!resp.Success)
                    return resp;

                resp = myCard.SelectFilebyID(FID);
                if (!resp.Success)
                    return resp;
                return myCard.updateRecord(RNR, Cert.RawData);
            }
            catch (Exception)
            {
                return new CardResponse(0x00, 0x00, null, "An Exception occured!",
                     "writeCertificateToExistingRecord");
            }
            finally { myCard.EndTransaction(); }
        }


        /// <summary>
        /// save a certificate to a record
        /// </summary>
        /// <param name="Cert">Certificate to save</param>
        /// <param name="myCard">SmartCard instance</param>
        /// <param name="AID">Application Identifier</param>
        /// <param name="FID">File Identifier</param>
        /// <returns>CardResponse structure</returns>
        public static CardResponse writeCertificateToNewRecord(X509Certificate2 Cert, SmartCard myCard, string AID, string FID)
        {
            try
            {
                myCard.BeginTransaction();

                CardResponse resp = myCard.SelectApplicationbyAppID(AID);
                if (!resp.Success)
                    return resp;

                resp = myCard.SelectFilebyID(FID);
                if (!resp.Success)
                    return resp;
                return myCard.appendRecord(Cert.RawData);
            }
            catch (Exception)
            {
                return new CardResponse(0x00, 0x00, null, "An Exception occured!",
                     "writeCertificateToNewRecord");
            }
            finally { myCard.EndTransaction(); }
        }

        /// <summary>
        /// let user select certificate file
        /// </summary>
        /// <param name="l">Language</param>
        /// <returns>X509 Certificate or null</returns>
        public static X509Certificate2 getCertificateFromFile(Languages l)
        {
            try
            {
                OpenFileDialog DLG = new OpenFileDialog();

                if (l == Languages.German)
                {
                    DLG.Title = "Zertifikat auswählen";
                    DLG.Filter = "Zertifikatsfiles|*.crt;*.cer|Alle Dateien|*.*";
                }
                else
                {
                    DLG.Title = "Choose certificate";
                    DLG.Filter = "Certificate File|*.crt;*.cer|All Files|*.*";
                }

                if (DLG.ShowDialog() == DialogResult.OK)
                {
                    // The file is parsed from raw bytes; an unreadable or non-certificate file
                    // throws and yields null just like a cancel.
                    byte[] rawCert = File.ReadAllBytes(DLG.FileName);
                    return new X509Certificate2(rawCert);
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// deletes certificate from card file (kind of)
        /// </summary>
        /// <param name="myCard">instance of current SmartCard object</param>
        /// <param name="AID">Application ID of card file for certificate storage</param>
        /// <param name="FID">File ID of card file for certificate storage</param>
        /// <param name="RNR">Record number if necessary</param>
        /// <param name="CertDeletable">specify, if certificate needs to be deleted (file recreated</param>
        /// <returns></returns>
        public static CardResponse deleteCertificate(SmartCard myCard, string AID, string FID, string RNR, bool CertDeletable)
        {
            CardResponse resp;
            try
            {
                // A null RNR is treated as empty, which means a transparent file.
                if (RNR == null)
                    RNR = "";
                myCard.BeginTransaction();
                resp = myCard.SelectApplicationbyAppID(AID);
                if (resp.Success)
                {
                    if (RNR.Length > 0)
                    {
                        resp = myCard.SelectFilebyID(FID);
                        if (resp.Success)
                        {
                            // A record is first overwritten with one zero byte, so emptyOrInvalid
                            // later sees it as free. eraseRecord is tried only if that update
                            // fails.
                            resp = myCard.updateRecordIntNr(RNR, new byte[1]);
                            if (!resp.Success)
                                resp = myCard.eraseRecord(RNR);
                        }
                    }
                    else
                    {
                        // A transparent file is deleted; if the card refuses, the file is emptied
                        // instead. CertDeletable isn't used in this method.
                        resp = myCard.deleteFile(FID);
                        if (!resp.Success)
                        {
                            resp = myCard.emptyFile(FID);
                        }
                    }
                }
            }
            catch (Exception)
            {
                resp = new CardResponse(0x00, 0x00, null, "An Exception occured!",
                     "deleteCertificate");
            }
            finally { myCard.EndTransaction(); }

            // If the application select fails, its failed response is returned unchanged.
            return resp;
        }

        /// <summary>
        /// checks if all bytes are 0 or 0xFF (removed or not available
        /// </summary>
        /// <param name="FileID"></param>
        /// <param name="myCard"></param>
        /// <returns></returns>
        private static bool emptyOrInvalid(string FileID, SmartCard myCard)
        {
            return emptyOrInvalid(FileID, "", myCard);
        }
        /// <summary>
        /// checks if file or record is empty (for all bytes = 0x00 or 0xFF)
        /// </summary>
        /// <param name="FileID"></param>
        /// <param name="RNR"></param>
        /// <param name="myCard"></param>
        /// <returns></returns>        
        private static bool emptyOrInvalid(string FileID, string RNR, SmartCard myCard)
        {
            CardResponse resp = null;
            if (RNR == null)
                RNR = "";
            // For records, a failed select means "not free" (false). For files, a failed select
            // means "free" (true), so a missing file counts as an empty slot.
            if (RNR.Length > 0)
            {
                if (!myCard.SelectFilebyID(FileID).Success)
                    return false;
                resp = myCard.readRecordIntNr(RNR);
            }
            else
            {
                if (!myCard.SelectFilebyID(FileID).Success)
                    return true;
                resp = myCard.readBinaryFile(5);
            }
            if (resp == null)
                return true;
            // Only the first byte is checked: 0x00 or 0xFF is taken as empty or erased. A failed
            // read also counts as empty. An empty Response array throws to the caller.
            if ((!resp.Success) || (resp.Response[0] == 0x00) || (resp.Response[0] == 0xFF))
                return true;
            return false;
        }
        
        /// <summary>
        /// find a card file with given size or bigger which is empty or invalid (private only)
        /// </summary>
        /// <param name="ec">ECC key bundle giving the key size</param>
        /// <param name="myKeys">KeyInfo structures available</param>
        /// <param name="myCard">SmartCard instance</param>
        /// <returns>KeyInfo structure or null if none found</returns>
        public static KeyInfo getFreeKeySlot(ECCBundle ec, KeyInfo[] myKeys, SmartCard myCard)
        {
            string lastAID = "";
            try
            {
                myCard.BeginTransaction();

                foreach (KeyInfo ki in myKeys)
                {
                    // Only slots whose ECC key size matches exactly are tested; the first empty
                    // one is returned.
                    if (ki.KeysizeinBitsECC == ec.KeySizeInBits)
                    {
                        // The application is selected again only when the AID changes, so keys
                        // should be grouped by AID to avoid extra selects. Select failures are
                        // ignored.
                        if (lastAID != ki.Aid)
                        {
                            myCard.SelectApplicationbyAppID(ki.Aid);
                            lastAID = ki.Aid;
                        }

                        // The first free slot in array order wins, so the order of myKeys sets
                        // priority.
                        if (emptyOrInvalid(ki.PublicKeyFile, ki.PublicKeyRecord, myCard))
                            return ki;
                    }
                }
            }
            catch (Exception)
            {
            }
            finally { myCard.EndTransaction(); }

            return null;
        }
        /// <summary>
        /// find a card file with a size for our new key, which is empty or invalid (private only)
        /// </summary>
        /// <param name="myKeys">KeyInfo structures available</param>
        /// <param name="myCard">SmartCard instance</param>
        /// <returns>KeyInfo structure or null if none found</returns>
        public static KeyInfo getFreeKeySlot(KeyInfo[] myKeys, SmartCard myCard)
        {
            string lastAID = "";
            try
            {
                myCard.BeginTransaction();

                foreach (KeyInfo ki in myKeys)
                {
                    if (lastAID != ki.Aid)
                    {
                        myCard.SelectApplicationbyAppID(ki.Aid);
                        lastAID = ki.Aid;
                    }

                    if (emptyOrInvalid(ki.PublicKeyFile, ki.PublicKeyRecord, myCard))
                        return ki;
                }
            }
            catch (Exception)
            {
            }
            finally { myCard.EndTransaction(); }

            return null;
        }
        /// <summary>
        /// find a card file for a cert whose public key matches and which is empty or invalid (private only)
        /// </summary>
        /// <param name="ec">ECC key bundle holding the public key</param>
        /// <param name="myKeys">KeyInfo structures available</param>
        /// <param name="myCard">SmartCard instance</param>
        /// <returns>KeyInfo structure or null if none found</returns>
        public static KeyInfo getFreeCertSlot(ECCBundle ec, KeyInfo[] myKeys, SmartCard myCard)
        {
            string lastAID = "";
            try
            {
                myCard.BeginTransaction();

                foreach (KeyInfo ki in myKeys)
                {
                    if (lastAID != ki.Aid)
                    {
                        myCard.SelectApplicationbyAppID(ki.Aid);
                        lastAID = ki.Aid;
                    }

                    // A slot is returned only if its certificate location is empty and its public
                    // key on the card is found inside the bundle's public key, so the certificate
                    // lands beside its own key.
                    if (emptyOrInvalid(ki.CertificateFile, ki.CertificateRecord, myCard))
                    {// file is empty or invalid
                        // Runs inside the transaction already opened here.
                        byte[] pubKey = KeyManager.getPublicKeyData(myCard, ki, false);
                        if ((pubKey != null) && (CertHelper.ContainsByteArray(ec.bPublicKey, pubKey)))
                            return ki;
                    }
                }
            }
            catch (Exception)
            {
            }
            finally { myCard.EndTransaction(); }

            return null;
        }

        /// <summary>
        /// find a card file with a size for our new key, which is empty or invalid (private only)
        /// </summary>
        /// <param name="Cert">Certificate we are looking a slot for</param>
        /// <param name="myKeys">KeyInfo structures available</param>
        /// <param name="myCard">SmartCard instance</param>
        /// <returns>KeyInfo structure or null if none found</returns>
        public static KeyInfo getFreeCertSlot(X509Certificate2 Cert, KeyInfo[] myKeys, SmartCard myCard)
        {
            string lastAID = "";
            try
            {
                myCard.BeginTransaction();

                foreach (KeyInfo ki in myKeys)
                {
                    if (lastAID != ki.Aid)
                    {
                        myCard.SelectApplicationbyAppID(ki.Aid);
                        lastAID = ki.Aid;
                    }

                    if (emptyOrInvalid(ki.CertificateFile, ki.CertificateRecord, myCard))
                    {// file is empty or invalid

                        byte[] pubKey = KeyManager.getPublicKeyData(myCard, ki, false);
                        if (pubKey != null)
                        {
                            byte[] certKey = Cert.PublicKey.EncodedKeyValue.RawData;
                            // Containment rather than equality, because the card key data may be a
                            // part of the certificate's encoded key (or the reverse framing), and
                            // the match has to hold either way.
                            if (CertHelper.ContainsByteArray(certKey, pubKey))
                                return ki;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            finally { myCard.EndTransaction(); }

            return null;
        }


        /// <summary>
        /// import certificate to card. 
        /// </summary>
        /// <param name="myCard">SmartCard instance</param>
        /// <param name="AID">Application ID of card file for certificate storage</param>
        /// <param name="FID">File ID of card file for certificate storage</param>
        /// <param name="FIDPublic">File ID of card file holding public key</param>
        /// <param name="deletable">specify, if certificate needs to be deleted (file recreated</param>
        /// <param name="RNR">Record number if necessary</param>
        /// <returns>true if successful</returns>
        public static bool importCert(Languages l,SmartCard myCard, string AID, string FID, string FIDPublic, string RNR, bool deletable, KeyInfo kInfo = null)
        {
            X509Certificate2 NewCert;
            if ((NewCert = getCertificateFromFile(l)) != null)
            {
                return importCert(NewCert, l, myCard, AID, FID, FIDPublic, RNR, deletable,kInfo);
            }
            return false;
        }
        /// <summary>
        /// import certificate to card. UI not shown
        /// </summary>
        /// <param name="NewCert">certificate to import</param>
        /// <param name="myCard">SmartCard instance</param>
        /// <param name="AID">Application ID of card file for certificate storage</param>
        /// <param name="FID">File ID of card file for certificate storage</param>
        /// <param name="FIDPublic">File ID of card file holding public key</param>
        /// <param name="deletable">specify, if certificate needs to be deleted (file recreated</param>
        /// <param name="RNR">Record number if necessary</param>
        /// <param name="kInfo">KeyInfo structure (optional)</param>
        /// <returns>true if successful</returns>
        public static bool importCert(X509Certificate2 NewCert,Languages l,SmartCard myCard, string AID, string FID, string FIDPublic, string RNR, bool deletable, KeyInfo kInfo = null)
        {
            // The transaction wraps the whole import so selects and writes are not interleaved
            // with other card users. An exception from BeginTransaction reaches the caller;
            // importCertEnveloped catches its own exceptions, so EndTransaction still runs.
            myCard.BeginTransaction();
            bool res = importCertEnveloped(NewCert, l, myCard, AID, FID, FIDPublic, RNR, deletable, kInfo);
            myCard.EndTransaction();
            return res;
        }

        /// <summary>
        /// import CertificateOnly (dont enveloped) to card. UI not shown
        /// </summary>
        /// <param name="NewCert">certificate to import</param>
        /// <param name="myCard">SmartCard instance</param>
        /// <param name="AID">Application ID of card file for certificate storage</param>
        /// <param name="FID">File ID of card file for certificate storage</param>
        /// <param name="deletable">specify, if certificate needs to be deleted (file recreated</param>
        /// <param name="RNR">Record number if necessary</param>
        /// <returns>true if successful</returns>
        public static bool importCertonly(X509Certificate2 NewCert, Languages l, SmartCard myCard, string AID, string FID, string RNR, bool deletable)
        {
            myCard.BeginTransaction();
            // importCertOnly catches nothing: the transaction ends also when it throws.
            try { return importCertOnly(NewCert, l, myCard, AID, FID, RNR, deletable); }
            finally { myCard.EndTransaction(); }
        }

        /// <summary>
        /// import certificate to card. UI not shown
        /// </summary>
        /// <param name="NewCert">certificate to import</param>
        /// <param name="myCard">SmartCard instance</param>
        /// <param name="AID">Application ID of card file for certificate storage</param>
        /// <param name="FID">File ID of card file for certificate storage</param>
        /// <param name="FIDPublic">File ID of card file holding public key or TLV env object</param>
        /// <param name="deletable">specify, if certificate needs to be deleted (file recreated</param>
        /// <param name="RNR">Record number </param>
        /// <param name="KINFO">KeyInfo structure (optional)</param>
        /// <returns>true if successful</returns>
        public static bool importCertEnveloped(X509Certificate2 NewCert, Languages l, SmartCard myCard, string AID, string FID, string FIDPublic, string RNR, bool deletable, KeyInfo KINFO = null)
        {
            try
            {
                if (RNR == null)
                    RNR = "";
                if (NewCert == null)
                    return false;
                if (!myCard.SelectApplicationbyAppID(AID).Success)
                    return false;
                // FIDPublic is selected only to prove it exists before the key is read; a missing
                // public key file aborts the import.
                CardResponse resp = myCard.SelectFilebyID(FIDPublic, eFileInfo.FileInfo_FCP);
                if (!resp.Success)
                    return false;

                // Stays empty when the certificate's algorithm has no friendly name; that case is
                // treated like ECC below.
                string sPKAlgo = "";
                if ((NewCert != null) && (NewCert.PublicKey != null) && (NewCert.PublicKey.Oid != null) && (NewCert.PublicKey.Oid.FriendlyName != null))
                {
                    sPKAlgo = NewCert.PublicKey.Oid.FriendlyName.ToUpper();
                }

                byte[] pbKeyCard;
                // With a KeyInfo the key is read through it; otherwise it is read from FIDPublic
                // with the algorithm name and record number.
                if (KINFO != null)
                    pbKeyCard = KeyManager.getPublicKeyData(myCard, KINFO, false);
                else
                    pbKeyCard = KeyManager.ReadPublicKeyData(myCard, FIDPublic, sPKAlgo, AID, RNR);

                if ((sPKAlgo == KeyInfo.ECC) || (sPKAlgo == ""))
                {
                    if (pbKeyCard != null)
                    {
                        TLVObject o = new TLVObject(pbKeyCard);
                        if (o != null)
                        {
                            // For ECC, the key point is taken from the 0x86 tag if present;
                            // otherwise the whole read data is compared.
                            o = o.getSubObject(0x86);
                            if (o != null)
                                pbKeyCard = o.Value;
                        }
                    }
                }
                else
                {
                    // For other algorithms (e.g. RSA), the 0x81 value is used if present. A null
                    // pbKeyCard here goes to TLVObject, and a throw makes the import return false.
                    TLVObject o = new TLVObject(pbKeyCard);
                    if (o.getSubObject(0x81) != null)
                        pbKeyCard = o.getSubObject(0x81).Value;
                }

                bool bRet = true;
                byte[] pbKeyCert = null;
                if ((NewCert != null) && 
                    (NewCert.PublicKey != null) && 
                    (NewCert.PublicKey.EncodedKeyValue != null) &&
                    (NewCert.PublicKey.EncodedKeyValue.RawData != null))
                {
                    pbKeyCert = NewCert.PublicKey.EncodedKeyValue.RawData;
                }

                if ((pbKeyCard == null) || (pbKeyCert == null))
                    return false;

                string sInstallQuestion = "Dennoch installieren ?";
                string sInstallInstruction = "Zertifikat entspricht nicht dem Schlüssel auf der Karte !";
                if (l == Languages.English)
                {
                    sInstallQuestion = "Install anyway?";
                    sInstallInstruction = "Certificate differs from public key on Card !";
                }

                // The certificate's encoded key must contain the card key value. On a mismatch
                // only Yes continues; No and Cancel both stop with false.
                if (!CertHelper.ContainsByteArray(pbKeyCert, pbKeyCard))
                    bRet = MessageBox.Show(sInstallQuestion, sInstallInstruction,
                             MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning) == DialogResult.Yes;

                if (bRet)
                {
                    bool bDone = false;

                    // The FCP of the target file is read for its size. For a deletable file a
                    // failed select is allowed here, and the file is just created without a
                    // delete.
                    resp = myCard.SelectFilebyID(FID, eFileInfo.FileInfo_FCP);
                    if (resp == null)
                        return false;
                    FCP fcp = myCard.getFCPFromData(resp.Response);
                    if (fcp == null)
                        return false;
                    int FileSize = fcp.FileSize;
                    // Only transparent files are recreated; for records the deletable flag is
                    // ignored and the record is updated.
                    if (deletable && (RNR == ""))
                    {
                        FCP newFileFCP;
                        // The new file size is cast to short, so certificates over 32767 bytes
                        // give a wrong size. Only major versions 2 and 3 are supported; any other
                        // version returns false without writing.
                        if (myCard.getMajorVersion() == 3)
                            newFileFCP = myCard.createBinaryFCP((short)NewCert.RawData.Length, (ushort)SBConvert.HexStringToInt(FID), 0, LifeCycleStatus.OperationalActivated,
                            InternalFileType.Transparent, false, false, ACL.Certificate_TCOS3);
                        else if (myCard.getMajorVersion() == 2)
                            newFileFCP = myCard.createBinaryFCP((short)NewCert.RawData.Length, (ushort)SBConvert.HexStringToInt(FID), 0, LifeCycleStatus.OperationalActivated,
                            InternalFileType.Transparent, false, false, ACL.Certificate_TCOS2);
                        else
                            return false;

                        // The old file is deleted only if the select succeeded, since deleteFile
                        // works on the currently selected file.
                        if (resp.Success)
                            myCard.deleteFile();
                        bDone = writeCertificateToNewFile(NewCert, myCard, AID, FID, newFileFCP).Success;
                    }
                    else if (RNR.Length <= 0)
                    {
                        // A fixed-size file must hold the whole certificate; it is zero padded to
                        // its full size so older data after it is cleared.
                        if (FileSize < NewCert.RawData.Length)
                            return false;
                        byte[] padData = new byte[FileSize];
                        Array.Copy(NewCert.RawData, padData, NewCert.RawData.Length);
                        bDone = myCard.writeBinaryFile(padData).Success;
                    }
                    else
                        bDone = myCard.updateRecordIntNr(RNR, NewCert.RawData).Success;
                    return bDone;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// import certificate only (not enveloped)  to card. UI not shown
        /// </summary>
        /// <param name="NewCert">certificate to import</param>
        /// <param name="myCard">SmartCard instance</param>
        /// <param name="AID">Application ID of card file for certificate storage</param>
        /// <param name="FID">File ID of card file for certificate storage</param>
        /// <param name="deletable">specify, if certificate needs to be deleted (file recreated</param>
        /// <param name="RNR">Record number </param>
        /// <returns>true if successful</returns>
        public static bool importCertOnly(X509Certificate2 NewCert, Languages l, SmartCard myCard, string AID, string FID, string RNR, bool deletable)
        {
            if (RNR == null)
                RNR = "";
            if (NewCert == null)
                return false;
            if (!myCard.SelectApplicationbyAppID(AID).Success)
                return false;
           
            bool bRet = true;
            byte[] pbKeyCert = null;
            if ((NewCert != null) &&
                (NewCert.PublicKey != null) &&
                (NewCert.PublicKey.EncodedKeyValue != null) &&
                (NewCert.PublicKey.EncodedKeyValue.RawData != null))
            {
                pbKeyCert = NewCert.PublicKey.EncodedKeyValue.RawData;
            }

            if (pbKeyCert == null)
                return false;

            // bRet is always true here; this method does no key comparison and no prompt.
            if (bRet)
            {
                bool bDone = false;

                CardResponse resp = myCard.SelectFilebyID(FID, eFileInfo.FileInfo_FCP);
                if (resp == null)
                    return false;
                FCP fcp = myCard.getFCPFromData(resp.Response);
                if (fcp == null)
                    return false;
                int FileSize = fcp.FileSize;
                // Unlike importCertEnveloped, a deletable file is recreated even if RNR names a
                // record.
                if (deletable)
                {
                    FCP newFileFCP;
                    if (myCard.getMajorVersion() == 3)
                        newFileFCP = myCard.createBinaryFCP((short)NewCert.RawData.Length, (ushort)SBConvert.HexStringToInt(FID), 0, LifeCycleStatus.OperationalActivated,
                        InternalFileType.Transparent, false, false, ACL.Certificate_TCOS3);
                    else if (myCard.getMajorVersion() == 2)
                        newFileFCP = myCard.createBinaryFCP((short)NewCert.RawData.Length, (ushort)SBConvert.HexStringToInt(FID), 0, LifeCycleStatus.OperationalActivated,
                        InternalFileType.Transparent, false, false, ACL.Certificate_TCOS2);
                    else
                        return false;

                    if (resp.Success)
                        myCard.deleteFile();
                    bDone = writeCertificateToNewFile(NewCert, myCard, AID, FID, newFileFCP).Success;
                }
                else if (RNR.Length <= 0)
                {
                    if (FileSize < NewCert.RawData.Length)
                        return false;
                    byte[] padData = new byte[FileSize];
                    Array.Copy(NewCert.RawData, padData, NewCert.RawData.Length);
                    bDone = myCard.writeBinaryFile(padData).Success;
                }
                else
                    bDone = myCard.updateRecordIntNr(RNR, NewCert.RawData).Success;
                return bDone;
            }
            return false;
        }


        /// <summary>
        /// Delete certificate 
        /// </summary>
        /// <param name="myCard">SmartCard instance</param>
        /// <param name="k">KeyInfo structure</param>
        /// <returns>true if successful</returns>
        public static bool DeleteCert(SmartCard myCard, KeyInfo k)
        {
            // Always silent; the language only matters for prompts, so Unknown is passed.
            return DeleteCert(Languages.Unknown, myCard, k.Aid, k.CertificateFile, k.CertificateRecord, k.CertDeletable,true);
        }

        /// <summary>
        /// Delete certificate from card.
        /// </summary>
        /// <param name="l">Language</param>
        /// <param name="myCard">SmartCard instance</param>
        /// <param name="AID">DF of card file</param>
        /// <param name="FID">Card file ID in DF</param>
        /// <param name="RNR">Record number if necessary</param>
        /// <param name="CertDeletable">true if certificate file/record can only be deleted by file recreation (static mode file/record)</param>
        /// <returns>true if successful</returns>
        public static bool DeleteCert(Languages l, SmartCard myCard, string AID, string FID, string RNR, bool CertDeletable)
        {
            return DeleteCert(l, myCard, AID, FID, RNR, CertDeletable, false);
        }

        /// <summary>
        /// Delete certificate from card.
        /// </summary>
        /// <param name="l">Language</param>
        /// <param name="myCard">SmartCard instance</param>
        /// <param name="AID">DF of card file</param>
        /// <param name="FID">Card file ID in DF</param>
        /// <param name="RNR">Record number if necessary</param>
        /// <param name="CertDeletable">true if certificate file/record can only be deleted by file recreation (static mode file/record)</param>
        /// <param name="bSilent">if true no message shown</param>
        /// <returns>true if successful</returns>
        public static bool DeleteCert(Languages l, SmartCard myCard, string AID, string FID, string RNR, bool CertDeletable,
            bool bSilent)
        {
            // Other languages get no prompt, so bConfirm stays true and the delete goes ahead
            // without asking.
            bool bConfirm = true;

            if (!bSilent)
            {
                if (l == Languages.German)
                {
                    bConfirm = MessageBox.Show("Möchten Sie das Zertifikat wirklich löschen ?", "",
                        MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK;
                }
                else if (l == Languages.English)
                {
                    bConfirm = MessageBox.Show("Do you really want to delete this certificate?", "",
                        MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK;
                }
            }

            if (bConfirm)
            {
                // CertDeletable is forwarded but deleteCertificate decides only by RNR whether to
                // delete a file or clear a record.
                if (deleteCertificate(myCard, AID, FID, RNR, CertDeletable).Success)
                {
                    if (!bSilent)
                    {
                        if (l == Languages.German)
                            MessageBox.Show("Zertifikat erfolgreich geöscht !");
                        else if (l == Languages.English)
                            MessageBox.Show("Certificate deleted successfully!");
                    }
                    return true;
                }
                else
                {
                    if (!bSilent)
                    {
                        if (l == Languages.German)
                            MessageBox.Show("Löschen des Zertifikats fehlgeschlagen !");
                        else if (l == Languages.English)
                            MessageBox.Show("Error deleting certificate");
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// save a certificate to file using dialog box
        /// </summary>
        /// <param name="l">Language</param>
        /// <param name="myX509Cert">Certificate to be saved</param>
        public static void saveCert(Languages l, X509Certificate2 myX509Cert)
        {
            SaveFileDialog DLG = new SaveFileDialog();

            // For a language other than German or English, the dialog has no title or filter.
            if (l == Languages.German)
            {
                DLG.Title = "Zertifikat speichen unter";
                DLG.Filter = "Zertifikatsdatei|*.crt";
            }
            else if (l == Languages.English)
            {
                DLG.Title = "Save certificate as";
                DLG.Filter = "Certificate File|*.crt";
            }

            // The raw DER bytes are saved under a .crt name; no PEM encoding is done.
            if ((myX509Cert != null) && (DLG.ShowDialog() == DialogResult.OK))
                File.WriteAllBytes(DLG.FileName, myX509Cert.RawData);
        }

        /// <summary>
        /// Check if Certificate is in private store
        /// </summary>
        /// <param name="Cert">Certificate to check</param>
        /// <returns>true if in current_user\my store</returns>
        public static bool CertInPrivateStore(X509Certificate2 Cert)
        {
            return CertInStore(Cert, StoreLocation.CurrentUser, StoreName.My);
        }

        /// <summary>
        /// Check if Certificate is in machine() store
        /// </summary>
        /// <param name="Cert">Certificate to check</param>
        /// <returns>true if in local_machine\my store</returns>
        public static bool CertInMachineStore(X509Certificate2 Cert)
        {
            return CertInStore(Cert, StoreLocation.LocalMachine, StoreName.My);
        }

        /// <summary>
        /// check if Certificate is in location/store given
        /// </summary>
        /// <param name="Cert">Certificate to check</param>
        /// <param name="location">Location (CurrentUser / LocalMachine)</param>
        /// <param name="name">Name (My)</param>
        /// <returns>true if store contains our certificate</returns>
        private static bool CertInStore(X509Certificate2 Cert, StoreLocation location, StoreName name)
        {
            if (Cert == null)
                return false;
            X509Store store = new X509Store(name, location);
            if (store == null)
                return false;
            store.Open(OpenFlags.ReadOnly);
            // Matches by exact raw bytes, so the same key in a re-issued certificate doesn't
            // count. If an exception occurs while searching, the store isn't closed.
            foreach (X509Certificate2 instore in store.Certificates)
            {
                if (CertHelper.equalByteArray(instore.RawData, Cert.RawData))
                {
                    store.Close();
                    return true;
                }
            }
            store.Close();
            return false;
        }
    }
}
