/*
 * Accepts a whole MM_MESSAGE as a JSON POST body and hands it to LayoutModelBridge only when its
 * mmStatus is VIDEOWALL_SAVE, keeping the bridge's reply in ViewData["message"]. GET answers with
 * a use-POST error. OnPost blocks on Post, which reads the full body before calling Body. Its
 * catch turns any exception from reading, deserializing or bridging into an MM_EXCEPTION_CAUGHT
 * response.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using LantaTec.Properties;

using ELLEDEX.COMMON;
using Newtonsoft.Json;

using static LantaTec.MMComposer;

namespace LantaTec.Pages.Json
{
    public class saveVideowallModel: PageModel
    {
        public void OnGet()
        {
            ViewData["message"] = MMJsonHelper.WebResponse((int)MMSESSION_MSG_STATUS.MMSESSION_MSG_INVALID,
                string.Concat(strings.MM_ERROR, ": ", strings.MM_ERROR_USE_POST), null);
        }

        public void OnPost()
        {
            Post().Wait();
        }
        private async Task Post()
        {
            try
            {
                // Disposing the reader also disposes the request body stream, so the body is
                // consumed once here.
                using (var bodyReader = new StreamReader(HttpContext.Request.Body))
                {
                    string requestBodyString = await bodyReader.ReadToEndAsync();
                    Body(requestBodyString);
                }
            }
            catch (Exception e)
            {
                ViewData["message"] = MMJsonHelper.WebResponse((int)MMSESSION_MSG_STATUS.MMSESSION_MSG_INVALID,
                    string.Format(strings.MM_EXCEPTION_CAUGHT, e.Message), null);
            }
        }

        void Body(string strJson)
        {
            var mmMsgRSP = JsonConvert.DeserializeObject<MM_MESSAGE>(strJson);

            // Only VIDEOWALL_SAVE is accepted, and any other status gets an invalid-request
            // response.
            if (mmMsgRSP.mmStatus != (int)MM_STATUS.VIDEOWALL_SAVE)
            {
                ViewData["message"] = MMJsonHelper.WebResponse((int)MMSESSION_MSG_STATUS.MMSESSION_MSG_INVALID,
                    string.Concat(strings.MM_ERROR, ": ", strings.MM_INVALID, " ", strings.MM_REQUEST), null);
                return;
            }

            ViewData["message"] = LayoutModelBridge(HttpContext, mmMsgRSP);
        }
    }
}
