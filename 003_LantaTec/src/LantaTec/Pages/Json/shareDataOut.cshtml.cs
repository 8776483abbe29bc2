using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.RazorPages;
using LantaTec.Properties;

using ELLEDEX.COMMON;

using static LantaTec.MMComposer;

namespace LantaTec.Pages.Json
{
    /// <summary>
    /// Sends this appliance's configuration to other appliances (Index's Sync). The body is the JSON
    /// list of their addresses ("http(s)://ip:port"), wrapped as SHARE_DATA_OUT for the composer.
    /// </summary>
    public class shareDataOutModel : PageModel
    {
        public void OnGet()
        {
            ViewData["message"] = MMJsonHelper.WebResponse((int)MMSESSION_MSG_STATUS.MMSESSION_MSG_INVALID,
                string.Concat(strings.MM_ERROR, ": ", strings.MM_ERROR_USE_POST), null);
        }

        public void OnPost()
        {
            // Post catches its own exceptions, so the message is always set when this returns.
            Post().Wait();
        }

        private async Task Post()
        {
            try
            {
                using (var bodyReader = new StreamReader(HttpContext.Request.Body))
                {
                    var mmMsgRSP = new MM_MESSAGE();
                    mmMsgRSP.mmStatus = (int)MMConst.MM_EVENT_JSON_ID.MM_SHARE_DATA_OUT;
                    // The message carries this appliance's ID as the sender; the target list
                    // travels in mmResult.
                    mmMsgRSP.mmMessage = (string)ComposerWorkerGet(MM_IDENTIFIER.MM_APPLIANCE_LOCAL, null, MM_IDENTIFIER.MM_APPLIANCE_ID);
                    // The body is passed on unparsed and is not checked here.
                    mmMsgRSP.mmResult = await bodyReader.ReadToEndAsync();
                    ViewData["message"] = LayoutModelBridge(HttpContext, mmMsgRSP);
                }
            }
            catch (Exception e)
            {
                ViewData["message"] = MMJsonHelper.WebResponse((int)MMSESSION_MSG_STATUS.MMSESSION_MSG_INVALID,
                    string.Format(strings.MM_EXCEPTION_CAUGHT, e.Message), null);
            }
        }
    }
}
