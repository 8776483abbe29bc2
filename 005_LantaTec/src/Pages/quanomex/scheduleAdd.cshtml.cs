/*
 * Answers a schedule-add request with JSON text taken from the view data. ExecuteAsync turns off
 * the layout and sets the response type to application/json. It then writes ViewData["message"]
 * through Html.Raw and closes the body with a CRLF. The only members it uses are the injected Html
 * helper and the typed ViewData, which is read from the page context. Whatever sets "message"
 * controls the entire JSON payload, because this page adds no other content.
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
    #line 2 "/Pages/quanomex/scheduleAdd.cshtml"
    using LantaTec.Code;
#line default
#line hidden
    using Microsoft.AspNetCore.Html;
    using Microsoft.Extensions.Primitives;
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"ca24d1e4c3c35e054392f9a60a4005d59a3ef4b0", @"/Pages/quanomex/scheduleAdd.cshtml")]
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"04b4a43fd7c3593b4f6429ddf3aa789c1879a555", @"/Pages/_ViewImports.cshtml")]
    public class Pages_quanomex_scheduleAdd : global::Microsoft.AspNetCore.Mvc.RazorPages.Page
    {
        #pragma warning disable 1998
        public override async Task ExecuteAsync()
        {
#line 2 "/Pages/quanomex/scheduleAdd.cshtml"
  
    // A null layout means the response body contains only what this method writes.
    Layout = null;
    Response.ContentType = "application/json";

#line default
#line hidden
#line 7 "/Pages/quanomex/scheduleAdd.cshtml"
// Writes the message text unencoded; HTML encoding would escape quotes and break the JSON for the
// client.
Write(Html.Raw(ViewData["message"]));

#line default
#line hidden
            // Ends the response with a CRLF after the JSON value.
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
        public IHtmlHelper<scheduleAddModel> Html { get; private set; }
        /// <summary>
        /// Returns null when there is no PageContext, and in that case the Model getter below
        /// throws.
        /// </summary>
        public ViewDataDictionary<scheduleAddModel> ViewData => (ViewDataDictionary<scheduleAddModel>)PageContext?.ViewData;
        public scheduleAddModel Model => ViewData.Model;
    }
}
#pragma warning restore 1591
