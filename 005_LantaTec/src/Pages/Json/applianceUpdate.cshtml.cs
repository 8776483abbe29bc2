/*
 * Returns the text stored under ViewData["message"] as a JSON response with no layout and no
 * trailing newline. The message is placed into ViewData before ExecuteAsync renders the page, and
 * the page adds nothing around it. The helper properties are injected by the framework. Html and
 * ViewData are typed to applianceUpdateModel, so Model reads the page model from the current
 * PageContext.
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
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"ec102ea31c6b0b10a3acb55435e319c493e4adca", @"/Pages/Json/applianceUpdate.cshtml")]
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"04b4a43fd7c3593b4f6429ddf3aa789c1879a555", @"/Pages/_ViewImports.cshtml")]
    public class Pages_Json_applianceUpdate : global::Microsoft.AspNetCore.Mvc.RazorPages.Page
    {
        #pragma warning disable 1998
        public override async Task ExecuteAsync()
        {
            // With no layout, the message text is the whole response body.
            Layout = null;

            // Set before any Write so the header is fixed before the response starts.
            Response.ContentType = "application/json";
            // Written raw, not HTML-encoded, so a value like {"a":1} reaches the device intact
            // instead of with &quot; entities.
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
        public IHtmlHelper<applianceUpdateModel> Html { get; private set; }
        /// <summary>
        /// Reads the page context's ViewData as the applianceUpdateModel dictionary; Model
        /// dereferences it, so both need a PageContext to be set.
        /// </summary>
        public ViewDataDictionary<applianceUpdateModel> ViewData => (ViewDataDictionary<applianceUpdateModel>)PageContext?.ViewData;
        public applianceUpdateModel Model => ViewData.Model;
    }
}
#pragma warning restore 1591
