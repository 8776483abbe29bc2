/*
 * Wraps the raw POST body in a new INSTANCE_ADD message addressed to the local appliance and sends
 * it through LayoutModelBridge. The body is not parsed here; it travels as mmResult text. On a
 * successful reply the request thread pauses before the reply is stored, which holds back the
 * caller's response, while a failure returns at once. GET answers with a use-POST error, and
 * Post's catch reports any exception as an MM_EXCEPTION_CAUGHT response.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using LantaTec.Properties;

using ELLEDEX.COMMON;

using static LantaTec.MMComposer;

namespace LantaTec.Pages.Json
{
    public class scriptInstanceModel : PageModel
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
            var mmMsgRSP = new MM_MESSAGE();
            mmMsgRSP.mmStatus = (int)MM_STATUS.INSTANCE_ADD;

            // mmMessage carries the local appliance ID from ComposerWorkerGet. The cast throws if
            // that value is not a string, and Post catches that.
            mmMsgRSP.mmMessage = (string)ComposerWorkerGet(MM_IDENTIFIER.MM_APPLIANCE_LOCAL, null, MM_IDENTIFIER.MM_APPLIANCE_ID);
            mmMsgRSP.mmResult = strJson;

            string strResult = LayoutModelBridge(HttpContext, mmMsgRSP);
            if (MMJsonHelper.WebResponseSuccess(strResult))
            {
                //delay to help avoid race condition.
                Thread.Sleep(3000);
            }
            ViewData["message"] = strResult;
        }
    }
}
