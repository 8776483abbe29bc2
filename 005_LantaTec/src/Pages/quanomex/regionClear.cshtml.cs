/*
 * Writes the region-clear response as JSON. ExecuteAsync disables the layout, marks the content as
 * application/json, sends the raw string from ViewData["message"], and ends the body with a CRLF.
 * The page uses only the injected Html helper and the view data from the page context. No markup
 * is rendered, so whatever fills "message" decides the whole payload apart from the final line
 * break. The login and logout pages in this folder follow the same flow, but they do not write the
 * closing CRLF.
 */
#pragma warning disable 1591

namespace LantaTec.Pages.quanomex
{
    #line hidden
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Mvc.RazorPages;
    #line 2 "/Pages/quanomex/regionClear.cshtml"
    using LantaTec.Code;
#line default
#line hidden
    using Microsoft.AspNetCore.Html;
    using Microsoft.Extensions.Primitives;
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"a410d575ac329c0ddec42a41f23a30391cc84763", @"/Pages/quanomex/regionClear.cshtml")]
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"04b4a43fd7c3593b4f6429ddf3aa789c1879a555", @"/Pages/_ViewImports.cshtml")]
    public class Pages_quanomex_regionClear : global::Microsoft.AspNetCore.Mvc.RazorPages.Page
    {
        #pragma warning disable 1998
        public override async Task ExecuteAsync()
        {
#line 2 "/Pages/quanomex/regionClear.cshtml"
  
    // Clears the layout so that no shared page frame wraps the JSON.
    Layout = null;
    Response.ContentType = "application/json";

#line default
#line hidden
#line 7 "/Pages/quanomex/regionClear.cshtml"
// Html.Raw outputs the message text with no HTML encoding, so the JSON characters stay intact.
Write(Html.Raw(ViewData["message"]));

#line default
#line hidden
            // This trailing CRLF comes after the JSON value, so clients receive the message
            // followed by one line break.
            WriteLiteral("\r\n");
        }
        #pragma warning restore 1998
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IJsonHelper Json { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IHtmlHelper<regionClearModel> Html { get; private set; }
        /// <summary>
        /// This is null when PageContext is null, and Model below would then throw a
        /// NullReferenceException.
        /// </summary>
        public ViewDataDictionary<regionClearModel> ViewData => (ViewDataDictionary<regionClearModel>)PageContext?.ViewData;
        public regionClearModel Model => ViewData.Model;
    }
}
#pragma warning restore 1591
