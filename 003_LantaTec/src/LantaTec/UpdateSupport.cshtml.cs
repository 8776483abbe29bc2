/*
 * Handles support actions from the query string. A non-empty dump value sends a process dump
 * command to the local appliance worker, and nothing else happens. Otherwise logs may be purged,
 * and the logging, debug and taskbar settings are written to the config table. The server is then
 * stopped, restarted or reloaded, in that priority, and the outcome or error is written to
 * ViewData as a JSON response.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Data.Sqlite;
using ELLEDEX.COMMON;
using LantaTec.Properties;

namespace LantaTec {

	public class UpdateSupportModel : PageModel {
		public void OnGet() {
			string retString;

			try {

                string enable_process_dump = HttpContext.Request.Query["dump"];
                // Any non-empty dump value takes this branch and skips the settings update
                // entirely.
                if(string.IsNullOrEmpty(enable_process_dump) == false)
                {
                    // A worker of another type makes the cast throw into the catch, and null is
                    // reported as appliance not found.
                    MMComposer.NorraVan cams = (MMComposer.NorraVan)MMComposer.ComposerWorkerGet(MMComposer.MM_IDENTIFIER.MM_APPLIANCE_LOCAL, null, MMComposer.MM_IDENTIFIER.MM_APPLIANCE);
                    if (cams != null)
                    {
                        // A reply containing 'error' in any letter case counts as failure, and any
                        // other text counts as success.
                        string res = cams.tcpClient.Send("-DEVICE=-dump=" + enable_process_dump, true);
                        if (res.Contains("error", StringComparison.OrdinalIgnoreCase) == false)
                        {
                            retString = MMJsonHelper.WebResponse(0, LantaTec.Properties.strings.MM_SUCCESS + ": use 'Download Logs' to retrieve process dump(s)");
                        }
                        else
                        {
                            retString = MMJsonHelper.WebResponse(-1, LantaTec.Properties.strings.MM_ERROR + ": " + res);
                        }
                    }
                    else
                    {
                        retString = MMJsonHelper.WebResponse(-1, LantaTec.Properties.strings.MM_ERROR + ": " + LantaTec.Properties.strings.MM_APPLIANCE + " " + LantaTec.Properties.strings.MM_NOT_FOUND);
                    }
                }
                else
                {
                    // Query and variable names cross: enable_debug feeds MM_CFG_DEBUG through
                    // during_production, and enable_logging feeds MM_CFG_LOG_TO_DIR through
                    // enable_debug.
                    string during_production = HttpContext.Request.Query["enable_debug"];
                    string enable_taskbar = HttpContext.Request.Query["enable_taskbar"];
                    string enable_debug = HttpContext.Request.Query["enable_logging"];
                    string clear_logs = HttpContext.Request.Query["clear_logging"];

                    string request_restart = HttpContext.Request.Query["restart_server"];
                    string request_stop = HttpContext.Request.Query["stop_server"];

                    SqliteConnectionStringBuilder conBuilder = new SqliteConnectionStringBuilder();
                    conBuilder.DataSource = Program.SQL_FILE;

                    int res = 0;

                    // Logs are purged before the database update, so they are gone even if the
                    // update fails.
                    if (clear_logs == "1")
                    {
                        MMDebug.PurgeLogs();
                    }

                    using (var connection = new SqliteConnection(conBuilder.ConnectionString))
                    {
                        connection.Open();

                        string sql;
                        var command = connection.CreateCommand();
                        // All three values are bound as parameters exactly as received.
                        sql = "UPDATE config SET " + string.Format("{0}={1}, ", "MM_CFG_LOG_TO_DIR", "$enable_logging")
                            + string.Format("{0}={1}, ", "MM_CFG_DEBUG", "$enable_debug")
                            + string.Format("{0} = {1}", "MM_CFG_TASKBAR", "$enable_taskbar");
                        command.CommandText = sql;
                        command.Parameters.AddWithValue("$enable_logging", enable_debug);
                        command.Parameters.AddWithValue("$enable_debug", during_production);
                        command.Parameters.AddWithValue("$enable_taskbar", enable_taskbar);

                        res = command.ExecuteNonQuery();

                    }

                    // Anything but one changed row is raised as a database error.
                    if (res == 1)
                    {
                        // Stop takes priority over restart when both are '1'.
                        if (request_stop == "1")
                        {
                            // The task is not awaited, so the success reply returns while the stop
                            // waits MM_VALUE_3_SEC.
                            Task t = Task.Run(async () =>
                            {
                                await Task.Delay(MMConst.MM_VALUE_3_SEC);  /* Wait to give web ui chance to update */
                                Program.Stop(0);
                            });

                            retString = MMJsonHelper.WebResponse(0, LantaTec.Properties.strings.MM_SUCCESS + ": " + LantaTec.Properties.strings.MM_SERVER + " " + LantaTec.Properties.strings.MM_DISABLED);
                        }
                        else if (request_restart == "1")
                        {
                            // The restart is delayed by MM_VALUE_2_SEC, and its return value
                            // becomes the reply.
                            retString = Program.Restart(MMConst.MM_VALUE_2_SEC);
                        }
                        else
                        {
                            // With neither request, only the core settings are reloaded.
                            retString = MMUpdate.Reset();
                        }
                    }
                    else
                    {
                        throw new ArgumentException(string.Format(LantaTec.Properties.strings.MM_ERROR_DB, LantaTec.Properties.strings.MM_UPDATE));
                    }
                }
            }
            catch(Exception exception)
            {
                retString = MMJsonHelper.WebResponse(-1, string.Format(LantaTec.Properties.strings.MM_EXCEPTION_CAUGHT, exception.Message), null);
            }

            ViewData["message"] = retString;
        }
	}
}
