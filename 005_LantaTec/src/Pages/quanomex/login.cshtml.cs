/*
 * Sends the login result back as a bare JSON body. ExecuteAsync turns off the layout, sets the
 * content type to application/json, and writes whatever is stored under the "message" view-data
 * key exactly as it is. The Html helper is filled in through property injection before
 * ExecuteAsync runs, and the view data comes from the page context. Something must put the
 * finished JSON text into ViewData["message"] before this page renders.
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
    #line 2 "/Pages/quanomex/login.cshtml"
    using LantaTec.Code;
#line default
#line hidden
    using Microsoft.AspNetCore.Html;
    using Microsoft.Extensions.Primitives;
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"447e4abecb1ccce6783785024f6f7006563f8297", @"/Pages/quanomex/login.cshtml")]
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"04b4a43fd7c3593b4f6429ddf3aa789c1879a555", @"/Pages/_ViewImports.cshtml")]
    public class Pages_quanomex_login : global::Microsoft.AspNetCore.Mvc.RazorPages.Page
    {
        #pragma warning disable 1998
        /// <summary>
        /// This method never awaits anything, so it finishes synchronously. Warning 1998 is
        /// disabled around it for that reason.
        /// </summary>
        public override async Task ExecuteAsync()
        {
#line 2 "/Pages/quanomex/login.cshtml"
  
    // Without a layout, the response holds only the message text, so no surrounding markup can
    // break the JSON.
    Layout = null;
    Response.ContentType = "application/json";

#line default
#line hidden
#line 7 "/Pages/quanomex/login.cshtml"
// Html.Raw skips HTML encoding, so quotes and braces in the message reach the client unchanged, as
// JSON needs.
Write(Html.Raw(ViewData["message"]));

#line default
#line hidden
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
        public IHtmlHelper<loginOpenModel> Html { get; private set; }
        /// <summary>
        /// This casts the context's view data to the typed dictionary. If PageContext is null the
        /// result is null, and reading Model then throws.
        /// </summary>
        public ViewDataDictionary<loginOpenModel> ViewData => (ViewDataDictionary<loginOpenModel>)PageContext?.ViewData;
        public loginOpenModel Model => ViewData.Model;
    }
}
#pragma warning restore 1591
