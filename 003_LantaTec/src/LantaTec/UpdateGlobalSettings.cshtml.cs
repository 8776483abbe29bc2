/*
 * Validates and saves the global settings sent in the query string, then applies them by restart
 * or reload. Port, network timeout and playlist interval must fall in range, or nothing is
 * written. The VNC and USB choices are merged into the stored config's startup flag and
 * MM_CFG_INT_2 bits, and a USB change is pushed to the core server at once. One UPDATE writes
 * every column, and only if exactly one row changes are time zone, date and time applied; the
 * reply then asks for a manual restart, restarts the server, or just reloads, in that priority.
 */
using System;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Data.Sqlite;
using ELLEDEX.COMMON;
using LantaTec.Properties;

namespace LantaTec {
    public class UpdateGlobalSettingsModel : PageModel {
        public void OnGet()
        {
            string retString = null;

            try
            {
                // These are raw query strings: the three range-checked numbers and a few flags are
                // parsed, and the rest are bound into the update as given.
                string enable_login = HttpContext.Request.Query["enable_login"];
                string enable_vnc = HttpContext.Request.Query["enable_vnc"];
                string enable_oled = HttpContext.Request.Query["enable_oled"];
                string AR_mode = HttpContext.Request.Query["ar_enforce_off"];
                string core_server_port = HttpContext.Request.Query["core_server_port"];
                string network_timeout = HttpContext.Request.Query["network_timeout"];
                string rgb_base_hex = HttpContext.Request.Query["rgb_theme"];
                string playlist_interval = HttpContext.Request.Query["playlist_interval"];
                string enable_usb = HttpContext.Request.Query["enable_usb"];
                string sys_time = HttpContext.Request.Query["sys_time"];
                string sys_date = HttpContext.Request.Query["sys_date"];
                string sys_zone = HttpContext.Request.Query["sys_zone"];
                string sys_culture = HttpContext.Request.Query["sys_culture"];
                // These are the start values for the optional parses below, and pval is reused by
                // all three range checks.
                int pval = 0; int hex = 0x63C2DE; int usb = 1; int vnc = 0; int locale = 0;

                // Accepts 1024 to 65300 inclusive; 80 or 65535 fails, and the checks stop there.
                if (!MMJsonHelper.ParseInt(core_server_port, ref pval) || (pval < 1024 || pval > 65300))
                {
                    retString = MMJsonHelper.WebResponse(-1, LantaTec.Properties.strings.MM_ERROR + ": " + "'" + LantaTec.Properties.strings.MM_PORTAL + " " + LantaTec.Properties.strings.MM_SERVER + " " + LantaTec.Properties.strings.MM_PORT + "'" + " " + string.Format(LantaTec.Properties.strings.MM_ERROR_NUMBER, 1024, 65300));
                }
                else if (!MMJsonHelper.ParseInt(network_timeout, ref pval) || (pval < 3000 || pval > 40000))
                {
                    // The value must be 3000 to 40000, while the message cites the range as 3 to
                    // 40.
                    retString = MMJsonHelper.WebResponse(-1, LantaTec.Properties.strings.MM_ERROR + ": " + "'" + LantaTec.Properties.strings.MM_NETWORK + " " + LantaTec.Properties.strings.MM_TIMEOUT + "'" + " " + " " + string.Format(LantaTec.Properties.strings.MM_ERROR_NUMBER, 3, 40));
                }
                else if (!MMJsonHelper.ParseInt(playlist_interval, ref pval) || (pval != 0 && (pval < 30000 || pval > 300000)))
                {
                    // Zero passes as the off value; otherwise the value must be 30000 to 300000,
                    // so 15000 fails.
                    retString = MMJsonHelper.WebResponse(-1, LantaTec.Properties.strings.MM_ERROR + ": " + "'" + LantaTec.Properties.strings.MM_SEQUENCE + " " + LantaTec.Properties.strings.MM_INTERVAL + "'" + " " + string.Format(LantaTec.Properties.strings.MM_ERROR_NUMBER, 30, 300) + ". " + LantaTec.Properties.strings.MM_ZERO_DISABLE);
                }
                else
                {
                    // Colour, USB, VNC and culture values are parsed without range checks.
                    MMJsonHelper.ParseIntAsHex(rgb_base_hex, ref hex);
                    MMJsonHelper.ParseInt(enable_usb, ref usb);
                    MMJsonHelper.ParseInt(enable_vnc, ref vnc);
                    MMJsonHelper.ParseInt(sys_culture, ref locale);
                    // The connection opens only after all checks and the live USB step have
                    // passed.
                    SqliteConnectionStringBuilder conBuilder = new SqliteConnectionStringBuilder();
                    conBuilder.DataSource = Program.SQL_FILE;
                    int res = 0;
                    bool server_restart_on_commit = false; bool server_restart_required = false;
                    // The stored config is read first so that the untouched bits of its flags
                    // survive the rewrite.
                    RootConfig rootConfig = MMComposer.GetDBCConfig();
                    if (rootConfig == null)
                    {
                        retString = MMJsonHelper.WebResponse(-1, LantaTec.Properties.strings.MM_ERROR + ": " + "'" + LantaTec.Properties.strings.MM_UNKNOWN);
                    }

                    // Only the MM_BBVNC bit of the startup flag changes; the other bits keep their
                    // stored values.
                    if (vnc == 0)
                    {
                        /* Disable VNC allow flag */
                        rootConfig.MM_CFG_STARTUP_FLAG &= ~(int)MMConst.MM_STARTUP_FLAGS.MM_BBVNC;
                    }
                    else
                    {
                        /* Enable VNC allow flag */
                        rootConfig.MM_CFG_STARTUP_FLAG |= (int)MMConst.MM_STARTUP_FLAGS.MM_BBVNC;
                    }

                    /* Check if USB setting change needs to be live-updated */
                    if (usb == 0)
                    {
                        // This code sets bit 0 of MM_CFG_INT_2 when USB is turned off, so the core
                        // is told only when this request flips that bit.
                        if ((rootConfig.MM_CFG_INT_2 & 1) == 0)
                        {
                            // A live USB change makes the final reply ask for a manual restart.
                            server_restart_on_commit = true;
                            MM_MESSAGE vnc_msg = new MM_MESSAGE();
                            vnc_msg.mmResult = "0";
                            vnc_msg.mmMessage = "MM_USB_CONFIG";
                            // A failed live change returns before anything is written to the
                            // database.
                            retString = MMComposer.SendMessage(vnc_msg);
                            if (!MMJsonHelper.WebResponseSuccess(retString))
                            {
                                /* Error, so return */
                                ViewData["message"] = retString;
                                return;
                            }
                        }

                        // Bit 0 is set even when no live change was needed; a stored 2 becomes 3.
                        rootConfig.MM_CFG_INT_2 |= 1;
                    }
                    else
                    {
                        // Here bit 0 is set, so USB is currently off, and turning it on is pushed
                        // live with '1'.
                        if ((rootConfig.MM_CFG_INT_2 & 1) != 0)
                        {
                            server_restart_on_commit = true;
                            MM_MESSAGE vnc_msg = new MM_MESSAGE();
                            vnc_msg.mmResult = "1";
                            vnc_msg.mmMessage = "MM_USB_CONFIG";
                            retString = MMComposer.SendMessage(vnc_msg);
                            if (!MMJsonHelper.WebResponseSuccess(retString))
                            {
                                /* Error, so return */
                                ViewData["message"] = retString;
                                return;
                            }
                        }

                        // Turning USB on clears bit 0; a stored 3 becomes 2.
                        rootConfig.MM_CFG_INT_2 &= ~1;
                    }

                    using (var connection = new SqliteConnection(conBuilder.ConnectionString))
                    {
                        connection.Open();
                        var command = connection.CreateCommand();
                        // User text goes in as bound parameters, while the integers computed here
                        // are written into the statement directly.
                        string sql = "UPDATE config SET " + string.Format("{0}={1}, ", "MM_CFG_ENABLE_LOGIN", "$enable_login")
                            + string.Format("{0}={1}, ", "MM_CFG_STARTUP_FLAG", rootConfig.MM_CFG_STARTUP_FLAG.ToString())
                            + string.Format("{0}={1}, ", "MM_CFG_ENABLE_OLED", "$enable_oled")
                            + string.Format("{0}={1}, ", "MM_CFG_AR_ENFORCE_OFF", "$ar_enforce_off")
                            + string.Format("{0}={1}, ", "MM_CFG_RGB_THEME", hex.ToString())
                            + string.Format("{0}={1}, ", "MM_CFG_TIMEOUT_MS", "$network_timeout")
                            + string.Format("{0}={1}, ", "MM_CFG_CORE_SERVER_PORT", "$core_server_port")
                            + string.Format("{0}={1}, ", "MM_CFG_INT_1", "$playlist_interval")
                            + string.Format("{0}={1}, ", "MM_CFG_INT_2", rootConfig.MM_CFG_INT_2.ToString())
                            + string.Format("{0}={1}", "MM_CFG_INT_3", locale.ToString());
                        command.CommandText = sql;
                        command.Parameters.AddWithValue("$enable_login", enable_login);
                        command.Parameters.AddWithValue("$enable_oled", enable_oled);
                        command.Parameters.AddWithValue("$ar_enforce_off", AR_mode);
                        command.Parameters.AddWithValue("$network_timeout", network_timeout);
                        command.Parameters.AddWithValue("$core_server_port", core_server_port);
                        command.Parameters.AddWithValue("$playlist_interval", playlist_interval);

                        // Anything but 1 changed row is treated as a failed update below.
                        res = command.ExecuteNonQuery();
                    }

                    if(res == 1)
                    {
                        /* Update the timezone before we restart */
                        if (sys_zone != null)
                        {
                            // Time zone, date and time are applied only after the database write
                            // succeeds, zone first.
                            MMDateTime.SetSystemZone((Program.PLATFORM == MMConst.MM_PLATFORM.MM_WINDOWS), sys_zone);
                        }

                        /* Update the date before we restart */
                        if (sys_date != null)
                        {
                            MMDateTime.SetSystemDate((Program.PLATFORM == MMConst.MM_PLATFORM.MM_WINDOWS), sys_date);
                        }

                        /* Update the time before we restart */
                        if (sys_time != null)
                        {
                            MMDateTime.SetSystemTime((Program.PLATFORM == MMConst.MM_PLATFORM.MM_WINDOWS), sys_time);
                        }

                        /* Check if basic app needs to reset */
                        if(sys_zone != null || sys_date != null || sys_time != null)
                        {
                            // Any time change forces a restart.
                            server_restart_required = true;
                        }
                        else if (core_server_port != Program._awpPort.ToString() || enable_login != Program._loginEnable.ToString())
                        {
                            // The port and login flag are compared as text against the running
                            // values.
                            server_restart_required = true;
                        }
                        else if (rootConfig.MM_CFG_INT_3 != locale)
                        {
                            // The culture is compared with the value stored before this update.
                            server_restart_required = true;
                        }

                        // A live USB change wins over every other outcome: no restart is issued,
                        // and the reply asks for one.
                        if (server_restart_on_commit)
                        {
                            retString = MMJsonHelper.WebResponse(0, LantaTec.Properties.strings.MM_SUCCESS + ": " + LantaTec.Properties.strings.MM_RESTART_REQUIRED);
                        }
                        else if (server_restart_required)
                        {
                            // Restarts with no delay, and its return value becomes the reply.
                            retString = Program.Restart(0);
                        }
                        else
                        {
                            /* Just reset default core application settings */
                            retString = MMUpdate.Reset();
                        }
                    }
                    else
                    {
                        // Raising here lets the catch below format the database error.
                        throw new ArgumentException(string.Format(LantaTec.Properties.strings.MM_ERROR_DB, LantaTec.Properties.strings.MM_UPDATE));
                    }
                }
            }
            catch(Exception exception)
            {
                retString = MMJsonHelper.WebResponse(-1, string.Format(LantaTec.Properties.strings.MM_EXCEPTION_CAUGHT, exception.Message), null);
            }

            // The USB failure paths set ViewData themselves and return earlier.
            ViewData["message"] = retString;
        }
    }
}
