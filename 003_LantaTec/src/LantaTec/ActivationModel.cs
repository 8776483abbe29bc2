/*
 * Handles activation queries in two modes. With request=1 it validates an email and a count from 1
 * to 99, then sends an MM_ACTIVATE_REQUEST message built from the OEM, email and count. With any
 * other request value it sends the key query value as MM_ACTIVATE, and on success it replaces that
 * reply with the result of MMUpdate.Reset. Each branch leaves a JSON web response string in
 * ViewData["message"] for the page to show.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net;
using System.Collections.Concurrent;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using ELLEDEX.COMMON;
using LantaTec.Properties;

namespace LantaTec {
    public class ActivationModel : PageModel {
        public void OnGet() {
            String response;
            string req = (string)HttpContext.Request.Query["request"];
            if (req == "1") {
                string email = (string)HttpContext.Request.Query["email"];
                string count = (string)HttpContext.Request.Query["count"];
                int iCount = 0;

                // Generic OEM builds cannot request activation; this check comes first, so it wins
                // over any email or count error.
                if (Program._oem == MMConst.MM_OEM_ID.MM_OEM_GENERIC) {
                    response = MMJsonHelper.WebResponse(-1, strings.MM_ERROR + ": " + strings.MM_ERROR_ACTIVATE_OEM, null);
                } else if (String.IsNullOrEmpty(email) || (email.Contains("@") == false)) {
                    response = MMJsonHelper.WebResponse(-1, strings.MM_ERROR + ": " + strings.MM_INVALID + " " + strings.MM_EMAIL + " " + strings.MM_FORMAT, null);
                } else if ((MMJsonHelper.ParseInt(count, ref iCount) == false) || (iCount < 1 || iCount > 99)) {
                    response = MMJsonHelper.WebResponse(-1, string.Format("{0}: {1} {2} {3} '{4}', {5}", strings.MM_ERROR, strings.MM_INVALID, strings.MM_ACTIVATE, strings.MM_DISPLAY, iCount, string.Format(strings.MM_ERROR_NUMBER, "1", "99")), null);
                } else {
                    APPLIANCE_ACTIVATE activate = new APPLIANCE_ACTIVATE();
                    // The OEM text is looked up by the enum's integer value, so MM_OEM_ID_TXT must
                    // follow the order of MM_OEM_ID.
                    activate.OEM = MMConst.MM_OEM_ID_TXT[(int)Program._oem];
                    activate.Email = email;
                    activate.Product = "bbdecoder";
                    // The raw count string, not the parsed iCount, is what goes into the request.
                    activate.Count = count;
                    MM_MESSAGE msg = new MM_MESSAGE();
                    msg.mmMessage = "MM_ACTIVATE_REQUEST";
                    msg.mmResult = activate;
                    response = MMComposer.SendMessage(msg, null);
                }
            } else {
                string key = (string)HttpContext.Request.Query["key"];
                if (String.IsNullOrEmpty(key)) {
                    response = MMJsonHelper.WebResponse(-1, strings.MM_ERROR + ": " + strings.MM_UNKNOWN, null);
                } else {
                    MM_MESSAGE msg = new MM_MESSAGE();
                    msg.mmMessage = "MM_ACTIVATE";
                    msg.mmResult = key;
                    response = MMComposer.SendMessage(msg, null);
                    // Only a successful activation triggers the reset, and the reset's reply is
                    // what the page then shows; a failed activation reply is returned as is.
                    if (MMJsonHelper.WebResponseSuccess(response)) {
                        response = MMUpdate.Reset();
                    }
                }
            }
            ViewData["message"] = response;
        }
    }
}
