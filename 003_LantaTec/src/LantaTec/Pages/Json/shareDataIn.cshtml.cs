/*
 * Wraps the raw POST body, unparsed, as the mmResult of a new SHARE_DATA_IN message whose
 * mmMessage is the local appliance ID, and stores LayoutModelBridge's reply in
 * ViewData["message"]. GET gets a use-POST error. OnPost blocks on Post, which reads the whole
 * body and turns any exception into an MM_EXCEPTION_CAUGHT response.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using LantaTec.Properties;

using ELLEDEX.COMMON;

using static LantaTec.MMComposer;

namespace LantaTec.Pages.Json
{
	public class shareDataInModel: PageModel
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
			mmMsgRSP.mmStatus = (int)MM_STATUS.SHARE_DATA_IN;

			mmMsgRSP.mmMessage = (string)ComposerWorkerGet(MM_IDENTIFIER.MM_APPLIANCE_LOCAL, null, MM_IDENTIFIER.MM_APPLIANCE_ID);
			// The body is passed as received, so an empty body yields an empty mmResult rather
			// than an error here.
			mmMsgRSP.mmResult = strJson;

			ViewData["message"] = LayoutModelBridge(HttpContext, mmMsgRSP);
		}
    }
}
