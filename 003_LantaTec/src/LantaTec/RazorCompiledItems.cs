using Microsoft.AspNetCore.Razor.Hosting;

// The 21 views of 005 are compiled view classes (Pages_*), not .cshtml sources. A Razor build emits
// one RazorCompiledItem per view, by which a page model gets its route; these are those attributes,
// with each view's path from its RazorSourceChecksum.
[assembly: RazorCompiledItem(typeof(LantaTec.Pages.Pages_ConfigOptions), "mvc.1.0.razor-page", "/Pages/ConfigOptions.cshtml")]
[assembly: RazorCompiledItem(typeof(LantaTec.Pages.Pages_Help), "mvc.1.0.razor-page", "/Pages/Help.cshtml")]
[assembly: RazorCompiledItem(typeof(LantaTec.Pages.Pages_Index), "mvc.1.0.razor-page", "/Pages/Index.cshtml")]
[assembly: RazorCompiledItem(typeof(LantaTec.Pages.Json.Pages_Json_GetConfig), "mvc.1.0.razor-page", "/Pages/Json/GetConfig.cshtml")]
[assembly: RazorCompiledItem(typeof(LantaTec.Pages.Json.Pages_Json_GetCredentials), "mvc.1.0.razor-page", "/Pages/Json/GetCredentials.cshtml")]
[assembly: RazorCompiledItem(typeof(LantaTec.Pages.Json.Pages_Json_applianceUpdate), "mvc.1.0.razor-page", "/Pages/Json/applianceUpdate.cshtml")]
[assembly: RazorCompiledItem(typeof(LantaTec.Pages.Json.Pages_Json_json_test), "mvc.1.0.razor-page", "/Pages/Json/json_test.cshtml")]
[assembly: RazorCompiledItem(typeof(LantaTec.Pages.Json.Pages_Json_playlistHeartbeat), "mvc.1.0.razor-page", "/Pages/Json/playlistHeartbeat.cshtml")]
[assembly: RazorCompiledItem(typeof(LantaTec.Pages.Json.Pages_Json_saveVideowall), "mvc.1.0.razor-page", "/Pages/Json/saveVideowall.cshtml")]
[assembly: RazorCompiledItem(typeof(LantaTec.Pages.Pages_Settings), "mvc.1.0.razor-page", "/Pages/Settings.cshtml")]
[assembly: RazorCompiledItem(typeof(LantaTec.Pages.Settings.Pages_Settings_GlobalSettings), "mvc.1.0.razor-page", "/Pages/Settings/GlobalSettings.cshtml")]
[assembly: RazorCompiledItem(typeof(LantaTec.Pages.Pages_Support), "mvc.1.0.razor-page", "/Pages/Support.cshtml")]
[assembly: RazorCompiledItem(typeof(LantaTec.Pages.quanomex.Pages_quanomex_login), "mvc.1.0.razor-page", "/Pages/quanomex/login.cshtml")]
[assembly: RazorCompiledItem(typeof(LantaTec.Pages.quanomex.Pages_quanomex_logout), "mvc.1.0.razor-page", "/Pages/quanomex/logout.cshtml")]
[assembly: RazorCompiledItem(typeof(LantaTec.Pages.quanomex.Pages_quanomex_regionClear), "mvc.1.0.razor-page", "/Pages/quanomex/regionClear.cshtml")]
[assembly: RazorCompiledItem(typeof(LantaTec.Pages.quanomex.Pages_quanomex_regionUpdate), "mvc.1.0.razor-page", "/Pages/quanomex/regionUpdate.cshtml")]
[assembly: RazorCompiledItem(typeof(LantaTec.Pages.quanomex.Pages_quanomex_scheduleAdd), "mvc.1.0.razor-page", "/Pages/quanomex/scheduleAdd.cshtml")]
[assembly: RazorCompiledItem(typeof(LantaTec.Pages.quanomex.Pages_quanomex_scheduleRemove), "mvc.1.0.razor-page", "/Pages/quanomex/scheduleRemove.cshtml")]
[assembly: RazorCompiledItem(typeof(LantaTec.Pages.quanomex.Pages_quanomex_sourceMediaAdd), "mvc.1.0.razor-page", "/Pages/quanomex/sourceMediaAdd.cshtml")]
[assembly: RazorCompiledItem(typeof(LantaTec.Pages.quanomex.Pages_quanomex_sourceMediaRemove), "mvc.1.0.razor-page", "/Pages/quanomex/sourceMediaRemove.cshtml")]
[assembly: RazorCompiledItem(typeof(LantaTec.Pages.quanomex.Pages_quanomex_version), "mvc.1.0.razor-page", "/Pages/quanomex/version.cshtml")]
