/*
 * Applies one of the core server's display configurations. It fetches the list, picks the entry at
 * the index query value, replaces its device labels from the order value, sets the lock flag and
 * sends the entry back. After a successful send the request waits for the server to reconnect, as
 * the display reset page does. The latest response or error lands in ViewData.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using ELLEDEX.COMMON;
using Newtonsoft.Json;
using LantaTec.Properties;

namespace LantaTec
{
    public class SelectDisplayModel : PageModel
    {
        public void OnGet()
        {
            string msg;

            try
            {
                int selected_display_idx = -1;
                // TryParse writes 0 on failure, so a missing or non-numeric index selects entry 0.
                int.TryParse(HttpContext.Request.Query["index"], out selected_display_idx);

                /* Get our display config list */
                List<APP_DISP_FORMAT> dspcfg_list = null;
                MM_MESSAGE obj = new MM_MESSAGE();
                obj.mmMessage = "MM_GET_DISPLAY_CONFIG_LIST";
                msg = MMComposer.SendMessage(obj);
                if (MMJsonHelper.WebResponseSuccess(msg))
                {
                    string tmp; int temp;
                    obj = JsonConvert.DeserializeObject<MM_MESSAGE>(msg, new JsonSerializerSettings() { DefaultValueHandling = DefaultValueHandling.Include, NullValueHandling = NullValueHandling.Ignore });
                    // The list arrives inside the reply's mmResult and is parsed again from its
                    // string form.
                    dspcfg_list = JsonConvert.DeserializeObject<List<APP_DISP_FORMAT>>(obj.mmResult.ToString(), new JsonSerializerSettings() { DefaultValueHandling = DefaultValueHandling.Include, NullValueHandling = NullValueHandling.Ignore });
                    // With 3 formats the valid indices are 0 to 2; index 3 gives an error citing 0
                    // and 3.
                    if (selected_display_idx < 0 || selected_display_idx >= dspcfg_list.Count)
                    {
                        msg = MMJsonHelper.WebResponse(-1, LantaTec.Properties.strings.MM_ERROR + ": " + string.Format(LantaTec.Properties.strings.MM_ERROR_NUMBER, "0", dspcfg_list.Count.ToString()));
                    }
                    else
                    {
                        APPLIANCE_DISPLAY disp_msg = new APPLIANCE_DISPLAY();
                        // The chosen list entry is changed in place and sent as the new
                        // configuration.
                        disp_msg.mmDisplayFormat = dspcfg_list[selected_display_idx];

                        tmp = HttpContext.Request.Query["order"];
                        tmp = tmp.Trim();

                        // Labels are split on single spaces after trimming, so ' A B ' gives two
                        // labels, A and B.
                        disp_msg.mmDisplayFormat.DeviceLabel = tmp.Split(' ');
                        // Only the exact value '1' locks the displays.
                        disp_msg.mmLockDisplays = (HttpContext.Request.Query["locked"] == "1");

                        /* Issue display update */
                        Program._localServerReconnected = 0;
                        // The parsed reply object is reused as the outgoing request.
                        obj.mmMessage = "MM_SET_DISPLAY_CONFIG";
                        obj.mmResult = disp_msg;

                        msg = MMComposer.SendMessage(obj);
                        if (MMJsonHelper.WebResponseSuccess(msg))
                        {
                            /* Wait until server goes offline, or we timeout */
                            for (temp = 0; Program._localServerReconnected == 0 && temp < 15000; temp += MMConst.MM_VALUE_1_SEC)
                            {
                                // This is the same bounded wait as the reset page: up to 15000 in
                                // MM_VALUE_1_SEC steps, blocking the request thread.
                                Thread.Sleep(MMConst.MM_VALUE_1_SEC);
                            }

                            if (Program._localServerReconnected == 1)
                            {
                                /* Give chance for software to update */
                                Thread.Sleep(MMConst.MM_VALUE_1_SEC);
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                msg = MMJsonHelper.WebResponse(-1, string.Format(LantaTec.Properties.strings.MM_EXCEPTION_CAUGHT, exception.Message), null);
            }

            ViewData["message"] = msg;
        }
    }
}
