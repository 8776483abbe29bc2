/*
 * Passes the labels query value, trimmed, to the composer as an MM_DISPLAY_IDENTIFY message and
 * shows its reply. A missing or empty value throws and becomes a -1 response.
 */
using System;
using Microsoft.AspNetCore.Mvc.RazorPages;
using ELLEDEX.COMMON;
using LantaTec.Properties;

namespace LantaTec {
    public class IdentifyDisplayModel : PageModel {
        public void OnGet() {
            String response;

            try {
                string label = (string)HttpContext.Request.Query["labels"];
                if (string.IsNullOrEmpty(label))
                    throw new ArgumentException(strings.MM_UNKNOWN);

                MM_MESSAGE msg = new MM_MESSAGE();
                // Only outer whitespace is trimmed; the labels are passed on as one string.
                msg.mmResult = label.Trim();
                msg.mmMessage = "MM_DISPLAY_IDENTIFY";

                //Send message to identify the displays from the labels
                response = MMComposer.SendMessage(msg, null);
            } catch (Exception ex) {
                response = MMJsonHelper.WebResponse(-1, string.Format(strings.MM_EXCEPTION_CAUGHT, ex.Message), null);
            }
            ViewData["message"] = response;
        }
    }
}
