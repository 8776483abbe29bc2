/*
 * Closes a session on the local appliance by sending a SESSION_CLOSE message through
 * QUANOMEX_MMVB.Map_In and LayoutModelBridge. GET and POST run the same Body.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using LantaTec.Properties;

using ELLEDEX.COMMON;
using Newtonsoft.Json;

using static LantaTec.MMComposer;

namespace LantaTec.Pages.quanomex
{
    public class logoutOpenModel : PageModel
    {
        public void OnGet()
        {
            Body();
        }

        public void OnPost()
        {
            Body();
        }

        public void Body()
        {
            var mmMsgRSP = new MM_MESSAGE();
            mmMsgRSP.mmStatus = (int)MM_STATUS.SESSION_CLOSE;
            mmMsgRSP.mmMessage = (string)ComposerWorkerGet(MMComposer.MM_IDENTIFIER.MM_APPLIANCE_LOCAL, null,
                MM_IDENTIFIER.MM_APPLIANCE_ID);
            // mmResult holds the live HttpContext object rather than a string, so the request body
            // is never read here.
            mmMsgRSP.mmResult = HttpContext;
            ViewData["message"] = LayoutModelBridge(HttpContext, QUANOMEX_MMVB.Map_In(mmMsgRSP));
        }
    }
}
