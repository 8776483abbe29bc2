/*
 * Asks the layout bridge for the appliance list of the local appliance on GET or POST, sending no
 * payload. The request is mapped in with QUANOMEX_MMVB.Map_In, and the reply is mapped back with
 * MMVB_QUANOMEX.Map_Out before it is stored in ViewData["message"]. Exceptions become an error
 * response.
 */
using System;
using Microsoft.AspNetCore.Mvc.RazorPages;
using ELLEDEX.COMMON;

namespace LantaTec.Pages.quanomex
{
    public class compositionListModel : PageModel
    {
        public void OnGet() { Body(); }
        public void OnPost() { Body(); }
        void Body()
        {
            try
            {
                MM_MESSAGE _temp = new MM_MESSAGE();
                _temp.mmStatus = (int)MMConst.MM_EVENT_JSON_ID.MM_APPLIANCE_LIST;
                _temp.mmMessage = (string)MMComposer.ComposerWorkerGet(MMComposer.MM_IDENTIFIER.MM_APPLIANCE_LOCAL, null, MMComposer.MM_IDENTIFIER.MM_APPLIANCE_ID);
                _temp.mmResult = null;

                ViewData["message"] = MMVB_QUANOMEX.Map_Out(MMComposer.LayoutModelBridge(HttpContext, QUANOMEX_MMVB.Map_In(_temp)));
            }
            catch (Exception e)
            {
                ViewData["message"] = MMJsonHelper.WebResponse(-1, string.Format(Properties.strings.MM_EXCEPTION_CAUGHT, e.Message));
            }
        }
    }
}
