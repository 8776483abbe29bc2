/*
 * Sends the text stored in ViewData["message"] back as application/json with no layout, followed
 * by CRLF. ExecuteAsync is the only rendering step: it sets the content type first, then writes
 * the message raw and the newline. The injected helpers are supplied by the framework. ViewData
 * and Model are typed to playlistHeartbeatModel through the current PageContext.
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
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"291ed0188f0147fdc068a039c1fefd176191fb2a", @"/Pages/Json/playlistHeartbeat.cshtml")]
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"04b4a43fd7c3593b4f6429ddf3aa789c1879a555", @"/Pages/_ViewImports.cshtml")]
    public class Pages_Json_playlistHeartbeat : global::Microsoft.AspNetCore.Mvc.RazorPages.Page
    {
        #pragma warning disable 1998
        public override async Task ExecuteAsync()
        {
            // No layout, so the body holds only the message and its newline.
            Layout = null;

            // The header must be set before writing, because the response headers go out once the
            // body starts.
            Response.ContentType = "application/json";
            // Raw output keeps the quotes in a JSON message literal instead of encoding them as
            // HTML entities.
            Write(Html.Raw(ViewData["message"]));

#line default
#line hidden
            // The trailing CRLF follows the message, so a client reading the body gets the JSON
            // plus one newline.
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
        public IHtmlHelper<playlistHeartbeatModel> Html { get; private set; }
        /// <summary>
        /// A null PageContext gives null here, and Model would then throw when read.
        /// </summary>
        public ViewDataDictionary<playlistHeartbeatModel> ViewData => (ViewDataDictionary<playlistHeartbeatModel>)PageContext?.ViewData;
        public playlistHeartbeatModel Model => ViewData.Model;
    }
}
#pragma warning restore 1591
