/*
 * Sends an ITEM_OPEN request through QUANOMEX_MMVB.Map_In and then LayoutModelBridge, storing the
 * reply in ViewData["message"]. GET assembles the request from query parameters, checks the
 * required ones and takes the target appliance from mmApplianceID. POST instead forwards the raw
 * body as mmResult and addresses the local appliance from ComposerWorkerGet. Both paths build a
 * fresh MM_MESSAGE for each request.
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
    public class itemOpenModel : PageModel
    {
        /// <summary>
        /// Builds an MM_ITEM_QUANOMEX from the query string, serializes it into mmResult and sends it
        /// as an ITEM_OPEN message.
        /// </summary>
        public void OnGet()
        {
            var mmMsgRSP = new MM_MESSAGE();
            var mmRequest = new MM_ITEM_QUANOMEX();
            mmMsgRSP.mmStatus = (int)MM_STATUS.ITEM_OPEN;

            // Casting a query value to string gives null when the key is absent, and the
            // required-field check below relies on that.
            mmMsgRSP.mmMessage = (string)HttpContext.Request.Query["mmApplianceID"];
            mmRequest.mmSource.mmSourceGroupID = (string)HttpContext.Request.Query["mmRegionID"];
            mmRequest.mmSource.mmSourceID = (string)HttpContext.Request.Query["mmSourceID"];
            mmRequest.mmSource.mmResource = (string)HttpContext.Request.Query["mmResource"];

            string strTimer = (string)HttpContext.Request.Query["mmAlarmTimer"];
            string strRGB = (string)HttpContext.Request.Query["mmAlarmRGB"];

            // Alarm fields are written only when their parameter is present; otherwise they keep
            // their initial values. ParseUInt receives the field by ref, so it can set the field
            // in place.
            if (strTimer != null)
            {
                MMJsonHelper.ParseUInt(strTimer, ref mmRequest.mmAlarm.mmTimer);
            }

            if (strRGB != null)
            {
                // mmAlarmRGB is read as hexadecimal rather than decimal.
                MMJsonHelper.ParseUIntAsHex(strRGB, ref mmRequest.mmAlarm.mmRGB);
            }

            //"mmStartTime":"~1665~LINK~0~00:00:30.000~44.939~00:00:42.194",
            mmRequest.mmPlay.mmStartTime = (string)HttpContext.Request.Query["mmStartTime"];
            mmRequest.mmPlay.mmEndTime = (string)HttpContext.Request.Query["mmEndTime"];

            // The request needs a region, an appliance ID and at least one of mmSourceID or
            // mmResource. For example, mmApplianceID=A&mmRegionID=R&mmResource=x passes, while
            // dropping mmRegionID gives an invalid-format response.
            if ((mmRequest.mmSource.mmSourceID == null && mmRequest.mmSource.mmResource == null) ||
                mmRequest.mmSource.mmSourceGroupID == null || mmMsgRSP.mmMessage == null)
            {
              ViewData["message"] = MMJsonHelper.WebResponse((int)MMSESSION_MSG_STATUS.MMSESSION_MSG_INVALID,
                  string.Concat(strings.MM_ERROR, ": ", strings.MM_INVALID, " ", strings.MM_FORMAT), null);
                return;
            }
            else
            {
                // The request is serialized only after the check passes, as compact JSON with no
                // indentation.
                mmMsgRSP.mmResult = JsonConvert.SerializeObject(mmRequest, Formatting.None);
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
            mmMsgRSP.mmStatus = (int)MM_STATUS.ITEM_OPEN;

            // POST always addresses the local appliance rather than one named in the request.
            mmMsgRSP.mmMessage = (string)ComposerWorkerGet(MM_IDENTIFIER.MM_APPLIANCE_LOCAL, null, MM_IDENTIFIER.MM_APPLIANCE_ID);
            mmMsgRSP.mmResult = strJson;

            ViewData["message"] = LayoutModelBridge(HttpContext, QUANOMEX_MMVB.Map_In(mmMsgRSP));
        }
    }
}
