/*
 * Asks the core server to reset its display detection, then holds the request until the server
 * reports a reconnect or the wait runs out. The server's JSON response, or the caught error, is
 * written into ViewData.
 */
using System;
using System.Threading;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using ELLEDEX.COMMON;
using LantaTec.Properties;

namespace LantaTec
{
    public class RedetectDisplayModel : PageModel
    {
        public void OnGet()
        {
            /* Build auto-detect request */
            MM_MESSAGE msg; string web_response;

            /* Reset core server communication port to detected state */
            try
            {
                // Cleared first so that only a reconnect after this request ends the wait below.
                Program._localServerReconnected = 0;
                msg = new MM_MESSAGE();
                msg.mmMessage = "MM_RESET_DISPLAY";
                web_response = MMComposer.SendMessage(msg);
                if (MMJsonHelper.WebResponseSuccess(web_response))
                {
                    /* Wait until server goes offline, or we timeout */
                    for (int r = 0; Program._localServerReconnected == 0 && r < 15000; r += MMConst.MM_VALUE_1_SEC)
                    {
                        // The counter steps by MM_VALUE_1_SEC up to 15000, and this request thread
                        // is blocked meanwhile.
                        Thread.Sleep(MMConst.MM_VALUE_1_SEC);
                    }

                    // On timeout the extra pause is skipped and the reply is returned anyway.
                    if (Program._localServerReconnected == 1)
                    {
                        /* Give chance for software to update */
                        Thread.Sleep(MMConst.MM_VALUE_1_SEC);
                    }
                }
            }
            catch (Exception exception)
            {
                web_response = MMJsonHelper.WebResponse(-1, string.Format(LantaTec.Properties.strings.MM_EXCEPTION_CAUGHT, exception.Message), null);
            }

            ViewData["message"] = web_response;
        }
    }
}
