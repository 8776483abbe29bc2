/*
 * Requests a layout schedule by sending a SCHEDULE_GET message through QUANOMEX_MMVB.Map_In and
 * LayoutModelBridge. GET builds an MM_LABEL from query parameters, accepting the appliance, region
 * and layout each under either an ...ID or an ...Label name. It sends the label serialized as
 * mmResult, with the appliance label as mmMessage. POST forwards the raw body instead and
 * addresses the local appliance. Both store the bridge's reply in ViewData["message"].
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using LantaTec.Properties;

using ELLEDEX.COMMON;
using Newtonsoft.Json;

using static LantaTec.MMComposer;

namespace LantaTec.Pages.quanomex
{
    public class layoutOpenModel : PageModel
    {
        public void OnGet()
        {
            //LayoutOpen?out=json&mmRegionID=WallProgram&mmLayoutID=720x480

            var mmMsgRSP = new MM_MESSAGE();
            var mmLabel = new MM_LABEL();

            // The ...ID name wins: when both mmApplianceID and mmApplianceLabel are given, the
            // Label value is never read. The same order holds for the region and the layout.
            mmLabel.mmApplianceLabel = (string)HttpContext.Request.Query["mmApplianceID"];

            if (mmLabel.mmApplianceLabel == null)
            {
                mmLabel.mmApplianceLabel = (string)HttpContext.Request.Query["mmApplianceLabel"];
            }

            mmLabel.mmRegionLabel = (string)HttpContext.Request.Query["mmRegionID"];

            if (mmLabel.mmRegionLabel == null)
            {
                mmLabel.mmRegionLabel = (string)HttpContext.Request.Query["mmRegionLabel"];
            }

            mmLabel.mmLayoutLabel = (string)HttpContext.Request.Query["mmLayoutID"];

            if (mmLabel.mmLayoutLabel == null)
            {
                mmLabel.mmLayoutLabel = (string)HttpContext.Request.Query["mmLayoutLabel"];
            }

            // mmMessage copies the appliance label, so its null check below is the appliance
            // check.
            mmMsgRSP.mmMessage = mmLabel.mmApplianceLabel;
            mmMsgRSP.mmStatus = (int)MM_STATUS.SCHEDULE_GET;

            // Example: ?mmApplianceLabel=A&mmRegionID=WallProgram&mmLayoutLabel=720x480 fills all
            // three labels and passes. Leaving out both layout names gives an invalid-format
            // response.
            if (mmLabel.mmLayoutLabel == null || mmLabel.mmRegionLabel == null || mmMsgRSP.mmMessage == null)
            {
                ViewData["message"] = MMJsonHelper.WebResponse((int)MMSESSION_MSG_STATUS.MMSESSION_MSG_INVALID,
                    string.Concat(strings.MM_ERROR, ": ", strings.MM_INVALID, " ", strings.MM_FORMAT), null);
                return;
            }
            else
            {
                // The whole label set, including the appliance label, goes into mmResult as
                // compact JSON.
                mmMsgRSP.mmResult = JsonConvert.SerializeObject(mmLabel, Formatting.None);
            }
            ViewData["message"] = LayoutModelBridge(HttpContext, QUANOMEX_MMVB.Map_In(mmMsgRSP));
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
            mmMsgRSP.mmStatus = (int)MM_STATUS.SCHEDULE_GET;

            // POST uses the local appliance rather than one named in the body.
            mmMsgRSP.mmMessage = (string)ComposerWorkerGet(MM_IDENTIFIER.MM_APPLIANCE_LOCAL, null, MM_IDENTIFIER.MM_APPLIANCE_ID);
            mmMsgRSP.mmResult = strJson;

            ViewData["message"] = LayoutModelBridge(HttpContext, QUANOMEX_MMVB.Map_In(mmMsgRSP));
        }
    }
}
