/*
 * Forwards the raw POST body, unparsed, as the mmResult of a SCHEDULE_UPDATE message addressed to
 * the local appliance. The message passes through QUANOMEX_MMVB.Map_In before LayoutModelBridge,
 * and the reply is stored in ViewData["message"]. GET answers with a use-POST error. OnPost waits
 * on Post, whose catch reports any exception from reading or bridging as an MM_EXCEPTION_CAUGHT
 * response.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using LantaTec.Properties;

using ELLEDEX.COMMON;
using Newtonsoft.Json;

using static LantaTec.MMComposer;

namespace LantaTec.Pages.quanomex
{
    public class regionUpdateModel: PageModel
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
            mmMsgRSP.mmStatus = (int)MM_STATUS.SCHEDULE_UPDATE;

            // The target appliance always comes from ComposerWorkerGet, never from the request.
            mmMsgRSP.mmMessage = (string)ComposerWorkerGet(MM_IDENTIFIER.MM_APPLIANCE_LOCAL, null, MM_IDENTIFIER.MM_APPLIANCE_ID);
            mmMsgRSP.mmResult = strJson;

            ViewData["message"] = LayoutModelBridge(HttpContext, QUANOMEX_MMVB.Map_In(mmMsgRSP));
        }
    }
}
