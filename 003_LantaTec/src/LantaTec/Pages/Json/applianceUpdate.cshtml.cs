/*
 * Accepts a whole MM_MESSAGE as a JSON POST body and passes it to LayoutModelBridge only when its
 * mmStatus is APPLIANCE_UPDATE, storing the bridge's reply string in ViewData["message"]. GET gets
 * an error response asking the caller to use POST. OnPost blocks on Post, which reads the body and
 * calls Body. Any exception from reading, parsing or bridging becomes an MM_EXCEPTION_CAUGHT
 * response carrying the exception message.
 */
using System;
using System.IO;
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
    public class applianceUpdateModel: PageModel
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
			var mmMsgRSP = JsonConvert.DeserializeObject<MM_MESSAGE>(strJson);

            // The caller sets the status itself, and this page only accepts APPLIANCE_UPDATE. A
            // body with any other mmStatus, such as a playlist heartbeat, gets an invalid-request
            // response.
            if (mmMsgRSP.mmStatus != (int)MM_STATUS.APPLIANCE_UPDATE)
			{
                ViewData["message"] = MMJsonHelper.WebResponse((int)MMSESSION_MSG_STATUS.MMSESSION_MSG_INVALID,
                    string.Concat(strings.MM_ERROR, ": ", strings.MM_INVALID, " ", strings.MM_REQUEST), null);
                return;
			}

			// Dispatched as received, without the Map_In conversion the quanomex pages apply.
			ViewData["message"] = LayoutModelBridge(HttpContext, mmMsgRSP);
        }
    }
}
