/*
 * Turns browser JSON requests into command objects and builds every JSON reply those commands send
 * back. createBrowserCmd reads the action name and returns the matching command, which keeps the
 * request. That command's proceed then answers through constructResponse or one of the
 * constructError helpers. Every reply echoes the request's action, id and readername, adds apiver
 * and an error object with a numeric code and text, and puts the command output under response.
 * Codes used here are 0 success, 1 no reader, 2 empty reader, 3 communication, 4 invalid
 * parameter, 99 unknown and 100 wrong PIN.
 */
using System;
using System.Text;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LorreLia
{
    /**
        Structure of a browser input message
        {
        'action':'Action',          // GetVersion,ListReaders,GetCardInfo,GetCardStructure,GetPinStatus,VerifyPin,ChangePin,ResetPin,ShowMessage,Transmit,GetCertificate,BeginTransaction,EndTransaction  ... (s.USCBWGsaveR documentation)
        'id':9876,                  // request id  any integer value
        'readername':'Gemalto'      // Name of the reader to be used for SmartCard connection
        'payload':                  // depending on command any set of parameters
                  {
                  },
        }

        Answer is 1:1 the same structure but appended result attribute al last
        {
        'action':... 
        'id':...
        'readername':...
        'payload':...
        'result':...              // string with the result of the command...
        }
     */
    public class BrowserCmdFactory
    {
        //  property and values of browser JSON commands
        public const string PROP_ACTION = "action";
        public const string PROP_ID = "id";
        public const string PROP_READER = "readername";
        public const string PROP_APIVER = "apiver";
        
        
        //  property of browser JSON respose
        public const string PROP_ERR = "error";
        public const string PROP_RESPONSE = "response";
        public const string PROP_ERR_CODE = "code";
        public const string PROP_ERR_TEXT = "text";

        /// <summary>
        /// Sent as apiver in every reply, whatever apiver the request carried.
        /// </summary>
        public const int APIVER_CURRENT = 1;


        public static bool StringToByte(string sData, out byte bByte)
        {
            if (sData.Length != 2)
            {
                bByte = 0x00;
                return false;
            }
            ASCIIEncoding encoding = new ASCIIEncoding();
            bByte = encoding.GetBytes(sData)[0];
            return true;
        }

        /**
         Create an object implementing according to the name of the command in the
         received JSON messsage object.
         */
        public static IBrowserCmd createBrowserCmd(JObject RequestData)
        { // create Browser Command

            // An explicit string cast gives null for a missing action, and that maps to unknownCMD
            // just like an unrecognised name.
            string action = (string)RequestData[PROP_ACTION];
            if (action == null)
            {
                return new unknownCMD(RequestData);
            }
            // ToLower makes matching case-insensitive, so "GetCardInfo" and "getcardinfo" pick the
            // same command. Each command gets the request object itself and reads its payload
            // later in proceed.
            switch (action.ToLower())
            {
                case "transmit": return new transmitCMD(RequestData);
                case "getcertificate": return new getCertificateCMD(RequestData);
                case "updatecertificate": return new updateCertificateCMD(RequestData);
                case "signandgetcert": return new signAndGetCertCMD(RequestData);
                case "initpin": return new initPinCMD(RequestData);
                case "verifypin": return new verifyPinCMD(RequestData);
                case "changepin": return new changePinCMD(RequestData);
                case "resetpin": return new resetPinCMD(RequestData);
                case "showmessage": return new showMessageCMD(RequestData);
                case "getpinstatus": return new getPinStatusCMD(RequestData);
                case "getcardinfo": return new getCardInfoCMD(RequestData);
                case "getcardstructure": return new getCardStructureCMD(RequestData);
                case "getversion": return new getVersionCMD(RequestData);
                case "listreaders": return new listReadersCMD(RequestData);
                case "reconnect": return new reConnectCMD(RequestData);
                case "begintransaction": return new beginTransactionCMD(RequestData);
                case "endtransaction": return new endTransactionCMD(RequestData);
                default: return new unknownCMD(RequestData);
            } // switch (action.ToLower());
        }


        //  create JSON response for error result
        public static JObject ERROR_SUCCESS
        {
            // A new object is built on each read, so a caller that changes the returned error
            // cannot alter later success replies.
            get
            {
                return new JObject()
                    {
                    {PROP_ERR_CODE, 0},
                    {PROP_ERR_TEXT, ""},
                    };
            } // GET
        }

        /// <summary>
        /// Builds successful replies: the command output goes under response and the error object,
        /// usually ERROR_SUCCESS, goes under error.
        /// </summary>
        public static JObject constructResponse(JObject Request, JObject Error, JObject Response)
        { // constructResponse()

            return new JObject()
            {
                {PROP_ACTION, Request.GetValue(PROP_ACTION)},
                {PROP_ID, Request.GetValue(PROP_ID) },
                {PROP_READER, Request.GetValue(PROP_READER) },
                {PROP_APIVER, APIVER_CURRENT},
                {PROP_ERR, Error},
                {PROP_RESPONSE, Response },
            };
        } // constructResponse()

        /// <summary>
        /// Same reply as above, for commands whose output is a JSON array rather than an object.
        /// </summary>
        public static JObject constructResponse(JObject Request, JObject Error, JArray Response)
        { // constructResponse()

            return new JObject()
            {
                {PROP_ACTION, Request.GetValue(PROP_ACTION)},
                {PROP_ID, Request.GetValue(PROP_ID) },
                {PROP_READER, Request.GetValue(PROP_READER) },
                {PROP_APIVER, APIVER_CURRENT},
                {PROP_ERR, Error},
                {PROP_RESPONSE, Response },
            };
        } // constructResponse()

        /// <summary>
        /// Reply whose response is an empty string, for results that carry only an error object.
        /// </summary>
        public static JObject constructResponse(JObject Request, JObject Error)
        { // constructResponse()

            return new JObject()
            {
                {PROP_ACTION, Request.GetValue(PROP_ACTION)},
                {PROP_ID, Request.GetValue(PROP_ID) },
                {PROP_READER, Request.GetValue(PROP_READER) },
                {PROP_APIVER, APIVER_CURRENT},
                {PROP_ERR, Error},
                {PROP_RESPONSE, "" },
            };
        } // constructResponse()
        /// <summary>
        /// Code 99 is the fallback for failures that have no more specific code.
        /// </summary>
        public static JObject constructErrorUnknown(JObject Request)
        { // constructError()
            JObject jError = new JObject();
            jError.Add(PROP_ERR_CODE, 99);
            jError.Add(PROP_ERR_TEXT, "unknown error");

            return constructError(Request, jError);
        } // constructErrorUnknown()

        public static JObject constructErrorNoReader(JObject Request)
        { // construceErrorNoReader()
            JObject jError = new JObject();
            jError.Add(PROP_ERR_CODE, 1);
            jError.Add(PROP_ERR_TEXT, "reader not available");

            return constructError(Request, jError);

        } // constructErrorNoReader()

        /// <summary>
        /// Code 2 differs from code 1: the reader is present but holds no card.
        /// </summary>
        public static JObject constructErrorNoCard(JObject Request)
        { // constructErrorNoCard()
            JObject jError = new JObject();
            jError.Add(PROP_ERR_CODE, 2);
            jError.Add(PROP_ERR_TEXT, "reader is empty");

            return constructError(Request, jError);

        } // constructErrorNoCard()

        /// <summary>
        /// Code 3 marks card communication failures. A nonzero status word is appended as four hex
        /// digits, so "select failed" with SW 0x6A82 becomes "select failed | SW: 6A82". SW 0, the
        /// default, adds nothing.
        /// </summary>
        public static JObject constructErrorComm(JObject Request, string sMessage, short SW = 0)
        { // constructErrorComm()
            JObject jError = new JObject();
            jError.Add(PROP_ERR_CODE, 3);
            if (SW != 0)
            {
                jError.Add(PROP_ERR_TEXT, sMessage + " | SW: " + SW.ToString("X4"));
            }
            else
            {
                jError.Add(PROP_ERR_TEXT, sMessage);
            }

            return constructError(Request, jError);
        } // constructErrorComm()

        /// <summary>
        /// Code 4 is the answer to any missing or malformed payload field in the commands shown.
        /// </summary>
        public static JObject constructErrorParam(JObject Request)
        { // construceErrorParam()
            JObject jError = new JObject();
            jError.Add(PROP_ERR_CODE, 4);
            jError.Add(PROP_ERR_TEXT, "Invalid parameter");

            return constructError(Request, jError);
        } // construceErrorParam()

        /// <summary>
        /// Code 100, returned for example when the card answers a write with status 6982.
        /// </summary>
        public static JObject constructErrorWrongPin(JObject Request)
        { // constructErrorWrongPin()
            JObject jError = new JObject();
            jError.Add(PROP_ERR_CODE, 100);
            jError.Add(PROP_ERR_TEXT, "wrong Pin");

            return constructError(Request, jError);
        } // constructErrorWrongPin()

        /// <summary>
        /// Common builder behind all error helpers. Its reply has the same shape as the
        /// two-argument constructResponse, with an empty string as response.
        /// </summary>
        public static JObject constructError(JObject Request, JObject jError)
        { // constructError()
            return new JObject()
            {
                            {PROP_ACTION, Request.GetValue(PROP_ACTION)},
                            {PROP_ID, Request.GetValue(PROP_ID) },
                            {PROP_READER, Request.GetValue(PROP_READER) },
                            {PROP_APIVER, APIVER_CURRENT},
                            {PROP_ERR, jError},
                            {PROP_RESPONSE, "" },
            };
        } // constructError()


    }// class BrowserCmdFactory
}
