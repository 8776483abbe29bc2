/*
 * Answers with a fixed JSON error object and no layout. ExecuteAsync fills in an error text, wraps
 * it as {"ERROR":"<text>"}, writes that without HTML encoding and ends the body with CRLF. No
 * content type is set here, so the response keeps the framework's default for pages rather than
 * application/json. The framework injects the helper properties before ExecuteAsync runs. Html,
 * ViewData and Model are all typed to GetCredentialsModel.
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
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"98b8c623f7c2e5ff19cdc3edf9407ec0cd3c36b6", @"/Pages/Json/GetCredentials.cshtml")]
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"04b4a43fd7c3593b4f6429ddf3aa789c1879a555", @"/Pages/_ViewImports.cshtml")]
    public class Pages_Json_GetCredentials : global::Microsoft.AspNetCore.Mvc.RazorPages.Page
    {
        #pragma warning disable 1998
        public override async Task ExecuteAsync()
        {
            // Clearing the layout leaves only the JSON object and the trailing newline in the
            // body.
            Layout = null;

            SqliteConnectionStringBuilder connBuilder = new SqliteConnectionStringBuilder();
            connBuilder.DataSource = Program.SQL_FILE;
            int iRowNum = 0;
            if (!int.TryParse(HttpContext.Request.Query["index"], out iRowNum))
            {
                iRowNum = 0;
            }

            string jsonResult = "";
#line 1 "Pages/Json/GetCredentials.cshtml"
            // Because this value is not empty, the branch below is always taken and the body is
            // {"ERROR":"unsupported"}.
            string sError = "unsupported";

#line default
#line hidden
            if (sError != "")
            {
#line 3 "Pages/Json/GetCredentials.cshtml"
                // The error text is concatenated straight into the JSON. A quote or backslash in
                // it would break the object, so it has to stay plain text.
                jsonResult = "{\"ERROR\":\"" + @sError + "\"}";

#line default
#line hidden
            }
#line 4 "Pages/Json/GetCredentials.cshtml"
            // Raw output keeps the double quotes literal; encoded output would turn them into
            // entities that JSON parsers reject.
            Write(Html.Raw(jsonResult));

#line default
#line hidden
            // Appends CRLF after the object; JSON parsers ignore the trailing whitespace.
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
        public IHtmlHelper<LantaTec.GetCredentialsModel> Html { get; private set; }
        /// <summary>
        /// Null when PageContext is unset, in which case Model throws on access.
        /// </summary>
        public ViewDataDictionary<LantaTec.GetCredentialsModel> ViewData => (ViewDataDictionary<LantaTec.GetCredentialsModel>)PageContext?.ViewData;
        public LantaTec.GetCredentialsModel Model => ViewData.Model;
    }
}
#pragma warning restore 1591
