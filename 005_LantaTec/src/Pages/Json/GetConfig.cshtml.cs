/*
 * Answers with a fixed JSON error object and no layout. ExecuteAsync sets an error text, wraps it
 * into a one-key object such as {"ERROR":"unsupported"}, writes it without HTML encoding and ends
 * the body with CRLF. The framework fills the injected helper properties before ExecuteAsync runs.
 * Html is typed to GetConfigModel, and ViewData and Model expose that same model through the page
 * context.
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
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"a6466ff86c124a81eaef8c68c86dc06c23f2c6da", @"/Pages/Json/GetConfig.cshtml")]
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"04b4a43fd7c3593b4f6429ddf3aa789c1879a555", @"/Pages/_ViewImports.cshtml")]
    public class Pages_Json_GetConfig : global::Microsoft.AspNetCore.Mvc.RazorPages.Page
    {
        #pragma warning disable 1998
        public override async Task ExecuteAsync()
        {
            // A null layout keeps the response body to the JSON text alone, with no surrounding
            // page markup.
            Layout = null;

            SqliteConnectionStringBuilder connBuilder = new SqliteConnectionStringBuilder();
            connBuilder.DataSource = Program.SQL_FILE;

            string jsonResult = "";
#line 1 "Pages/Json/GetConfig.cshtml"
            // This text is not empty, so the check below always passes and jsonResult becomes
            // {"ERROR":"unsupported"}.
            string sError = "unsupported";

#line default
#line hidden
            if (sError != "")
            {
#line 3 "Pages/Json/GetConfig.cshtml"
                // The text is joined in without JSON escaping, so it must hold no quotes or
                // backslashes if the result is to stay valid JSON.
                jsonResult = "{\"ERROR\":\"" + @sError + "\"}";

#line default
#line hidden
            }
#line 4 "Pages/Json/GetConfig.cshtml"
            // Html.Raw writes the string as is; with normal encoding the quotes would come out as
            // &quot; and the body would no longer parse as JSON.
            Write(Html.Raw(jsonResult));

#line default
#line hidden
            // A CRLF follows the object, so the body ends with a newline after the closing brace.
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
        public IHtmlHelper<LantaTec.GetConfigModel> Html { get; private set; }
        /// <summary>
        /// Casts the page's ViewData to the model-typed dictionary; without a PageContext this
        /// yields null, and reading Model then throws NullReferenceException.
        /// </summary>
        public ViewDataDictionary<LantaTec.GetConfigModel> ViewData => (ViewDataDictionary<LantaTec.GetConfigModel>)PageContext?.ViewData;
        public LantaTec.GetConfigModel Model => ViewData.Model;
    }
}
#pragma warning restore 1591
