/*
 * Builds the schedule-remove response as a raw JSON string. ExecuteAsync sets Layout to null and
 * the content type to application/json. It then writes the value of ViewData["message"] without
 * encoding, followed by a CRLF. Html and the other helpers are injected as properties before
 * rendering, and ViewData is cast from the page context on each access. This page writes no markup
 * at all, so the JSON placed under "message" is sent to the caller almost as is.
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
    #line 2 "/Pages/quanomex/scheduleRemove.cshtml"
    using LantaTec.Code;
#line default
#line hidden
    using Microsoft.AspNetCore.Html;
    using Microsoft.Extensions.Primitives;
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"13aa4abed3cf99ee3d71c8f7078fe4f367fb9cf4", @"/Pages/quanomex/scheduleRemove.cshtml")]
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"04b4a43fd7c3593b4f6429ddf3aa789c1879a555", @"/Pages/_ViewImports.cshtml")]
    public class Pages_quanomex_scheduleRemove : global::Microsoft.AspNetCore.Mvc.RazorPages.Page
    {
        #pragma warning disable 1998
        public override async Task ExecuteAsync()
        {
#line 2 "/Pages/quanomex/scheduleRemove.cshtml"
  
    // Turning off the layout stops any shared page frame from being wrapped around the JSON body.
    Layout = null;
    Response.ContentType = "application/json";

#line default
#line hidden
#line 7 "/Pages/quanomex/scheduleRemove.cshtml"
// Html.Raw leaves the text as it is, so quotes and braces in the JSON are not turned into HTML
// entities.
Write(Html.Raw(ViewData["message"]));

#line default
#line hidden
            // A CRLF follows the message, so the body ends with a line break after the JSON.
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
        public IHtmlHelper<scheduleRemoveModel> Html { get; private set; }
        /// <summary>
        /// The explicit cast needs view data typed for scheduleRemoveModel; a null PageContext
        /// makes it null, and Model then throws.
        /// </summary>
        public ViewDataDictionary<scheduleRemoveModel> ViewData => (ViewDataDictionary<scheduleRemoveModel>)PageContext?.ViewData;
        public scheduleRemoveModel Model => ViewData.Model;
    }
}
#pragma warning restore 1591
