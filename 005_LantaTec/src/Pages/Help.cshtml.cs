/*
 * Renders the Help page as three stacked cards, titled with localized resource strings, that show
 * setup, getting-started and licence texts taken from InitPage, plus a breadcrumb section for the
 * shared layout. ExecuteAsync first sets the layout and reads the three texts into locals, then
 * writes fixed markup with each value spliced in. Every dynamic value goes through Html.Raw, so
 * any markup inside those strings reaches the browser as HTML.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Data.Sqlite;

namespace LantaTec.Pages
{
#line default
#line hidden
    #nullable restore
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"04b4a43fd7c3593b4f6429ddf3aa789c1879a555", @"/Pages/_ViewImports.cshtml")]
    #nullable disable
    #nullable restore
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"9a0e84968427d966ae5ee33948de46b5a442e66d", @"/Pages/Help.cshtml")]
    public class Pages_Help : global::Microsoft.AspNetCore.Mvc.RazorPages.Page
    {
        #pragma warning disable 1998
        /// <summary>
        /// Writes the page top to bottom in one pass; it contains no await, which is why warning
        /// 1998 is switched off around it.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
#line 2 "/Pages/Help.cshtml"
  
    // Set before any output, so the whole body below is wrapped in the shared layout, which also
    // decides where the Breadcrumb section appears.
    Layout = "~/Pages/Shared/_Layout.cshtml";
    // The three texts are read once, up front, in the order setup, licence, help, while the cards
    // show them as setup, help, licence.
    string setup = LantaTec.InitPage.GetSetup();
    string licence = LantaTec.InitPage.GetLicence();
    string start = LantaTec.InitPage.GetHelp();

#line default
#line hidden
            WriteLiteral("\r\n");
            // Registering the section writes nothing here; the lambda runs only when the layout
            // renders the Breadcrumb section.
            DefineSection("Breadcrumb", async() => {
                WriteLiteral(@"
    <nav class=""navbar-dark bg-dark text-secondary border-bottom border-info mb-4"" aria-label=""breadcrumb"" role=""navigation"">
        <!-- Breadcrumb-->
        <ol class=""breadcrumb breadcrumb-fixed navbar-dark bg-dark text-secondary border-0 col-sm-3 col-md-3 col-lg-3 col-xl-3"" style=""display: inline-flex; max-height:1px;"">
            <li class=""breadcrumb-item""><a href=""/"">");
                // Html.Raw skips HTML encoding, so the resource text is written exactly as stored.
                Write(Html.Raw(LantaTec.Properties.strings.MM_APPLIANCE));
                WriteLiteral("</a></li>\r\n            <li class=\"breadcrumb-item active\" aria-current=\"page\">");
                Write(Html.Raw(LantaTec.Properties.strings.MM_HELP));
                WriteLiteral(@"</li>
        </ol>
        <div id=""current_appliance_nav"" class=""justify-content-center align-items-center col-sm-6 col-md-6 col-lg-6 col-xl-6"" style=""display:inline-flex;""></div>
        <div id=""right_nav"" class=""justify-content-center align-items-center col-sm-3 col-md-3 col-lg-3 col-xl-3"" style=""display: inline-block; max-width:24%;""></div>
    </nav>
");
            });
            // The line-breaks class uses white-space: pre-line, so newlines inside the setup, help
            // and licence texts show as line breaks while runs of spaces collapse.
            WriteLiteral("\r\n<div>\r\n    <style>\r\n        .line-breaks {\r\n            white-space: pre-line;\r\n        }\r\n    </style>\r\n\r\n    <div class=\"container-fluid\">\r\n        <div class=\"animated fadeIn\">\r\n            <div class=\"row\">\r\n                <div class=\"col-md-12\">\r\n                    <div class=\"card border-info bg-dark text-secondary\">\r\n                        <div class=\"card-header bg-dark text-secondary border-secondary\"><h2 class=\"text-info\">");
            Write(Html.Raw(LantaTec.Properties.strings.MM_HELP_SETUP));
            WriteLiteral(@"</h2></div>
                        <div class=""card-body bg-dark text-secondary border-secondary"">
                            <div class=""row"">

");
            WriteLiteral("\r\n                                <p class=\"ml-2\"><span class=\"line-breaks\">");
            // The setup text is written unencoded into a span with the line-breaks class.
            Write(Html.Raw(setup));
            WriteLiteral(@"</span></p>
                            </div>
                        </div>
                    </div>
                </div>
            </div>
            <div class=""row"">
                <div class=""col-md-12"">
                    <div class=""card border-info bg-dark text-secondary"">
                        <div class=""card-header bg-dark text-secondary border-secondary""><h2 class=""text-info"">");
            // The second card pairs the MM_HELP_START heading with the text from GetHelp.
            Write(Html.Raw(LantaTec.Properties.strings.MM_HELP_START));
            WriteLiteral(@"</h2></div>
                        <div class=""card-body bg-dark text-secondary border-secondary"">
                            <div class=""row"">
                                <p class=""ml-2""><span class=""line-breaks"">");
            Write(Html.Raw(start));
            WriteLiteral(@"</span></p>
                            </div>
                        </div>
                    </div>
                </div>
            </div>

            <div class=""row"">
                <div class=""col-md-12"">
                    <div class=""card border-info bg-dark text-secondary"">
                        <div class=""card-header bg-dark text-secondary border-secondary""><h2 class=""text-info"">");
            Write(Html.Raw(LantaTec.Properties.strings.MM_HELP_LICENCE));
            WriteLiteral(@"</h2></div>
                        <div class=""card-body bg-dark text-secondary border-secondary"">
                            <div class=""row"">
                                <p class=""ml-2""><span class=""line-breaks"">");
            // The licence text closes the last card; the literal after it closes every container
            // opened above.
            Write(Html.Raw(licence));
            WriteLiteral("</span></p>\r\n                            </div>\r\n                        </div>\r\n                    </div>\r\n                </div>\r\n            </div>\r\n        </div>\r\n    </div>\r\n\r\n</div>");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Properties with this attribute are filled in when the page is activated; the private
        /// setters keep page code from replacing them.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IJsonHelper Json { get; private set; }
        /// <summary>
        /// Typed to HelpModel; this is the helper whose Raw method writes every dynamic value
        /// above.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IHtmlHelper<HelpModel> Html { get; private set; }
        /// <summary>
        /// ViewData is null when PageContext is null, and reading Model then throws a
        /// NullReferenceException.
        /// </summary>
        public ViewDataDictionary<HelpModel> ViewData => (ViewDataDictionary<HelpModel>)PageContext?.ViewData;
        public HelpModel Model => ViewData.Model;
    }
}
#pragma warning restore 1591
