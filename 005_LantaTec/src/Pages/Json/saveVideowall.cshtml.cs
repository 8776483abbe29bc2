/*
 * Echoes ViewData["message"] as an application/json response with no layout and nothing before or
 * after it. ExecuteAsync sets the content type, then writes the stored value raw, so the value
 * must already be complete JSON text. Framework-injected helper properties follow. Html, ViewData
 * and Model are typed to saveVideowallModel.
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
namespace LantaTec.Pages.Json
{
    #line hidden
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"d6e5dd3b43fda1c655dbac60e44caa4861d4be79", @"/Pages/Json/saveVideowall.cshtml")]
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"04b4a43fd7c3593b4f6429ddf3aa789c1879a555", @"/Pages/_ViewImports.cshtml")]
    public class Pages_Json_saveVideowall : global::Microsoft.AspNetCore.Mvc.RazorPages.Page
    {
        #pragma warning disable 1998
        public override async Task ExecuteAsync()
        {
            // No layout is applied, so the message alone forms the body.
            Layout = null;

            // Assigned before the first write so the header is still open to change.
            Response.ContentType = "application/json";
            // Html.Raw leaves the text unencoded; a string value such as {"ok":true} arrives
            // exactly as stored.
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
        public IHtmlHelper<saveVideowallModel> Html { get; private set; }
        /// <summary>
        /// Casts PageContext.ViewData to the typed dictionary; null if no page context exists,
        /// making Model throw.
        /// </summary>
        public ViewDataDictionary<saveVideowallModel> ViewData => (ViewDataDictionary<saveVideowallModel>)PageContext?.ViewData;
        public saveVideowallModel Model => ViewData.Model;
    }
}
#pragma warning restore 1591
