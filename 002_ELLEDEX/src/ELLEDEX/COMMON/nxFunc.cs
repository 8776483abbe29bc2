/*
 * Reads a module's major API version by fetching /api/moduleInformation over plain HTTP with
 * MMWebReq.Get_s and deserializing the JSON into RootInfo. It returns 5 when the request yields
 * null or empty, when the reply's error field is not "0", or when any exception occurs.
 */
using System;
using Newtonsoft.Json;
using ELLEDEX.COMMON;

namespace ELLEDEX.COMMON
{
    //*****************************************************************************
    public static class nxFunc
    {
        //*****************************************************************************
        public static int nxGetMajorVersion(string addr, int port)
        {
            int majorVersion = 5; // default to version 5

            try
            {
                /*http://<addr>:<port>/api/moduleInformation*/
                string url = "http://" + addr + ":" + port + "/api/moduleInformation";

                string response = MMWebReq.Get_s("application/json; charset=utf-8", url, null, null);

                if (!string.IsNullOrEmpty(response))
                {
                    RootInfo jsonResponse = JsonConvert.DeserializeObject<RootInfo>(response);

                    // Only error "0" counts as success. The version text is then cut to its first
                    // character, so "6.1.2" becomes "6" before parsing. An empty version makes
                    // Remove throw, which is caught and yields 5.
                    if(jsonResponse.error == "0")
                    {
                        /*keep only the first character of the version*/
                        jsonResponse.reply.version = jsonResponse.reply.version.Remove(1, jsonResponse.reply.version.Length - 1);

                        MMJsonHelper.ParseInt(jsonResponse.reply.version, ref majorVersion);

                        return majorVersion;
                    }

                    else
                    {
                        throw new ArgumentException("error: " + jsonResponse.error);
                    }
                }

                else
                {
                    throw new ArgumentException("null response");
                }
            }
            catch (Exception e)
            {
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "Error: nxGetMajorVersion: " + e.Message);
            }

            return majorVersion;
        }
    }
}
