/*
 * Handles the SignAndGetCert request: it reads a certificate from the card and has the card sign
 * or decrypt the caller's hex data with a referenced key. proceed first checks the whole payload
 * and answers any missing, empty or malformed field with the invalid-parameter error; only after
 * that does it need a card. Inside one card transaction it selects the application and file, reads
 * the certificate by record or as the whole file, and sets the security environment. It then sizes
 * the input from the certificate's key, pads it for RSA decryption, and sends it to the card. The
 * reply holds the certificate and the result as hex, plus the final status word.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace LorreLia
{
    public class signAndGetCertCMD : CardBrowserCMD
    {
        /**
        Struktur des Request Objekt data:
          {
           'action':'SignAndGetCert',
           'id':,
           'readername':,
           'payload':{ 
                    “data”:”Hex - Coded data to be signed“,
                    “aid”:,
                    “ef”:”File“,                                    // required
                    “record”:”Record Number“,                       // optional, if empty read  EF 
                    “keyid”:"Key ID",                               // required
                    “decryption”:true/false,                        // required; true -> “Need encryption or decryption”; false -> only sign
                    “algoid”:"Algorithm ID",                   // optional
                   }
        }
        */

        public signAndGetCertCMD(JObject RequestData) : base(RequestData)
        {

        }

        public override JObject proceed(libSmartCard.SmartCard myCard)
        {
            JArray sw_list = new JArray();
            libSmartCard.CardFactory cardfactory = new libSmartCard.CardFactory();
            libSmartCard.CardResponse response = null;
            JObject output = new JObject();

            string aid = "";
            string ef = "";
            string record = "";
            string algoid = "";
            string strData = "";
            string keyid = "";
            byte i_record = 0;
            byte[] bKeyId = null;
            byte i_algoid = 0;
            bool cryptoOperation = false;
            byte[] bInput = null;

            try
            {
                aid = (string)myData["payload"]["aid"];
                ef = (string)myData["payload"]["ef"];
                keyid = (string)myData["payload"]["keyid"];
                // getBool has no fallback, so a missing or unconvertible decryption flag throws
                // here, and the catch below answers with the invalid-parameter error.
                cryptoOperation = jHelper.getBool(myData["payload"]["decryption"]);

                strData = (string)myData["payload"]["data"];
                if ((aid == null) || (ef == null) || (strData == null) || (keyid == null))
                {
                    return BrowserCmdFactory.constructErrorParam(myData);
                }
                //Test aid if empty
                if ((aid == "") || (ef == "") || (strData == "") || (keyid == ""))
                {
                    return BrowserCmdFactory.constructErrorParam(myData);
                }

                // Key ID must be exactly one hex coded byte
                bKeyId = libPCSC.HelperClass.HexStringToByte(keyid);
                if (bKeyId == null)
                {
                    return BrowserCmdFactory.constructErrorParam(myData);
                }

                if (bKeyId.Length != 1)
                {
                    return BrowserCmdFactory.constructErrorParam(myData);
                }

                // An odd count of hex digits cannot form whole bytes. With the length check below,
                // "A1B2" passes as two bytes while "A1B" is refused.
                if (((strData.Length) % 2) == 1)
                {
                    return BrowserCmdFactory.constructErrorParam(myData);
                }

                // Test if data is completely hex coded
                bInput = libPCSC.HelperClass.HexStringToByte(strData);
                if (bInput == null)
                {
                    return BrowserCmdFactory.constructErrorParam(myData);
                }

                // The decoded length must be exactly half the digit count, so a decoding that lost
                // or merged characters is refused.
                if (bInput.Length != strData.Length / 2)
                {
                    return BrowserCmdFactory.constructErrorParam(myData);
                }

                // record is parsed as a decimal byte from 0 to 255: "1" gives record 1, while
                // "256" or "0A" are refused. An empty or absent record later selects a whole-file
                // read.
                record = NullOrEmpty((string)myData["payload"]["record"]);
                if ((record != "") && (!byte.TryParse(record, out i_record)))
                {
                    return BrowserCmdFactory.constructErrorParam(myData);
                }

                algoid = NullOrEmpty((string)myData["payload"]["algoid"]);

                if (algoid != "")
                {
                    int algo = libPCSC.HelperClass.HexStringToInt(algoid);
                    if (algo == -1)
                    {
                        return BrowserCmdFactory.constructErrorParam(myData);
                    }

                    // The cast keeps only the low eight bits of the parsed value. Without an
                    // algoid, i_algoid stays 0.
                    i_algoid = (byte)algo;
                };
            }
            catch (Exception)
            {
                return BrowserCmdFactory.constructErrorParam(myData);
            } // try

            //Begins - Is a card in the reader
            if (myCard == null)
            {
                //No card in reader
                return BrowserCmdFactory.constructErrorNoReader(myData);

            }
            //Ends - Is a card in the reader

            //Start transaction
            try
            {
                // Everything from here runs in one card transaction. The finally block ends it on
                // every exit from this try, including the early error returns.
                myCard.BeginTransaction();

                // Application select
                response = myCard.SelectApplicationbyAppID(aid);
                // Each card step stops at the first failure and reports the card's response bytes
                // and status word as a communication error (code 3).
                if (response.Success == false)
                {
                    return BrowserCmdFactory.constructErrorComm(myData, response.ResponseHexString, response.SW);
                }

                response = myCard.SelectFilebyID(ef);
                if (response.Success == false)
                {
                    return BrowserCmdFactory.constructErrorComm(myData, response.ResponseHexString, response.SW);
                }

                // record was turned into "" when absent, so this chooses between reading one
                // record and reading the whole selected file.
                if (record != "")
                {
                    response = myCard.readRecord(i_record);
                }
                else
                {
                    response = myCard.readBinaryFile();
                }

                if (response.Success == false)
                {
                    return BrowserCmdFactory.constructErrorComm(myData, response.ResponseHexString, response.SW);
                }

                // The certificate hex is stored before parsing. If the bytes are not a valid
                // certificate, the constructor throws and the catch returns a communication error
                // with the exception text instead.
                output.Add("certificate", response.ResponseHexString);
                X509Certificate2 clientcert = new X509Certificate2(response.Response);

                // The key reference comes from keyid. The fifth argument is 0xB8 when decryption
                // is requested and 0xB6 otherwise. The final flag is true only when an algoid was
                // given and the card's major version is not 4.
                response = myCard.MSESet(i_algoid, bKeyId[0], 0x84, 0x41, (cryptoOperation ? (byte)0xB8 : (byte)0xB6), (myCard.getMajorVersion() != 0x04 && algoid != "") ? true : false);
                if (response.Success == false)
                {
                    return BrowserCmdFactory.constructErrorComm(myData, response.ResponseHexString, response.SW);
                }

                // Key size in bytes from the certificate's public key: a 2048-bit RSA key gives
                // 256, a P-256 EC key gives 32. The key type comes from the key's OID (Mono reads
                // no EC key), an EC key's size from its encoded point 04 || X || Y.
                int nKeySize;
                bool isEC = clientcert.PublicKey.Oid.Value == "1.2.840.10045.2.1";
                // Any key type other than RSA or EC stops the command with a communication error
                // whose text ends in SW 6A80.
                if (clientcert.PublicKey.Oid.Value == "1.2.840.113549.1.1.1")
                {
                    nKeySize = clientcert.GetRSAPublicKey().KeySize / 8;
                }
                else if (isEC)
                {
                    nKeySize = (clientcert.PublicKey.EncodedKeyValue.RawData.Length - 1) / 2;
                }
                else
                {
                    return BrowserCmdFactory.constructErrorComm(myData, "Certificate does not contain a valid public key", 0x6A80);
                }

                List<byte> lKeyData = new List<byte>(nKeySize);
                // For RSA decryption the input is framed as 00 followed by the PKCS#1 v1.5 type 1
                // layout 00 01 FF..FF 00 data. For example, a 256-byte key with 32 data bytes
                // gives 00 00 01, then 221 FF bytes (the loop runs from i = 2 to 222), then 00 and
                // the data: 257 bytes in all. Input of exactly 256 bytes only gets the leading 00,
                // and longer input is refused. EC keys and plain signing pass the input unchanged.
                if (cryptoOperation && !isEC)
                {
                    if (bInput.Length < nKeySize)
                    {
                        lKeyData.Add(0x00);
                        lKeyData.Add(0x00);
                        lKeyData.Add(0x01);
                        for (int i = 2; i < (nKeySize - bInput.Length - 1); i++)
                        {
                            lKeyData.Add(0xFF);
                        }
                        lKeyData.Add(0x00);
                    }
                    else if (bInput.Length == nKeySize)
                    {
                        lKeyData.Add(0x00);
                    }
                    else
                    {
                        return BrowserCmdFactory.constructErrorParam(myData);
                    }

                    lKeyData.AddRange(bInput);
                    bInput = lKeyData.ToArray();
                }

                // SignData gets the framed block when padding was applied, and the same flag that
                // chose the security environment above.
                response = myCard.SignData(bInput, cryptoOperation);
                if (response.Success == false)
                {
                    return BrowserCmdFactory.constructErrorComm(myData, response.ResponseHexString, response.SW);
                }

                // signature is the card's response as hex. statusword is the SW in hex without
                // padding, for example 9000.
                output.Add("signature", response.ResponseHexString);

                //Last always the SW
                output.Add("statusword", response.SW.ToString("X"));
            }
            catch (Exception e)
            {
                // Exceptions from card calls or certificate parsing become a communication error
                // that carries only the exception message, with no status word.
                return BrowserCmdFactory.constructErrorComm(myData, e.Message);
            }
            finally
            {
                myCard.EndTransaction();
            }

            // Reached only when every step succeeded; response then carries certificate, signature
            // and statusword.
            return BrowserCmdFactory.constructResponse(myData, BrowserCmdFactory.ERROR_SUCCESS, output);

        }
    }
}
