/*
 * Asks the local appliance for version information by sending a VERSION_GET message through
 * QUANOMEX_MMVB.Map_In and LayoutModelBridge. GET and POST behave the same.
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
    public class versionOpenModel : PageModel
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
            mmMsgRSP.mmStatus = (int)MM_STATUS.VERSION_GET;
            mmMsgRSP.mmMessage = (string)ComposerWorkerGet(MMComposer.MM_IDENTIFIER.MM_APPLIANCE_LOCAL, null, MM_IDENTIFIER.MM_APPLIANCE_ID);
            // A version request carries no payload, so mmResult is set to null and the request
            // body is never read.
            mmMsgRSP.mmResult = null;
            ViewData["message"] = LayoutModelBridge(HttpContext, QUANOMEX_MMVB.Map_In(mmMsgRSP));
        }
    }
}
