/*
 * Validates input-source credentials taken from HTTP query strings, creates the input module that
 * matches each access group, and stores and reads media-source rows in the SQLite file named by
 * Program.SQL_FILE. BuildCredentials turns a request into an MM_CREDENTIALS object,
 * CheckCredentialsFormat checks its fields, and CheckCredentialsConnection picks an AltaTecBase
 * subclass by access group and reports that module's status. GetDataBaseSource, AddDataBaseSource
 * and RemDataBaseSource read, insert and delete rows keyed by the MM_MDA_GUID column.
 * ApplianceAddLocalInputs joins these steps under Program._mutexLock: it builds a module in start
 * mode, attaches stored sources and hands the module to MMComposer. Results go back to callers as
 * MMJsonHelper web-response strings, with 0 for success and -1 for failure.
 */
using System;
using System.Collections.Generic;
using ELLEDEX.COMMON;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.Sqlite;
using System.Net.Sockets;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using LantaTec;

namespace AltaTec
{
    public static class AltaTecHelper    
    {
        public static readonly object _accessLock = new object();

        /// <summary>
        /// The aliases share values with the base members, so NEW and QUERY both equal MM_NONE (0)
        /// and REGISTERED equals MM_UPDATE (3). A mode passed as REGISTERED therefore reaches a
        /// module as MM_UPDATE.
        /// </summary>
        public enum MM_MODE { MM_NONE, MM_START, MM_ADD, MM_UPDATE, NEW = MM_NONE, QUERY = MM_NONE, REGISTERED = MM_UPDATE };
        /// <summary>
        /// The input module is handed back through the ref parameter even when its status reports
        /// an error, so a caller can still use it. An access group with no branch below leaves
        /// input null and returns the preset unknown-error response. Four groups (NX plugin,
        /// Wisenet Wave, DW Spectrum and NX Witness) all share MMNxWitness.
        /// </summary>
        public static string CheckCredentialsConnection(MM_MODE mode, MM_CREDENTIALS cred, ref AltaTecBase input)
        {
            string sError = LantaTec.Properties.strings.MM_ERROR + ": " + LantaTec.Properties.strings.MM_UNKNOWN;
            // Clearing the ref first means that if a constructor throws, the caller gets null and
            // not the object it passed in.
            input = null;
            MMConst.MM_CRD_ACCESS_GROUP group = (MMConst.MM_CRD_ACCESS_GROUP)cred.MM_CRD_ACCESS_GROUP;
            try
            {
                /* Input modules */
                if (group == MMConst.MM_CRD_ACCESS_GROUP.MM_LOCAL_FILES)
                    input = new MMLocalFiles(cred, mode, false);
                else if(group == MMConst.MM_CRD_ACCESS_GROUP.MM_LOCAL_CAP)
                    input = new MMLocalCapture(cred, mode, false);
                else if (group == MMConst.MM_CRD_ACCESS_GROUP.MM_MEDIA_STREAM)
                    input = new MMMediaStream(cred, mode, false);
                else if (group == MMConst.MM_CRD_ACCESS_GROUP.MM_WEBPAGE)
                    input = new MMWebPage(cred, mode, false);
                else if (group == MMConst.MM_CRD_ACCESS_GROUP.MM_APPLICATION)
                    input = new MMApplication(cred, mode, false);
                else if (group == MMConst.MM_CRD_ACCESS_GROUP.MM_VNCCLIENT)
                    input = new MMVNCClient(cred, mode, false);
                else if ((group == MMConst.MM_CRD_ACCESS_GROUP.MM_NXPLUGIN) || (group == MMConst.MM_CRD_ACCESS_GROUP.MM_WISENETWAVE) 
                    || (group == MMConst.MM_CRD_ACCESS_GROUP.MM_DWSPECTRUM) || (group == MMConst.MM_CRD_ACCESS_GROUP.MM_NXWITNESS))
                    input = new MMNxWitness(cred, mode, false);
                else if (group == MMConst.MM_CRD_ACCESS_GROUP.MM_WAVESTORE)
                    input = new MMWavestore(cred, mode, false);
                else if (group == MMConst.MM_CRD_ACCESS_GROUP.MM_GENETEC)
                    input = new MMGenetec(cred, mode, false);
                else if (group == MMConst.MM_CRD_ACCESS_GROUP.MM_DIGIFORT)
                    input = new MMDigifort(cred, mode, false);
                else if (group == MMConst.MM_CRD_ACCESS_GROUP.MM_ONVIF)
                    input = new MMOnvif(cred, mode, false);
                else if (group == MMConst.MM_CRD_ACCESS_GROUP.MM_MILESTONE)
                    input = new MMMilestone(cred, mode, false);
                else if (group == MMConst.MM_CRD_ACCESS_GROUP.MM_AXIS)
                    input = new MMAxis(cred, mode, false);
                if (input != null)
                {
                    // An empty or null status string counts as success. Any other text is returned
                    // to the caller as the error message.
                    sError = input.GetStatus();
                    if (string.IsNullOrEmpty(sError))
                        return MMJsonHelper.WebResponse(0, LantaTec.Properties.strings.MM_SUCCESS + ": " + LantaTec.Properties.strings.MM_INPUT + " " +
                            LantaTec.Properties.strings.MM_GROUP + " " + LantaTec.Properties.strings.MM_SETTINGS + " OK");
                }
            } catch (Exception e)
            {
                // Exceptions from module constructors or GetStatus are turned into an error
                // response and are not rethrown.
                sError = string.Format(LantaTec.Properties.strings.MM_EXCEPTION_CAUGHT, e.Message);
            }
            return MMJsonHelper.WebResponse(-1, sError);
        }

        /// <summary>
        /// The checks run in a fixed order, and only the first failing field is reported. For
        /// example, a 31-character friendly name is rejected before the address is looked at.
        /// </summary>
        public static string CheckCredentialsFormat(MM_CREDENTIALS cred)
        {
            if (string.IsNullOrEmpty(cred.MM_CRD_FRIENDLY_NAME) || (cred.MM_CRD_FRIENDLY_NAME.Length > 30))
                return MMJsonHelper.WebResponse(-1, LantaTec.Properties.strings.MM_ERROR + ": " + LantaTec.Properties.strings.MM_INVALID + " 'FRIENDLY NAME'");
            // The file-browser group has no network endpoint, so both the IPv4 and the port checks
            // are skipped for it.
            if (cred.MM_CRD_ACCESS_GROUP != (int)MMConst.MM_CRD_ACCESS_GROUP.MM_FILE_BROWSER)
            {
                if (string.IsNullOrEmpty(cred.MM_CRD_IPV4_ADDRESS) || (!IsValidIPv4(cred.MM_CRD_IPV4_ADDRESS)))
                    return MMJsonHelper.WebResponse(-1, LantaTec.Properties.strings.MM_ERROR + ": " + LantaTec.Properties.strings.MM_INVALID + " 'IPV4 ADDRESS'");
            }
            if (cred.MM_CRD_ACCESS_GROUP != (int)MMConst.MM_CRD_ACCESS_GROUP.MM_FILE_BROWSER)
            {
                // Zero and any value above 65535 are rejected.
                if ((cred.MM_CRD_PORT_ACCESS == 0) || (cred.MM_CRD_PORT_ACCESS > 65535))
                    return MMJsonHelper.WebResponse(-1, LantaTec.Properties.strings.MM_ERROR + ": " + LantaTec.Properties.strings.MM_INVALID + " 'PORT ACCESS'");
            }
            if (string.IsNullOrEmpty(cred.MM_CRD_USER_NAME))
                return MMJsonHelper.WebResponse(-1, LantaTec.Properties.strings.MM_ERROR + ": " + LantaTec.Properties.strings.MM_INVALID + " 'USER NAME'");
            if (string.IsNullOrEmpty(cred.MM_CRD_PASSWORD))
                return MMJsonHelper.WebResponse(-1, LantaTec.Properties.strings.MM_ERROR + ": " + LantaTec.Properties.strings.MM_INVALID + " 'PASSWORD'");
            // A video cache of 3000 passes, and 3001 is rejected.
            if (cred.MM_CRD_VIDEO_CACHE > 3000)
                return MMJsonHelper.WebResponse(-1, LantaTec.Properties.strings.MM_ERROR + ": " + LantaTec.Properties.strings.MM_INVALID + " 'VIDEO CACHE'");
            return MMJsonHelper.WebResponse(0, LantaTec.Properties.strings.MM_SUCCESS + ": " + LantaTec.Properties.strings.MM_INPUT + " " + 
                LantaTec.Properties.strings.MM_GROUP + " " + LantaTec.Properties.strings.MM_SETTINGS + " OK");
        }

        private static bool IsValidIPv4(string input)
        {
            IPAddress ip;
            if (IPAddress.TryParse(input, out ip))
            {
                switch (ip.AddressFamily)
                {
                    case AddressFamily.InterNetwork:
                        // IPv4!
                        return true;
                    default: break;
                }
            }
            return false;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal: O'Neil
        /// becomes O''Neil. A null passes through, and string.Format then writes it as an empty
        /// string.
        /// </summary>
        private static string SqlEscape(string value)
        {
            if (value == null)
                return null;
            return value.Replace("'", "''");
        }

        /// <summary>
        /// Returns the SHA-256 digest as 64 uppercase hex characters: BitConverter gives
        /// "AB-CD-..." and the dashes are removed. For empty or null input it returns a new random
        /// GUID, so the result is not repeatable for that case.
        /// </summary>
        private static string GetStringSha256Hash(string text)
        {
            if (string.IsNullOrEmpty(text))
                return Guid.NewGuid().ToString();
            using (var sha = new System.Security.Cryptography.SHA256Managed())
            {
                byte[] textData = System.Text.Encoding.UTF8.GetBytes(text);
                byte[] hash = sha.ComputeHash(textData);
                return BitConverter.ToString(hash).Replace("-", string.Empty);
            }
        }

        /// <summary>
        /// Returns null on any failure, such as a missing or non-numeric MM_CRD_ACCESS_GROUP, port,
        /// video-cache or streaming-port parameter (int.Parse throws). The exception is logged at
        /// error severity instead of being rethrown.
        /// </summary>
        public static MM_CREDENTIALS BuildCredentials(HttpContext urlCmd)
        {
            int mmFlags;
            bool hasClientGUID;
            string clientGUID;
            int group;
            MM_CREDENTIALS mmCredentials = null;
            try
            {
                mmFlags = 0;
                hasClientGUID = false;
                clientGUID = (string)urlCmd.Request.Query["MM_CRD_GUID"];
                if (!string.IsNullOrEmpty(clientGUID))
                {
                    hasClientGUID = true;
                }
                // Each query switch sets its own bit. For example, udp_over_tcp=1 together with
                // osd_off=1 gives 4 | 16 = 20.
                if (urlCmd.Request.Query["udp_over_tcp"] == "1")
                    mmFlags |= 4;
                if (urlCmd.Request.Query["osd_off"] == "1")
                    mmFlags |= 16;
                // Bits 2 and 1 are exclusive here: "0" sets 2, "1" sets 1, and an absent or other
                // value sets neither.
                if (urlCmd.Request.Query["add_secondary_nvr_streams"] == "0")
                    mmFlags |= 2;
                else if (urlCmd.Request.Query["add_secondary_nvr_streams"] == "1")
                    mmFlags |= 1;
                if (urlCmd.Request.Query["disable_dc"] == "1")
                    mmFlags |= 8;
                group = int.Parse((string)urlCmd.Request.Query["MM_CRD_ACCESS_GROUP"]);
                // When the client already supplies a GUID, the record is returned at once without
                // a user name or password. Decoding, lowercasing, encryption and GUID hashing are
                // all skipped.
                if (hasClientGUID)
                {
                    mmCredentials = new MM_CREDENTIALS()
                    {
                        MM_CRD_FRIENDLY_NAME = Uri.UnescapeDataString((string)urlCmd.Request.Query["MM_CRD_FRIENDLY_NAME"]),
                        MM_CRD_IPV4_ADDRESS = Uri.UnescapeDataString((string)urlCmd.Request.Query["MM_CRD_IPV4_ADDRESS"]),
                        MM_CRD_PORT_ACCESS = int.Parse((string)urlCmd.Request.Query["MM_CRD_PORT_ACCESS"]),
                        MM_CRD_ACCESS_GROUP = group,
                        MM_CRD_VIDEO_CACHE = int.Parse((string)urlCmd.Request.Query["MM_CRD_VIDEO_CACHE"]),
                        MM_CRD_PORT_STREAMING = int.Parse((string)urlCmd.Request.Query["MM_CRD_PORT_STREAMING"]),
                        MM_CRD_FLAGS = mmFlags,
                        MM_CRD_GUID = clientGUID
                    };
                    return mmCredentials;
                }
                // The user name arrives Base64-encoded and is decoded before it is URL-unescaped.
                string userAccess = Uri.UnescapeDataString((MMIPHelper.DecodeBase64((string)urlCmd.Request.Query["MM_CRD_USER_NAME"])));
                // For these four groups the user name is lowercased. This has to happen before the
                // encryption below, because the user name is also the key and the salt source
                // there.
                switch (group)
                {
                    case (int)MMConst.MM_CRD_ACCESS_GROUP.MM_WISENETWAVE:
                    case (int)MMConst.MM_CRD_ACCESS_GROUP.MM_NXWITNESS:
                    case (int)MMConst.MM_CRD_ACCESS_GROUP.MM_WAVESTORE:
                    case (int)MMConst.MM_CRD_ACCESS_GROUP.MM_ONVIF:
                        userAccess = userAccess.ToLower();
                        break;
                    default: break;
                }
                string passAccess = Uri.UnescapeDataString((MMIPHelper.DecodeBase64((string)urlCmd.Request.Query["MM_CRD_PASSWORD"])));
                // The stored password is the encrypted form, keyed by the final user name and a
                // salt derived from it. Changing the user name later would not match this
                // ciphertext.
                passAccess = MMCipher.Encrypt(passAccess, userAccess, MMCipher.GetSalt(userAccess));
                mmCredentials = new MM_CREDENTIALS()
                {
                    MM_CRD_FRIENDLY_NAME = Uri.UnescapeDataString((string)urlCmd.Request.Query["MM_CRD_FRIENDLY_NAME"]),
                    MM_CRD_IPV4_ADDRESS = Uri.UnescapeDataString((string)urlCmd.Request.Query["MM_CRD_IPV4_ADDRESS"]),
                    MM_CRD_PORT_ACCESS = int.Parse((string)urlCmd.Request.Query["MM_CRD_PORT_ACCESS"]),
                    MM_CRD_USER_NAME = userAccess,
                    MM_CRD_PASSWORD = passAccess,
                    MM_CRD_ACCESS_GROUP = group,
                    MM_CRD_VIDEO_CACHE = int.Parse((string)urlCmd.Request.Query["MM_CRD_VIDEO_CACHE"]),
                    MM_CRD_PORT_STREAMING = int.Parse((string)urlCmd.Request.Query["MM_CRD_PORT_STREAMING"]),
                    MM_CRD_FLAGS = mmFlags,
                    MM_CRD_GUID = ""
                };
                if (group == (int)MMConst.MM_CRD_ACCESS_GROUP.MM_FILE_BROWSER)
                {
                    mmCredentials.MM_CRD_GUID = GetStringSha256Hash(mmCredentials.MM_CRD_USER_NAME + mmCredentials.MM_CRD_PASSWORD);
                }
                else
                {
                    mmCredentials.MM_CRD_GUID = GetStringSha256Hash(string.Format("{0}{1}",mmCredentials.MM_CRD_IPV4_ADDRESS,mmCredentials.MM_CRD_PORT_ACCESS));
                }    
            }
            catch (Exception e)
            {
                MMDebug.ConsoleWriteLineDbg((int)MMDebug.DBG_SEVERITY.ERROR_SEVERITY, ConsoleColor.Black,
                    string.Format(LantaTec.Properties.strings.MM_EXCEPTION_CAUGHT, e.ToString()));
                mmCredentials = null;
            }
            return mmCredentials;
        }

        /// <summary>
        /// Appends matching rows to the caller's list without clearing it first, and sets groupID
        /// on each new entry. Returns "" on success or the formatted exception message on failure.
        /// Nothing is added on failure after the point where the error occurred.
        /// </summary>
        public static string GetDataBaseSource(string table, string groupID, MM_INPUT_TYPE mmType, List<MM_SOURCE> mmSourceList)
        {
            try
            {
                SqliteConnectionStringBuilder cnnb = new SqliteConnectionStringBuilder();
                cnnb.DataSource = Program.SQL_FILE;
                using (SqliteConnection cnn = new SqliteConnection(cnnb.ConnectionString))
                {
                    cnn.Open();
                    SqliteCommand cmd = cnn.CreateCommand();
                    // Every row of the table is read, and filtering by type happens in code and
                    // not in SQL.
                    cmd.CommandText = "SELECT * FROM " + table;
                    using (SqliteDataReader rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            // The outer loop only looks for the MM_MDA_TYPE column. Once that
                            // column holds a non-null value, the inner loop reads the whole row by
                            // column name.
                            for (int i = 0; i < rdr.FieldCount; i++)
                            {
                                string FieldValue = rdr.GetName(i);
                                if (FieldValue == "MM_MDA_TYPE")
                                {
                                    if (!rdr.IsDBNull(i))
                                    {
                                        MM_INPUT_TYPE tempType = (MM_INPUT_TYPE)rdr.GetInt32(i);
                                        if (tempType == mmType)
                                        {
                                            MM_SOURCE mmSource = new MM_SOURCE();
                                            mmSource.mmType = mmType;
                                            mmSource.mmSourceGroupID = groupID;
                                            // Columns that are missing or NULL leave the matching
                                            // MM_SOURCE field at its default value. Integer
                                            // columns are cast to uint.
                                            for (int r = 0; r < rdr.FieldCount; r++)
                                            {
                                                FieldValue = rdr.GetName(r);
                                                if (FieldValue == "MM_MDA_LABEL")
                                                {
                                                    if (!rdr.IsDBNull(r))
                                                        mmSource.mmSourceLabel = rdr.GetString(r);
                                                }
                                                else if (FieldValue == "MM_MDA_SOURCE")
                                                {
                                                    if (!rdr.IsDBNull(r))
                                                        mmSource.mmResource = rdr.GetString(r);
                                                }
                                                else if (FieldValue == "MM_MDA_SECONDARY")
                                                {
                                                    if (!rdr.IsDBNull(r))
                                                        mmSource.mmSecondary = rdr.GetString(r);
                                                }
                                                else if (FieldValue == "MM_MDA_ARGUMENTS")
                                                {
                                                    if (!rdr.IsDBNull(r))
                                                        mmSource.mmArguments = rdr.GetString(r);
                                                }
                                                else if (FieldValue == "MM_MDA_UDP")
                                                {
                                                    if (!rdr.IsDBNull(r))
                                                        mmSource.mmPreferUDP = (uint)rdr.GetInt32(r);
                                                }
                                                else if (FieldValue == "MM_MDA_CACHE")
                                                {
                                                    if (!rdr.IsDBNull(r))
                                                        mmSource.mmPlaybackCache = (uint)rdr.GetInt32(r);
                                                }
                                                else if (FieldValue == "MM_MDA_FLAGS")
                                                {
                                                    if (!rdr.IsDBNull(r))
                                                        mmSource.mmFlags = (uint)rdr.GetInt32(r);
                                                }
                                                else if (FieldValue == "MM_MDA_RESERVED")
                                                {
                                                    if (!rdr.IsDBNull(r))
                                                        mmSource.mmReserved = (uint)rdr.GetInt32(r);
                                                }
                                                else if (FieldValue == "MM_MDA_GUID")
                                                {
                                                    if (!rdr.IsDBNull(r))
                                                        mmSource.mmSourceID = rdr.GetString(r);
                                                }
                                            }
                                            mmSourceList.Add(mmSource);
                                        }
                                        // Setting i to FieldCount ends the column scan, so each
                                        // row is checked once for its type. A row whose type is
                                        // NULL does not get here and goes on scanning columns that
                                        // cannot match.
                                        i = rdr.FieldCount;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                return string.Format(LantaTec.Properties.strings.MM_EXCEPTION_CAUGHT, e.Message);
            }
            return "";
        }

        /// <summary>
        /// A label and a resource are both required. Without either one, nothing is deleted or
        /// inserted.
        /// </summary>
        public static string AddDataBaseSource(MM_SOURCE mmSource, string table)
        {
            if (string.IsNullOrEmpty(mmSource.mmSourceLabel) || string.IsNullOrEmpty(mmSource.mmResource))
                return MMJsonHelper.WebResponse(-1, LantaTec.Properties.strings.MM_ERROR + ": " + 
                    LantaTec.Properties.strings.MM_INVALID + " " + LantaTec.Properties.strings.MM_RESOURCE 
                    + " / " + LantaTec.Properties.strings.MM_LABEL);
            string sqlColumn = "MM_MDA_TYPE, MM_MDA_LABEL, MM_MDA_SOURCE, MM_MDA_UDP, MM_MDA_CACHE, MM_MDA_FLAGS, MM_MDA_RESERVED, MM_MDA_GUID";
            // Every value, numbers included, is written as a quoted literal in the same order as
            // the column list in sqlColumn.
            string sqlSecondary = string.Format("'{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}'",
                (int)mmSource.mmType, SqlEscape(mmSource.mmSourceLabel), SqlEscape(mmSource.mmResource), mmSource.mmPreferUDP, mmSource.mmPlaybackCache,
                mmSource.mmFlags, mmSource.mmReserved, SqlEscape(mmSource.mmSourceID));
            // Optional columns are added to both lists only when non-empty, which keeps column
            // names and values paired by position.
            if (!string.IsNullOrEmpty(mmSource.mmSecondary))
            {
                sqlColumn += ", MM_MDA_SECONDARY";
                sqlSecondary += ", '" + SqlEscape(mmSource.mmSecondary) + "'";
            }
            if (!string.IsNullOrEmpty(mmSource.mmArguments))
            {
                sqlColumn += ", MM_MDA_ARGUMENTS";
                sqlSecondary += ", '" + SqlEscape(mmSource.mmArguments) + "'";
            }
            if (!string.IsNullOrEmpty(mmSource.mmUsername))
            {
                sqlColumn += ", MM_MDA_USERNAME";
                sqlSecondary += ", '" + SqlEscape(mmSource.mmUsername) + "'";
            }
            if (!string.IsNullOrEmpty(mmSource.mmPassword))
            {
                sqlColumn += ", MM_MDA_PASSWORD";
                sqlSecondary += ", '" + SqlEscape(mmSource.mmPassword) + "'";
            }
            // An edited source (its GUID already stored) replaces its row.
            RemDataBaseSource(mmSource.mmSourceID, table);
            // If the source ID is empty, the delete above returns an error response without
            // touching the table, and the insert still goes ahead.
            string dbCmd = "INSERT INTO " + table + " (" + sqlColumn + ") VALUES (" + sqlSecondary + ");";
            // A zero result from WriteToTable is reported as a failed add.
            if (MMDatabaseAccess.WriteToTable(dbCmd) == 0)
                return MMJsonHelper.WebResponse(-1, LantaTec.Properties.strings.MM_ERROR
                    + ": " + string.Format(LantaTec.Properties.strings.MM_ERROR_DB, LantaTec.Properties.strings.MM_ADD));
            return MMJsonHelper.WebResponse(0, LantaTec.Properties.strings.MM_SUCCESS + ": " 
                + LantaTec.Properties.strings.MM_SOURCE + " " + LantaTec.Properties.strings.MM_CREATED);
        }

        /// <summary>
        /// Deletes every row whose MM_MDA_GUID equals the ID. A zero result from WriteToTable is
        /// reported as a failed delete.
        /// </summary>
        public static string RemDataBaseSource(string mmSourceID, string table)
        {
            if (string.IsNullOrEmpty(mmSourceID))
                return MMJsonHelper.WebResponse(-1, LantaTec.Properties.strings.MM_ERROR + ": " +
                    LantaTec.Properties.strings.MM_INVALID + " " + LantaTec.Properties.strings.MM_RESOURCE + " ID");
            string dbCmd = "DELETE FROM " + table + " WHERE MM_MDA_GUID='" + SqlEscape(mmSourceID) + "';";
            if (MMDatabaseAccess.WriteToTable(dbCmd) == 0)
                return MMJsonHelper.WebResponse(-1, LantaTec.Properties.strings.MM_ERROR
                    + ": " + string.Format(LantaTec.Properties.strings.MM_ERROR_DB, LantaTec.Properties.strings.MM_DELETE));
            return MMJsonHelper.WebResponse(0, LantaTec.Properties.strings.MM_SUCCESS + ": " + 
                LantaTec.Properties.strings.MM_SOURCE + " " + LantaTec.Properties.strings.MM_DELETED);
        }

        /// <summary>
        /// The whole step runs under Program._mutexLock, so building the module and updating the
        /// composer are not mixed with other work that holds that lock. The response string from
        /// the credential check is ignored, and a null module is still passed to InputGroupUpdate.
        /// </summary>
        public static void ApplianceAddLocalInputs(MM_CREDENTIALS creds, List<MM_SOURCE> mmSourceList)
        {
            lock (Program._mutexLock)
            {
                AltaTecBase fileInput = null;
                CheckCredentialsConnection(MM_MODE.MM_START, creds, ref fileInput);
                // An empty list leaves whatever sources the module already built and does not
                // replace them with nothing.
                if ((fileInput != null) && (mmSourceList.Count > 0))
                    fileInput._input.mmSourceList = mmSourceList;
                MMComposer.InputGroupUpdate(fileInput);
            }
        }
        
    }

}
