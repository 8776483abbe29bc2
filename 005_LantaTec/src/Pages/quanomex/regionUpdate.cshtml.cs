/*
 * Produces the region-update reply as a JSON body built from a single view-data entry. The page
 * runs without a layout and sets the application/json content type first. It then writes
 * ViewData["message"] without encoding and appends a CRLF. Html comes from property injection, and
 * ViewData is read through PageContext, so both need a live page context when ExecuteAsync is
 * called. The message must already hold complete JSON, because this page adds nothing except the
 * final line break.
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
    #line 2 "/Pages/quanomex/regionUpdate.cshtml"
    using LantaTec.Code;
#line default
#line hidden
    using Microsoft.AspNetCore.Html;
    using Microsoft.Extensions.Primitives;
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"b681e7c3d26e0898c81057c171b071c45d6663cf", @"/Pages/quanomex/regionUpdate.cshtml")]
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"04b4a43fd7c3593b4f6429ddf3aa789c1879a555", @"/Pages/_ViewImports.cshtml")]
    public class Pages_quanomex_regionUpdate : global::Microsoft.AspNetCore.Mvc.RazorPages.Page
    {
        #pragma warning disable 1998
        public override async Task ExecuteAsync()
        {
#line 2 "/Pages/quanomex/regionUpdate.cshtml"
  
    // Without this, a configured layout could wrap the output in HTML and the body would no longer
    // be valid JSON.
    Layout = null;
    Response.ContentType = "application/json";

#line default
#line hidden
#line 7 "/Pages/quanomex/regionUpdate.cshtml"
// Raw output is needed here, because encoded quotes would make the JSON unparsable.
Write(Html.Raw(ViewData["message"]));

#line default
#line hidden
            // Adds one CRLF after the message; JSON parsers treat it as trailing whitespace.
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
        public IHtmlHelper<regionUpdateModel> Html { get; private set; }
        /// <summary>
        /// The cast throws if the view data is typed for a model other than regionUpdateModel.
        /// </summary>
        public ViewDataDictionary<regionUpdateModel> ViewData => (ViewDataDictionary<regionUpdateModel>)PageContext?.ViewData;
        public regionUpdateModel Model => ViewData.Model;
    }
}
#pragma warning restore 1591
