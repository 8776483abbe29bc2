/*
 * Returns the text in ViewData["message"] as an application/json body with no layout and no
 * trailing newline. ExecuteAsync sets the content type, then writes the value raw. The value has
 * to be placed in ViewData before rendering begins. Framework-injected helper properties follow,
 * and Html, ViewData and Model are typed to versionOpenModel.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Razor;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc.Rendering;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.Sqlite;
namespace LantaTec.Pages.quanomex
{
    #line hidden
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"07dd1a6df7a3a54607a0817b2211c197f9ddae2d", @"/Pages/quanomex/version.cshtml")]
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"04b4a43fd7c3593b4f6429ddf3aa789c1879a555", @"/Pages/_ViewImports.cshtml")]
    public class Pages_quanomex_version : global::Microsoft.AspNetCore.Mvc.RazorPages.Page
    {
        #pragma warning disable 1998
        public override async Task ExecuteAsync()
        {
            // Without a layout, the response consists of the message text only.
            Layout = null;

            // The content type goes on before writing, since headers cannot change once the body
            // has started.
            Response.ContentType = "application/json";
            // A null entry yields no text, and any other value is written through ToString, raw
            // and unencoded.
            Write(Html.Raw(ViewData["message"]));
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
        public IHtmlHelper<versionOpenModel> Html { get; private set; }
        /// <summary>
        /// With no PageContext this is null, so reading Model throws NullReferenceException.
        /// </summary>
        public ViewDataDictionary<versionOpenModel> ViewData => (ViewDataDictionary<versionOpenModel>)PageContext?.ViewData;
        public versionOpenModel Model => ViewData.Model;
    }
}
#pragma warning restore 1591
