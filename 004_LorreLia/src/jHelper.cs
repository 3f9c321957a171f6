/*
 * Static helpers that pull typed values out of Newtonsoft JSON tokens. The strict getters throw on
 * a null token or on a value they cannot convert. The OrDefault, OrEmpty and OrFalse variants wrap
 * them, catch any exception and return the given fallback.
 */
using System;


using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LorreLia
{
    public class jHelper
    {
        public static string getStringOrEmpty(JToken jData) { return getStringOrDefault(jData, ""); }

        public static string getStringOrDefault(JToken jData, string sDefault)
        {
            try
            {
                return getString(jData);
            }
            catch
            {
                return sDefault;
            }
        }
        /// <summary>
        /// A JSON null value casts to a null string, so both an absent token and an explicit null
        /// throw.
        /// </summary>
        public static string getString(JToken jData)
        {
            if (jData == null) { throw new Exception("Token data is null!"); }
            
            string? data = (string)jData;
            if (data == null) { throw new Exception("String data is null!"); }
            return data;
        }


        public static int getIntOrDefault(JToken jData, int iDefault)
        {
            try
            {
                return getInt(jData);
            }
            catch
            {
                return iDefault;
            }

        }
        /// <summary>
        /// The token is read as a string and passed to Convert.ToInt32, so both 12 and "12" give
        /// 12. Text that is not a decimal integer throws.
        /// </summary>
        public static int getInt(JToken jData)
        {
            if (jData == null) { throw new Exception("Token data is null!"); }
            return Convert.ToInt32((string)jData);
        }

        /// <summary>
        /// Expects exactly one hex-coded byte: "3F" returns 0x3F, while "", "3F00" or text that
        /// does not decode all throw.
        /// </summary>
        public static byte getByte(JToken jData)
        {            
            if (jData == null) { throw new Exception("String data is null!"); }

            string data = (string)jData;
            if (data == "") { throw new Exception("String is empty!"); }

            byte[] bData = libPCSC.HelperClass.HexStringToByte(data);
            if (bData == null) { throw new Exception("Not a byte String!"); }
            if (bData.Length != 1) { throw new Exception("String is too long!"); }

            return bData[0];
        }

        public static bool getBoolOrFalse(JToken jData)
        {
            try
            {
                return getBool(jData);
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Has no null check or fallback; any exception from the conversion reaches the caller.
        /// </summary>
        public static bool getBool(JToken jData)
        {
            return jData.Value<bool>();
        }
    }

}
