/*
 * Returns the result of adding a source media item as a JSON body. ExecuteAsync disables the
 * layout, sets application/json, writes ViewData["message"] as raw text, and ends with a CRLF. The
 * injected Html helper does the raw write, and ViewData comes from the page context. Both must be
 * set when the page executes. Since the page adds only the trailing line break, the message has to
 * be complete JSON by the time rendering starts.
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
    #line 2 "/Pages/quanomex/sourceMediaAdd.cshtml"
    using LantaTec.Code;
#line default
#line hidden
    using Microsoft.AspNetCore.Html;
    using Microsoft.Extensions.Primitives;
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"df6687f76bced57e67c88065a8c527ef7485a534", @"/Pages/quanomex/sourceMediaAdd.cshtml")]
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"04b4a43fd7c3593b4f6429ddf3aa789c1879a555", @"/Pages/_ViewImports.cshtml")]
    public class Pages_quanomex_sourceMediaAdd : global::Microsoft.AspNetCore.Mvc.RazorPages.Page
    {
        #pragma warning disable 1998
        public override async Task ExecuteAsync()
        {
#line 2 "/Pages/quanomex/sourceMediaAdd.cshtml"
  
    // With Layout set to null, no surrounding layout markup is written around the JSON.
    Layout = null;
    Response.ContentType = "application/json";

#line default
#line hidden
#line 7 "/Pages/quanomex/sourceMediaAdd.cshtml"
// Uses Html.Raw so the JSON keeps its quotes; the normal encoded write would replace them with
// HTML entities.
Write(Html.Raw(ViewData["message"]));

#line default
#line hidden
            // Closes the output with a CRLF after the message.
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
        public IHtmlHelper<sourceMediaAddModel> Html { get; private set; }
        /// <summary>
        /// Each access casts PageContext.ViewData again. If the context is missing the value is
        /// null, and reading Model then throws a NullReferenceException.
        /// </summary>
        public ViewDataDictionary<sourceMediaAddModel> ViewData => (ViewDataDictionary<sourceMediaAddModel>)PageContext?.ViewData;
        public sourceMediaAddModel Model => ViewData.Model;
    }
}
#pragma warning restore 1591
