/*
 * Sends the result of removing a source media item as plain JSON text. ExecuteAsync clears the
 * layout, sets the content type to application/json, writes the unencoded value of
 * ViewData["message"], and appends a CRLF. The Html helper is injected by the framework, and the
 * typed ViewData is cast from the page context, so the page needs a live context when it runs.
 * Anything stored under "message" becomes the body exactly as it is, followed only by the final
 * line break.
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
    #line 2 "/Pages/quanomex/sourceMediaRemove.cshtml"
    using LantaTec.Code;
#line default
#line hidden
    using Microsoft.AspNetCore.Html;
    using Microsoft.Extensions.Primitives;
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"81e94c258cf7d6c1427a82e6a1b8286fa0542e96", @"/Pages/quanomex/sourceMediaRemove.cshtml")]
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"04b4a43fd7c3593b4f6429ddf3aa789c1879a555", @"/Pages/_ViewImports.cshtml")]
    public class Pages_quanomex_sourceMediaRemove : global::Microsoft.AspNetCore.Mvc.RazorPages.Page
    {
        #pragma warning disable 1998
        public override async Task ExecuteAsync()
        {
#line 2 "/Pages/quanomex/sourceMediaRemove.cshtml"
  
    // With no layout, the body stays limited to the message text and the final CRLF.
    Layout = null;
    Response.ContentType = "application/json";

#line default
#line hidden
#line 7 "/Pages/quanomex/sourceMediaRemove.cshtml"
// The raw write leaves the message text exactly as it is, which keeps the JSON valid for the
// client.
Write(Html.Raw(ViewData["message"]));

#line default
#line hidden
            // Adds a CRLF after the JSON, so the response ends with a line break.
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
        public IHtmlHelper<sourceMediaRemoveModel> Html { get; private set; }
        /// <summary>
        /// The cast throws if the view data's model type is not sourceMediaRemoveModel, and the
        /// value is null when PageContext is null.
        /// </summary>
        public ViewDataDictionary<sourceMediaRemoveModel> ViewData => (ViewDataDictionary<sourceMediaRemoveModel>)PageContext?.ViewData;
        public sourceMediaRemoveModel Model => ViewData.Model;
    }
}
#pragma warning restore 1591
