/*
 * Renders a read-only page of the appliance's global settings and, through its script, a dialog
 * that edits and saves them. At render time it reads one row of ten integers from the SQLite
 * config table. It turns them into display values: bit flags become on/off states, milliseconds
 * become whole seconds, a packed colour becomes "#RRGGBB", and a number becomes a culture name. It
 * then writes either a table of badges and disabled inputs, or a warning alert if anything in that
 * read threw. The Scripts section embeds the same values plus the server's date, time, time zones
 * and cultures. On Edit it builds a modal form once, and on submit it sends the edited values back
 * as a query string to the UpdateGlobalSettings endpoint. Before sending, it converts seconds back
 * to milliseconds and re-inverts the USB and aspect-ratio flags.
 */
#pragma warning disable 1591

namespace LantaTec.Pages.Settings
{
    #line hidden
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Mvc.Routing;
    using Microsoft.AspNetCore.Razor.TagHelpers;
    #line 1 "/Pages/Settings/GlobalSettings.cshtml"
    using LantaTec;
    
    #line default
    #line hidden
    /// <summary>
    /// Each attribute pairs a markup path with a SHA1 hash of its content: one for the page itself
    /// and one for the shared imports file that supplies the LantaTec using.
    /// </summary>
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute("SHA1", "796adea0eda66c1299a2fb0a3423ec581a2c642f", "/Pages/Settings/GlobalSettings.cshtml")]
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute("SHA1", "04b4a43fd7c3593b4f6429ddf3aa789c1879a555", "/Pages/_ViewImports.cshtml")]
    public class Pages_Settings_GlobalSettings : Microsoft.AspNetCore.Mvc.RazorPages.Page
    {
        #pragma warning disable 1998
        /// <summary>
        /// Writes the whole response in order: it loads the settings, writes the breadcrumb
        /// section, the settings card and the script section. It contains no await, so it finishes
        /// synchronously even though it returns a Task. The local variables filled in the try block
        /// are read later by both the page body and the Scripts section lambda. Those reads happen
        /// when the layout renders that section, after this method has assigned every value.
        /// Changing a local here therefore changes the table, the dialog defaults and the values
        /// the script compares against.
        /// </summary>
        public override async Task ExecuteAsync()
        {
            // Declared at method scope but only assigned and used inside the connection block
            // below, where it belongs to the open connection.
            Microsoft.Data.Sqlite.SqliteCommand cmdMM;
            #line 3 "/Pages/Settings/GlobalSettings.cshtml"
  
    // The title goes into ViewData for the layout. The layout path must be set before rendering
    // finishes, so that the Breadcrumb and Scripts sections defined below have a layout to place
    // them.
    ViewData["Title"] = "Global Settings";
    Layout = "~/Pages/Shared/_Layout.cshtml";
    // These defaults are what the page shows when the config table returns no row. In that case no
    // exception is raised, emsg stays empty, and the table renders with every flag at 0, zero
    // port, timeout and interval, and culture value 0.
    int nEnableLogin = 0;
    int nEnableOLED = 0;
    int nDisableUSB = 0;
    int nAREnforceOff = 0;
    // A packed 0xRRGGBB value. It is only turned into strRGBTheme inside the row branch, so with
    // no row the colour inputs get an empty value and this default is never shown.
    int nRGBSettings = 0x63C2DE;
    int nPlaylistInterval = 0;
    int nCoreServerPort = 0;
    int nNetworkTimeout = 0;
    int nEnableVNC = 0;
    int nLCID = 0;
    // Holds the culture as an enum so that writing it prints the member name. A number with no
    // matching member still casts and prints as that number.
    ELLEDEX.COMMON.MMConst.MM_LCID_ID strLCID = 0;
    // An empty string means "no error". Any non-empty value later replaces the whole settings
    // table with a warning alert.
    string emsg = "";
    string strRGBTheme = "";

    // Shown in the centre of the breadcrumb bar. It stays empty unless the lookup below returns a
    // string.
    var mmApplianceLabel = "";

    try
    {
        // The result is cast to string. A non-null value of another type would throw here and be
        // reported through the catch block like a database failure. Because this lookup runs
        // before the database is opened, a failure here also skips reading the config row.
        mmApplianceLabel = (string)MMComposer.ComposerWorkerGet(MMComposer.MM_IDENTIFIER.MM_APPLIANCE_LOCAL, null, MMComposer.MM_IDENTIFIER.MM_APPLIANCE_LABEL);
        if (mmApplianceLabel == null)
            mmApplianceLabel = "";

        // The connection string is built only from Program.SQL_FILE. The using block closes and
        // disposes the connection, along with any open reader, even when a read throws.
        using (var db = new Microsoft.Data.Sqlite.SqliteConnection(new Microsoft.Data.Sqlite.SqliteConnectionStringBuilder() { DataSource = Program.SQL_FILE }.ConnectionString))
        {
            db.Open();
            cmdMM = db.CreateCommand();
            // The ten columns are read by position below, so their order here fixes which variable
            // each value lands in. For example, swapping MM_CFG_INT_1 and MM_CFG_INT_2 would put
            // the USB bit into the playlist interval. There is no WHERE clause, and only the first
            // row returned is used.
            cmdMM.CommandText = "SELECT MM_CFG_ENABLE_OLED, MM_CFG_AR_ENFORCE_OFF, MM_CFG_ENABLE_LOGIN, MM_CFG_CORE_SERVER_PORT, MM_CFG_TIMEOUT_MS, MM_CFG_RGB_THEME, MM_CFG_STARTUP_FLAG, MM_CFG_INT_1, MM_CFG_INT_2, MM_CFG_INT_3 FROM config";
            using (var rdrMM = cmdMM.ExecuteReader())
            {
                // Read is called once, so any further rows in config are ignored, and an empty
                // table simply leaves the defaults in place.
                if (rdrMM.Read())
                {
                    nEnableOLED = rdrMM.GetInt32(0);
                    nAREnforceOff = rdrMM.GetInt32(1);
                    nEnableLogin = rdrMM.GetInt32(2);
                    nCoreServerPort = rdrMM.GetInt32(3);
                    nNetworkTimeout = rdrMM.GetInt32(4);
                    nRGBSettings = rdrMM.GetInt32(5);
                    // Only bit 1 of the startup flag is kept, so nEnableVNC is 0 or 2, never 1.
                    // Every later test on it must therefore use "!= 0". For example, a flag of 3
                    // gives 2 (enabled) and a flag of 1 gives 0 (disabled).
                    nEnableVNC = rdrMM.GetInt32(6) & 2;
                    nPlaylistInterval = rdrMM.GetInt32(7);

                    // Only bit 0 of MM_CFG_INT_2 is kept, and a set bit means USB is disabled. For
                    // example, 5 gives 1 (USB shown as disabled) and 6 gives 0 (USB shown as
                    // enabled).
                    nDisableUSB = rdrMM.GetInt32(8) & 1;

                    // The raw number is kept as well as the enum. nLCID becomes the option value
                    // in the language dropdown and is the key used to skip the current culture
                    // when listing the others.
                    nLCID = rdrMM.GetInt32(9);
                    strLCID = (ELLEDEX.COMMON.MMConst.MM_LCID_ID)nLCID;

                    // Stored in milliseconds and shown in seconds. Integer division truncates, so
                    // 2500 becomes 2 and 999 becomes 0. On save the script multiplies by 1000,
                    // which would store 2000 in that first case.
                    if (nPlaylistInterval != 0)
                    {
                        nPlaylistInterval = nPlaylistInterval / 1000;
                    }

                    if (nNetworkTimeout != 0)
                    {
                        // Same millisecond-to-second conversion as the playlist interval. For
                        // example, 30000 gives 30 and 1500 gives 1.
                        nNetworkTimeout = nNetworkTimeout / 1000;
                    }

                    // Splits the packed value into three bytes and writes each as two upper-case
                    // hex digits, which is the "#RRGGBB" form a colour input accepts. For example,
                    // 0x1A2B3C gives R=0x1A, G=0x2B, B=0x3C, so the result is "#1A2B3C". Any bits
                    // above 0xFFFFFF are dropped by the masks.
                    strRGBTheme = string.Format("#{0:X02}{1:X02}{2:X02}", ((nRGBSettings & 0xFF0000) >> 16), ((nRGBSettings & 0xFF00) >> 8), (nRGBSettings & 0xFF));
                }
            }
        }
    }
    catch (Exception e)
    {
        // Any exception from the label lookup, the database open, the query or a column read ends
        // up here. The localized template receives only the exception message, and that text is
        // shown in the page's alert and written to the debug console at level 1.
        emsg = string.Format(LantaTec.Properties.strings.MM_EXCEPTION_CAUGHT, e.Message);
        ELLEDEX.COMMON.MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, emsg);
    }

    
#line default
#line hidden
            // The Breadcrumb section is only defined here. The lambda runs when the layout renders
            // that section, and by then the try block above has already set mmApplianceLabel.
            WriteLiteral("\r\n");
            DefineSection("Breadcrumb", async() => {
                WriteLiteral(@"
    <nav class=""navbar-dark bg-dark text-secondary border-bottom border-info mb-4"" aria-label=""breadcrumb"" role=""navigation"">
        <!-- Breadcrumb-->
        <ol class=""breadcrumb breadcrumb-fixed navbar-dark bg-dark text-secondary border-0 col-sm-3 col-md-3 col-lg-3 col-xl-3"" style=""display: inline-flex; max-height:1px;"">
            <li class=""breadcrumb-item""><a href=""/"">");
                #line 110 "/Pages/Settings/GlobalSettings.cshtml"
                                                  // Html.Raw writes the localized resource text
                                                  // without HTML encoding, so any markup inside the
                                                  // resource string reaches the browser as markup.
                                                  Write(Html.Raw(LantaTec.Properties.strings.MM_APPLIANCE));
                
                #line default
                #line hidden
                WriteLiteral("</a></li>\r\n            <li class=\"breadcrumb-item\"><a href=\"/Settings\">");
                #line 111 "/Pages/Settings/GlobalSettings.cshtml"
                                                              Write(Html.Raw(LantaTec.Properties.strings.MM_SETTINGS));
                
                #line default
                #line hidden
                WriteLiteral("</a></li>\r\n            <li class=\"breadcrumb-item active\" aria-current=\"page\">");
                #line 112 "/Pages/Settings/GlobalSettings.cshtml"
                                                               Write(Html.Raw(LantaTec.Properties.strings.MM_GLOBAL));
                
                #line default
                #line hidden
                WriteLiteral(" ");
                #line 112 "/Pages/Settings/GlobalSettings.cshtml"
                                                                                       Write(Html.Raw(LantaTec.Properties.strings.MM_SETTINGS));
                
                #line default
                #line hidden
                WriteLiteral("</li>\r\n        </ol>\r\n        <div id=\"current_appliance_nav\" class=\"justify-content-center align-items-center col-sm-6 col-md-6 col-lg-6 col-xl-6\" style=\"display:inline-flex;\">");
                #line 114 "/Pages/Settings/GlobalSettings.cshtml"
                                                                                                                                                                                                               // Unlike the resource strings, the appliance label
                                                                                                                                                                                                               // goes through plain Write, so it is HTML-encoded
                                                                                                                                                                                                               // before it is placed in the nav bar.
                                                                                                                                                                                                               Write(mmApplianceLabel);
                
                #line default
                #line hidden
                WriteLiteral(@"</div>
        <div id=""right_nav"" class=""justify-content-center align-items-center col-sm-3 col-md-3 col-lg-3 col-xl-3"" style=""display: inline-block; max-width:24%;""></div>
    </nav>
");
            }
            );
            // Opens the card that holds the settings. The Edit button with id global_edit is what
            // the script's click handler hooks to build and open the dialog.
            WriteLiteral(@"
<div id=""global_pane_id"" class=""container-fluid"">
    <div class=""animated fadeIn"">
        <div class=""row"">
            <div class=""col-md-12"">
                <div class=""card border-info bg-dark text-secondary"">
                    <div class=""card-header border-0 bg-dark border-secondary text-secondary"">
                        <div class=""d-flex m-1 p-0 justify-content-left align-items-center"" style=""width:80%;height:100%;float:left;"">
                            <i class=""cil-settings"" style=""font-size: 1.5rem;""></i><strong>&nbsp;&nbsp;");
#line 122 "/Pages/Settings/GlobalSettings.cshtml"
                                                                                         Write(Html.Raw(LantaTec.Properties.strings.MM_GLOBAL));
                
#line default
#line hidden
            WriteLiteral(" ");
#line 122 "/Pages/Settings/GlobalSettings.cshtml"
                                                                                                                                                Write(Html.Raw(LantaTec.Properties.strings.MM_SETTINGS));
                
#line default
#line hidden
            WriteLiteral(@"</strong>
                        </div>
                        <span style=""float:right;"">
                            <button type=""button"" class=""btn btn-info"" id=""global_edit"">");
#line 125 "/Pages/Settings/GlobalSettings.cshtml"
                                                                                      Write(Html.Raw(LantaTec.Properties.strings.MM_EDIT));
                
                #line default
                #line hidden
                WriteLiteral(@"</button>
                        </span>
                    </div>

                    <div class=""card-body bg-dark border-secondary text-secondary mt-0 pt-0 mb-0 pb-0"">
                        <div class=""row"">
");
#line 131 "/Pages/Settings/GlobalSettings.cshtml"
                          
                            // Either the error alert or the settings table is written, never both.
                            // A failure anywhere in loading therefore hides every setting,
                            // including ones that were read before the exception.
                            if(emsg != "")
                            {

#line default
#line hidden
                WriteLiteral(@"                                    <div class=""col-sm-12"">
                                        <div class=""d-flex justify-content-center align-items-center"">
                                            <div class=""alert alert-warning alert-dismissible fade show mt-1 mb-1"" role=""alert"" style=""width: 50%;"">
                                                <button type=""button"" class=""close"" data-dismiss=""alert""");
                // Writes the close button's aria-label attribute from the localized close text, so
                // screen readers announce the dismiss button in the page's language.
                BeginWriteAttribute("aria-label", " aria-label=\"", 5904, "\"", 5955, 1);
#line 136 "/Pages/Settings/GlobalSettings.cshtml"
WriteAttributeValue("", 5917, Html.Raw(LantaTec.Properties.strings.MM_CLOSE), 5917, 38, false);

#line default
#line hidden
                EndWriteAttribute();
                WriteLiteral(">\r\n                                                    <span aria-hidden=\"true\">&times;</span>\r\n                                                </button>\r\n                                                <p class=\"mb-0\"><strong>");
#line 139 "/Pages/Settings/GlobalSettings.cshtml"
                                                                                   Write(Html.Raw(LantaTec.Properties.strings.MM_ERROR));
                
                #line default
                #line hidden
                WriteLiteral(":</strong>&nbsp;");
#line 139 "/Pages/Settings/GlobalSettings.cshtml"
                                                                                                                       // The formatted exception text is written with
                                                                                                                       // encoding, so characters such as angle brackets in
                                                                                                                       // the message appear as text in the alert.
                                                                                                                       Write(emsg);
                
                #line default
                #line hidden
                WriteLiteral("</p>\r\n                                            </div>\r\n                                        </div>\r\n                                    </div>\r\n");
#line 143 "/Pages/Settings/GlobalSettings.cshtml"
                            }
                            else
                            {

#line default
#line hidden
                // Each row below pairs a localized label with a green "enabled" or red "disabled"
                // badge, or with a disabled input that shows the current value. Nothing in this
                // table can be edited; editing happens in the dialog the script builds.
                WriteLiteral(@"                                    <table class=""table bg-dark text-secondary border-secondary table-responsive-sm mt-0 pt-0 mb-0 pb-0"">
                                        <tbody class=""border-0"">
                                            <tr scope=""row"">
                                                <td style=""vertical-align: middle;"">");
#line 147 "/Pages/Settings/GlobalSettings.cshtml"
                                                                               Write(Html.Raw(LantaTec.Properties.strings.MM_ENABLE));
                
                #line default
                #line hidden
                WriteLiteral(" ");
#line 147 "/Pages/Settings/GlobalSettings.cshtml"
                                                                                                                              Write(Html.Raw(LantaTec.Properties.strings.MM_PORTAL));
                
                #line default
                #line hidden
                WriteLiteral(" ");
#line 147 "/Pages/Settings/GlobalSettings.cshtml"
                                                                                                                                                                      Write(Html.Raw(LantaTec.Properties.strings.MM_LOGIN));
                
                #line default
                #line hidden
                WriteLiteral("</td>\r\n");
#line 148 "/Pages/Settings/GlobalSettings.cshtml"
                                                   // Only a stored value of exactly 1 gives the green
                                                   // badge; 0 or any other number shows the red
                                                   // "disabled" badge.
                                                   if (nEnableLogin == 1) { 
                
                #line default
                #line hidden
                WriteLiteral("                                                    <td style=\"vertical-align: middle;\"><h4><span class=\"badge bg-success text-secondary m-0\">");
#line 149 "/Pages/Settings/GlobalSettings.cshtml"
                                                                                                                                          Write(Html.Raw(LantaTec.Properties.strings.MM_ENABLED));
                
                #line default
                #line hidden
                WriteLiteral("</span></h4></td>\r\n");
#line 150 "/Pages/Settings/GlobalSettings.cshtml"
                                                   } else { 
                
                #line default
                #line hidden
                WriteLiteral("                                                    <td style=\"vertical-align: middle;\"><h4><span class=\"badge bg-danger text-secondary m-0\">");
#line 151 "/Pages/Settings/GlobalSettings.cshtml"
                                                                                                                                         Write(Html.Raw(LantaTec.Properties.strings.MM_DISABLED));
                
                #line default
                #line hidden
                WriteLiteral("</span></h4></td>\r\n");
#line 152 "/Pages/Settings/GlobalSettings.cshtml"
                                                   }
                
                #line default
                #line hidden
                WriteLiteral(@"                                            </tr>
                                            <tr scope=""row"">
                                                <td style=""vertical-align: middle;"">");
#line 155 "/Pages/Settings/GlobalSettings.cshtml"
                                                                               Write(Html.Raw(LantaTec.Properties.strings.MM_ENABLE));
                
                #line default
                #line hidden
                WriteLiteral(" KVM ");
#line 155 "/Pages/Settings/GlobalSettings.cshtml"
                                                                                                                            Write(Html.Raw(LantaTec.Properties.strings.MM_SERVER));
                
                #line default
                #line hidden
                WriteLiteral("</td>\r\n");
#line 156 "/Pages/Settings/GlobalSettings.cshtml"
                                                   // Tests for nonzero because the masked startup flag
                                                   // is 0 or 2.
                                                   if (nEnableVNC != 0) { 
                
                #line default
                #line hidden
                WriteLiteral("                                                    <td style=\"vertical-align: middle;\"><h4><span class=\"badge bg-success text-secondary m-0\">");
#line 157 "/Pages/Settings/GlobalSettings.cshtml"
                                                                                                                                          Write(Html.Raw(LantaTec.Properties.strings.MM_ENABLED));
                
                #line default
                #line hidden
                WriteLiteral("</span></h4></td>\r\n");
#line 158 "/Pages/Settings/GlobalSettings.cshtml"
                                                   } else { 
                
                #line default
                #line hidden
                WriteLiteral("                                                    <td style=\"vertical-align: middle;\"><h4><span class=\"badge bg-danger text-secondary m-0\">");
#line 159 "/Pages/Settings/GlobalSettings.cshtml"
                                                                                                                                         Write(Html.Raw(LantaTec.Properties.strings.MM_DISABLED));
                
                #line default
                #line hidden
                WriteLiteral("</span></h4></td>\r\n");
#line 160 "/Pages/Settings/GlobalSettings.cshtml"
                                                   }
                
                #line default
                #line hidden
                WriteLiteral(@"                                            </tr>
                                            <tr scope=""row"">
                                                <td style=""vertical-align: middle;"">");
#line 163 "/Pages/Settings/GlobalSettings.cshtml"
                                                                               Write(Html.Raw(LantaTec.Properties.strings.MM_ENABLE));
                
                #line default
                #line hidden
                WriteLiteral(" ");
#line 163 "/Pages/Settings/GlobalSettings.cshtml"
                                                                                                                              Write(Html.Raw(LantaTec.Properties.strings.MM_USB_PORTS));
                
                #line default
                #line hidden
                WriteLiteral("</td>\r\n");
#line 164 "/Pages/Settings/GlobalSettings.cshtml"
                                                   // The stored bit means "USB disabled", so a 0 shows
                                                   // the "enabled" badge. The label asks whether the
                                                   // ports are enabled, which is the opposite of the
                                                   // stored sense.
                                                   if (nDisableUSB == 0) { 
                
                #line default
                #line hidden
                WriteLiteral("                                                    <td style=\"vertical-align: middle;\"><h4><span class=\"badge bg-success text-secondary m-0\">");
#line 165 "/Pages/Settings/GlobalSettings.cshtml"
                                                                                                                                          Write(Html.Raw(LantaTec.Properties.strings.MM_ENABLED));
                
                #line default
                #line hidden
                WriteLiteral("</span></h4></td>\r\n");
#line 166 "/Pages/Settings/GlobalSettings.cshtml"
                                                   } else { 
                
                #line default
                #line hidden
                WriteLiteral("                                                    <td style=\"vertical-align: middle;\"><h4><span class=\"badge bg-danger text-secondary m-0\">");
#line 167 "/Pages/Settings/GlobalSettings.cshtml"
                                                                                                                                         Write(Html.Raw(LantaTec.Properties.strings.MM_DISABLED));
                
                #line default
                #line hidden
                WriteLiteral("</span></h4></td>\r\n");
#line 168 "/Pages/Settings/GlobalSettings.cshtml"
                                                   }
                
                #line default
                #line hidden
                WriteLiteral(@"                                            </tr>
                                            <tr scope=""row"">
                                                <td style=""vertical-align: middle;"">");
#line 171 "/Pages/Settings/GlobalSettings.cshtml"
                                                                               Write(Html.Raw(LantaTec.Properties.strings.MM_ENABLE));
                
                #line default
                #line hidden
                WriteLiteral(" ");
#line 171 "/Pages/Settings/GlobalSettings.cshtml"
                                                                                                                              Write(Html.Raw(LantaTec.Properties.strings.MM_APPLIANCE));
                
                #line default
                #line hidden
                WriteLiteral(" ");
#line 171 "/Pages/Settings/GlobalSettings.cshtml"
                                                                                                                                                                      Write(Html.Raw(LantaTec.Properties.strings.MM_DISPLAY));
                
                #line default
                #line hidden
                WriteLiteral(" ");
#line 171 "/Pages/Settings/GlobalSettings.cshtml"
                                                                                                                                                                                                                 Write(Html.Raw(LantaTec.Properties.strings.MM_PANEL));
                
                #line default
                #line hidden
                WriteLiteral("</td>\r\n");
#line 172 "/Pages/Settings/GlobalSettings.cshtml"
                                                   // Only a stored value of exactly 1 shows the display
                                                   // panel as enabled.
                                                   if (nEnableOLED == 1) { 
                
                #line default
                #line hidden
                WriteLiteral("                                                    <td style=\"vertical-align: middle;\"><h4><span class=\"badge bg-success text-secondary m-0\">");
#line 173 "/Pages/Settings/GlobalSettings.cshtml"
                                                                                                                                          Write(Html.Raw(LantaTec.Properties.strings.MM_ENABLED));
                
                #line default
                #line hidden
                WriteLiteral("</span></h4></td>\r\n");
#line 174 "/Pages/Settings/GlobalSettings.cshtml"
                                                   } else { 
                
                #line default
                #line hidden
                WriteLiteral("                                                    <td style=\"vertical-align: middle;\"><h4><span class=\"badge bg-danger text-secondary m-0\">");
#line 175 "/Pages/Settings/GlobalSettings.cshtml"
                                                                                                                                         Write(Html.Raw(LantaTec.Properties.strings.MM_DISABLED));
                
                #line default
                #line hidden
                WriteLiteral("</span></h4></td>\r\n");
#line 176 "/Pages/Settings/GlobalSettings.cshtml"
                                                   }
                
                #line default
                #line hidden
                WriteLiteral(@"                                            </tr>
                                            <tr scope=""row"">
                                                <td style=""vertical-align: middle;"">");
#line 179 "/Pages/Settings/GlobalSettings.cshtml"
                                                                               Write(Html.Raw(LantaTec.Properties.strings.MM_ENABLE));
                
                #line default
                #line hidden
                WriteLiteral(" ");
#line 179 "/Pages/Settings/GlobalSettings.cshtml"
                                                                                                                              Write(Html.Raw(LantaTec.Properties.strings.MM_VIDEO));
                
                #line default
                #line hidden
                WriteLiteral(" ");
#line 179 "/Pages/Settings/GlobalSettings.cshtml"
                                                                                                                                                                     Write(Html.Raw(LantaTec.Properties.strings.MM_ASPECT_RATIO));
                
                #line default
                #line hidden
                WriteLiteral("</td>\r\n");
#line 180 "/Pages/Settings/GlobalSettings.cshtml"
                                                   // The stored column is an "enforce off" flag, so 0
                                                   // means aspect-ratio enforcement is on and shows the
                                                   // green badge, while any nonzero value shows it as
                                                   // disabled.
                                                   if (nAREnforceOff == 0) { 
                
                #line default
                #line hidden
                WriteLiteral("                                                    <td style=\"vertical-align: middle;\"><h4><span class=\"badge bg-success text-secondary m-0\">");
#line 181 "/Pages/Settings/GlobalSettings.cshtml"
                                                                                                                                          Write(Html.Raw(LantaTec.Properties.strings.MM_ENABLED));
                
                #line default
                #line hidden
                WriteLiteral("</span></h4></td>\r\n");
#line 182 "/Pages/Settings/GlobalSettings.cshtml"
                                                   } else { 
                
                #line default
                #line hidden
                WriteLiteral("                                                    <td style=\"vertical-align: middle;\"><h4><span class=\"badge bg-danger text-secondary m-0\">");
#line 183 "/Pages/Settings/GlobalSettings.cshtml"
                                                                                                                                         Write(Html.Raw(LantaTec.Properties.strings.MM_DISABLED));
                
                #line default
                #line hidden
                WriteLiteral("</span></h4></td>\r\n");
#line 184 "/Pages/Settings/GlobalSettings.cshtml"
                                                   }
                
                #line default
                #line hidden
                WriteLiteral(@"                                            </tr>
                                            <tr scope=""row"">
                                                <td style=""vertical-align: middle;"">");
#line 187 "/Pages/Settings/GlobalSettings.cshtml"
                                                                               Write(Html.Raw(LantaTec.Properties.strings.MM_STATUS_TEXT));
                
                #line default
                #line hidden
                WriteLiteral("</td>\r\n                                                <td style=\"vertical-align: middle;\"><input type=\"color\" id=\"rgb_theme_main_id\"");
                // The colour input shows the current colour in a disabled state. strRGBTheme is
                // "#RRGGBB" when a row was read, and empty otherwise.
                BeginWriteAttribute("value", " value=\"", 12290, "\"", 12310, 1);
#line 188 "/Pages/Settings/GlobalSettings.cshtml"
WriteAttributeValue("", 12298, strRGBTheme, 12298, 12, false);

#line default
#line hidden
                EndWriteAttribute();
                WriteLiteral(@" disabled></td>
                                            </tr>
                                            <tr scope=""row"">
                                                <td style=""vertical-align: middle;"">");
#line 191 "/Pages/Settings/GlobalSettings.cshtml"
                                                                               Write(Html.Raw(LantaTec.Properties.strings.MM_LANGUAGE));
                
                #line default
                #line hidden
                WriteLiteral(" </td>\r\n                                                <td style=\"vertical-align: middle;\"><input id=\"culture_main_id\" class=\"form-control\" type=\"text\"");
                BeginWriteAttribute("value", " value=\"", 12718, "\"", 12734, 1);
#line 192 "/Pages/Settings/GlobalSettings.cshtml"
// The culture is shown by its enum member name, or by the bare number if the stored value matches
// no member.
WriteAttributeValue("", 12726, strLCID, 12726, 8, false);

#line default
#line hidden
                EndWriteAttribute();
                WriteLiteral(@" disabled></td>
                                            </tr>
                                            <tr scope=""row"">
                                                <td style=""vertical-align: middle;"">");
#line 195 "/Pages/Settings/GlobalSettings.cshtml"
                                                                               Write(Html.Raw(LantaTec.Properties.strings.MM_APPLIANCE));
                
                #line default
                #line hidden
                WriteLiteral(" ");
#line 195 "/Pages/Settings/GlobalSettings.cshtml"
                                                                                                                              Write(Html.Raw(LantaTec.Properties.strings.MM_ZONE));
                
                #line default
                #line hidden
                WriteLiteral("</td>\r\n                                                <td style=\"vertical-align: middle;\"><input id=\"sys_zone_main_id\" class=\"form-control\" type=\"text\"");
                BeginWriteAttribute("value", " value=\"", 13181, "\"", 13221, 2);
#line 196 "/Pages/Settings/GlobalSettings.cshtml"
// Shows the display name of the server process's local time zone, not the browser's.
WriteAttributeValue("", 13189, TimeZoneInfo.Local.DisplayName, 13189, 31, false);

#line default
#line hidden
                WriteAttributeValue("", 13220, ";", 13220, 1, true);
                EndWriteAttribute();
                WriteLiteral(@" disabled></td>
                                            </tr>
                                            <tr scope=""row"">
                                                <td style=""vertical-align: middle;"">");
#line 199 "/Pages/Settings/GlobalSettings.cshtml"
                                                                               Write(Html.Raw(LantaTec.Properties.strings.MM_APPLIANCE));
                
                #line default
                #line hidden
                WriteLiteral(" ");
#line 199 "/Pages/Settings/GlobalSettings.cshtml"
                                                                                                                              Write(Html.Raw(LantaTec.Properties.strings.MM_DATE));
                
                #line default
                #line hidden
                WriteLiteral("</td>\r\n                                                <td style=\"vertical-align: middle;\"><input type=\"date\" id=\"sys_date_main_id\"");
                BeginWriteAttribute("value", " value=\"", 13647, "\"", 13691, 1);
#line 200 "/Pages/Settings/GlobalSettings.cshtml"
// The yyyy-MM-dd form is the value format an HTML date input accepts. The date comes from the
// server's local clock at render time.
WriteAttributeValue("", 13655, DateTime.Now.ToString("yyyy-MM-dd"), 13655, 36, false);

#line default
#line hidden
                EndWriteAttribute();
                WriteLiteral(@" disabled></td>
                                            </tr>
                                            <tr scope=""row"">
                                                <td style=""vertical-align: middle;"">");
#line 203 "/Pages/Settings/GlobalSettings.cshtml"
                                                                               Write(Html.Raw(LantaTec.Properties.strings.MM_APPLIANCE));
                
                #line default
                #line hidden
                WriteLiteral(" ");
#line 203 "/Pages/Settings/GlobalSettings.cshtml"
                                                                                                                              Write(Html.Raw(LantaTec.Properties.strings.MM_TIME));
                
                #line default
                #line hidden
                WriteLiteral("</td>\r\n                                                <td style=\"vertical-align: middle;\"><input type=\"time\" id=\"sys_time_main_id\"");
                BeginWriteAttribute("value", " value=\"", 14117, "\"", 14156, 1);
#line 204 "/Pages/Settings/GlobalSettings.cshtml"
// HH:mm is the 24-hour value format an HTML time input accepts. Seconds are left out, so the value
// only has minute precision.
WriteAttributeValue("", 14125, DateTime.Now.ToString("HH:mm"), 14125, 31, false);

#line default
#line hidden
                EndWriteAttribute();
                WriteLiteral(@" disabled></td>
                                            </tr>
                                            <tr scope=""row"">
                                                <td style=""vertical-align: middle;"">");
#line 207 "/Pages/Settings/GlobalSettings.cshtml"
                                                                               Write(Html.Raw(LantaTec.Properties.strings.MM_PORTAL));
                
                #line default
                #line hidden
                WriteLiteral(" ");
#line 207 "/Pages/Settings/GlobalSettings.cshtml"
                                                                                                                              Write(Html.Raw(LantaTec.Properties.strings.MM_SERVER));
                
                #line default
                #line hidden
                WriteLiteral(" ");
#line 207 "/Pages/Settings/GlobalSettings.cshtml"
                                                                                                                                                                      Write(Html.Raw(LantaTec.Properties.strings.MM_PORT));
                
                #line default
                #line hidden
                WriteLiteral("</td>\r\n                                                <td style=\"vertical-align: middle;\"><input id=\"core_server_port_main_id\" class=\"form-control\" type=\"text\"");
                BeginWriteAttribute("value", " value=\"", 14648, "\"", 14672, 1);
#line 208 "/Pages/Settings/GlobalSettings.cshtml"
// The port is written as stored, with no range check.
WriteAttributeValue("", 14656, nCoreServerPort, 14656, 16, false);

#line default
#line hidden
                EndWriteAttribute();
                WriteLiteral(@" disabled></td>
                                            </tr>
                                            <tr scope=""row"">
                                                <td style=""vertical-align: middle;"">");
#line 211 "/Pages/Settings/GlobalSettings.cshtml"
                                                                               Write(Html.Raw(LantaTec.Properties.strings.MM_NETWORK));
                
                #line default
                #line hidden
                WriteLiteral(" ");
#line 211 "/Pages/Settings/GlobalSettings.cshtml"
                                                                                                                              Write(Html.Raw(LantaTec.Properties.strings.MM_TIMEOUT));
                
                #line default
                #line hidden
                WriteLiteral(" ");
#line 211 "/Pages/Settings/GlobalSettings.cshtml"
                                                                                                                                                                      Write(Html.Raw(LantaTec.Properties.strings.MM_SECONDS_B));
                
                #line default
                #line hidden
                WriteLiteral("</td>\r\n                                                <td style=\"vertical-align: middle;\"><input id=\"network_timeout_main_id\" class=\"form-control\" type=\"text\"");
                BeginWriteAttribute("value", " value=\"", 15170, "\"", 15194, 1);
#line 212 "/Pages/Settings/GlobalSettings.cshtml"
// Already in whole seconds after the division in the load step.
WriteAttributeValue("", 15178, nNetworkTimeout, 15178, 16, false);

#line default
#line hidden
                EndWriteAttribute();
                WriteLiteral(@" disabled></td>
                                            </tr>
                                            <tr scope=""row"">
                                                <td style=""vertical-align: middle;"">");
#line 215 "/Pages/Settings/GlobalSettings.cshtml"
                                                                               Write(Html.Raw(LantaTec.Properties.strings.MM_SEQUENCE));
                
                #line default
                #line hidden
                WriteLiteral(" ");
#line 215 "/Pages/Settings/GlobalSettings.cshtml"
                                                                                                                              Write(Html.Raw(LantaTec.Properties.strings.MM_INTERVAL));
                
                #line default
                #line hidden
                WriteLiteral(" ");
#line 215 "/Pages/Settings/GlobalSettings.cshtml"
                                                                                                                                                                      Write(Html.Raw(LantaTec.Properties.strings.MM_SECONDS_B));
                
                #line default
                #line hidden
                WriteLiteral("</td>\r\n                                                <td style=\"vertical-align: middle;\"><input id=\"playlist_interval_main_id\" class=\"form-control\" type=\"text\"");
                BeginWriteAttribute("value", " value=\"", 15696, "\"", 15722, 1);
#line 216 "/Pages/Settings/GlobalSettings.cshtml"
// Already in whole seconds after the division in the load step.
WriteAttributeValue("", 15704, nPlaylistInterval, 15704, 18, false);

#line default
#line hidden
                EndWriteAttribute();
                WriteLiteral(" disabled></td>\r\n                                            </tr>\r\n                                        </tbody>\r\n                                    </table>\r\n");
#line 219 "/Pages/Settings/GlobalSettings.cshtml"
                            }

#line default
#line hidden
            WriteLiteral("                        </div>\r\n                    </div>\r\n                </div>\r\n            </div>\r\n        </div>\r\n    </div>\r\n</div>\r\n\r\n");
            // The Scripts section carries the server-side values into JavaScript. It builds the
            // option arrays for the dialog's two dropdowns, defines the Edit click handler that
            // creates the dialog, and defines gs_Update, which sends the changes.
            DefineSection("Scripts", async() => {
                // The server's local date, time and zone Id are captured here as the baseline.
                // gs_Update sends sys_time, sys_date or sys_zone only when the dialog value
                // differs from these strings. An untouched field therefore never resets the
                // appliance clock or zone.
                WriteLiteral("\r\n\r\n    <!--<script src=\"~/lib/jquery-ui/js/jquery-ui.js\"></script>-->\r\n\r\n    <script type=\"text/javascript\">\r\n        var sysTimeAtLoad = \"");
#line 228 "/Pages/Settings/GlobalSettings.cshtml"
                        Write(DateTime.Now.ToString("HH:mm"));
                
                #line default
                #line hidden
                WriteLiteral("\";\r\n        var sysDateAtLoad = \"");
#line 229 "/Pages/Settings/GlobalSettings.cshtml"
                        Write(DateTime.Now.ToString("yyyy-MM-dd"));
                
                #line default
                #line hidden
                WriteLiteral("\";\r\n        var sysZoneAtLoad = \"");
#line 230 "/Pages/Settings/GlobalSettings.cshtml"
                        // The zone Id, not the display name, is used as the baseline, because the
                        // dropdown's option values are Ids. That way an unchanged selection
                        // compares equal.
                        Write(TimeZoneInfo.Local.Id);
                
                #line default
                #line hidden
                WriteLiteral(@""";

        var arrCulture = [];
        var arrCultureID = [];
        var arrTimeZone = [];
        var arrTimeZoneID = [];
");
                WriteLiteral("        ");
#line 235 "/Pages/Settings/GlobalSettings.cshtml"
                // The local zone is pushed first so that it lands at index 0, which the dialog's
                // dropdown builder marks as selected. This makes the current zone the default
                // choice.
                WriteLiteral("arrTimeZone.push('");
                Write(TimeZoneInfo.Local.DisplayName);
                WriteLiteral("');\r\n        ");
                
#line default
#line hidden
#line 236 "/Pages/Settings/GlobalSettings.cshtml"
                WriteLiteral("arrTimeZoneID.push('");
                Write(TimeZoneInfo.Local.Id);
                WriteLiteral("');\r\n");
                
#line default
#line hidden
#line 237 "/Pages/Settings/GlobalSettings.cshtml"
        // Appends every other system time zone in the order the system returns them. The local
        // zone is skipped because it is already at index 0, so it is not listed twice.
        foreach (TimeZoneInfo z in TimeZoneInfo.GetSystemTimeZones())
        {
            if(TimeZoneInfo.Local.Id != z.Id)
            {

#line default
#line hidden
                WriteLiteral("                ");
#line 240 "/Pages/Settings/GlobalSettings.cshtml"
                WriteLiteral("arrTimeZone.push('");
                Write(z.DisplayName);
                WriteLiteral("');\r\n                ");
                
#line default
#line hidden
#line 241 "/Pages/Settings/GlobalSettings.cshtml"
                WriteLiteral("arrTimeZoneID.push('");
                Write(z.Id);
                WriteLiteral("');\r\n");
#line 242 "/Pages/Settings/GlobalSettings.cshtml"
            }
        }

#line default
#line hidden
                WriteLiteral("        ");
#line 244 "/Pages/Settings/GlobalSettings.cshtml"
                // The current culture is pushed first, for the same reason as the local zone:
                // index 0 becomes the selected option in the language dropdown. Its display text
                // is the enum name and its option value is the raw number.
                WriteLiteral("arrCulture.push('");
                Write(strLCID);
                WriteLiteral("');\r\n        ");
                
#line default
#line hidden
#line 245 "/Pages/Settings/GlobalSettings.cshtml"
                WriteLiteral("arrCultureID.push('");
                Write(nLCID);
                WriteLiteral("');\r\n");
#line 246 "/Pages/Settings/GlobalSettings.cshtml"
        // Walks every member of the culture enum as an int. If nLCID matches no member, it still
        // appears first, and every member follows it.
        foreach (int culture in Enum.GetValues(typeof(ELLEDEX.COMMON.MMConst.MM_LCID_ID)))
        {
            if(culture != nLCID)
            {
                // Cast back to the enum only so that writing it prints the member name as the
                // option text, while the int itself becomes the option value.
                var strCulture = (ELLEDEX.COMMON.MMConst.MM_LCID_ID)culture;

#line default
#line hidden
                WriteLiteral("                ");
#line 250 "/Pages/Settings/GlobalSettings.cshtml"
                WriteLiteral("arrCulture.push('");
                Write(strCulture);
                WriteLiteral("');\r\n                ");
                
#line default
#line hidden
#line 251 "/Pages/Settings/GlobalSettings.cshtml"
                WriteLiteral("arrCultureID.push('");
                Write(culture);
                WriteLiteral("');\r\n");
#line 252 "/Pages/Settings/GlobalSettings.cshtml"
            }
        }

#line default
#line hidden
                // The click handler disables Edit, then builds the dialog only if no element with
                // its id exists yet. A second click reuses the existing dialog and skips the
                // build. The markup is assembled as one string, using checkbox states and values
                // decided on the server at render time.
                WriteLiteral(@"
    $(""#global_edit"").click(function ()
    {
        $('#global_edit').prop('disabled', true);

        if ($('#global_settings_dialog_id').length == 0)
		{
            var strHTML = '<button style=""display:none"" id=""btnOpenGlobalSettingsDialog"" data-toggle=""modal"" data-target=""#global_settings_dialog_id""></button>';
            strHTML += '<div class=""modal fade"" id=""global_settings_dialog_id"" tabindex=""-1"" role=""dialog"" aria-labelledby=""exampleModalLabel"" aria-hidden=""true"" data-backdrop=""static"">';
            strHTML += '<div class=""modal-dialog border border-info"" role=""document"">';
            strHTML += '<div class=""modal-content"">';

            strHTML += '<div class=""modal-header bg-info border-secondary text-white"">';
            strHTML += '<h4 class=""modal-title"">");
#line 264 "/Pages/Settings/GlobalSettings.cshtml"
                                          Write(Html.Raw(LantaTec.Properties.strings.MM_GLOBAL));
                
                #line default
                #line hidden
                WriteLiteral(" ");
#line 264 "/Pages/Settings/GlobalSettings.cshtml"
                                                                                   Write(Html.Raw(LantaTec.Properties.strings.MM_SETTINGS));
                
                #line default
                #line hidden
                WriteLiteral(@"</h4>';
            strHTML += '<button id=""gs_x_close_button_id"" type=""button"" class=""close"" data-dismiss=""modal"" aria-label=""");
#line 265 "/Pages/Settings/GlobalSettings.cshtml"
                                                                                                                                         Write(Html.Raw(LantaTec.Properties.strings.MM_CLOSE));
                
                #line default
                #line hidden
                WriteLiteral(@""">';
            strHTML += '<span aria-hidden=""true"">&times;</span>';
            strHTML += '</button>'

            strHTML += '</div>';

            strHTML += '<form role=""form"" id=""global_settings_form_id"" class=""form-horizontal"" >';
            strHTML += '<div class=""modal-body bg-dark border-secondary text-secondary"">';

            strHTML += '<div class=""form-group"">';
            strHTML += '<div class=""row"">';
            strHTML += '<div class=""col-sm-6""><label for=""enable_login_id"">");
#line 273 "/Pages/Settings/GlobalSettings.cshtml"
                                                                      Write(Html.Raw(LantaTec.Properties.strings.MM_ENABLE));
                
                #line default
                #line hidden
                WriteLiteral(" ");
#line 273 "/Pages/Settings/GlobalSettings.cshtml"
                                                                                                                     Write(Html.Raw(LantaTec.Properties.strings.MM_PORTAL));
                
                #line default
                #line hidden
                WriteLiteral(" ");
#line 273 "/Pages/Settings/GlobalSettings.cshtml"
                                                                                                                                                             Write(Html.Raw(LantaTec.Properties.strings.MM_LOGIN));
                
                #line default
                #line hidden
                WriteLiteral(@"</label></div>';
            strHTML += '<div class=""col-sm-6""><input type=""checkbox"" id=""enable_login_id""';

");
#line 276 "/Pages/Settings/GlobalSettings.cshtml"
             // Runs on the server: when the login flag is nonzero, the script gets a line that
             // adds " checked " to the checkbox markup.
             if (nEnableLogin != 0)
            { 

#line default
#line hidden
                WriteLiteral("\t\t\t\t\t");
#line 278 "/Pages/Settings/GlobalSettings.cshtml"
                WriteLiteral("strHTML += ' checked ';\r\n");
#line 279 "/Pages/Settings/GlobalSettings.cshtml"
            }

#line default
#line hidden
                WriteLiteral("\t\t\tstrHTML += \'></div > \';\r\n\t\t\tstrHTML += \'</div>\';\r\n            strHTML += \'</div>\';\r\n\r\n            strHTML += \'<div class=\"form-group\">\';\r\n            strHTML += \'<div class=\"row\">\';\r\n            strHTML += \'<div class=\"col-sm-6\"><label for=\"enable_vnc_id\">");
#line 285 "/Pages/Settings/GlobalSettings.cshtml"
                                                                     Write(Html.Raw(LantaTec.Properties.strings.MM_ENABLE));
                
                #line default
                #line hidden
                WriteLiteral(" KVM ");
#line 285 "/Pages/Settings/GlobalSettings.cshtml"
                                                                                                                            Write(Html.Raw(LantaTec.Properties.strings.MM_SERVER));
                
                #line default
                #line hidden
                WriteLiteral(@"</label></div>';
            strHTML += '<div class=""col-sm-6""><input type=""checkbox"" id=""enable_vnc_id""';

");
#line 287 "/Pages/Settings/GlobalSettings.cshtml"
             // Nonzero because the masked startup flag is 0 or 2. The checkbox is checked when bit
             // 1 was set.
             if (nEnableVNC != 0)
            { 

#line default
#line hidden
                WriteLiteral("\t\t\t\t\t");
#line 289 "/Pages/Settings/GlobalSettings.cshtml"
                WriteLiteral("strHTML += ' checked ';\r\n");
#line 290 "/Pages/Settings/GlobalSettings.cshtml"
            }

#line default
#line hidden
                WriteLiteral("\t\t\tstrHTML += \'></div > \';\r\n\t\t\tstrHTML += \'</div>\';\r\n\t\t\tstrHTML += \'</div>\';\r\n\r\n\t\t\tstrHTML += \'<div class=\"form-group\">\';\r\n\t\t\tstrHTML += \'<div class=\"row\">\';\r\n\t\t\tstrHTML += \'<div class=\"col-sm-6\"><label for=\"enable_usb_id\">");
#line 296 "/Pages/Settings/GlobalSettings.cshtml"
                                                                     Write(Html.Raw(LantaTec.Properties.strings.MM_ENABLE));
                
                #line default
                #line hidden
                WriteLiteral(" ");
#line 296 "/Pages/Settings/GlobalSettings.cshtml"
                                                                                                                            Write(Html.Raw(LantaTec.Properties.strings.MM_USB_PORTS));
                
                #line default
                #line hidden
                WriteLiteral(@"</label></div>';
            strHTML += '<div class=""col-sm-6""><input type=""checkbox"" id=""enable_usb_id""';
");
#line 297 "/Pages/Settings/GlobalSettings.cshtml"
             // Inverted like the badge: the box is checked when the stored "disable" bit is 0.
             // gs_Update then sends enable_usb=1 for a checked box.
             if (nDisableUSB == 0)
            { 

#line default
#line hidden
                WriteLiteral("\t\t\t\t\t");
#line 299 "/Pages/Settings/GlobalSettings.cshtml"
                WriteLiteral("strHTML += ' checked ';\r\n");
#line 300 "/Pages/Settings/GlobalSettings.cshtml"
            }

#line default
#line hidden
                WriteLiteral("\t\t\tstrHTML += \'></div > \';\r\n\t\t\tstrHTML += \'</div>\';\r\n            strHTML += \'</div>\';\r\n\r\n            strHTML += \'<div class=\"form-group\">\';\r\n\t\t\tstrHTML += \'<div class=\"row\">\';\r\n\t\t\tstrHTML += \'<div class=\"col-sm-6\"><label for=\"enable_oled_id\">");
#line 306 "/Pages/Settings/GlobalSettings.cshtml"
                                                                     Write(Html.Raw(LantaTec.Properties.strings.MM_ENABLE));
                
                #line default
                #line hidden
                WriteLiteral(" ");
#line 306 "/Pages/Settings/GlobalSettings.cshtml"
                                                                                                                            Write(Html.Raw(LantaTec.Properties.strings.MM_APPLIANCE));
                
                #line default
                #line hidden
                WriteLiteral(" ");
#line 306 "/Pages/Settings/GlobalSettings.cshtml"
                                                                                                                                                                  Write(Html.Raw(LantaTec.Properties.strings.MM_DISPLAY));
                
                #line default
                #line hidden
                WriteLiteral(" ");
#line 306 "/Pages/Settings/GlobalSettings.cshtml"
                                                                                                                                                                                                         Write(Html.Raw(LantaTec.Properties.strings.MM_PANEL));
                
                #line default
                #line hidden
                WriteLiteral("</label></div>\';\r\n\t\t\tstrHTML += \'<div class=\"col-sm-6\"><input type=\"checkbox\" id=\"enable_oled_id\"\';\r\n");
#line 307 "/Pages/Settings/GlobalSettings.cshtml"
             // Any nonzero stored value checks the display panel box.
             if (nEnableOLED != 0)
            { 

#line default
#line hidden
                WriteLiteral("\t\t\t\t\t");
#line 309 "/Pages/Settings/GlobalSettings.cshtml"
                WriteLiteral("strHTML += ' checked ';\r\n");
#line 310 "/Pages/Settings/GlobalSettings.cshtml"
            }

#line default
#line hidden
                WriteLiteral("\t\t\tstrHTML += \'></div > \';\r\n\t\t\tstrHTML += \'</div>\';\r\n\t\t\tstrHTML += \'</div>\';\r\n\r\n\t\t\tstrHTML += \'<div class=\"form-group\">\';\r\n\t\t\tstrHTML += \'<div class=\"row\">\';\r\n\t\t\tstrHTML += \'<div class=\"col-sm-6\"><label for=\"ar_enforce_off_id\">");
#line 316 "/Pages/Settings/GlobalSettings.cshtml"
                                                                     Write(Html.Raw(LantaTec.Properties.strings.MM_ENABLE));
                
                #line default
                #line hidden
                WriteLiteral(" ");
#line 316 "/Pages/Settings/GlobalSettings.cshtml"
                                                                                                                            Write(Html.Raw(LantaTec.Properties.strings.MM_VIDEO));
                
                #line default
                #line hidden
                WriteLiteral(" ");
#line 316 "/Pages/Settings/GlobalSettings.cshtml"
                                                                                                                                                                   Write(Html.Raw(LantaTec.Properties.strings.MM_ASPECT_RATIO));
                
                #line default
                #line hidden
                WriteLiteral(@"</label></div>';
			strHTML += '<div class=""col-sm-6""><input type=""checkbox"" id=""ar_enforce_off_id""';
");
#line 317 "/Pages/Settings/GlobalSettings.cshtml"
             // Checked when the stored "enforce off" flag is 0. gs_Update reverses this on save: a
             // checked box sends ar_enforce_off=0 and an unchecked box sends 1. The value
             // therefore goes back in the same sense it was read.
             if (nAREnforceOff == 0)
            { 

#line default
#line hidden
                WriteLiteral("\t\t\t\t\t");
#line 319 "/Pages/Settings/GlobalSettings.cshtml"
                WriteLiteral("strHTML += ' checked ';\r\n");
#line 320 "/Pages/Settings/GlobalSettings.cshtml"
            }

#line default
#line hidden
                WriteLiteral("\t\t\tstrHTML += \'></div > \';\r\n\t\t\tstrHTML += \'</div>\';\r\n\t\t\tstrHTML += \'</div>\';\r\n\r\n            strHTML += \'<div class=\"form-group\" >\';\r\n\t\t\tstrHTML += \'<div class=\"row\">\';\r\n            strHTML += \'<div class=\"col-sm-6\"><label for=\"rgb_theme_id\">");
#line 326 "/Pages/Settings/GlobalSettings.cshtml"
                                                                    Write(Html.Raw(LantaTec.Properties.strings.MM_STATUS_TEXT));
                
                #line default
                #line hidden
                WriteLiteral("</label></div>\';\r\n\t\t\tstrHTML += \'<div class=\"col-sm-6\"><input type=\"color\" id=\"rgb_theme_id\" value=\"");
#line 327 "/Pages/Settings/GlobalSettings.cshtml"
                                                                                                                               // Pre-fills the colour picker with "#RRGGBB". On
                                                                                                                               // save, gs_Update drops the leading "#" with
                                                                                                                               // substring(1), so "#1A2B3C" is sent as
                                                                                                                               // rgb_theme=1A2B3C.
                                                                                                                               Write(strRGBTheme);
                
                #line default
                #line hidden
                // The zone dropdown gets one option per entry of arrTimeZone, with its Id from the
                // matching index of arrTimeZoneID. The two arrays must stay the same length and
                // order. Option 0, the local zone, carries the selected attribute.
                WriteLiteral(@"""></div>';
            strHTML += '</div>';
			strHTML += '</div>';

            // combo start
            var comboOptions = """";
            for (var i = 0; i < arrTimeZone.length; i++) {
                if (i == 0)
                    comboOptions += ""<option value=\"""" + arrTimeZoneID[i] + ""\"" selected>"" + arrTimeZone[i] + ""</option>"";
                else
                    comboOptions += ""<option value=\"""" + arrTimeZoneID[i] + ""\"">"" + arrTimeZone[i] + ""</option>"";
            }
            strHTML += '<div class=""form-group"">';
                strHTML += '<div class=""row"">';
                strHTML += '<div class=""col-sm-6""><label for=""sys_zone_id"">");
#line 338 "/Pages/Settings/GlobalSettings.cshtml"
                                                                    Write(Html.Raw(LantaTec.Properties.strings.MM_APPLIANCE));
                
                #line default
                #line hidden
                WriteLiteral(" ");
#line 338 "/Pages/Settings/GlobalSettings.cshtml"
                                                                                                                      Write(Html.Raw(LantaTec.Properties.strings.MM_ZONE));
                
                #line default
                #line hidden
                // Builds the language dropdown the same way from arrCulture and arrCultureID, with
                // the current culture at index 0 and selected. Its selected value is sent
                // unconditionally as sys_culture.
                WriteLiteral("</label></div>\';\r\n                    strHTML += \'<div class=\"col-sm-6\"><select id=\"sys_zone_id\" style=\"width: 160px\"> class=\"form-control\"\';\r\n                    strHTML += comboOptions;\r\n                    strHTML += \'</select>\';\r\n                    strHTML += \'</div>\';\r\n                strHTML += \'</div>\';\r\n            strHTML += \'</div>\';\r\n            // combo end\r\n\r\n            // combo start\r\n            comboOptions = \"\";\r\n            for (var i = 0; i < arrCulture.length; i++) {\r\n                if (i == 0)\r\n                    comboOptions += \"<option value=\\\"\" + arrCultureID[i] + \"\\\" selected>\" + arrCulture[i] + \"</option>\";\r\n                else\r\n                    comboOptions += \"<option value=\\\"\" + arrCultureID[i] + \"\\\">\" + arrCulture[i] + \"</option>\";\r\n            }\r\n            strHTML += \'<div class=\"form-group\">\';\r\n                strHTML += \'<div class=\"row\">\';\r\n                strHTML += \'<div class=\"col-sm-6\"><label for=\"sys_culture_id\">");
#line 354 "/Pages/Settings/GlobalSettings.cshtml"
                                                                     Write(Html.Raw(LantaTec.Properties.strings.MM_LANGUAGE));
                
                #line default
                #line hidden
                WriteLiteral("</label></div>\';\r\n                    strHTML += \'<div class=\"col-sm-6\"><select id=\"sys_culture_id\" style=\"width: 160px\"> class=\"form-control\"\';\r\n                    strHTML += comboOptions;\r\n                    strHTML += \'</select>\';\r\n                    strHTML += \'</div>\';\r\n                strHTML += \'</div>\';\r\n            strHTML += \'</div>\';\r\n            // combo end\r\n\r\n            strHTML += \'<div class=\"form-group\" >\';\r\n            strHTML += \'<div class=\"row\">\';\r\n            strHTML += \'<div class=\"col-sm-6\"><label for=\"sys_date_id\">");
#line 362 "/Pages/Settings/GlobalSettings.cshtml"
                                                                  Write(Html.Raw(LantaTec.Properties.strings.MM_APPLIANCE));
                
                #line default
                #line hidden
                WriteLiteral(" ");
#line 362 "/Pages/Settings/GlobalSettings.cshtml"
                                                                                                                   Write(Html.Raw(LantaTec.Properties.strings.MM_DATE));
                
                #line default
                #line hidden
                // The date and time inputs are created empty here. After the dialog exists, the
                // click handler sets them from sysDateAtLoad and sysTimeAtLoad, which are the
                // baselines gs_Update compares against.
                WriteLiteral("</label></div>\';\r\n            strHTML += \'<div class=\"col-sm-6\"><input type=\"date\" id=\"sys_date_id\"></div>\';\r\n            strHTML += \'</div>\';\r\n            strHTML += \'</div>\';\r\n\r\n            strHTML += \'<div class=\"form-group\" >\';\r\n\t\t\tstrHTML += \'<div class=\"row\">\';\r\n            strHTML += \'<div class=\"col-sm-6\"><label for=\"sys_time_id\">");
#line 369 "/Pages/Settings/GlobalSettings.cshtml"
                                                                  Write(Html.Raw(LantaTec.Properties.strings.MM_APPLIANCE));
                
                #line default
                #line hidden
                WriteLiteral(" ");
#line 369 "/Pages/Settings/GlobalSettings.cshtml"
                                                                                                                   Write(Html.Raw(LantaTec.Properties.strings.MM_TIME));
                
                #line default
                #line hidden
                WriteLiteral("</label></div>\';\r\n            strHTML += \'<div class=\"col-sm-6\"><input type=\"time\" id=\"sys_time_id\"></div>\';\r\n            strHTML += \'</div>\';\r\n            strHTML += \'</div>\';\r\n\r\n\t\t\tstrHTML += \'<div class=\"form-group\" >\';\r\n\t\t\tstrHTML += \'<div class=\"row\">\';\r\n\t\t\tstrHTML += \'<div class=\"col-sm-6\"><label for=\"core_server_port_id\">");
#line 374 "/Pages/Settings/GlobalSettings.cshtml"
                                                                           Write(Html.Raw(LantaTec.Properties.strings.MM_PORTAL));
                
                #line default
                #line hidden
                WriteLiteral(" ");
#line 374 "/Pages/Settings/GlobalSettings.cshtml"
                                                                                                                            Write(Html.Raw(LantaTec.Properties.strings.MM_SERVER));
                
                #line default
                #line hidden
                WriteLiteral(" ");
#line 374 "/Pages/Settings/GlobalSettings.cshtml"
                                                                                                                                                                    Write(Html.Raw(LantaTec.Properties.strings.MM_PORT));
                
                #line default
                #line hidden
                WriteLiteral("</label></div>\';\r\n            strHTML += \'<div class=\"col-sm-6\"><input id=\"core_server_port_id\" class=\"form-control\" type=\"number\" value=\"");
#line 375 "/Pages/Settings/GlobalSettings.cshtml"
                                                                                                                                                                                                                          // The number inputs start at the values read from
                                                                                                                                                                                                                          // config. Timeout and interval start in seconds,
                                                                                                                                                                                                                          // matching the "seconds" labels.
                                                                                                                                                                                                                          Write(nCoreServerPort);
                
                #line default
                #line hidden
                WriteLiteral("\"></div>\';\r\n            strHTML += \'</div>\';\r\n\t\t\tstrHTML += \'</div>\';\r\n\r\n\t\t\tstrHTML += \'<div class=\"form-group\" >\';\r\n\t\t\tstrHTML += \'<div class=\"row\">\';\r\n            strHTML += \'<div class=\"col-sm-6\"><label for=\"network_timeout_id\">");
#line 380 "/Pages/Settings/GlobalSettings.cshtml"
                                                                         Write(Html.Raw(LantaTec.Properties.strings.MM_NETWORK));
                
                #line default
                #line hidden
                WriteLiteral(" ");
#line 380 "/Pages/Settings/GlobalSettings.cshtml"
                                                                                                                          Write(Html.Raw(LantaTec.Properties.strings.MM_TIMEOUT));
                
                #line default
                #line hidden
                WriteLiteral(" ");
#line 380 "/Pages/Settings/GlobalSettings.cshtml"
                                                                                                                                                                   Write(Html.Raw(LantaTec.Properties.strings.MM_SECONDS_B));
                
                #line default
                #line hidden
                WriteLiteral("</label></div>\';\r\n            strHTML += \'<div class=\"col-sm-6\"><input id=\"network_timeout_id\" class=\"form-control\" type=\"number\" value=\"");
#line 381 "/Pages/Settings/GlobalSettings.cshtml"
                                                                                                                                                                                                               Write(nNetworkTimeout);
                
                #line default
                #line hidden
                WriteLiteral("\"></div>\';\r\n            strHTML += \'</div>\';\r\n            strHTML += \'</div>\';\r\n\r\n            strHTML += \'<div class=\"form-group\" >\';\r\n\t\t\tstrHTML += \'<div class=\"row\">\';\r\n            strHTML += \'<div class=\"col-sm-6\"><label for=\"playlist_interval_id\">");
#line 385 "/Pages/Settings/GlobalSettings.cshtml"
                                                                       Write(Html.Raw(LantaTec.Properties.strings.MM_SEQUENCE));
                
                #line default
                #line hidden
                WriteLiteral(" ");
#line 385 "/Pages/Settings/GlobalSettings.cshtml"
                                                                                                                        Write(Html.Raw(LantaTec.Properties.strings.MM_INTERVAL));
                
                #line default
                #line hidden
                WriteLiteral(" ");
#line 385 "/Pages/Settings/GlobalSettings.cshtml"
                                                                                                                                                                 Write(Html.Raw(LantaTec.Properties.strings.MM_SECONDS_B));
                
                #line default
                #line hidden
                WriteLiteral("</label></div>\';\r\n            strHTML += \'<div class=\"col-sm-6\"><input id=\"playlist_interval_id\" class=\"form-control\" type=\"number\" value=\"");
#line 386 "/Pages/Settings/GlobalSettings.cshtml"
                                                                                                                                                                                                                 Write(nPlaylistInterval);
                
                #line default
                #line hidden
                WriteLiteral("\"></div>\';\r\n            strHTML += \'</div>\';\r\n\t\t\tstrHTML += \'</div>\';\r\n\r\n\t\t\tstrHTML += \'</div>\';\r\n\r\n            strHTML += \'<div class=\"modal-footer bg-dark border-secondary\">\';\r\n\t\t\tstrHTML += \'<button id=\"btnCloseGlobalSettings\" type=\"button\" class=\"btn btn-secondary\" data-dismiss=\"modal\">");
#line 391 "/Pages/Settings/GlobalSettings.cshtml"
                                                                                                                                          Write(Html.Raw(LantaTec.Properties.strings.MM_CLOSE));
                
                #line default
                #line hidden
                WriteLiteral("</button>\';\r\n            strHTML += \'<button type=\"submit\" class=\"btn btn-success\" id=\"global_update_button_id\">");
#line 392 "/Pages/Settings/GlobalSettings.cshtml"
                                                                                                                 Write(Html.Raw(LantaTec.Properties.strings.MM_UPDATE));
                
                #line default
                #line hidden
                WriteLiteral("</button>\';\r\n            strHTML += \'<button class=\"btn btn-success disabled d-none\" id=\"global_updating_button_id\">\';\r\n            strHTML += \'<span class=\"spinner-border spinner-border-sm\" role=\"status\" aria-hidden=\"true\"></span>&nbsp;");
#line 394 "/Pages/Settings/GlobalSettings.cshtml"
                                                                                                                                                             Write(Html.Raw(LantaTec.Properties.strings.MM_LOADING));
                
                #line default
                #line hidden
                // After the markup is built, Edit is re-enabled and the dialog is appended to the
                // body. Both close buttons reload the whole page, which discards any unsaved edits
                // and re-reads config. Form submit is intercepted with preventDefault and goes
                // through gs_Update instead of a normal post. A static backdrop with the keyboard
                // option off keeps the dialog from closing on an outside click or the Escape key.
                WriteLiteral("</button>\';\r\n\t\t\tstrHTML += \'</div>\';\r\n\r\n\t\t\tstrHTML += \'</form>\';\r\n\r\n\t\t\tstrHTML += \'</div>\';\r\n\t\t\tstrHTML += \'</div>\';\r\n\t\t\tstrHTML += \'</div>\';\r\n\r\n            var newDIV = $(strHTML);\r\n\r\n            $(\'#global_edit\').prop(\'disabled\', false);\r\n\r\n            $(\"body\").append(newDIV);\r\n\r\n            $(\"#gs_x_close_button_id\").click(function () {\r\n                location.reload();\r\n            });\r\n\r\n            $(\"#btnCloseGlobalSettings\").click(function () {\r\n                location.reload();\r\n            });\r\n\r\n\t\t\t$(\"#global_settings_form_id\").submit(function (event)\r\n\t\t\t{\r\n\t\t\t\tevent.preventDefault();\r\n\t\t\t\tgs_Update();\r\n\t\t\t});\r\n\r\n\t\t\t$(\'#global_settings_dialog_id\').modal({\r\n\t\t\t\tbackdrop: \'static\',\r\n\t\t\t\tkeyboard: false\r\n\t\t\t})\r\n\t\t}\r\n\r\n        document.getElementById(\"sys_time_id\").value = sysTimeAtLoad;\r\n        document.getElementById(\"sys_date_id\").value = sysDateAtLoad;\r\n\r\n        $(\"#gs_x_close_button_id\").removeClass(\"d-none\");\r\n        $(\"#btnCloseGlobalSettings\").removeClass(\"d-none\");\r\n\t\t$(\"#enable_login_");
                // On every click, including ones that reuse the dialog, the close buttons are
                // unhidden and the inputs are re-enabled. The dialog is opened through the hidden
                // button, whose data-toggle attribute targets the modal.
                WriteLiteral(@"id"").removeAttr(""disabled"");
        $(""#enable_vnc_id"").removeAttr(""disabled"");
        $(""#enable_usb_id"").removeAttr(""disabled"");
		$(""#enable_oled_id"").removeAttr(""disabled"");
		$(""#ar_enforce_off_id"").removeAttr(""disabled"");
        $(""#rgb_theme_id"").removeAttr(""disabled"");
        $(""#sys_time_id"").removeAttr(""disabled"");
        $(""#sys_date_id"").removeAttr(""disabled"");
        $(""#sys_zone_id"").removeAttr(""disabled"");
        $(""#sys_culture_id"").removeAttr(""disabled"");
		$(""#core_server_port_id"").removeAttr(""disabled"");
        $(""#network_timeout_id"").removeAttr(""disabled"");

		$('#btnOpenGlobalSettingsDialog').click();
	});

	function gs_Update()
    {
        $(""#global_update_button_id"").addClass(""d-none"");
        $(""#global_updating_button_id"").removeClass(""d-none"");
        $(""#gs_x_close_button_id"").addClass(""d-none"");
        $(""#btnCloseGlobalSettings"").addClass(""d-none"");

        $(""#enable_login_id"").attr(""disabled"", ""disabled"");
        $(""#enable_vnc_id"").attr(""");
                // gs_Update first swaps the Update button for the spinner button, hides both close
                // buttons and disables the inputs, so the request cannot be edited or sent twice
                // while it is in flight. Every checkbox is always sent as 0 or 1. The two numeric
                // fields are multiplied by 1000 to turn seconds back into milliseconds: 30 becomes
                // network_timeout=30000. The port is sent as typed.
                WriteLiteral(@"disabled"", ""disabled"");
        $(""#enable_usb_id"").attr(""disabled"", ""disabled"");
		$(""#enable_oled_id"").attr(""disabled"", ""disabled"");
		$(""#ar_enforce_off_id"").attr(""disabled"", ""disabled"");
        $(""#rgb_theme_id"").attr(""disabled"", ""disabled"");
        $(""#sys_time_id"").attr(""disabled"", ""disabled"");
        $(""#sys_date_id"").attr(""disabled"", ""disabled"");
        $(""#sys_zone_id"").attr(""disabled"", ""disabled"");
        $(""#sys_culture_id"").attr(""disabled"", ""disabled"");
		$(""#core_server_port_id"").attr(""disabled"", ""disabled"");
        $(""#network_timeout_id"").attr(""disabled"", ""disabled"");
        $(""#playlist_interval_id"").attr(""disabled"", ""disabled"");

		var strQuery = """";
        if ($('#enable_login_id').prop('checked') == true)
            strQuery += ""&enable_login=1"";
        else
            strQuery += ""&enable_login=0"";

        if ($('#enable_vnc_id').prop('checked') == true)
            strQuery += ""&enable_vnc=1"";
        else
            strQuery += ""&enable_vnc=0"";

        if ($('#enable_usb_id').prop('checked') == true)
            strQuery += ""&enable_usb=1"";
        else
            strQuery += ""&enable_usb=0"";

		if ($('#enable_oled_id').prop('checked') == true)
            strQuery += ""&enable_oled=1"";
		else
            strQuery += ""&enable_oled=0"";

		if ($('#ar_enforce_off_id').prop('checked') == true)
			strQuery += ""&ar_enforce_off=0"";
		else
			strQuery += ""&ar_enforce_off=1"";

        strQuery += ""&core_server_port="" + $(""#core_server_port_id"").val();
        strQuery += ""&network_timeout="" + ($(""#network_timeout_id"").val() * 1000);
        strQuery += ""&playlist_interval="" + ($(""#playlist_interval_id"").val() * 1000);

        var withHash = $(""#rgb_theme_id"").val();
        strQuery += ""&rgb_theme="" + withHash.substring(1);
        strQuery += ""&sys_culture="" + document.getElementById(""sys_culture_id"").value;

        var sysZoneChange = document.getElementById(""sys_zone_id"").value;
        if (sysZoneChange != sysZoneAtLoad)
           "); 
                // Zone, time and date are appended only when they differ from the render-time
                // baselines. Each parameter starts with "&", including the first. The request is a
                // GET to the relative path ../Ajax/UpdateGlobalSettings, and a JSON reply carrying
                // mmStatus and mmMessage is expected.
                WriteLiteral(@" strQuery += ""&sys_zone="" + sysZoneChange;
        var sysTimeChange = document.getElementById(""sys_time_id"").value;
        if (sysTimeChange != sysTimeAtLoad )
            strQuery += ""&sys_time="" + sysTimeChange;
        var sysDateChange = document.getElementById(""sys_date_id"").value;
        if (sysDateChange != sysDateAtLoad)
            strQuery += ""&sys_date="" + sysDateChange;

		$.ajax({
			url: ""../Ajax/UpdateGlobalSettings?"" + strQuery,
            dataType: ""json"",
			success: function (message)
            {
                if (message.mmStatus == ""0"") {
                    swal(""");
#line 468 "/Pages/Settings/GlobalSettings.cshtml"
                    // An mmStatus of "0" counts as success and shows the server's mmMessage in a
                    // success alert. Any other status shows the same message in an error alert.
                    Write(Html.Raw(LantaTec.Properties.strings.MM_SUCCESS));
                
                #line default
                #line hidden
                WriteLiteral("\", message.mmMessage, \"success\").then(function () {\r\n\r\n                        if(message.result = -1) // core server is restarting automatically\r\n                            location.reload(true); // reload the underlying web page which will clear the swal immediately..\r\n                    });\r\n                }\r\n                else {\r\n                    swal(\"");
#line 473 "/Pages/Settings/GlobalSettings.cshtml"
                    Write(Html.Raw(LantaTec.Properties.strings.MM_ERROR));
                
                #line default
                #line hidden
                // After any parsed reply, success or failure, the Update button, the close buttons
                // and every input are restored, so the user can correct values and submit again.
                WriteLiteral("\", message.mmMessage, \"error\");\r\n                }\r\n\r\n                $(\"#global_update_button_id\").removeClass(\"d-none\");\r\n                $(\"#global_updating_button_id\").addClass(\"d-none\");\r\n                $(\"#gs_x_close_button_id\").removeClass(\"d-none\");\r\n                $(\"#btnCloseGlobalSettings\").removeClass(\"d-none\");\r\n\r\n                $(\"#enable_login_id\").removeAttr(\"disabled\");\r\n                $(\"#enable_vnc_id\").removeAttr(\"disabled\");\r\n                $(\"#enable_usb_id\").removeAttr(\"disabled\");\r\n                $(\"#enable_oled_id\").removeAttr(\"disabled\");\r\n                $(\"#ar_enforce_off_id\").removeAttr(\"disabled\");\r\n                $(\"#rgb_theme_id\").removeAttr(\"disabled\");\r\n                $(\"#sys_time_id\").removeAttr(\"disabled\");\r\n                $(\"#sys_date_id\").removeAttr(\"disabled\");\r\n                $(\"#sys_zone_id\").removeAttr(\"disabled\");\r\n                $(\"#sys_culture_id\").removeAttr(\"disabled\");\r\n                $(\"#core_server_port_id\").removeAttr(\"disabled\");\r\n                $(\"");
                WriteLiteral("#network_timeout_id\").removeAttr(\"disabled\");\r\n                $(\"#playlist_interval_id\").removeAttr(\"disabled\");\r\n\t\t\t},\r\n\t\t\terror: function (a, b, c)\r\n            {\r\n                swal(\"");
#line 496 "/Pages/Settings/GlobalSettings.cshtml"
                // Runs when the request fails or the reply is not valid JSON. The alert shows the
                // localized error label followed by the error text that jQuery passes as the third
                // argument.
                Write(Html.Raw(LantaTec.Properties.strings.MM_ERROR));
                
                #line default
                #line hidden
                WriteLiteral("\", \'");
#line 496 "/Pages/Settings/GlobalSettings.cshtml"
                                    Write(Html.Raw(LantaTec.Properties.strings.MM_ERROR));
                
                #line default
                #line hidden
                WriteLiteral(": \' + c, \"error\")\r\n                $(\"#global_update_button_id\").removeClass(\"d-none\");\r\n                $(\"#global_updating_button_id\").addClass(\"d-none\");\r\n                $(\"#gs_x_close_button_id\").removeClass(\"d-none\");\r\n                $(\"#btnCloseGlobalSettings\").removeClass(\"d-none\");\r\n\t\t\t}\r\n\t\t});\r\n\r\n\t}\r\n\r\n    </script>\r\n\r\n");
            }
            );
        }
        #pragma warning restore 1998
        /// <summary>
        /// Asks the injected antiforgery service for the current request's tokens and returns the
        /// request token. GetAndStoreTokens also stores the cookie token on the response if it is
        /// needed.
        /// </summary>
        public string GetAntiXsrfRequestToken()
        {
            return Xsrf.GetAndStoreTokens(Model.HttpContext).RequestToken;
        }
        /// <summary>
        /// These properties are filled by the Razor page activator through RazorInject before
        /// ExecuteAsync runs. The private setters mean page code cannot replace them.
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
        /// Typed to GlobalSettingsModel, so helpers that take expressions work against that model.
        /// </summary>
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<LantaTec.GlobalSettingsModel> Html { get; private set; }
        /// <summary>
        /// Casts the page context's view data to the typed dictionary. It yields null when
        /// PageContext is null, and Model would then throw on access.
        /// </summary>
        public ViewDataDictionary<LantaTec.GlobalSettingsModel> ViewData => (ViewDataDictionary<LantaTec.GlobalSettingsModel>)PageContext?.ViewData;
        public LantaTec.GlobalSettingsModel Model => ViewData.Model;
    }
}
#pragma warning restore 1591
