/*
 * Renders the Support page. It reads an optional "error" query value, looks up the appliance
 * label, and loads three flags from the SQLite config table, then writes a pane of checkboxes,
 * buttons and instructions whose ticked state mirrors those flags. Any exception while loading is
 * logged, and its message replaces the pane with a warning alert. The Scripts section wires the
 * buttons on the client: Download Logs navigates to /SupportDownload?mode=logs, while Process
 * Dump(s) and Update call ../Ajax/UpdateSupport through jQuery ajax, and enableControls swaps the
 * Update button for a spinner while a request runs.
 */
#pragma warning disable 1591

namespace LantaTec.Pages
{
    #line hidden
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
#line 2 "/Pages/Support.cshtml"
using System.Diagnostics;

#line default
#line hidden
#line 3 "/Pages/Support.cshtml"

#line default
#line hidden
#line 4 "/Pages/Support.cshtml"
using System.Linq;

#line default
#line hidden
#line 5 "/Pages/Support.cshtml"

#line default
#line hidden
#line 6 "/Pages/Support.cshtml"

#line default
#line hidden
#line 7 "/Pages/Support.cshtml"
using System.Web;

#line default
#line hidden
#line 8 "/Pages/Support.cshtml"
using LantaTec;

#line default
#line hidden
#line 9 "/Pages/Support.cshtml"
using LantaTec.Enums;

#line default
#line hidden
#line 10 "/Pages/Support.cshtml"
using Microsoft.Data.Sqlite;

#line default
#line hidden
    using Microsoft.AspNetCore.Mvc.RazorPages;
    /// <summary>
    /// Ties this class to the page markup file and the shared imports file through their SHA1
    /// checksums, which the Razor hosting layer can compare against the files on disk.
    /// </summary>
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"f44eda9ce3a5561efc422c676a8a5f4021c23aa5", @"/Pages/Support.cshtml")]
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"04b4a43fd7c3593b4f6429ddf3aa789c1879a555", @"/Pages/_ViewImports.cshtml")]
    public class Pages_Support : global::Microsoft.AspNetCore.Mvc.RazorPages.Page
    {
        #pragma warning disable 1998
        /// <summary>
        /// Runs top to bottom and writes the page body in order. All page state lives in locals
        /// here. The two DefineSection lambdas capture those locals and run later, when the layout
        /// renders the sections, so the locals must be final before then. Warning 1998 is silenced
        /// because this async method contains no await.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
#line 13 "/Pages/Support.cshtml"
  
    // The page body and the Breadcrumb and Scripts sections defined below are handed to the layout
    // at this path for rendering.
    ViewData["Title"] = "Support";
    Layout = "~/Pages/Shared/_Layout.cshtml";

    // Stays null unless the request carries a non-empty "error" query value. The Scripts section
    // treats null as "no download error to show".
    string strLastError = null;
    try
    {
        // Casting the query StringValues to string gives null when the key is missing and the
        // single value when there is one. Several values are joined with commas, so
        // ?error=a&error=b yields "a,b".
        strLastError = (string)HttpContext.Request.Query["error"];

        // Normalises an empty value such as ?error= to null, so a blank popup is never shown.
        if (String.IsNullOrEmpty(strLastError))
        {
            strLastError = null;
        }
    }
    catch { };
    
    /*get initial values*/
    int showDebugInt = 0, logToDirInt = 0, taskbarInt = 0;    
    // Each of these holds either "checked" or "". The value is written straight into an input tag
    // as bare attribute text, which is what ticks the checkbox when the page loads.
    String debugChecked = "", logToDirChecked = "", taskbarStatusChecked = "";
    String mmApplianceLabel = "";
    // An empty string means loading succeeded. Any message stored here switches the whole page to
    // the warning alert and stops rendering the pane and scripts.
    String strError = "";
    // Read once from the static MMDebug field and echoed in four places: the log-to-file row, the
    // clear-log row, the download row and the dump row.
    String logDir = ELLEDEX.COMMON.MMDebug._forceLogDir;

    /*get debug state from db*/
    try
    {
        // The lookup returns an object. The explicit cast to String throws InvalidCastException
        // for any other type, and the general catch below turns that into the page error.
        mmApplianceLabel = (String)MMComposer.ComposerWorkerGet(MMComposer.MM_IDENTIFIER.MM_APPLIANCE_LOCAL, null, MMComposer.MM_IDENTIFIER.MM_APPLIANCE_LABEL);
        // A null label becomes "" so the breadcrumb writes an empty div instead of failing.
        if (mmApplianceLabel == null)
        {
            mmApplianceLabel = "";
        }


        // Building the connection string through the builder keeps the database path correctly
        // quoted, whatever characters it contains.
        var sqliteConnectionStringBuilder = new SqliteConnectionStringBuilder
        {
            DataSource = Program.SQL_FILE
        };

        // The using block closes and disposes the connection even when a query or read throws.
        using (var connection = new SqliteConnection(sqliteConnectionStringBuilder.ConnectionString))
        {
            connection.Open();

            var mmSqlCmd = connection.CreateCommand();

            // There is no WHERE clause. The config table is treated as a single-row settings
            // table, and only the first row returned is used.
            mmSqlCmd.CommandText = "SELECT MM_CFG_DEBUG, MM_CFG_LOG_TO_DIR, MM_CFG_TASKBAR FROM config";

            using (var reader = mmSqlCmd.ExecuteReader())
            {
                // With no rows, Read returns false and all three flags keep their initial 0, so
                // every checkbox renders unticked and no error is raised.
                if (reader.Read())
                {
                    // Column order matches the SELECT list: 0 debug, 1 log to directory, 2
                    // taskbar. Reordering the SELECT without updating these indexes would swap the
                    // checkboxes.
                    showDebugInt = reader.GetInt32(0);
                    logToDirInt = reader.GetInt32(1);
                    taskbarInt = reader.GetInt32(2);
                }
            }
        }

        // Any non-zero value counts as enabled, so a stored debug level of 2 or 3 ticks the box
        // just like 1. The checkbox therefore shows on or off, not the verbosity level.
        if (showDebugInt != 0)
        {
            debugChecked = "checked";
        }
        if(logToDirInt != 0)
        {
            logToDirChecked = "checked";
        }
        if(taskbarInt != 0)
        {
            taskbarStatusChecked = "checked";
        }
    }
    catch (SqliteException exException)
    {
        /* handle exception*/
        ELLEDEX.COMMON.MMDebug.ConsoleWriteLineDbg(MM_DBG_LEVEL.MM_ERROR, ConsoleColor.Black, "{0} Support Page Load Exception caught.", exException);
        // Catches failures from opening, querying or reading the database. It must come before the
        // general catch, because C# rejects a catch clause that an earlier, broader catch would
        // make unreachable.
        strError = exException.Message;
    }
    catch (Exception exException)
    {
        /* handle exception*/
        ELLEDEX.COMMON.MMDebug.ConsoleWriteLineDbg(MM_DBG_LEVEL.MM_ERROR, ConsoleColor.Black, "{0} Support Page Load Exception caught.", exException);
        // Catches everything else, such as a failing label lookup or a bad cast. Values assigned
        // before the failure are kept. For example, the label may already be set, yet the page
        // still switches to the alert.
        strError = exException.Message;
    }
    
    
#line default
#line hidden
            WriteLiteral("\r\n");
            // The Breadcrumb section body runs only when the layout renders it. By then
            // mmApplianceLabel has its final value, including the "" fallback.
            DefineSection("Breadcrumb", async() => {
                WriteLiteral("\r\n    <nav class=\"navbar-dark bg-dark text-secondary border-bottom border-info mb-4\" aria-label=\"breadcrumb\" role=\"navigation\">\r\n        <!-- Breadcrumb-->\r\n        <ol class=\"breadcrumb breadcrumb-fixed navbar-dark bg-dark text-secondary border-0 col-sm-3 col-md-3 col-lg-3 col-xl-3\" style=\"display: inline-flex; max-height:1px;\">\r\n            <li class=\"breadcrumb-item\"><a href=\"/\">");
#line 115 "/Pages/Support.cshtml"
                                                // Html.Raw writes the resource string without HTML
                                                // encoding, so any markup inside it is emitted as
                                                // is.
                                                Write(Html.Raw(LantaTec.Properties.strings.MM_APPLIANCE));

#line default
#line hidden
                WriteLiteral("</a></li>\r\n            <li class=\"breadcrumb-item active\" aria-current=\"page\">Support</li>\r\n        </ol>\r\n        <div id=\"current_appliance_nav\" class=\"justify-content-center align-items-center col-sm-6 col-md-6 col-lg-6 col-xl-6\" style=\"display:inline-flex;\">");
#line 118 "/Pages/Support.cshtml"
                                                                                                                                                                                                // Write HTML-encodes the label, so characters such
                                                                                                                                                                                                // as < or & in an appliance name display literally
                                                                                                                                                                                                // instead of becoming markup.
                                                                                                                                                                                                Write(mmApplianceLabel);

#line default
#line hidden
                WriteLiteral("</div>\r\n        <div id=\"right_nav\" class=\"justify-content-center align-items-center col-sm-3 col-md-3 col-lg-3 col-xl-3\" style=\"display: inline-block; max-width:24%;\"></div>\r\n    </nav>\r\n");
            }
            );
            WriteLiteral("\r\n");
#line 124 "/Pages/Support.cshtml"
     // The load-error path writes a dismissible warning alert holding the exception message.
     if (strError != "")
    {

#line default
#line hidden
                WriteLiteral(@"        <div class=""row"">
            <div class=""col-sm-12"">
                <div class=""d-flex justify-content-center align-items-center"">
                    <div class=""alert alert-warning alert-dismissible fade show mt-1 mb-1"" role=""alert"" style=""width: 50%;"">
                        <button type=""button"" class=""close"" data-dismiss=""alert"" aria-label=""Close"">
                            <span aria-hidden=""true"">&times;</span>
                        </button>
                        <p class=""mb-0""><strong>");
#line 133 "/Pages/Support.cshtml"
                                            Write(Html.Raw(LantaTec.Properties.strings.MM_ERROR));

#line default
#line hidden
                WriteLiteral(":</strong>&nbsp;");
#line 133 "/Pages/Support.cshtml"
                                                                                             // Write HTML-encodes the exception message, so text
                                                                                             // from the database layer shows as plain text inside
                                                                                             // the alert.
                                                                                             Write(strError);

#line default
#line hidden
                WriteLiteral("</p>\r\n                    </div>\r\n                </div>\r\n            </div>\r\n        </div>\r\n");
#line 138 "/Pages/Support.cshtml"
        // Ends ExecuteAsync early, so neither the support pane nor the Scripts section is written.
        // The Breadcrumb section was already defined above, so the layout still shows it alongside
        // this alert.
        return;
    }

#line default
#line hidden
                // The outer container id debug_pane_id is the scope that enableControls uses to
                // disable and re-enable every input inside the pane.
                WriteLiteral(@"
<div id=""debug_pane_id"" class=""container-fluid"">
    <div class=""animated fadeIn"">
        <div class=""row"">
            <div class=""col-md-12"">
                <div class=""card border-info bg-dark text-secondary"">
                    <div class=""card-header bg-dark text-secondary border-0"">
                        <div class=""d-flex m-0 p-0 justify-content-left align-items-center"" style=""width:100%;height:100%;"">
                            <i class=""cil-settings"" style=""font-size: 1.5rem;""></i><strong>&nbsp;&nbsp;Support</strong>
                        </div>
                    </div>

                    <div class=""card-body bg-dark text-secondary border-secondary mt-0 pt-0 mb-0 pb-0"">
                        <div class=""row"">
");
#line 157 "/Pages/Support.cshtml"
                            if (strError != "")
                            {

#line default
#line hidden
                WriteLiteral(@"                                    <div class=""col-sm-12"">
                                        <div class=""d-flex justify-content-center align-items-center"">
                                            <div class=""alert alert-warning alert-dismissible fade show mt-1 mb-1"" role=""alert"" style=""width: 50%;"">
                                                <button type=""button"" class=""close"" data-dismiss=""alert"" aria-label=""Close"">
                                                    <span aria-hidden=""true"">&times;</span>
                                                </button>
                                                <p class=""mb-0""><strong>");
#line 165 "/Pages/Support.cshtml"
                                                                Write(Html.Raw(LantaTec.Properties.strings.MM_ERROR));

#line default
#line hidden
                WriteLiteral(":</strong>&nbsp;");
#line 165 "/Pages/Support.cshtml"
                                                                                                         Write(strError);

#line default
#line hidden
                WriteLiteral("</p>\r\n                                            </div>\r\n                                        </div>\r\n                                    </div>\r\n");
#line 169 "/Pages/Support.cshtml"
                            }
                            else
                            {

#line default
#line hidden
                // The ids on these checkboxes and buttons are the keys the Scripts section reads.
                // Renaming one in the markup without changing the script would silently send a 0
                // for that option.
                WriteLiteral(@"                                    <table class=""table bg-dark text-secondary border-secondary table-responsive-sm mt-0 pt-0 mb-0 pb-0"">
                                        <tbody class=""border-secondary"">
                                            <tr>
                                                <td>
                                                    <div class=""row"">
                                                        <div class=""col-sm-3 col-md-3 col-lg-3"" style=""vertical-align: middle;""><input type=""checkbox"" id=""taskbar_check_id"" ");
#line 175 "/Pages/Support.cshtml"
// Writes "checked" or nothing inside the input tag. With taskbarInt = 1 the tag becomes `<input
// type="checkbox" id="taskbar_check_id" checked style=...>`, and with 0 the attribute is simply
// absent.
Write(taskbarStatusChecked);

#line default
#line hidden
                WriteLiteral(@" style=""width: 90%""></div>
                                                        <div class=""col-sm-9"">
                                                            <div class=""d-flex m-0 p-0 justify-content-left align-items-center"" style=""width:100%;height:100%;"">
                                                                Enable taskbar and desktop icons
                                                            </div>
                                                        </div>
                                                    </div>
                                                </td>
                                            </tr>
                                            <tr>
                                                <td>
                                                    <div class=""row"">
                                                        <div class=""col-sm-3 col-md-3 col-lg-3"" style=""vertical-align: middle;""><input type=""checkbox"" id=""debug_check_id"" ");
#line 191 "/Pages/Support.cshtml"
// Same mechanism for the console debug flag loaded from MM_CFG_DEBUG. Any non-zero level renders
// as ticked.
Write(debugChecked);

#line default
#line hidden
                WriteLiteral(@" style=""width: 90%""></div>
                                                        <div class=""col-sm-9"">
                                                            <div class=""d-flex m-0 p-0 justify-content-left align-items-center"" style=""width:100%;height:100%;"">
                                                                Enable logging to console (displays server application) verbosity 0-3, MM_ALLWAYS, MM_ERROR, MM_WARNING, MM_INFO in db option MM_CFG_DEBUG
                                                            </div>
                                                        </div>
                                                    </div>
                                                </td>
                                            </tr>
                                            <tr>
                                                <td>
                                                    <div class=""row"">
                                                        <div class=""col-sm-3 col-md-3 col-lg-3"" style=""vertical-align: middle;""><input type=""checkbox"" id=""logging_check_id"" ");
#line 203 "/Pages/Support.cshtml"
// Same mechanism for the log-to-directory flag loaded from MM_CFG_LOG_TO_DIR.
Write(logToDirChecked);

#line default
#line hidden
                WriteLiteral(@" style=""width: 90%""></div>
                                                        <div class=""col-sm-9"">
                                                            <div class=""d-flex m-0 p-0 justify-content-left align-items-center"" style=""width:100%;height:100%;"">
                                                                Enable logging to file path: ");
#line 206 "/Pages/Support.cshtml"
                                                                                        // The log directory is HTML-encoded here and in the
                                                                                        // three other rows that echo it.
                                                                                        Write(logDir);

#line default
#line hidden
                WriteLiteral(@" (impacts performance) verbosity 0-3, MM_ALLWAYS, MM_ERROR, MM_WARNING, MM_INFO in db option MM_CFG_DEBUG
                                                            </div>
                                                        </div>
                                                    </div>
                                                </td>
                                            </tr>
                                            <tr>
                                                <td>
                                                    <div class=""row"">
                                                        <div class=""col-sm-3 col-md-3 col-lg-3"" style=""vertical-align: middle;""><input type=""checkbox"" id=""clear_logging_check_id"" style=""width: 90%""></div>
                                                        <div class=""col-sm-9"">
                                                            <div class=""d-flex m-0 p-0 justify-content-left align-items-center"" style=""width:100%;height:100%;");
                // The clear-log checkbox has no stored state. It always starts unticked, so
                // clear_logging=1 is sent only when the user ticks it before pressing Update.
                WriteLiteral("\">\r\n                                                                Clear log file path: ");
#line 217 "/Pages/Support.cshtml"
                                                                                Write(logDir);

#line default
#line hidden
                // The restart and stop checkboxes likewise start unticked on every load. Each is a
                // one-shot request sent with the next Update and is never read back from the
                // database.
                WriteLiteral(@"
                                                            </div>
                                                        </div>
                                                    </div>
                                                </td>
                                            </tr>
                                            <tr>
                                                <td>
                                                    <div class=""row"">
                                                        <div class=""col-sm-3 col-md-3 col-lg-3"" style=""vertical-align: middle;""><input type=""checkbox"" id=""restart_check_id"" style=""width: 90%""></div>
                                                        <div class=""col-sm-9"">
                                                            <div class=""d-flex m-0 p-0 justify-content-left align-items-center"" style=""width:100%;height:100%;"">
                                                                Resart server, software may become unresponsive for up to 30 seconds
                                                            </div>
                                                        </div>
                                                    </div>
                                                </td>
                                            </tr>
                                            <tr>
                                                <td>
                                                    <div class=""row"">
                                                        <div class=""col-sm-3 col-md-3 col-lg-3"" style=""vertical-align: middle;""><input type=""checkbox"" id=""stop_check_id"" style=""width: 90%""></div>
                                                        <div class=""col-sm-9"">
                                                            <div class=""d-flex m-0 p-0 justify-content-left align-items-center"" style=""width:100%;height:100%;"">
                                                                Stop server, to start the server afterwards, you must then restart the appliance mannually
                                                            </div>
                                                        </div>
                                                    </div>
                                                </td>
                                            </tr>
                                            <tr>
                                                <td>
                                                    <div class=""row"">
                                                        <div class=""col-sm-3 col-md-3 col-lg-3"" style=""vertical-align: middle;""><button type=""button"" class=""btn btn-warning"" id=""logs_button_id"" style=""width: 90%"">Download Logs</button></div>
                                                        <div class=""col-sm-9"">
                                                            <div class=""d-flex m-0 p-0 justify-content-left align-items-center"" style=""width:100%;height:100%");
                // The Download Logs button is a plain button, not a form submit. Its click handler
                // in the Scripts section performs the download by navigation.
                WriteLiteral(";\">\r\n                                                                Zip and download log folder: ");
#line 254 "/Pages/Support.cshtml"
                                                                                        Write(logDir);

#line default
#line hidden
                WriteLiteral(@" (ensure all windows on the appliance are closed if verbose logging is active)
                                                            </div>
                                                        </div>
                                                    </div>
                                                </td>
                                            </tr>
                                            <tr>
                                                <td>
                                                    <div class=""row"">
                                                        <div class=""col-sm-3 col-md-3 col-lg-3"" style=""vertical-align: middle;""><button type=""button"" class=""btn btn-warning"" id=""dump_button_id"" style=""width: 90%"">Process Dump(s)</button></div>
                                                        <div class=""col-sm-9"">
                                                            <div class=""d-flex m-0 p-0 justify-content-left align-items-center"" style=""width:100%;height:100%;");
                // The Process Dump(s) button has no state of its own. Its handler sends a single
                // dump request and reports the JSON reply in a popup.
                WriteLiteral("\">\r\n                                                                Create and save mini process dump for each active session to folder: ");
#line 270 "/Pages/Support.cshtml"
                                                                                                                 Write(logDir);

#line default
#line hidden
                // The Update button and the disabled Updating button form a pair. The second
                // starts hidden with d-none, and enableControls toggles d-none on both, so exactly
                // one is visible as long as the calls alternate.
                WriteLiteral(@" (ensure only the windows you intend to log remain open, close all other windows)
                                                            </div>
                                                        </div>
                                                    </div>
                                                </td>
                                            </tr>
                                            <tr>
                                                <td>
                                                    <div class=""row"">
                                                       <div class=""col-md-12"">
                                                            <div class=""d-flex justify-content-center"">
                                                                <button class=""btn btn-info m-3"" type=""button"" id=""debug_update_button_id"">
                                                                    Update
                                                                </button>
                                                                <button class=""btn btn-info m-3 disabled d-none"" type=""button"" id=""debug_updating_button_id"">
                       ");
                // The spinner sits inside the hidden Updating button, so it becomes visible only
                // while a request is in flight.
                WriteLiteral(@"                                             <span class=""spinner-border spinner-border-sm"" id=""debug_update_spinner"" role=""status"" aria-hidden=""true""></span>
                                                                    &nbsp;Updating..
                                                                </button>
                                                            </div>
                                                        </div>
                                                    </div>
                                                </td>
                                            </tr>
                                            <tr>
                                                <td>
                                                    <div class=""row"">
                                                        <div class=""col-sm-12"">
                                                            <div style=""width: 100%; height: 100%;"">
                                                                Logwall instructions:<br />
                                                                1. Ensure all input windows on the appliance are closed  <br />
                                                                2. Using the 'Layout' tab, create an 'offline' layout using the source(s) you want to log <br />
                                                                3. Rename the layout to ""Logwall"" <br />
                                                                4. Open the layout onto a 'Live' video appliance region of choice using the 'Layout' user interface <br />
                                                                5. Wait for logging to complete, window items(s) will open when completed <br />
                                                                6. Ensure all input windows on the appliance are closed before continuing to the next ste"
                );
                WriteLiteral(@"p<br />
                                                                7. Download the log data using the button above <br />
                                                                8. Email the .zip archive to support
                                                            </div>
                                                        </div>
                                                    </div>
                                                </td>
                                            </tr>
                                            <tr>
                                                <td>
                                                    <div class=""row"">
                                                        <div class=""col-sm-12"">
                                                            <div style=""width: 100%; height: 100%;"">
                                                                Show consoles without restarting them instructions:<br />
                                                                C:\multimedia\core\app\helper.exe win show title LantaTec<br />
                                                                C:\multimedia\core\app\helper.exe win show title BrabeMex<br />
                                                                C:\multimedia\core\app\helper.exe win show title ZalmeRex
                                                            </div>
                                                        </div>
                                                    </div>
                                                </td>
                                            </tr>
                                            <tr>
                                                <td>
                                                    <div class=""row"">
                                                        <div class=""col-sm-12"">
                                                            <div style=""width: 100%; height: 100%;"">
                                                                Real Time Streaming Protocol:<br />
                                                                RTSP==FFMPEG rtsp=Live555 streaming transport is provided by default through the Live555 library for H264/H265/MJPEG.  <br />
                                                                ffmpeg is used for all other transport protocols using RTSP (in caps). To invoke ffmpeg dictionary commands for rtsp, <br />
                                                                prepend the rtsp url with bracket seperated av dictionary key value pair(s) as shown in the example below when adding an input<br />
                                                                [-rtsp_transport udp_multicast -buffer_size 2000000]RTSP://path/to/url (use [] to invoke ffmpeg default flags for rtsp transport)<br />
                                                                FFMPEG:&nbsp;<a href=""http://ffmpeg.org/ffmpeg-protocols.html"" target=""_blank"">Dictionary Documentation (opens in new page)</a>
                                                            </div>
                                                        </div>
                                                    </div>
                                                </td>
                                            </tr>
                                            <tr>
                                                <td>
                                                    <div class=""row"">
                                                        <div class=""col-sm-12"">
                                                            <div style=""width: 100%; height: 100%;"">
                                                                SDK:&nbsp;<a href=""docs/docs.htm"" target=""_blank"">Documentation (opens in new page)</a>
                                                            </div>
                      ");
                WriteLiteral("                                  </div>\r\n                                                    </div>\r\n                                                </td>\r\n                                            </tr>\r\n                                        </tbody>\r\n                                    </table>\r\n");
#line 356 "/Pages/Support.cshtml"
                            }

#line default
#line hidden
                // Closes the pane. Everything after this point, including the Scripts section, is
                // reached only when loading produced no error.
                WriteLiteral("                        </div>\r\n                    </div>\r\n                </div>\r\n            </div>\r\n        </div>\r\n    </div>\r\n</div>\r\n\r\n");
                // The Scripts section body is captured as a lambda and emitted where the layout
                // renders it, typically after the page markup, so the element ids it queries
                // already exist.
                DefineSection("Scripts", async() => {
                    WriteLiteral("\r\n    <script type=\"text/javascript\">\r\n\r\n");
#line 369 "/Pages/Support.cshtml"
     // When the request carried an "error" value, a popup titled Download shows it as soon as the
     // script runs.
     if (strLastError != null)
    {

#line default
#line hidden
                    WriteLiteral("            ");
                    WriteLiteral("var message = \"");
#line 371 "/Pages/Support.cshtml"
                  // JavaScriptStringEncode escapes quotes, backslashes and characters such as < so
                  // the value cannot close the surrounding "..." literal. For example, He said
                  // "no" becomes He said \"no\". Html.Raw stops a second, HTML-level encoding that
                  // would corrupt those escapes.
                  Write(Html.Raw(HttpUtility.JavaScriptStringEncode(strLastError)));

#line default
#line hidden
                    WriteLiteral("\";\r\n            ");
                    WriteLiteral("swal(\"Download\", message, \"error\");\r\n");
#line 372 "/Pages/Support.cshtml"
    }

#line default
#line hidden
                    // Assigning window.location.href starts the download navigation without
                    // blocking, so enableControls(true) runs immediately and the two calls leave
                    // the controls as they were. The dump handler below re-enables controls only
                    // in its success callback.
                    WriteLiteral(@"
        $(""#logs_button_id"").click(function () {

            enableControls(false);
            window.location.href = '/SupportDownload?mode=logs';
            enableControls(true);
        });

        $(""#dump_button_id"").click(function () {

            enableControls(false);

            $.ajax({
                url: ""../Ajax/UpdateSupport?dump=app_"",
                dataType: ""json"",
                success: function (message) {
                    if (message.mmStatus == ""0"") {
                        swal(""Success"", message.mmMessage, ""success"");
                    }
                    else {
                        swal(""Failed"", message.mmMessage, ""error"");
                    }
                    enableControls(true);
                }
            });
        });

        function enableControls(enable) {

            if (enable) {
                $(""#debug_update_button_id"").toggleClass(""d-none"");
                $(""#debug_updating_button_id"").toggleClass(""d-non");
                    // Both branches toggle d-none on the Update and Updating buttons instead of
                    // setting it. Calling enableControls twice with the same argument would
                    // therefore show both buttons or neither, so every false must be followed by
                    // exactly one true.
                    WriteLiteral(@"e"");
                $(""#debug_pane_id"").find(""input"").prop('disabled', false);

                $(""#logs_button_id"").removeClass(""d-none"");
                $(""#dump_button_id"").removeClass(""d-none"");
            }
            else {
                $(""#debug_pane_id"").find(""input"").prop('disabled', true);
                $(""#debug_update_button_id"").toggleClass(""d-none"");
                $(""#debug_updating_button_id"").toggleClass(""d-none"");


                $(""#logs_button_id"").addClass(""d-none"");
                $(""#dump_button_id"").addClass(""d-none"");
            }
        }

        $(""#debug_update_button_id"").click(function () {
            enableControls(false);

            var strQuery = ""?"";

            if ($('#debug_check_id').prop('checked') == true) {
                strQuery += ""enable_debug=1"";
            }
            else {
                strQuery += ""enable_debug=0"";
            }
            if ($('#taskbar_check_id').prop('checked') == true) {
             ");
                    // Every option is always sent, as 0 or 1, so the server receives the full
                    // state on each Update, not just the changes. The first key has no leading &
                    // because strQuery already starts with "?".
                    WriteLiteral(@"   strQuery += ""&enable_taskbar=1"";
            }
            else {
                strQuery += ""&enable_taskbar=0"";
            }
            if ($('#logging_check_id').prop('checked') == true) {
                strQuery += ""&enable_logging=1"";
            }
            else {
                strQuery += ""&enable_logging=0"";
            }
            if ($('#clear_logging_check_id').prop('checked') == true) {
                strQuery += ""&clear_logging=1"";
            }
            else {
                strQuery += ""&clear_logging=0"";
            }
            if ($('#restart_check_id').prop('checked') == true) {
                strQuery += ""&restart_server=1"";
            }
            else {
                strQuery += ""&restart_server=0"";
            }
            if ($('#stop_check_id').prop('checked') == true) {
                strQuery += ""&stop_server=1"";
            }
            else {
                strQuery += ""&stop_server=0"";
            }

            $.ajax({
");
                    // Example: with only the debug box ticked, the request goes to
                    // ../Ajax/UpdateSupport?enable_debug=1&enable_taskbar=0&enable_logging=0&clear_logging=0&restart_server=0&stop_server=0.
                    // An mmStatus of "0" in the JSON reply is treated as success, and anything
                    // else as failure.
                    WriteLiteral(@"                url: ""../Ajax/UpdateSupport"" + strQuery,
                dataType: ""json"",
                success: function (message) {
                    if (message.mmStatus == ""0"") {
                        swal(""Success"", message.mmMessage, ""success"");
                    }
                    else {
                        swal(""Failed"", message.mmMessage, ""error"");
                    }
                    enableControls(true);
                }
            });
        });
    </script>
");
                });
                WriteLiteral("\r\n");
        }
        #pragma warning restore 1998
        /// <summary>
        /// IAntiforgery.GetAndStoreTokens creates or reuses the antiforgery token pair for the
        /// current request, stores the cookie token on the response, and returns the request token
        /// for a form field or header. It reaches HttpContext through Model, so it needs a bound
        /// page model.
        /// </summary>
        public string GetAntiXsrfRequestToken()
        {
            return Xsrf.GetAndStoreTokens(Model.HttpContext).RequestToken;
        }
        /// <summary>
        /// Properties marked with RazorInject are assigned by the Razor activator before
        /// ExecuteAsync runs. Their private setters keep page code from replacing them.
        /// </summary>
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Antiforgery.IAntiforgery Xsrf { get; private set; }
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        /// <summary>
        /// The Html helper is typed to SupportModel and supplies the Html.Raw calls used throughout
        /// the page output.
        /// </summary>
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<LantaTec.SupportModel> Html { get; private set; }
        /// <summary>
        /// Casts the page context's view data to the SupportModel-typed dictionary. When
        /// PageContext is null this yields null, and reading Model would then throw a
        /// NullReferenceException.
        /// </summary>
        public ViewDataDictionary<LantaTec.SupportModel> ViewData => (ViewDataDictionary<LantaTec.SupportModel>)PageContext?.ViewData;
        /// <summary>
        /// Resolves the page model through ViewData on each access. GetAntiXsrfRequestToken depends
        /// on it for the current HttpContext.
        /// </summary>
        public LantaTec.SupportModel Model => ViewData.Model;
    }
}
#pragma warning restore 1591
