/*
 * Downloads a named background image from the server's stored files and writes it into the local
 * wallpaper folder. It returns the written path, or null on any failure. GetBackgroundImagePath
 * lists the server directory and takes the first entry whose path contains the requested name. It
 * fetches that entry as UBJSON bytes and uses the ByteArrayRocks.Locate extension to find the
 * payload header. It then skips the type marker and its length field and writes the remaining
 * bytes to disk.
 */
using System;
using System.Windows.Forms;
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Linq;
using ELLEDEX.COMMON;
using System.IO;
using System.IO.Compression;

namespace ZalmeRex
{
    public static class _NXAPI
    {
        public static string GetBackgroundImagePath(string fileName)
        {
            try
            {
                // Only _myApi gets a value here; myApi is filled in later with the per-file URL,
                // once a matching directory entry is found.
                string myApi, _myApi = "https://" + Program._cred.MM_CRD_IPV4_ADDRESS + ":" + Program._cred.MM_CRD_PORT_ACCESS + "/ec2/listDirectory";

                // The user name and password are stored Base64-encoded in the credentials and are
                // decoded on each request. An empty or null reply skips straight to the null
                // result.
                string responseFromServer = MMWebReq.Get_s("application/json; charset=utf-8",
                                                          _myApi,
                                                          MMIPHelper.DecodeBase64(Program._cred.MM_CRD_USER_NAME),
                                                          MMIPHelper.DecodeBase64(Program._cred.MM_CRD_PASSWORD),
                                                          Program.GetAPIToken());
                if (!String.IsNullOrEmpty(responseFromServer))
                {
                    List<nxResourceDirectory> dirs = JsonConvert.DeserializeObject<List<nxResourceDirectory>>(responseFromServer);

                    foreach (nxResourceDirectory resource in dirs)
                    {
                        // Matching is a plain substring test, so "a.png" also matches "data.png".
                        // The first match in server order wins, and the loop never looks further.
                        if (resource.path.Contains(fileName))
                        {
                            myApi = "https://" + Program._cred.MM_CRD_IPV4_ADDRESS + ":" + Program._cred.MM_CRD_PORT_ACCESS + "/ec2/getStoredFile?format=ubjson&folder=" + resource.path;
                            byte[] ubResponse = MMWebReq.Get_b("application/ubjson; charset=utf-8",
                                                              myApi,
                                                              MMIPHelper.DecodeBase64(Program._cred.MM_CRD_USER_NAME),
                                                              MMIPHelper.DecodeBase64(Program._cred.MM_CRD_PASSWORD),
                                                              Program.GetAPIToken());
                            // An empty download leaves the loop through break, so the method falls
                            // through to return null.
                            if (ubResponse.Length == 0)
                                break;
                            byte[] arrayHeader = new byte[] { 0x5b, 0x24, 0x55, 0x23 };
                            int index = 0;
                            // Locate returns every offset, but only the first is used. If the
                            // header is absent, index stays 0, so reading starts four bytes in, as
                            // if the header were at the very start.
                            foreach (var matchingIndex in ByteArrayRocks.Locate(ubResponse, arrayHeader))
                            {
                                index = matchingIndex;
                                break;
                            }
                            // i points at the type marker that follows the header. Worked example:
                            // a header at offset 10 gives i = 14; a marker of 0x49 reads the
                            // length from bytes 15 and 16 and moves i to 17, so the write below
                            // starts at byte 17.
                            var i = index + arrayHeader.Length;
                            var typeMarker = ubResponse[i];
                            int length;
                            string wallpaperPath;
                            switch (typeMarker)
                            {
                            case 0x55:  // uint8 type
                            case 0x69:  // int8 type
                                length = ubResponse[i + 1];
                                i += 2;
                                break;

                            case 0x49:  // int16 type
                                length = BitConverter.ToInt16(ubResponse, i + 1);
                                i += 3;
                                break;

                            case 0x6c:  // int32 type
                                    length = BitConverter.ToInt32(ubResponse, i + 1);
                                    i += 5;
                                    break;

                            // Any other marker throws, and the outer catch turns that into a null
                            // return.
                            default:
                                length = 0;
                                    throw new ArgumentException("GetBackgroundImagePath", "Invalid UBJSON format discovered");
                            }

                            // GetFullPath resolves segments such as "..", so a name that climbs
                            // out of the folder resolves outside it. Such a name is rejected
                            // before any file is created.
                            string wallpaperFolder = Path.GetFullPath(@"C:\multimedia\wallpaper\");
                            wallpaperPath = @"C:\multimedia\wallpaper\" + fileName;
                            if (!Path.GetFullPath(wallpaperPath).StartsWith(wallpaperFolder, StringComparison.OrdinalIgnoreCase))
                                throw new ArgumentException("Background image file name must stay inside the wallpaper folder", "fileName");
                            // FileMode.Create replaces an existing file of the same name. The
                            // bytes written run from i to the end of the response.
                            using(FileStream file = new FileStream(wallpaperPath, FileMode.Create))
                            {
                                file.Write(ubResponse, i, ubResponse.Length - i);
                                file.Close();
                            }
                            return wallpaperPath;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                MMDebug.ConsoleWriteLineDbg(1,ConsoleColor.Black, "{0} SetBackgroundImage Exception caught.", ex);
            }
            return null;
        }
    }


    static class ByteArrayRocks
    {
        static readonly int[] Empty = new int[0];

        /// <summary>
        /// Tries every start offset and collects each one where the candidate matches, so
        /// overlapping hits are all reported: searching {1,1,1} for {1,1} gives {0,1}. Null or
        /// empty inputs, or a candidate longer than the array, give the shared empty array.
        /// </summary>
        public static int[] Locate(this byte[] self, byte[] candidate)
        {
            if (IsEmptyLocate(self, candidate))
                return Empty;

            var list = new List<int>();

            for (int i = 0; i < self.Length; i++)
            {
                if (IsMatch(self, i, candidate))
                    list.Add(i);
            }

            return list.Count == 0 ? Empty : list.ToArray();
        }

        static bool IsMatch(byte[] array, int position, byte[] candidate)
        {
            // Fails early when fewer than candidate.Length bytes remain, which keeps the compare
            // loop inside the array at the last offsets.
            if (candidate.Length > (array.Length - position))
                return false;

            for (int i = 0; i < candidate.Length; i++)
                if (array[position + i] != candidate[i])
                    return false;

            return true;
        }

        static bool IsEmptyLocate(byte[] array, byte[] candidate)
        {
            return array == null
                || candidate == null
                || array.Length == 0
                || candidate.Length == 0
                || candidate.Length > array.Length;
        }
    }
}
