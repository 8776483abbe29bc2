/*
 * Writes ViewData["result"] as the whole response body with an application/json content type and
 * no layout. The value is set in ViewData before ExecuteAsync runs and is emitted without HTML
 * encoding. Nothing is appended after it. The injected helpers and the json_testModel-typed
 * ViewData and Model behave as on any other page of this kind.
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
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"31755809046717c31a90169cc3b28102fcfee4b0", @"/Pages/Json/json_test.cshtml")]
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"04b4a43fd7c3593b4f6429ddf3aa789c1879a555", @"/Pages/_ViewImports.cshtml")]
    public class Pages_Json_json_test : global::Microsoft.AspNetCore.Mvc.RazorPages.Page
    {
        #pragma warning disable 1998
        public override async Task ExecuteAsync()
        {
            // A null layout means no page markup surrounds the result text.
            Layout = null;

            // Tells clients to read the body as JSON; it has to be assigned before the first Write
            // starts the response.
            Response.ContentType = "application/json";
            // The entry is read under the key "result", unlike the "message" key used by the other
            // JSON pages. Html.Raw turns a non-string value into text through ToString and leaves
            // quotes unencoded.
            Write(Html.Raw(ViewData["result"]));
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
        public IHtmlHelper<json_testModel> Html { get; private set; }
        /// <summary>
        /// Is null when no PageContext is present, and Model then fails with
        /// NullReferenceException.
        /// </summary>
        public ViewDataDictionary<json_testModel> ViewData => (ViewDataDictionary<json_testModel>)PageContext?.ViewData;
        public json_testModel Model => ViewData.Model;
    }
}
#pragma warning restore 1591
