/*
 * Renders a configuration page that reads the optional "error" query value, lists the startup-flag
 * enumeration as name/number pairs, and loads the first row of the SQLite config table into
 * name/value pairs. The markup shows any SQLite error in a warning alert and writes one editable
 * text input per config column. It also emits a script whose arrElements array holds the same
 * column names, so the client can find each input by name plus "_input_id". On "Update and Restart
 * Software" the script builds a query string from the reset checkbox and every input, calls
 * ../Ajax/UpdateConfig, and restores the buttons and inputs when a JSON reply arrives, whatever
 * its status. A non-empty error query value is shown in a client-side alert.
 */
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
    using Microsoft.AspNetCore.Mvc.TagHelpers;
    using Microsoft.AspNetCore.Html;
    using Microsoft.Extensions.Localization;
    using Microsoft.AspNetCore.Mvc.Localization;
    using LantaTec;
    using Microsoft.AspNetCore.Razor.TagHelpers;
    #line 3 "ConfigOptions.cshtml"
    using System.Web;

    #line default
    #line hidden
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"aecd14a1a328dc419a69821528269348e1bfa12b", @"/Pages/ConfigOptions.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"04b4a43fd7c3593b4f6429ddf3aa789c1879a555", @"/Pages/_ViewImports.cshtml")]
    public class Pages_ConfigOptions : global::Microsoft.AspNetCore.Mvc.RazorPages.Page
    {
        #pragma warning disable 1998
        /// <summary>
        /// Runs the page's C# block first, filling the locals strLastError, strStartupFlags,
        /// configList, strCSLColumnNames and strMessage. It then writes the HTML body and defines
        /// the Breadcrumb and Scripts sections, all of which read those locals.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            #line 3 "ConfigOptions.cshtml"
  
    Layout = "~/Pages/Shared/_Layout.cshtml";
    string strLastError = null;
    try
    {
        // The cast turns a missing "error" key into null, and an empty value is turned into null
        // below, so the Scripts section only has to test for null. Any exception here leaves
        // strLastError null.
        strLastError = (string)HttpContext.Request.Query["error"];
        if (string.IsNullOrEmpty(strLastError))
        {
            strLastError = null;
        }
    }
    catch { }

    // Get Config settings from DB
    Microsoft.Data.Sqlite.SqliteConnectionStringBuilder csb = new Microsoft.Data.Sqlite.SqliteConnectionStringBuilder();
	// The config table is read from the SQLite file named by Program.SQL_FILE.
	csb.DataSource = Program.SQL_FILE;
    // Holds the column names, each in double quotes and separated by commas. For example, columns
    // port and mode give "port","mode". This text is later written verbatim between the brackets
    // of a JavaScript array literal.
    string strCSLColumnNames = "";
    // Holds the SQLite error text; while it stays empty the warning alert is not rendered.
    string strMessage = "";
    string strStartupFlags = "";

    // Builds one "Name = number" line per enumeration member. For example, a member with value 4
    // adds "NAME = 4" followed by a newline.
    foreach (int nStartupFlag in Enum.GetValues(typeof(ELLEDEX.COMMON.MMConst.MM_STARTUP_FLAGS)))
    {
        strStartupFlags += string.Format("{0} = {1}\n", ((ELLEDEX.COMMON.MMConst.MM_STARTUP_FLAGS)nStartupFlag).ToString(), nStartupFlag);
    }    

    // Each entry is a two-item list: [0] is the column name and [1] is the value text. Entries
    // follow the table's column order, which is also the order of the rows in the form.
    List<List<string>> configList = new List<List<string>>();

    using (var connection = new Microsoft.Data.Sqlite.SqliteConnection(csb.ConnectionString))
    {
        try
        {
            // Opening inside the try means a missing or unreadable database file is reported
            // through strMessage rather than failing the page.
            connection.Open();

            var command = connection.CreateCommand();

            // SELECT * makes every column of config appear as a row in the form and as an element
            // of arrElements.
            command.CommandText = "SELECT * FROM config";

            using (var reader = command.ExecuteReader())
            {
                // Only the first row is read. An empty table leaves configList and
                // strCSLColumnNames empty, so the form shows just the header row and the script
                // array is [].
                if (reader.Read())
                {
                    for (int n = 0; n < reader.FieldCount; n++)
                    {
                        string strName = reader.GetName(n);
                        string strVal = "";
                        // A NULL cell keeps the empty string, so it still gets a row and an input
                        // with an empty value.
                        if (!(reader.IsDBNull(n)))
                        {
                            // Only text and integer columns produce a value. A column of any other
                            // field type, such as a real or a blob, keeps an empty string.
                            Type type = reader.GetFieldType(n);
                            if (type == typeof(string))
                            {
                                strVal = reader.GetString(n);
                            }
                            else if ((type == typeof(Int32)) || (type == typeof(Int64)))
                            {
                                // GetInt64 serves both integer widths. For example, a stored 8080
                                // becomes "8080".
                                strVal = reader.GetInt64(n).ToString();
                            }
                        }
                        List<string> configEntry = new List<string>();
                        configEntry.Add(strName);
                        configEntry.Add(strVal);
                        configList.Add(configEntry);

                        // A comma goes before every name except the first. For example, after
                        // "port" the column mode appends ,"mode".
                        if (strCSLColumnNames != "") { strCSLColumnNames += ","; }
                        strCSLColumnNames += "\"" + strName + "\"";
                    }
                }
            }
        }
        catch (Microsoft.Data.Sqlite.SqliteException ex)
        {
            // The message appears in the warning alert. Any pairs read before the failure stay in
            // configList and are still rendered.
            strMessage = ex.Message;
        }
    }
    ViewData["Title"] = "Config Options";

#line default
#line hidden
            WriteLiteral("\r\n");
            // Defines the Breadcrumb section, which the layout renders. Its body runs only when
            // the layout asks for it.
            DefineSection("Breadcrumb", async() => {
                WriteLiteral("\r\n    <nav class=\"navbar-dark bg-dark text-secondary border-bottom border-info mb-4\" aria-label=\"breadcrumb\" role=\"navigation\">\r\n        <!-- Breadcrumb-->\r\n        <ol class=\"breadcrumb breadcrumb-fixed navbar-dark bg-dark text-secondary border-0 col-sm-3 col-md-3 col-lg-3 col-xl-3\" style=\"display: inline-flex; max-height:1px;\">\r\n            <li class=\"breadcrumb-item\"><a href=\"/\">");
#line 131 "ConfigOptions.cshtml"
                                                // Html.Raw writes the localized appliance name
                                                // without HTML encoding.
                                                Write(Html.Raw(Properties.strings.MM_APPLIANCE));

#line default
#line hidden
                WriteLiteral("</a></li>\r\n            <li class=\"breadcrumb-item active\" aria-current=\"page\">Config Options</li>\r\n        </ol>\r\n        <div id=\"current_appliance_nav\" class=\"justify-content-center align-items-center col-sm-6 col-md-6 col-lg-6 col-xl-6\" style=\"display:inline-flex;\"></div>\r\n        <div id=\"right_nav\" class=\"justify-content-center align-items-center col-sm-3 col-md-3 col-lg-3 col-xl-3\" style=\"display: inline-block; max-width:24%;\"></div>\r\n    </nav>\r\n");
            }
            );
            WriteLiteral("\r\n");
#line 137 "ConfigOptions.cshtml"
 // The alert block is written only when a SQLite exception set strMessage.
 if (strMessage != "".ToString()) 
{ 

#line default
#line hidden
            WriteLiteral("        <div class=\"row\">\r\n            <div class=\"col-sm-12\">\r\n                <div class=\"d-flex justify-content-center align-items-center\">\r\n                    <div class=\"alert alert-warning alert-dismissible fade show mt-1 mb-1\" role=\"alert\" style=\"width: 50%;\">\r\n                        <button type=\"button\" class=\"close\" data-dismiss=\"alert\" aria-label=\"Close\">\r\n                            <span aria-hidden=\"true\">&times;</span>\r\n                        </button>\r\n                        <p class=\"mb-0\"><strong>");
#line 144 "ConfigOptions.cshtml"
                                           Write(Html.Raw(Properties.strings.MM_ERROR));

#line default
#line hidden
            WriteLiteral(":</strong>&nbsp;");
#line 144 "ConfigOptions.cshtml"
                                                                                 // Write HTML-encodes the SQLite message, unlike the
                                                                                 // Html.Raw calls around it.
                                                                                 Write(strMessage);

#line default
#line hidden
            WriteLiteral("</p>\r\n                    </div>\r\n                </div>\r\n            </div>\r\n        </div>\r\n");
#line 148 "ConfigOptions.cshtml"
}

#line default
#line hidden
            WriteLiteral("\r\n<div id=\"config_pane_id\" class=\"container-fluid\">\r\n    <div class=\"animated fadeIn\">\r\n        <div class=\"row\">\r\n            <div class=\"col-md-12\">\r\n                <div class=\"card border-info bg-dark text-secondary\">\r\n                    <div class=\"card-header border-0 bg-dark border-secondary text-secondary\">\r\n                        <div class=\"d-flex m-0 p-0 justify-content-left align-items-center\" style=\"width:100%;height:100%;\">\r\n                            <i class=\"cil-settings\" style=\"font-size: 1.5rem;\"></i><strong>&nbsp;&nbsp;Config Options</strong>\r\n                        </div>\r\n                    </div>\r\n                    <div class=\"card-body bg-dark border-secondary mt-0 pt-0 mb-0 pb-0 text-secondary\">\r\n                        <div class=\"row\">\r\n                            <div class=\"col-sm-3 col-md-3 col-lg-3\" style=\"vertical-align: middle;\"><strong>Startup Flags:&nbsp;</strong> ");
#line 163 "ConfigOptions.cshtml"
                                                                                                            // The startup-flag list sits beside the "Startup
                                                                                                            // Flags:" label.
                                                                                                            Write(strStartupFlags);

#line default
#line hidden
            WriteLiteral("</div>\r\n");
            // The db_reset_button_id checkbox and the db_button_id button are read and wired by
            // the script in the Scripts section. Their ids must stay in step with it.
            WriteLiteral("                        </div>\r\n                        <br>\r\n                        <div class=\"form-group\">\r\n                            <div class=\"row\">\r\n                                <div class=\"p-3\"><label for=\"db_reset_button_id\">Reset all database tables to last successful Install or Firmware upgrade state</label></div>\r\n                                <div class=\"p-3\"><input type=\"checkbox\" id=\"db_reset_button_id\"></div>\r\n                            </div>\r\n                        </div>\r\n\r\n                        <div class=\"row\">\r\n                            <div class=\"col-sm-3 col-md-3 col-lg-3\" style=\"vertical-align: middle;\"><button type=\"button\" class=\"btn btn-warning\" id=\"db_button_id\" style=\"width: 90%\">Download Db</button></div>\r\n                            <div class=\"col-sm-9\">\r\n                                <div class=\"d-flex m-0 p-0 justify-content-left align-items-center\" style=\"width:100%;height:100%;\">\r\n                                    Download active working database\r\n                                </div>\r\n                            </div>\r\n                        </div>\r\n\r\n                        <br>\r\n                        <div class=\"row\">\r\n                            <table class=\"table bg-dark border-secondary table-responsive-sm mt-0 pt-0 mb-0 pb-0 text-secondary\">\r\n                                <tbody class=\"border-0\">\r\n                                    <tr>\r\n                                        <th class=\"p-3\" style=\"vertical-align: middle;\" scope=\"col\"><strong>Element Name</strong></th>\r\n                                        <th class=\"p-3\" style=\"vertical-align: middle;\" scope=\"col\"><strong>Current Value</strong></th>\r\n                                    </tr>\r\n");
#line 202 "ConfigOptions.cshtml"
                                     // Writes one table row per configList entry, in the order the
                                     // columns were read.
                                     foreach (List<string> entry in configList)
                                    { 

#line default
#line hidden
            WriteLiteral("                                            <tr scope=\"row\">\r\n                                                <td style=\"vertical-align: middle;\">");
#line 204 "ConfigOptions.cshtml"
                                                                          Write(entry[0]);

#line default
#line hidden
            WriteLiteral("</td>\r\n                                                <td style=\"vertical-align: middle;\"><input");
            // The input id is the column name plus "_input_id". The script looks up each input by
            // that same pattern, so the id and arrElements must agree.
            BeginWriteAttribute("id", " id=\"", 7873, "\"", 7899, 2);
#line 205 "ConfigOptions.cshtml"
// The column name part of the id is not a literal, so it is HTML-encoded.
WriteAttributeValue("", 7878, entry[0], 7878, 12, false);

#line default
#line hidden
            WriteAttributeValue("", 7890, "_input_id", 7890, 9, true);
            EndWriteAttribute();
            WriteLiteral(" class=\"form-control\" type=\"text\"");
            BeginWriteAttribute("value", " value=\"", 7933, "\"", 7953, 1);
#line 205 "ConfigOptions.cshtml"
// The value attribute carries the current value, HTML-encoded. An empty string is shown for NULL
// cells and for non-text, non-integer cells.
WriteAttributeValue("", 7941, entry[1], 7941, 12, false);

#line default
#line hidden
            EndWriteAttribute();
            WriteLiteral("></td>\r\n                                            </tr>\r\n");
#line 207 "ConfigOptions.cshtml"
                                    }

#line default
#line hidden
            // The spinner button starts hidden with d-none. The script toggles d-none on both
            // buttons together, so exactly one of them is visible at a time.
            WriteLiteral("                                </tbody>\r\n                            </table>\r\n                        </div>\r\n                        <div class=\"row\">\r\n                            <div class=\"col-md-12\">\r\n                                <div class=\"d-flex justify-content-center\">\r\n                                    <button class=\"btn btn-info m-3\" type=\"button\" id=\"config_update_button_id\">\r\n                                        Update and Restart Software\r\n                                    </button>\r\n                                    <button class=\"btn btn-info m-3 disabled d-none\" type=\"button\" id=\"config_updating_button_id\">\r\n                                        <span class=\"spinner-border spinner-border-sm\" id=\"config_update_spinner\" role=\"status\" aria-hidden=\"true\"></span>\r\n                                        &nbsp;Updating..\r\n                                    </button>\r\n                                </div>\r\n                            </div>\r\n                        </div>\r\n");
            WriteLiteral(@"                    </div>
                </div>
            </div>
        </div>
    </div>
</div>

");
            // Defines the Scripts section. Its script depends on the element ids written in the
            // body above.
            DefineSection("Scripts", async() => {
                WriteLiteral("\r\n    <script type=\"text/javascript\">\r\n\r\n");
#line 288 "ConfigOptions.cshtml"
            // The error alert script is emitted only when the request carried a non-empty "error"
            // value.
            if (strLastError != null)
            {

#line default
#line hidden
                WriteLiteral("            ");
                WriteLiteral("var message = \"");
#line 290 "ConfigOptions.cshtml"
                                    // JavaScriptStringEncode escapes quotes, backslashes and
                                    // control characters so the text stays inside the
                                    // double-quoted literal. For example, a " becomes \". Html.Raw
                                    // then keeps the escaped text from being HTML-encoded a second
                                    // time.
                                    Write(Html.Raw(HttpUtility.JavaScriptStringEncode(strLastError)));

#line default
#line hidden
                WriteLiteral("\";\r\n            ");
                WriteLiteral("swal(\"Download\", message, \"error\");\r\n");
#line 292 "ConfigOptions.cshtml"
            }

#line default
#line hidden
                WriteLiteral("\r\n\t\tvar arrElements = [");
#line 294 "ConfigOptions.cshtml"
                     // The column names are written raw, for example ["port","mode"]. This gives
                     // the script the list of inputs to collect.
                     Write(Html.Raw(strCSLColumnNames));

#line default
#line hidden
                // The download button navigates to /SupportDownload?mode=db. The update handler
                // disables every input in the pane, swaps the two buttons, and starts the query
                // with reset_db=1 or reset_db=0 depending on the checkbox. It then appends
                // name=value for each column whose input exists, for example
                // ?reset_db=0&port=8080&mode=auto. Values pass through encodeURIComponent; names
                // are appended as they are.
                WriteLiteral(@"]

        $(""#db_button_id"").click(function () {

            window.location.href = '/SupportDownload?mode=db';
        });

        $(""#config_update_button_id"").click(function ()
        {
            $(""#config_pane_id"").find(""input"").prop('disabled', true);
            $(""#config_update_button_id"").toggleClass(""d-none"");
            $(""#config_updating_button_id"").toggleClass(""d-none"");

			var strQuery = ""?"";

            if ($('#db_reset_button_id').prop('checked') == true) {
                strQuery += ""reset_db=1"";
            }
            else {
                strQuery += ""reset_db=0"";
            }

			arrElements.forEach(function (strElement)
			{
				var objElementInput = document.getElementById(strElement + ""_input_id"");
				if (objElementInput != null)
				{
    				strQuery += ""&"";
					strQuery += strElement + ""="" + encodeURIComponent(objElementInput.value);
				}
			});

			$.ajax({
                url: ""../Ajax/UpdateConfig"" + strQuery,
                dataType: ""json"",
		");
                // An mmStatus of "0" counts as success, and any other status shows mmMessage as a
                // failure. Both branches swap the buttons back and re-enable the inputs.
                WriteLiteral(@"		success: function (message)
                {
		            if (message.mmStatus == ""0"") {
                        swal(""Success"", message.mmMessage, ""success"");
                        //swal(""Success"", ""Settings Updated!"", ""success"");
                        $(""#config_update_button_id"").toggleClass(""d-none"");
                        $(""#config_updating_button_id"").toggleClass(""d-none"");
                        $(""#config_pane_id"").find(""input"").prop('disabled', false);
		            }
                    else
                    {
                        swal(""Failed"", message.mmMessage, ""error"");
                        //swal(""Failed"", ""Settings Failed to Update, Please Retry!"", ""failure"");
                        $(""#config_update_button_id"").toggleClass(""d-none"");
                        $(""#config_updating_button_id"").toggleClass(""d-none"");
                        $(""#config_pane_id"").find(""input"").prop('disabled', false);
                    }
                }
			});
		});
    ");
                WriteLiteral("</script>\r\n");
            }
            );
        }
        #pragma warning restore 1998
        #nullable restore
        /// <summary>
        /// This and the following properties are set by the Razor runtime through property
        /// injection, not by the page code.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; }
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IUrlHelper Url { get; private set; }
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IViewComponentHelper Component { get; private set; }
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IJsonHelper Json { get; private set; }
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IHtmlHelper<LantaTec.ConfigOptionsModel> Html { get; private set; }
        #nullable restore
        /// <summary>
        /// ViewData is the page context's dictionary cast to the ConfigOptionsModel type. It is
        /// null when PageContext is null.
        /// </summary>
        public ViewDataDictionary<LantaTec.ConfigOptionsModel> ViewData => (ViewDataDictionary<LantaTec.ConfigOptionsModel>)PageContext?.ViewData;
        #nullable restore
        /// <summary>
        /// Model reads ViewData.Model, so it throws if ViewData is null.
        /// </summary>
        public LantaTec.ConfigOptionsModel Model => ViewData.Model;
    }
}
#pragma warning restore 1591
