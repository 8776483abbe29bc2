/*
 * Returns the logout outcome as JSON: one string held in the view data, sent with no page chrome.
 * The framework injects Html and the other helpers, and ExecuteAsync then sets the layout and
 * content type before writing. The content type has to be set before any body text goes out. The
 * text is taken from ViewData["message"] and written without any change, so it must already be
 * well-formed JSON when it is placed there.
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
    #line 2 "/Pages/quanomex/logout.cshtml"
    using LantaTec.Code;
#line default
#line hidden
    using Microsoft.AspNetCore.Html;
    using Microsoft.Extensions.Primitives;
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"d817296752df055eee3078396720366b70443de6", @"/Pages/quanomex/logout.cshtml")]
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"04b4a43fd7c3593b4f6429ddf3aa789c1879a555", @"/Pages/_ViewImports.cshtml")]
    public class Pages_quanomex_logout : global::Microsoft.AspNetCore.Mvc.RazorPages.Page
    {
        #pragma warning disable 1998
        public override async Task ExecuteAsync()
        {
#line 2 "/Pages/quanomex/logout.cshtml"
  
    // A null layout keeps the body to just the JSON message.
    Layout = null;
    Response.ContentType = "application/json";

#line default
#line hidden
#line 7 "/Pages/quanomex/logout.cshtml"
// The raw write avoids HTML encoding, which would otherwise turn quotes into entities and break
// the JSON.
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
        public IHtmlHelper<logoutOpenModel> Html { get; private set; }
        /// <summary>
        /// The explicit cast depends on the context's view data being typed for logoutOpenModel; if
        /// it is not, the cast throws.
        /// </summary>
        public ViewDataDictionary<logoutOpenModel> ViewData => (ViewDataDictionary<logoutOpenModel>)PageContext?.ViewData;
        public logoutOpenModel Model => ViewData.Model;
    }
}
#pragma warning restore 1591
