/*
 * Builds and reads the JSON status envelope exchanged with the web services, and converts text to
 * numbers without throwing. Each parser writes its ref output only on success and returns false
 * otherwise, so a caller can preload a default. PlayTimeDurationMS chains two ParseDecimal calls
 * into a duration scaled by 1000.
 */
using System;
using System.Globalization;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ELLEDEX.COMMON
{

    public static class MMJsonHelper
    {
        // Create JSON web response.
        public static string WebResponse(int sts, string message, object result)
        {
            return
                JsonConvert.SerializeObject(new MM_MESSAGE { mmStatus = sts, mmMessage = message, mmResult = result },
                    Formatting.None);
        }

        // Create message object from JSON web response.
        public static MM_MESSAGE WebResponse(string responseText)
        {
            try
            {
                return JsonConvert.DeserializeObject<MM_MESSAGE>(responseText);
            }
            catch (Exception ex)
            {
                // Bad JSON does not throw here: the exception's HResult becomes the status, so it
                // reads like any nonzero service error.
                return new MM_MESSAGE { mmStatus = ex.HResult, mmMessage = ex.Message, mmResult = null };
            }
        }

        // Parse web response, return true if no error.
        public static bool WebResponseSuccess(string response)
        {
            try
            {
                // The status is compared as text, so 0 and "0" both succeed; a missing mmStatus or
                // malformed JSON throws here and ends as false.
                if (JObject.Parse(response)["mmStatus"].ToString() == "0")
                        return true;
            }
            catch
            {
            }
            return false;
        }

        public static bool ParseInt(string _in, ref int _out)
        {
            try
            {
                if (int.TryParse(_in, out int _src))
                {
                    _out = _src;
                    return true;
                }
            }
            catch
            {

            }
            return false;
        }

        public static bool ParseUInt(string _in, ref UInt32 _out)
        {
            try
            {
                if (UInt32.TryParse(_in, out UInt32 _src))
                {
                    _out = _src;
                    return true;
                }
            }
            catch
            {

            }
            return false;
        }

        public static bool ParseIntAsHex(string _in, ref int _out)
        {
            try
            {
                // Only a lowercase "0x" prefix is stripped: "0x1A" and "1A" give 26, "0X1A" fails,
                // and null throws inside the try and returns false; HexNumber reads the digits as
                // a bit pattern, so "FFFFFFFF" yields -1.
                if (_in.StartsWith("0x"))
                    _out = int.Parse(_in.Substring(2), NumberStyles.HexNumber);
                else
                    _out = int.Parse(_in, NumberStyles.HexNumber);
                return true;
            }
            catch
            {
            }
            return false;
        }

        public static bool ParseUIntAsHex(string _in, ref uint _out)
        {
            try
            {
                if (_in.StartsWith("0x"))
                    _out = uint.Parse(_in.Substring(2), NumberStyles.HexNumber);
                else
                    _out = uint.Parse(_in, NumberStyles.HexNumber);
                return true;
            }
            catch
            {
            }
            return false;
        }

        public static bool ParseDecimal(string _in, ref decimal _out)
        {
            try
            {
                // Invariant culture with NumberStyles.Number accepts a point and thousands
                // separators, so "1,234.5" gives 1234.5 on any machine.
                if (decimal.TryParse(_in, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal result))
                {
                    _out = result;
                    return true;
                }
            }
            catch
            {

            }
            return false;
        }

        public static int PlayTimeDurationMS(String mmStartTime, String mmEndTime)
        {
            var dStart = (decimal)0;
            var dEnd = (decimal)0;

            if (ParseDecimal(mmStartTime, ref dStart) &&
                    ParseDecimal(mmEndTime, ref dEnd))
            {
                // Example: "1.5" to "3.25" gives 1.75, scaled to 1750; an unparsable string or an
                // end not after the start returns 0.
                decimal dDuration = (dEnd - dStart);
                if (dDuration > 0)
                {
                    dDuration = 1000 * dDuration;
                    // The cast truncates, so a 0.0004 difference becomes 0.
                    return (int)(dDuration);
                }
            }
            return 0;
        }
    }
}
