/*
 * Handles the UpdateCertificate request: it writes caller-supplied hex data to the card, either
 * into one record or over the whole selected file. proceed checks the payload first, then selects
 * the application and file and writes, all in one card transaction. A write refused with status
 * 6982 is reported as the wrong-PIN error (code 100). Other card failures become communication
 * errors with their status word, and success returns the final status word.
 */
using System;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LorreLia
{
    public class updateCertificateCMD : CardBrowserCMD
    {
        /**
           Struktur des Request Objekt data:
             {
                'action':'UpdateCertificate',
                'id':,
                'readername':,
                'payload':{ 
                        “aid”:,
                        “ef”:”File“,            // required
                        “record”:”Record Number“,   // optional, if empty write EF
                        “data”:”Certificate data“,  // required 
                       }
           }
       */

        public updateCertificateCMD(JObject RequestData) : base(RequestData)
        {

        }

        public override JObject proceed(libSmartCard.SmartCard myCard)
        {
            JArray sw_list = new JArray();
            libSmartCard.CardFactory cardfactory = new libSmartCard.CardFactory();
            libSmartCard.CardResponse response = null;
            JObject output = new JObject();

            string aid;
            string ef;
            string record;
            string data;

            byte i_record = 0;

            byte[] bData;

            try
            {
                aid = (string)myData["payload"]["aid"];
                ef = (string)myData["payload"]["ef"];
                // record is optional, so a null here is not an error; it is handled below.
                record = (string)myData["payload"]["record"];

                data = (string)myData["payload"]["data"];
                if ((aid == null) || (ef == null) || (data == null))
                {
                    return BrowserCmdFactory.constructErrorParam(myData);
                }
                //Test aid if empty
                if ((aid == "") || (ef == "") || (data == ""))
                {
                    return BrowserCmdFactory.constructErrorParam(myData);
                }
                
                // The data must decode as hex; only a null result from HexStringToByte is refused.
                bData = libPCSC.HelperClass.HexStringToByte(data);
                if (bData == null)
                {
                    return BrowserCmdFactory.constructErrorParam(myData);
                }
                // An absent record becomes "", which later selects writeBinaryFile. A record that
                // is given must be a decimal byte from 0 to 255.
                if (record != null)
                {
                    if ((record != "") && (!byte.TryParse(record, out i_record)))
                    {
                        return BrowserCmdFactory.constructErrorParam(myData);
                    }
                }
                else record = "";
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
                // The finally block ends this transaction on every exit from the try, including
                // the early error returns.
                myCard.BeginTransaction();
                // First do a select on the AID
                response = myCard.SelectApplicationbyAppID(aid);
                if (response.Success == false)
                {
                    return BrowserCmdFactory.constructErrorComm(myData, response.ResponseHexString, response.SW);
                }

                response = myCard.SelectFilebyID(ef);
                if (response.Success == false)
                {
                    return BrowserCmdFactory.constructErrorComm(myData, response.ResponseHexString, response.SW);
                }
                // With a record, updateRecord writes bData into record i_record; otherwise
                // writeBinaryFile writes it to the selected file.
                if (record != "")
                {
                    response = myCard.updateRecord(i_record, bData);
                }
                else
                {
                    response = myCard.writeBinaryFile(bData);
                };

                if (response.Success == false)
                {
                    if (response.SW == 0x6982) // security status not satisfied
                    {
                        return BrowserCmdFactory.constructErrorWrongPin(myData);
                    }

                    return BrowserCmdFactory.constructErrorComm(myData, response.ResponseHexString, response.SW);
                }

                //Last always the SW
                output.Add("statusword", response.SW.ToString("X"));
            }
            catch (Exception e)
            {
                // Any exception from the card calls becomes a communication error carrying only
                // its message.
                return BrowserCmdFactory.constructErrorComm(myData, e.Message);
            }
            finally
            {
                myCard.EndTransaction();
            }
            // Reached only after a successful write; response then carries only statusword.
            return BrowserCmdFactory.constructResponse(myData, BrowserCmdFactory.ERROR_SUCCESS, output);

        }

    }
}
