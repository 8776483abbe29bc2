/*
 * Accepts a posted JSON message, converts it with QUANOMEX_MMVB.Map_In and hands it to the
 * composer's layout bridge. The bridge's reply is stored in ViewData["message"]. A GET only
 * reports that POST is required, and read, parse and bridge exceptions become an error response.
 */
using System;
using Microsoft.AspNetCore.Mvc.RazorPages;
using ELLEDEX.COMMON;
using Newtonsoft.Json;
using System.IO;

namespace LantaTec.Pages.quanomex
{
    public class applianceBridgeModel : PageModel
    {
        public void OnGet()
        {
            ViewData["message"] = MMJsonHelper.WebResponse(-1, LantaTec.Properties.strings.MM_ERROR + ": " + LantaTec.Properties.strings.MM_ERROR_USE_POST);
        }

        /// <summary>
        /// Waits synchronously on the async body read, because the handler returns void.
        /// </summary>
        public void OnPost() { Post().Wait();}
        async System.Threading.Tasks.Task Post()
        {
            try
            {
                string _json;
                using (var bodyReader = new StreamReader(HttpContext.Request.Body))
                {
                    _json = await bodyReader.ReadToEndAsync();
                }

                ViewData["message"] = MMComposer.LayoutModelBridge(HttpContext, QUANOMEX_MMVB.Map_In(JsonConvert.DeserializeObject<MM_MESSAGE>(_json)));
            }
            catch (Exception e)
            {
                ViewData["message"] = MMJsonHelper.WebResponse(-1, string.Format(LantaTec.Properties.strings.MM_EXCEPTION_CAUGHT, e.Message));
            }
        }

    }
}
