/*
 * Loads the appliance configuration, credentials and site users from the local SQLite file into an
 * MMDatabase object, and offers small helpers that run write statements and single-value reads
 * against the same file. Config and credentials rows are turned into JSON text column by column
 * and then deserialized with Newtonsoft.Json, so column names must match the properties of
 * RootConfig and MM_CREDENTIALS. ReadAllTables drives the sequence: config first, then
 * credentials, then users. When a read fails, it replaces the database file with a template copy
 * and tries again. The query helpers each open their own connection on Program.SQL_FILE, and they
 * report failure by logging and returning null, 0 or an error message rather than by throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.Sqlite;
using System.Reflection;
using ELLEDEX.COMMON;
using System.Text;
using Newtonsoft.Json;
using System.Net;

namespace LantaTec
{
    /// <summary>
    /// All members are static, and reads store their results in the fields of the MMDatabase passed
    /// in, so the caller owns that object and its state between calls.
    /// </summary>
    public static class MMDatabaseAccess
    {

        /// <summary>
        /// Returns null on success or a short error text on failure; ReadAllTables uses the
        /// returned string only as an error flag. GetCredentialsJSON is called with index 0, which
        /// selects the whole table, so on success db._credentials holds every credentials row.
        /// </summary>
        static string ReadCredentialsTable(MMDatabase db)
        {
            string cmd = null;
            try
            {
                string jsonIn = GetCredentialsJSON();
                if (!string.IsNullOrEmpty(jsonIn))
                {
                    var jsonSettings = new JsonSerializerSettings
                    {
                        MissingMemberHandling = MissingMemberHandling.Ignore
                    };

                    db._credentials = JsonConvert.DeserializeObject<RootCredentials>(jsonIn, jsonSettings);
                    // An empty table still produces an empty MM_CREDENTIALS array, so this check
                    // only catches JSON whose MM_CREDENTIALS member is absent or null.
                    if (db._credentials.MM_CREDENTIALS == null)
                    {
                        cmd = "GetCredentialsJSON equals null";
                    }
                }
                else
                {
                    // GetCredentialsJSON returns null when its query throws, and IsNullOrEmpty
                    // sends that case here.
                    cmd = "GetCredentialsJSON";
                }
            }
            catch (Exception e)
            {
                // Malformed JSON, or a null result from DeserializeObject being dereferenced just
                // above, ends up here, and the exception message becomes the error text.
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "{0} ReadCredentialsTable Exception caught.", e);
                // if anything fails, set the credentials to null and return;
                db._credentials = null;
                cmd = e.Message;
            }
            return cmd;
        }

        /// <summary>
        /// Fills db._config from the first row of the config table and returns null on success or
        /// an error text. A missing MM_CFG_APPLIANCE_GUID counts as a failure, which triggers the
        /// reset-and-retry path in ReadAllTables.
        /// </summary>
        static string ReadConfigTable(MMDatabase db, string port)
        {
            string cmd = null;
            try
            {
                // GetConfigJSON returns an empty string when the table has no rows and null when
                // the query throws; both cases take the else branch.
                string jsonIn = GetConfigJSON();
                if (!string.IsNullOrEmpty(jsonIn))
                {
                    var jsonSettings = new JsonSerializerSettings
                    {
                        MissingMemberHandling = MissingMemberHandling.Ignore
                    };

                    db._config = JsonConvert.DeserializeObject<RootConfig>(jsonIn, jsonSettings);
                    if (db._config.MM_CFG_APPLIANCE_GUID == null)
                    {
                        cmd = "GetConfigJSON equals null";
                    }
                }
                else
                {
                    cmd = "GetConfigJSON";
                }
            }
            catch (Exception e)
            {
                // The config is cleared here so that a value from an earlier read does not survive
                // a failed one.
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "{0} ReadConfigTable Exception caught.", e);
                // if anything fails, set the config to null and return;
                db._config = null;
                cmd = e.Message;
            }
            return cmd;
        }

        /// <summary>
        /// Checks whether the credentials table can be read and parsed, using a throwaway
        /// MMDatabase so no live state changes; null means the table is valid.
        /// </summary>
        public static string IsCredentialsDBValid()
        {
            return ReadCredentialsTable(new MMDatabase());
        }

        /// <summary>
        /// Replaces Program.SQL_FILE with a copy of the bb_org.db template from the svr folder of
        /// DIR_CORE, which discards all stored config, credentials and users. Returns null on
        /// success, a localized not-found message when the template is absent (the live file is
        /// then left untouched), or the exception message.
        /// </summary>
        public static string ResetDataBase()
        {
            try
            {
                String dbTemplatePath = System.IO.Path.Combine(Program.DIR_CORE, @"svr//bb_org.db");
                if (System.IO.File.Exists(dbTemplatePath))
                {
                    // pooled connections would keep reading the deleted file
                    SqliteConnection.ClearAllPools();
                    // The delete comes before the copy because File.Copy without overwrite throws
                    // if the target already exists.
                    System.IO.File.Delete(Program.SQL_FILE);
                    System.IO.File.Copy(dbTemplatePath, Program.SQL_FILE);
                    return null;
                }

                return Properties.strings.MM_DATABASE + " " + Properties.strings.MM_NOT_FOUND;
            }
            catch (Exception e)
            {
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "{0} ReadAllTables Exception caught.", e);
                return e.Message;
            }
        }

        /// <summary>
        /// Loads config, credentials and users into db. Returns null when config and credentials
        /// both end up readable, otherwise the last error text. If config fails, the database is
        /// reset once and config is read again; a second failure is returned. If credentials fail,
        /// all credentials rows are deleted first: when that deletes nothing, the whole database is
        /// reset and both tables are re-read, otherwise only credentials are re-read.
        /// </summary>
        public static string ReadAllTables(MMDatabase db, string port)
        {
            string cmd;
            try
            {
                // read SQL db
                cmd = ReadConfigTable(db, port);
                // Example: a config row with no appliance GUID gives "GetConfigJSON equals null",
                // so the file is replaced by the template and read again.
                if (cmd != null)
                {
                    // failed to read - reset db and try again
                    cmd = ResetDataBase();
                    if (cmd != null)
                    {
                        return cmd;
                    }

                    cmd = ReadConfigTable(db, port);
                    if (cmd != null)
                    {
                        // still had a failure - give up
                        return cmd;
                    }
                }

                cmd = ReadCredentialsTable(db);
                if (cmd != null)
                {
                    // Clear these out if they are bad, reset device then read new info
                    if (WriteToTable("DELETE FROM credentials") == 0)
                    {
                        // WriteToTable returned 0, meaning either no rows were deleted or the
                        // statement failed, so the file itself is replaced.
                        cmd = ResetDataBase();
                        if (cmd == null)
                        {
                            cmd = ReadConfigTable(db, port);
                            if (cmd == null)
                            {
                                cmd = ReadCredentialsTable(db);
                            }
                        }
                    }
                    else
                    {
                        // Rows were deleted, which leaves an empty table; that reads back as an
                        // empty MM_CREDENTIALS array.
                        cmd = ReadCredentialsTable(db);
                    }
                }

                // Its error text is not part of the result. Users are appended to db._users, not
                // replacing what is already there.
                ReadSiteUsersTable(db);
            }
            catch (Exception e)
            {
                // The helpers called above catch their own exceptions, so this is a last guard; it
                // clears both config and credentials so that db holds neither.
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "{0} ReadAllTables Exception caught.", e);
                // if anything fails, clear the tables and return;
                db._config = null;
                db._credentials = null;
                return e.Message;
            }

            return cmd;
        }

        /// <summary>
        /// Fetches the config JSON from a local HTTP endpoint on the given port instead of from the
        /// SQLite file. Returns an empty string on any error, after logging it.
        /// </summary>
        static string GetConfigJSONOverHTTP(string port)
        {
            string jsonIn = "";
            using (var client = new WebClient())
            {
                try
                {
                    jsonIn = client.DownloadString("http://localhost:" + port + "/Json/GetConfig");
                }
                catch (WebException wex)
                {
                    MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Red, "{0} Web Exception caught.", wex.Message);
                }
                catch (Exception e)
                {
                    MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Red, "{0} General Exception caught.", e.Message);
                }
            }
            return jsonIn;
        }
        
         
        /// <summary>
        /// Same as the config fetch but for credentials; nIndex is sent as the index query
        /// parameter and defaults to 0.
        /// </summary>
        static string GetCredentialsJSONOverHTTP(string port, int nIndex = 0)
        {
            string jsonIn = "";
            using (var client = new WebClient())
            {
                try
                {
                    jsonIn = client.DownloadString("http://localhost:" + port + "/Json/GetCredentials?index=" + nIndex);
                }
                catch (WebException wex)
                {
                    MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Red, "{0} Web Exception caught.", wex.Message);
                }
                catch (Exception e)
                {
                    MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Red, "{0} General Exception caught.", e.Message);
                }
            }
            return jsonIn;
        }

        /// <summary>
        /// Builds a JSON object from the first row of the config table, one member per column, so
        /// column names become the property names that RootConfig is matched against. Returns an
        /// empty string for an empty table and null on any query error.
        /// </summary>
        static string GetConfigJSON()
        {
            string jsonIn = "";
            var builder = new SqliteConnectionStringBuilder();
            builder.DataSource = Program.SQL_FILE;
            using (var connection = new SqliteConnection(builder.ConnectionString))
            {
                try
                {
                    connection.Open();

                    var cmd = connection.CreateCommand();
                    cmd.CommandText = "SELECT * FROM config";

                    using (var rdr1 = cmd.ExecuteReader())
                    {
                        // Only the first row is used; if there are no rows, jsonIn stays empty.
                        if (rdr1.Read())
                        {
                            jsonIn += "{\r\n";
                            for (int i = 0; i < rdr1.FieldCount; i++)
                            {
                                // MM_CFG_IP_MODE: "MODE_DHCP",
                                string fieldName = rdr1.GetName(i);

                                string value = "";
                                Type fieldType = rdr1.GetFieldType(i);
                                if (!rdr1.IsDBNull(i))
                                {
                                    if (fieldType == typeof(string))
                                    {
                                        // JsonConvert.ToString adds the surrounding quotes and
                                        // escapes inner quotes and control characters.
                                        value = JsonConvert.ToString(rdr1.GetString(i));
                                    }
                                    else if ((fieldType == typeof(Int32)) ||
                                             (fieldType == typeof(Int64)))
                                    {
                                        // GetInt64 reads both integer widths without narrowing.
                                        value = rdr1.GetInt64(i).ToString();
                                    }
                                }
                                // Reached for NULL values and for column types other than string
                                // and integer (such as REAL or BLOB). These are written as 0 for
                                // integer columns and as an empty string otherwise, not as their
                                // contents.
                                if (value == "")
                                {
                                    if ((fieldType == typeof(Int32)) ||
                                        (fieldType == typeof(Int64)))
                                    {
                                        value = "0";
                                    }
                                    else
                                    {
                                        value = "\"\"";
                                    }
                                }

                                // MM_CFG_IP_MODE: "MODE_DHCP",
                                jsonIn += "\"" + fieldName + "\":" + value;
                                // A comma goes only between members, never after the last one.
                                // Example with a text column A holding x and an integer column B
                                // holding NULL: {\r\n"A":"x",\r\n"B":0\r\n}.
                                if (i < rdr1.FieldCount - 1)
                                {
                                    jsonIn += ",";
                                }
                                jsonIn += "\r\n";
                            }
                            jsonIn += "}";
                        }
                    }
                }
                catch (SqliteException se)
                {
                    MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "{0} Get SQL Config Table Load Exception caught.", se);
                    return null;
                }
                catch (Exception e)
                {
                    MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "{0} Get SQL Config Table Load Exception caught.", e);
                    return null;
                }
            }
            return jsonIn;
        }

        /// <summary>
        /// Builds {"MM_CREDENTIALS":[...]} with one object per credentials row, using the same
        /// per-column encoding as GetConfigJSON. An nCRDIndex of 0 selects every row; any other
        /// value selects the row whose MM_ROW_ID matches. The wrapper and brackets are written even
        /// when there are no rows, and null is returned on query errors.
        /// </summary>
        static string GetCredentialsJSON(int nCRDIndex = 0)
        {
            string jsonIn = "";
            var builder = new SqliteConnectionStringBuilder();
            builder.DataSource = Program.SQL_FILE;
            using (var connection = new SqliteConnection(builder.ConnectionString))
            {
                try
                {
                    connection.Open();
                    var cmd = connection.CreateCommand();
                    if (nCRDIndex == 0)
                    {
                        cmd.CommandText = "SELECT * FROM credentials";
                    }
                    else
                    {
                        // An index with no matching row gives an empty array, not an error.
                        cmd.CommandText = "SELECT * FROM credentials WHERE MM_ROW_ID=" + nCRDIndex;
                    }

                    using (var rdr1 = cmd.ExecuteReader())
                    {
                        jsonIn += "{\r\n";
                        jsonIn += "\"MM_CREDENTIALS\":[\r\n";
                        int iii = 0;
                        while (rdr1.Read())
                        {
                            // A separator goes before every object after the first, so three rows
                            // give {..},{..},{..} with no trailing comma.
                            if (iii > 0) jsonIn += ",\r\n";
                            jsonIn += "{\r\n";
                            for (int i = 0; i < rdr1.FieldCount; i++)
                            {
                                string fieldName = rdr1.GetName(i);
                                string value = "";
                                Type fieldType = rdr1.GetFieldType(i);
                                if (!rdr1.IsDBNull(i))
                                {
                                    if (fieldType == typeof(string))
                                    {
                                        value = JsonConvert.ToString(rdr1.GetString(i));
                                    }
                                    else if ((fieldType == typeof(Int32)) ||
                                             (fieldType == typeof(Int64)))
                                    {
                                        value = rdr1.GetInt64(i).ToString();
                                    }
                                }
                                if (value == "")
                                {
                                    if ((fieldType == typeof(Int32)) ||
                                        (fieldType == typeof(Int64)))
                                    {
                                        value = "0";
                                    }
                                    else
                                    {
                                        value = "\"\"";
                                    }
                                }

                                // MM_CFG_IP_MODE: "MODE_DHCP",
                                jsonIn += "\"" + fieldName + "\":" + value;
                                if (i < rdr1.FieldCount - 1)
                                {
                                    jsonIn += ",";
                                }
                                jsonIn += "\r\n";
                            }
                            jsonIn += "}";
                            iii++;
                        }
                        jsonIn += "\r\n]\r\n";
                        jsonIn += "}";
                    }
                }
                catch (SqliteException se)
                {
                    MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "{0} Get SQL Credentials Table Load Exception caught.", se);
                    return null;
                }
                catch (Exception e)
                {
                    MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "{0} Get SQL Credentials Table Load Exception caught.", e);
                    return null;
                }
            }
            return jsonIn;
        }

        /// <summary>
        /// Runs a statement with no parameters and returns the affected row count. A return of 0
        /// means either that nothing matched or that the statement failed.
        /// </summary>
        public static int WriteToTable(string cmdTxt)
        {
            return WriteToTable(cmdTxt, null);
        }

        /// <summary>
        /// Opens a fresh connection for each call, binds the parameters if any are given, and
        /// executes; any exception is logged and mapped to 0.
        /// </summary>
        static int WriteToTable(string cmdTxt, List<SqliteParameter> parameters)
        {
            var connectionStringBuilder = new SqliteConnectionStringBuilder();
            connectionStringBuilder.DataSource = Program.SQL_FILE;
            using (var connection = new SqliteConnection(connectionStringBuilder.ConnectionString))
            {
                try
                {
                    connection.Open();
                    var cmd = connection.CreateCommand();
                    cmd.CommandText = cmdTxt;
                    if (parameters != null)
                    {
                        cmd.Parameters.AddRange(parameters);
                    }
                    return cmd.ExecuteNonQuery();
                }
                catch (SqliteException e)
                {
                    MMDebug.ConsoleWriteLine(e.Message);
                    return 0;
                }
                catch (Exception e)
                {
                    MMDebug.ConsoleWriteLine(e.Message);
                    return 0;
                }
            }
        }

        /// <summary>
        /// Returns the first column of the first row as a string. Returns null when there is no
        /// row, when the value is NULL, or when any error occurs.
        /// </summary>
        public static string ReadStringFromTable(string cmdTxt)
        {
            string value = null;
            try
            {
                var connectionStringBuilder = new SqliteConnectionStringBuilder();
                connectionStringBuilder.DataSource = Program.SQL_FILE;
                using (var connection = new SqliteConnection(connectionStringBuilder.ConnectionString))
                {
                    connection.Open();

                    var cmd = connection.CreateCommand();
                    cmd.CommandText = cmdTxt;

                    using (var rdr1 = cmd.ExecuteReader())
                    {
                        if (rdr1.Read() && (!rdr1.IsDBNull(0)))
                        {
                            value = rdr1.GetString(0);
                        }
                    }
                }
            }
            catch (SqliteException e)
            {
                MMDebug.ConsoleWriteLine(e.Message);
            }
            catch (Exception e)
            {
                MMDebug.ConsoleWriteLine(e.Message);
            }
            return value;
        }

        /// <summary>
        /// Integer counterpart of ReadStringFromTable. A return of 0 covers no row, a NULL value
        /// and an error, so a stored 0 looks the same as a failure.
        /// </summary>
        public static int ReadIntFromTable(string cmdTxt)
        {
            int value = 0;
            try
            {
                var connectionStringBuilder = new SqliteConnectionStringBuilder();
                connectionStringBuilder.DataSource = Program.SQL_FILE;
                using (var connection = new SqliteConnection(connectionStringBuilder.ConnectionString))
                {
                    connection.Open();

                    var cmd = connection.CreateCommand();
                    cmd.CommandText = cmdTxt;

                    using (var rdr1 = cmd.ExecuteReader())
                    {
                        if (rdr1.Read() && (!rdr1.IsDBNull(0)))
                        {
                            value = rdr1.GetInt32(0);
                        }
                    }
                }
            }
            catch (SqliteException e)
            {
                MMDebug.ConsoleWriteLine(e.Message);
            }
            catch (Exception e)
            {
                MMDebug.ConsoleWriteLine(e.Message);
            }
            return value;
        }

        /// <summary>
        /// Inserts one credentials row whose column list is every public property of
        /// MM_CREDENTIALS, in reflection order, so the table needs a column for each property name.
        /// Returns the row count from WriteToTable, which is 0 on failure.
        /// </summary>
        public static int AddCredentialToDatabase(MM_CREDENTIALS cred)
        {
            int result = 0;
            try
            {
                string columnTxt = "";
                string valueTxt = "";
                var parameters = new List<SqliteParameter>();
                PropertyInfo[] fields = typeof(MM_CREDENTIALS).GetProperties();
                foreach (PropertyInfo field in fields)
                {
                    if (columnTxt != "")
                    {
                        columnTxt += ",";
                    }
                    columnTxt += field.Name;
                    if (valueTxt != "")
                    {
                        valueTxt += ",";
                    }

                    // Example: with three properties A, B and C, the statement becomes INSERT INTO
                    // credentials (A,B,C) VALUES (@p0,@p1,@p2); and parameters holds the three
                    // values in that order.
                    string paramName = "@p" + parameters.Count;
                    valueTxt += paramName;
                    // Every value is bound as its ToString text, and a null property is bound as
                    // an empty string.
                    parameters.Add(new SqliteParameter(paramName, field.GetValue(cred)?.ToString() ?? ""));
                }

                string cmdtxt = "INSERT INTO credentials (" + columnTxt + ") VALUES (" + valueTxt + ");";

                result = MMDatabaseAccess.WriteToTable(cmdtxt, parameters);
            }
            catch (Exception e)
            {
                MMDebug.ConsoleWriteLine(e.Message);
            }
            return result;
        }

        /// <summary>
        /// Appends one MM_USER to db._users for each row of the users table, matching four known
        /// column names and ignoring any other columns. Returns null on success or the exception
        /// message; users read before a failure stay in the list.
        /// </summary>
        static string ReadSiteUsersTable(MMDatabase db)
        {
            var connectionStringBuilder = new SqliteConnectionStringBuilder();
            try
            {
                connectionStringBuilder.DataSource = Program.SQL_FILE;
                using (var connection = new SqliteConnection(connectionStringBuilder.ConnectionString))
                {
                    connection.Open();

                    var cmd = connection.CreateCommand();
                    cmd.CommandText = "SELECT * FROM users";

                    using (var rdr1 = cmd.ExecuteReader())
                    {
                        while (rdr1.Read())
                        {
                            MM_USER user = new MM_USER();
                            for (int iii = 0; iii < rdr1.FieldCount; iii++)
                            {
                                string name = rdr1.GetName(iii);
                                string value = "";
                                // NULLs, and columns that are neither string nor integer, leave
                                // value as an empty string.
                                if (!rdr1.IsDBNull(iii))
                                {
                                    Type fieldType = rdr1.GetFieldType(iii);
                                    if (fieldType == typeof(string))
                                    {
                                        value = rdr1.GetString(iii);
                                    }
                                    else if ((fieldType == typeof(Int32)) ||
                                             (fieldType == typeof(Int64)))
                                    {
                                        // Integers are kept as decimal text because the user
                                        // fields are assigned strings.
                                        value = rdr1.GetInt32(iii).ToString();
                                    }
                                }
                                if (name == "MM_USR_ACCOUNTNAME")
                                {
                                    user.MM_USR_ACCOUNTNAME = value;
                                }
                                else if (name == "MM_USR_USERNAME")
                                {
                                    user.MM_USR_USERNAME = value;
                                }
                                else if (name == "MM_USR_PASSWORD")
                                {
                                    user.MM_USR_PASSWORD = value;
                                }
                                else if (name == "MM_USR_ROLE")
                                {
                                    user.MM_USR_ROLE = value;
                                }
                            }

                            db._users.Add(user);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "{0} ReadSiteUsersTable Exception caught.", e);
                return e.Message;
            }
            return null;
        }
    }
}
