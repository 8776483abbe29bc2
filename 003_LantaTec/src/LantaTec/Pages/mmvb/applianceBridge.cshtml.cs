/*
 * Forwards a posted JSON message to the composer's layout bridge and stores the bridge's reply in
 * ViewData["message"]. A GET only stores an error telling the caller to use POST. Any exception
 * while reading, parsing or bridging becomes an error response instead.
 */
using System;
using System.IO;
using LantaTec.Properties;
using Microsoft.AspNetCore.Mvc.RazorPages;
using ELLEDEX.COMMON;
using Newtonsoft.Json;

namespace LantaTec.Pages.mmvb
{
    public class applianceBridgeModel : PageModel
    {

        public void OnGet()
        {
            ViewData["message"] = MMJsonHelper.WebResponse(-1, strings.MM_ERROR + ": " + strings.MM_ERROR_USE_POST);
        }

        /// <summary>
        /// Blocks until the async read and forward finish, because the handler itself returns void.
        /// </summary>
        public void OnPost() { Post().Wait(); }
        async System.Threading.Tasks.Task Post()
        {
            try
            {
                string _json;
                using (var bodyReader = new StreamReader(HttpContext.Request.Body))
                {
                    _json = await bodyReader.ReadToEndAsync();
                }

                Body(_json);
            }
            catch (Exception e)
            {
                ViewData["message"] = MMJsonHelper.WebResponse(-1, string.Format(strings.MM_EXCEPTION_CAUGHT, e.Message));
            }
        }

        void Body(string strJson)
        {
            ViewData["message"] = MMComposer.LayoutModelBridge(HttpContext, JsonConvert.DeserializeObject<MM_MESSAGE>(strJson));
        }
    }
}
