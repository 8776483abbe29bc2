#pragma warning disable 1591

namespace LantaTec.Pages
{
    using System;
    using System.Collections.Generic;
    using LantaTec;
    using LantaTec.Pages;
    using LantaTec.Shared;

    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"5cc7598ab64ae1773c0db5ef0a0bb76660a7d307", @"/Pages/Index.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"04b4a43fd7c3593b4f6429ddf3aa789c1879a555", @"/Pages/_ViewImports.cshtml")]
    public class Pages_Index : global::Microsoft.AspNetCore.Mvc.RazorPages.Page
    {
        #pragma warning disable 1998
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
    Layout = "~/Pages/Shared/_Layout.cshtml";
    var UserIsOperator = (User.HasClaim("mm_role", "Operator")) ? 1 : 0;

    ELLEDEX.COMMON.MM_COMPOSITION mmComposer = null;
    int i = 0;
    List<string> appliance_ipaddr_list = new List<string>();
    List<string> appliance_name_list = new List<string>();
    List<string> appliance_db_list = new List<string>();

    bool discoveyCheck = true;

    string strException = "";

    try
    {
        lock (LantaTec.Program._mutexLock)
        {
            appliance_db_list = LantaTec.MMComposer.GetDBCoreServerList();

            mmComposer = LantaTec.MMComposer.CompositionList();
            if (mmComposer == null || mmComposer.mmApplianceList.Count == 0)
            {
                throw new ArgumentException(LantaTec.Properties.strings.MM_NO_APPLIANCES);
            }
            else
            {
                foreach (var aux in mmComposer.mmApplianceList)
                {
                    appliance_ipaddr_list.Add((string)LantaTec.MMComposer.ComposerWorkerGet(LantaTec.MMComposer.MM_IDENTIFIER.MM_APPLIANCE_ID, aux.mmApplianceID, LantaTec.MMComposer.MM_IDENTIFIER.MM_IPADDRESS_PORT));
                    appliance_name_list.Add(aux.mmApplianceLabel);
                }
            }

            int auto_discover = 0;

            using (var connection =
                    new Microsoft.Data.Sqlite.SqliteConnection(new Microsoft.Data.Sqlite.SqliteConnectionStringBuilder { DataSource = LantaTec.Program.SQL_FILE }.ConnectionString))
            {
                connection.Open();

                Microsoft.Data.Sqlite.SqliteCommand command = connection.CreateCommand();
                command.CommandText = "SELECT MM_CFG_STARTUP_FLAG FROM config";

                using (Microsoft.Data.Sqlite.SqliteDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        auto_discover = reader.GetInt32(0);
                    }
                }
            }

            if ((auto_discover & (1 << 3)) == 0)
            {
                discoveyCheck = true;
            }
            else
            {
                discoveyCheck = false;
            }
        }
    }
    catch (Exception e)
    {
        strException = string.Format(LantaTec.Properties.strings.MM_EXCEPTION_CAUGHT, e.Message);
        ELLEDEX.COMMON.MMDebug.ConsoleWriteLineDbg(ELLEDEX.COMMON.MM_DBG_LEVEL.MM_DBG_ERROR, ConsoleColor.Black, strException);
    }

            WriteLiteral("\r\n");
            DefineSection("Breadcrumb", async() => {
                WriteLiteral(@"
    <nav class=""navbar-dark bg-dark text-secondary border-bottom border-info mb-4"" aria-label=""breadcrumb"" role=""navigation"">
        <!-- Breadcrumb-->
        <ol class=""breadcrumb breadcrumb-fixed navbar-dark bg-dark text-secondary border-0 col-sm-3 col-md-3 col-lg-3 col-xl-3"" style=""display: inline-flex; max-height:1px;"">
            <li class=""breadcrumb-item active"" aria-current=""page"">");
                Write(Html.Raw(LantaTec.Properties.strings.MM_APPLIANCE));
                WriteLiteral("</li>\r\n        </ol>\r\n        <div id=\"current_appliance_nav\" class=\"justify-content-center align-items-center col-sm-6 col-md-6 col-lg-6 col-xl-6\" style=\"display:inline-flex;\"></div>\r\n        <div id=\"right_nav\" class=\"justify-content-center align-items-center col-sm-3 col-md-3 col-lg-3 col-xl-3\" style=\"display: inline-block; max-width:24%;\"></div>\r\n    </nav>\r\n");
            }
            );
            WriteLiteral("\r\n");
 if (strException != "")
{
            WriteLiteral(@"        <div class=""row"">
            <div class=""col-sm-12"">
                <div class=""d-flex justify-content-center align-items-center"">
                    <div class=""alert alert-warning alert-dismissible fade show mt-1 mb-1"" role=""alert"" style=""width: 50%;"">
                        <button type=""button"" class=""close"" data-dismiss=""alert""");
            BeginWriteAttribute("aria-label", " aria-label=", 3795, "", 3845, 1);
WriteAttributeValue("", 3807, Html.Raw(LantaTec.Properties.strings.MM_CLOSE), 3807, 38, false);
            EndWriteAttribute();
            WriteLiteral(">\r\n                            <span aria-hidden=\"true\">&times;</span>\r\n                        </button>\r\n                        <p class=\"mb-0\"><strong>");
                                           Write(Html.Raw(LantaTec.Properties.strings.MM_ERROR));
            WriteLiteral(":</strong>&nbsp;");
                                                                                                          Write(strException);
            WriteLiteral(@"</p>
                    </div>
                </div>
            </div>
        </div>
");
    return;
}
            WriteLiteral("\r\n");
 if (mmComposer != null && mmComposer.mmApplianceList.Count > 0)
{
            WriteLiteral(@"    <div class=""container-fluid"">
        <div class=""animated fadeIn"">
            <div class=""row"">
                <div class=""col-md-12"">
                    <div class=""card border-info bg-dark text-secondary"">
                        <div class=""card-header bg-dark text-secondary border-secondary"">
                            <div class=""d-flex m-1 p-0 justify-content-left align-items-center"" style=""width:80%;height:100%;float:left;"">
                                <i class=""cil-sitemap"" style=""font-size: 1.5rem;""></i><strong>&nbsp;&nbsp;");
                                                                Write(Html.Raw(LantaTec.Properties.strings.MM_APPLIANCE));
            WriteLiteral("&nbsp;");
                                                                                           Write(Html.Raw(LantaTec.Properties.strings.MM_LIST));
            WriteLiteral("</strong>\r\n                            </div>\r\n                            <span style=\"float:right\">\r\n");
                                 if (UserIsOperator == 0)
                                {
            WriteLiteral("                                <button type=\"button\" class=\"btn btn-info mr-1\" id=\"addappliance_button_id\" style=\"vertical-align: middle;\">");
                                                                                                                                                        Write(Html.Raw(LantaTec.Properties.strings.MM_UPDATE));
            WriteLiteral("</button>\r\n");
                                     if (mmComposer.mmApplianceList.Count > 1)
                                    {
            WriteLiteral("                                        <button type=\"button\" class=\"btn btn-danger\" id=\"sync_button_id\" style=\"vertical-align: middle;\">");
                                                                                                                                                        Write(Html.Raw(LantaTec.Properties.strings.MM_SYNC));
            WriteLiteral(@"</button>
                                        <button class=""btn btn-danger disabled d-none"" type=""button"" id=""syncing_button_id"">
                                            <span class=""spinner-border spinner-border-sm"" role=""status"" aria-hidden=""true""></span>
                                            &nbsp;");
                                             Write(Html.Raw(LantaTec.Properties.strings.MM_LOADING));
            WriteLiteral("\r\n                                        </button>\r\n");
                                    }
                                }
            WriteLiteral(@"                            </span>
                        </div>

                        <div class=""card-body bg-dark text-secondary border-secondary"">
                            <div class=""row"">
");
                                 foreach (var mmAppliance in mmComposer.mmApplianceList)
                                {
            WriteLiteral(@"                                    <label class=""card-label col-sm-12 col-md-4 col-lg-3"" style=""max-width:100%;"">
                                        <input type=""checkbox"" name=""deviceCards"" class=""card-input-disabled d-none col-sm-12 col-md-4 col-lg-3 chkbox""");
            BeginWriteAttribute("id", " id=\"", 6737, "\"", 6757, 2);
            WriteAttributeValue("", 6742, "checkbox_", 6742, 9, true);
WriteAttributeValue("", 6751, i, 6751, 6, false);
            EndWriteAttribute();
            WriteLiteral(@" disabled>
                                        <div");
            BeginWriteAttribute("id", " id=\"", 6814, "\"", 6830, 2);
            WriteAttributeValue("", 6819, "card_", 6819, 5, true);
WriteAttributeValue("", 6824, i, 6824, 6, false);
            EndWriteAttribute();
            WriteLiteral(@" class=""card card-input-disabled bg-dark text-secondary col-sm-12 col-md-4 col-lg-3 devicecard"" style=""max-width:100%;"">
                                            <div class=""card-header bg-dark text-secondary border-secondary"">
                                                <div class=""d-flex m-0 p-0 justify-content-left align-items-center"" style=""width:100%;height:100%;"">
                                                    <i class=""cil-grid"" style=""font-size: 1.5rem;""></i><strong>&nbsp;&nbsp;");
                                                                                                    Write(Html.Raw(LantaTec.Properties.strings.MM_APPLIANCE));
            WriteLiteral(@"</strong>
                                                </div>
                                            </div>
                                            <div class=""card-body bg-dark text-secondary border-secondary ml-0"">
                                                <ul class=""ml-0"" style=""display:contents;"">
                                                    <li>");
                                                   Write(Html.Raw(LantaTec.Properties.strings.MM_LABEL));
            WriteLiteral(":&nbsp;<strong>");
                                                                                                    Write(mmAppliance.mmApplianceLabel);
            WriteLiteral("</strong></li>\r\n                                                    <li>ID:&nbsp;<strong>");
                                                                 Write(mmAppliance.mmApplianceID);
            WriteLiteral("</strong></li>\r\n");
            WriteLiteral(@"
                                                    <li class=""breadcrumb-item""><a");
            BeginWriteAttribute("href", " href=\"", 8391, "\"", 8560, 3);
WriteAttributeValue("", 8398, LantaTec.Program.HTTP_S, 8398, 15, false);
WriteAttributeValue("", 8413, LantaTec.MMComposer.ComposerWorkerGet(LantaTec.MMComposer.MM_IDENTIFIER.MM_APPLIANCE_ID, mmAppliance.mmApplianceID, LantaTec.MMComposer.MM_IDENTIFIER.MM_IPADDRESS_PORT), 8413, 140, false);
WriteAttributeValue("", 8553, "/Layout", 8553, 7, true);
            EndWriteAttribute();
            WriteLiteral(">Address:&nbsp;");
                                                                                                                                                                                                                                                                                                                                         Write(LantaTec.MMComposer.ComposerWorkerGet(LantaTec.MMComposer.MM_IDENTIFIER.MM_APPLIANCE_ID, mmAppliance.mmApplianceID, LantaTec.MMComposer.MM_IDENTIFIER.MM_IPADDRESS_PORT));
            WriteLiteral("/Layout</a></li>\r\n");
            WriteLiteral("\r\n");
            WriteLiteral("                                                    <li>");
                                                   Write(Html.Raw(LantaTec.Properties.strings.MM_REGION));
            WriteLiteral("&nbsp;");
                                                                                   Write(Html.Raw(LantaTec.Properties.strings.MM_LIST));
            WriteLiteral(":&nbsp;<strong>");
                                                                                                                                            Write(mmAppliance.mmRegionList.Count);
            WriteLiteral("</strong>&nbsp;");
                                                                                                                                                                                             Write(Html.Raw(LantaTec.Properties.strings.MM_DISPLAY));
            WriteLiteral("&nbsp;");
                                                                                                                                                                                                                               Write(Html.Raw(LantaTec.Properties.strings.MM_LIST));
            WriteLiteral(":&nbsp;<strong>");
                                                                                                                                                                                                                                                                                                                 Write(LantaTec.MMComposer.ComposerWorkerGet(LantaTec.MMComposer.MM_IDENTIFIER.MM_APPLIANCE_ID, mmAppliance.mmApplianceID, LantaTec.MMComposer.MM_IDENTIFIER.MM_DISPLAY_COUNT));
            WriteLiteral("</strong></li> <!-- Model.devInfo.Hostname -->\r\n");
            WriteLiteral("                                                    <li>");
                                                   Write(Html.Raw(LantaTec.Properties.strings.MM_SOFTWARE));
            WriteLiteral(":&nbsp;<strong>");
                                                                                                   Write(LantaTec.MMComposer.ComposerWorkerGet(LantaTec.MMComposer.MM_IDENTIFIER.MM_APPLIANCE_ID, mmAppliance.mmApplianceID, LantaTec.MMComposer.MM_IDENTIFIER.MM_VERSION));
            WriteLiteral(@"</strong></li>
                                                </ul>
                                            </div>
                                        </div>
                                    </label>
");
                                    i++;
                                }
            WriteLiteral(@"                            </div>
                        </div>
                    </div>
                </div>
            </div>
        </div>
    </div>
");
}
            WriteLiteral("\r\n");
            DefineSection("Scripts", async() => {
                WriteLiteral("\r\n\r\n    <script>\r\n\r\n        var applianceIPList = ");
Write(Html.Raw(Json.Serialize(appliance_ipaddr_list)));
                WriteLiteral(";\r\n        var applianceNameList = ");
Write(Html.Raw(Json.Serialize(appliance_name_list)));
                WriteLiteral(";\r\n        var applianceDbList = ");
Write(Html.Raw(Json.Serialize(appliance_db_list)));
                WriteLiteral(";\r\n        sessionStorage.setItem(\"IsAdmin\", (");
                                      Write(UserIsOperator);
                WriteLiteral(") ? 0 : 1); // OK to do this here once as login will always land on this page first!\r\n\r\n        $(\".chkbox\").attr(\"checked\", false);\r\n        $(\".chkbox\").removeClass(\"card-input-disabled\");\r\n        $(\".chkbox\").addClass(\"card-input-element\");\r\n        $(\".devicecard\").removeClass(\"card-input-disabled\");\r\n        $(\".devicecard\").addClass(\"card-input-element\");\r\n        $(\".chkbox\").prop(\"disabled\", false);\r\n\r\n        $(\"#card_0\").removeClass(\"card-input-element\");\r\n        $(\"#card_0\").addClass(\"card-input-disabled\");\r\n        $(\"#checkbox_0\").removeClass(\"card-input-element\");\r\n        $(\"#checkbox_0\").addClass(\"card-input-disabled\");\r\n        $(\"#checkbox_0\").attr(\"checked\", false);\r\n        $(\"#checkbox_0\").prop(\"disabled\", true);\r\n\r\n        // Pass the checkbox name to the function\r\n        function getCheckedBoxes(chkboxName) {\r\n            var checkboxes = document.getElementsByName(chkboxName);\r\n            var checkboxesChecked = [];\r\n            var checkbox_index = [];\r\n            // loop over them all\r\n            for (var i = 0; i < checkboxes.length; i++) {\r\n                // And stick the checked ones onto an array...\r\n                if (checkboxes[i].checked) {\r\n                    checkbox_index = checkboxes[i].id.split(\"_\");\r\n                    checkboxesChecked.push(checkbox_index[1]);\r\n                }\r\n            }\r\n            // Return the array if it is non-empty, or null\r\n            return checkboxesChecked.length > 0 ? checkboxesChecked : null;\r\n        }\r\n\r\n        $(\"#sync_button_id\").click(function () {\r\n\r\n            var checkedAppliances = getCheckedBoxes(\"deviceCards\");\r\n\r\n            if (checkedAppliances == null || checkedAppliances == \"null\") {\r\n                swal(\"");
                 Write(Html.Raw(LantaTec.Properties.strings.MM_SYNC));
                WriteLiteral("\", \"");
                                                                 Write(Html.Raw(LantaTec.Properties.strings.MM_NO_APPLIANCES));
                WriteLiteral("\", \"warning\");\r\n                return;\r\n            }\r\n            else {\r\n                var applianceListMessage = \"");
                                       Write(Html.Raw(LantaTec.Properties.strings.MM_SYNC_CONFIRM_A));
                WriteLiteral(" \" + applianceNameList[0] + \" ");
                                                                                                                Write(Html.Raw(LantaTec.Properties.strings.MM_SYNC_CONFIRM_B));
                WriteLiteral("\";\r\n                var nameList = \"\";\r\n                for (var i = 0; i < checkedAppliances.length; i++) {\r\n                    nameList = nameList + applianceNameList[checkedAppliances[i]] + \"\\n\";\r\n                }\r\n\r\n                applianceListMessage = applianceListMessage + nameList;\r\n\r\n                swal(\"");
                 Write(Html.Raw(LantaTec.Properties.strings.MM_CONFIRM));
                WriteLiteral(" ");
                                                                Write(Html.Raw(LantaTec.Properties.strings.MM_SYNC));
                WriteLiteral("\", applianceListMessage, \"warning\",\r\n                    {\r\n                        dangerMode: true,\r\n                        buttons: true,\r\n                    }).then(function (isConfirm) {\r\n                        if (isConfirm) {\r\n\r\n                            $(\".chkbox\").prop(\"disabled\", true);\r\n                            $(\"#discover_button_id\").prop(\"disabled\", true);\r\n                            $(\"#sync_button_id\").addClass(\"d-none\");\r\n                            $(\"#syncing_button_id\").removeClass(\"d-none\");\r\n\r\n                            var selectedAppliancesList = [];\r\n                            for (var i = 0; i < checkedAppliances.length; i++) {\r\n                                applianceIPList[checkedAppliances[i]] = \"");
                                                                    Write(LantaTec.Program.HTTP_S);
                WriteLiteral("\" + applianceIPList[checkedAppliances[i]];\r\n                                selectedAppliancesList.push(applianceIPList[checkedAppliances[i]]);\r\n                            }\r\n\r\n                            var json = JSON.stringify(selectedAppliancesList);\r\n                            $.ajax({\r\n                                url: \"../Json/shareDataOut\",\r\n                                method: \"POST\",\r\n                                data: json,\r\n                                dataType: \"json\",\r\n                                success: function (message) {\r\n                                    if (message.mmStatus == \"0\") {\r\n                                        swal(\"");
                                         Write(Html.Raw(LantaTec.Properties.strings.MM_SUCCESS));
                WriteLiteral("\", message.mmMessage, \"success\").then(function () {\r\n                                            location.reload(true); // reload the underlying web page which will clear the swal immediately..\r\n                                        });\r\n                                    }\r\n                                    else {\r\n                                        swal(\"");
                                         Write(Html.Raw(LantaTec.Properties.strings.MM_ERROR));
                WriteLiteral("\", message.mmMessage, \"error\").then(function () {\r\n                                            location.reload(true); // reload the underlying web page which will clear the swal immediately..\r\n                                        });\r\n                                    }\r\n                                },\r\n                                timeout: 0\r\n                            });\r\n                        }\r\n                        else {\r\n                            return;\r\n                        }\r\n                    })\r\n            }\r\n        });\r\n\r\n        var _autDiscoveryChk = false;\r\n        $(\"#addappliance_button_id\").click(function () {\r\n\r\n            $(\'#addappliance_button_id\').prop(\'disabled\', true);\r\n\r\n            if ($(\'#addappliance_dialog_id\').length == 0) {\r\n                _autDiscoveryChk = ");
                              Write(discoveyCheck.ToString().ToLower());
                WriteLiteral(";\r\n                var strHTML = \'<button style=\"display:none\" id=\"btnOpenAddAppDialog\" data-toggle=\"modal\" data-target=\"#addappliance_dialog_id\"></button>\';\r\n                strHTML += \'<div class=\"modal fade\" id=\"addappliance_dialog_id\" tabindex=\"-1\" role=\"dialog\" aria-labelledby=\"exampleModalLabel\" aria-hidden=\"true\" data-backdrop=\"static\">\';\r\n                    strHTML += \'<div class=\"modal-dialog border border-info\" role=\"document\">\';\r\n                        strHTML += \'<div class=\"modal-content\">\';\r\n\r\n                            strHTML += \'<div class=\"modal-header bg-info border-secondary text-white\">\';\r\n                                strHTML += \'<h4 class=\"modal-title\">");
                                                         Write(Html.Raw(LantaTec.Properties.strings.MM_APPLIANCE));
                WriteLiteral(" ");
                                                                               Write(Html.Raw(LantaTec.Properties.strings.MM_LIST));
                WriteLiteral("</h4>\';\r\n                                strHTML += \'<button id=\"aa_x_close_button_id\" type=\"button\" class=\"close\" data-dismiss=\"modal\" aria-label=");
                                                                                                             Write(Html.Raw(LantaTec.Properties.strings.MM_CLOSE));
                WriteLiteral(">\';\r\n                                strHTML += \'<span aria-hidden=\"true\">&times;</span>\';\r\n                                strHTML += \'</button>\'\r\n                            strHTML += \'</div>\';\r\n\r\n                            strHTML += \'<div class=\"form-check row d-flex justify-content-center align-items-center\">\';\r\n                                strHTML += \'<label for=\"check_auto_discovery_id\" class=\"col-form-label\" style=\"vertical-align: middle;\">");
                                                                                                   Write(Html.Raw(LantaTec.Properties.strings.MM_AUTO_DISCOVERY));
                WriteLiteral(@"</label>';
                                strHTML += '<label class=""switch switch-label switch-info ml-2 mt-2"" for=""check_auto_discovery_id"" style=""vertical-align: middle;"">';
                                strHTML += '<input class=""switch-input form-check-input ml-2 mt-2"" type=""checkbox"" id=""check_auto_discovery_id"" style=""vertical-align: middle;"">';
                                strHTML += '<span class=""switch-slider"" data-checked=""On"" data-unchecked=""Off""></span>';
                                strHTML += '</label>';
                            strHTML += '</div>';

                            strHTML += '<form role=""form"" id=""upload_addapp_form_id"" class=""form-enable_disable"" >';
                            strHTML += '<div class=""modal-body bg-dark text-secondary border-secondary"">';
                                var comboOptions = """";
                                if( applianceDbList.length > 0) {
                                    for (var i = 0; i < applianceDbList.length; i++)
                                    {
                                        if (i == 0)
                                            comboOptions += ""<option value=\"""" + i + ""\"" selected>"" + applianceDbList[i] + ""</option>"";
                                        else
                                            comboOptions += ""<option value=\"""" + i + ""\"">"" + applianceDbList[i] + ""</option>"";
                                    }
                                }
                                else  {
                                    comboOptions += ""<option value=\"""" + 0 + ""\"" selected> Null </option>"";
                                }
                                strHTML += '<div class=""form-group"">';
                                    strHTML += '<div class=""row"">';
                                        strHTML += '<div class=""col-sm-6""><label for=""aa_addr_combo_ip"">");
                                                                                                Write(Html.Raw(LantaTec.Properties.strings.MM_MANUALLY_ADD));
                WriteLiteral("</label></div>\';\r\n                                        strHTML += \'<div class=\"col-sm-6\"><select id=\"aa_addr_combo_ip\" class=\"form-control\">\';\r\n                                            strHTML += comboOptions;\r\n                                            strHTML += \'</select>\';\r\n                                        strHTML += \'</div>\';\r\n                                    strHTML += \'</div>\';\r\n                                strHTML += \'</div>\';\r\n\r\n                                strHTML += \'<div class=\"form-group\" >\';\r\n                                    strHTML += \'<div class=\"row\">\';\r\n                                        strHTML += \'<div class=\"col-sm-6\"><label for=\"aa_ip_text_id\">");
                                                                                         Write(Html.Raw(LantaTec.Properties.strings.MM_APPLIANCE_ADDR));
                WriteLiteral("<br>10.10.10.10:9001</label></div>\';\r\n                                        strHTML += \'<div class=\"col-sm-6\"><input id=\"aa_ip_text_id\" class=\"form-control\" type=\"text\" value=\"Null\"></div>\';\r\n                                    strHTML += \'</div>\';\r\n                                strHTML += \'</div>\';\r\n\r\n                                strHTML += \'<div class=\"form-group\">\';\r\n\t\t\t                        strHTML += \'<div class=\"row\">\';\r\n                                        strHTML += \'<div class=\"col-sm-6\"><input type=\"radio\" id=\"add_app_id\" class=\"ml-2 mr-1\" name=\"aa_group_name\" value=\"add_app_id\" checked=\"checked\">\';\r\n                                            strHTML += \'<label for=\"add_app_id\">");
                                                                                   Write(Html.Raw(LantaTec.Properties.strings.MM_ADD));
                WriteLiteral("</label>\';\r\n                                            strHTML += \'<input type=\"radio\" id=\"rem_app_id\" class=\"ml-2 mr-1\" name=\"aa_group_name\" value=\"rem_app_id\">\';\r\n                                            strHTML += \'<label for=\"rem_app_id\">");
                                                                                    Write(Html.Raw(LantaTec.Properties.strings.MM_DELETE));
                WriteLiteral("</label>\';\r\n        \t\t\t                    strHTML += \'</div>\';\r\n\t\t\t                        strHTML += \'</div>\';\r\n                                strHTML += \'</div>\';\r\n\r\n                            strHTML += \'</div>\';\r\n\r\n                            strHTML += \'<div class=\"modal-footer bg-dark border-secondary\">\';\r\n                                strHTML += \'<button id=\"btnAddAppClose\" type=\"button\" class=\"btn btn-secondary\" data-dismiss=\"modal\">");
                                                                                                      Write(Html.Raw(LantaTec.Properties.strings.MM_CLOSE));
                WriteLiteral("</button>\';\r\n                                strHTML += \'<button id=\"upload_add_app_button_id\" type=\"submit\" class=\"btn btn-success\">");
                                                                                                   Write(Html.Raw(LantaTec.Properties.strings.MM_UPDATE));
                WriteLiteral(@"</button>';
                                strHTML += '<button class=""btn btn-success disabled d-none"" type=""button"" id=""update_add_app_button_id"">';
                                strHTML += '<span class=""spinner-border spinner-border-sm"" role=""status"" aria-hidden=""true""></span>&nbsp;");
                                                                                                                                                            Write(Html.Raw(LantaTec.Properties.strings.MM_LOADING));
                WriteLiteral("</button>\';\r\n                            strHTML += \'</div>\';\r\n\r\n                            strHTML += \'</form>\';\r\n                        strHTML += \'</div>\';\r\n                    strHTML += \'</div>\';\r\n                strHTML += \'</div>\';\r\n\r\n                var newDIV = $(strHTML);\r\n\r\n                $(\"body\").append(newDIV);\r\n            }\r\n\r\n            $(\'#addappliance_button_id\').prop(\'disabled\', false);\r\n            $(\'#check_auto_discovery_id\').prop(\"checked\", _autDiscoveryChk);\r\n\r\n            // ensure all are active\r\n            $(\"#btnAddAppClose\").removeClass(\"d-none\");\r\n            $(\"#aa_x_close_button_id\").removeClass(\"d-none\");\r\n            $(\"#upload_add_app_button_id\").removeClass(\"d-none\");\r\n            $(\"#update_add_app_button_id\").addClass(\"d-none\");\r\n\r\n            aa_ComboSelect();\r\n            aa_DiscoverSelect();\r\n\r\n            $(\"#upload_addapp_form_id\").off(\"submit\").submit(function (event) {\r\n                //$(\"#uf_firmware_file_id\").attr(\"disabled\", \"disabled\");\r\n              ");
                WriteLiteral("  $(\"#btnAddAppClose\").addClass(\"d-none\");\r\n                $(\"#aa_x_close_button_id\").addClass(\"d-none\");\r\n                $(\"#upload_add_app_button_id\").addClass(\"d-none\");\r\n                $(\"#update_add_app_button_id\").removeClass(\"d-none\");\r\n                event.preventDefault();\r\n                aa_Update();\r\n            });\r\n\r\n            // if the user changes the access group, update the defaults\r\n            $(\"#aa_addr_combo_ip\").off(\"change\").change(function () {\r\n                aa_ComboSelect();\r\n            });\r\n\r\n            $(\"#check_auto_discovery_id\").off(\"change\").change(function () {\r\n                aa_DiscoverSelect();\r\n            });\r\n            function aa_DiscoverSelect() {\r\n                let chk = false;\r\n                if (document.getElementById(\"check_auto_discovery_id\").checked) {\r\n                    chk = true;\r\n                }\r\n                $(\"#aa_addr_combo_ip\").prop(\"disabled\", chk);\r\n                $(\"#aa_ip_text_id\").prop(\"disabled\", chk);\r\n                $(\"#add_app_id\").prop(\"disabled\", chk);\r\n                $(\"#rem_app_id\").prop(\"disabled\", chk);\r\n            }\r\n            function aa_ComboSelect() {\r\n                if (applianceDbList.length > 0) {\r\n                    var index = document.getElementById(\"aa_addr_combo_ip\").value;\r\n                    document.getElementById(\"aa_ip_text_id\").value = applianceDbList[index];\r\n                }\r\n                else {\r\n                    document.getElementById(\"aa_addr_combo_ip\").setAttribute(\'disabled\', true);\r\n                    document.getElementById(\"aa_ip_text_id\").value = \"Null\"\r\n                }\r\n            }\r\n\r\n            $(\'#btnOpenAddAppDialog\').click();\r\n\r\n            function aa_Update() {\r\n                var strQuery = \"?auto=\" + ($(\"#check_auto_discovery_id\").is(\":checked\") == true ? 1 : 0);\r\n                strQuery += \"&addr=\" + $(\"#aa_ip_text_id\").val().trim();\r\n                if ($(\'#add_app_id\').prop(\'checked\') == true) {\r\n\t\t\t    \tstrQuery += \"&action=add\";\r\n\t\t\t    }\r\n\t\t\t    else {\r\n                    strQuery += \"&action=rem\";\r\n\t\t\t    }\r\n\r\n                $.ajax({\r\n                    url: \"../Ajax/AddAppliance\" + strQuery,\r\n                    dataType: \"json\",\r\n                    success: function (message) {\r\n                        if (message.mmStatus == \"0\") {\r\n                            swal(\"");
                             Write(Html.Raw(LantaTec.Properties.strings.MM_SUCCESS));
                WriteLiteral("\", message.mmMessage, \"success\").then(function () {\r\n\r\n                                _autDiscoveryChk = document.getElementById(\"check_auto_discovery_id\").checked;\r\n\r\n                                $(\"#btnAddAppClose\").removeClass(\"d-none\");\r\n                                $(\"#check_auto_discovery_id\").removeClass(\"d-none\");\r\n                                $(\"#aa_x_close_button_id\").removeClass(\"d-none\");\r\n                                $(\"#upload_add_app_button_id\").removeClass(\"d-none\");\r\n                                $(\"#update_add_app_button_id\").addClass(\"d-none\");\r\n                                location.reload(true); // reload the underlying web page which will clear the swal immediately..\r\n                            });\r\n                        }\r\n                        else {\r\n                            swal(\"");
                             Write(Html.Raw(LantaTec.Properties.strings.MM_ERROR));
                WriteLiteral("\", message.mmMessage, \"error\").then(function () {\r\n                                $(\"#btnAddAppClose\").removeClass(\"d-none\");\r\n                                $(\"#check_auto_discovery_id\").removeClass(\"d-none\");\r\n                                $(\"#aa_x_close_button_id\").removeClass(\"d-none\");\r\n                                $(\"#upload_add_app_button_id\").removeClass(\"d-none\");\r\n                                $(\"#update_add_app_button_id\").addClass(\"d-none\");\r\n                            });\r\n                        }\r\n                    },\r\n                    error: function (a, b, c) {\r\n                        swal(\"");
                         Write(Html.Raw(LantaTec.Properties.strings.MM_ERROR));
                WriteLiteral("\", \"");
                                                            Write(Html.Raw(LantaTec.Properties.strings.MM_ERROR));
                WriteLiteral(": \" + a.status + \" \" + a.statusText, \"error\");\r\n                        $(\"#btnAddAppClose\").removeClass(\"d-none\");\r\n                        $(\"#check_auto_discovery_id\").removeClass(\"d-none\");\r\n                        $(\"#aa_x_close_button_id\").removeClass(\"d-none\");\r\n                        $(\"#upload_add_app_button_id\").removeClass(\"d-none\");\r\n                        $(\"#update_add_app_button_id\").addClass(\"d-none\");\r\n                    }\r\n                });\r\n            }\r\n        });\r\n\r\n        function jsTestBin() {\r\n\r\n            //var objInput = \"");
                WriteLiteral("@//\"\"\";\r\n\r\n\r\n            //alert(objInput.value);\r\n\r\n            //objInput.value = btoa(encodeURIComponent(objInput.value))\r\n            //alert(objInput.value);\r\n\r\n            //objInput.value = atob(objInput.value);\r\n            //objInput.value = decodeURIComponent(objInput.value);\r\n\r\n            //alert(objInput.value);\r\n\r\n            //var raw = \"myPassword\";\r\n            //var hashed;\r\n\r\n            //alert(raw);\r\n\r\n            //var bcrypt = dcodeIO.bcrypt;\r\n\r\n            //bcrypt.genSalt(10, (err, salt) => {\r\n            //    bcrypt.hash(raw, salt, (err, hash) => {\r\n            //        if (err) throw err;\r\n            //        hashed = hash;\r\n            //        alert(hashed);\r\n            //    });\r\n\r\n            //});\r\n        }\r\n    </script>\r\n");
            }
            );
        }
        #pragma warning restore 1998
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<IndexModel> Html { get; private set; }
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.ViewDataDictionary<IndexModel> ViewData => (global::Microsoft.AspNetCore.Mvc.ViewFeatures.ViewDataDictionary<IndexModel>)PageContext?.ViewData;
        public IndexModel Model => ViewData.Model;
    }
}
#pragma warning restore 1591
