/*
 * Closes a session through the layout bridge on GET or POST, sending the session-close status, the
 * local appliance ID and the live HttpContext. The bridge's reply is stored in
 * ViewData["message"].
 */
using Microsoft.AspNetCore.Mvc.RazorPages;
using ELLEDEX.COMMON;

namespace LantaTec.Pages.mmvb
{
    public class logoutOpenModel : PageModel
    {
        public void OnGet() { Body(); }
        public void OnPost() { Body(); }
        public void Body()
        {
            MM_MESSAGE _temp = new MM_MESSAGE();
            _temp.mmStatus = (int)MM_STATUS.SESSION_CLOSE;
            _temp.mmMessage = (string)MMComposer.ComposerWorkerGet(MMComposer.MM_IDENTIFIER.MM_APPLIANCE_LOCAL, null, MMComposer.MM_IDENTIFIER.MM_APPLIANCE_ID);
            _temp.mmResult = HttpContext;

            ViewData["message"] = MMComposer.LayoutModelBridge(HttpContext, _temp);
        }
    }
}
