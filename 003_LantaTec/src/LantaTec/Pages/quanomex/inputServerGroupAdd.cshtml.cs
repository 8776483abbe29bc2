/*
 * Forwards a posted body to the layout bridge as a server-group-add event for the local appliance.
 * Post reads the raw request body, and Body wraps it with the event ID and the local appliance ID.
 * Body maps it through QUANOMEX_MMVB.Map_In and stores the bridge's reply in ViewData["message"].
 * Exceptions from either step become an error response, and a GET only asks for POST.
 */
using System;
using System.IO;
using LantaTec.Properties;
using Microsoft.AspNetCore.Mvc.RazorPages;
using ELLEDEX.COMMON;

namespace LantaTec.Pages.quanomex
{
    public class inputServerGroupAddModel : PageModel
    {
        public void OnGet()
        {
            ViewData["message"] = MMJsonHelper.WebResponse(-1, strings.MM_ERROR + ": " + strings.MM_ERROR_USE_POST);
        }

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
            MM_MESSAGE _temp = new MM_MESSAGE();
            _temp.mmStatus = (int)MMConst.MM_EVENT_JSON_ID.MM_SERVER_GROUP_ADD;
            _temp.mmMessage = (string)MMComposer.ComposerWorkerGet(MMComposer.MM_IDENTIFIER.MM_APPLIANCE_LOCAL, null, MMComposer.MM_IDENTIFIER.MM_APPLIANCE_ID);
            // The raw body text is passed on without parsing.
            _temp.mmResult = strJson;

            ViewData["message"] = MMComposer.LayoutModelBridge(HttpContext, QUANOMEX_MMVB.Map_In(_temp));
        }

    }
}
