/*
 * Builds the touch page's script buttons by asking the composer for the script instances. It fills
 * four index-aligned lists: name, ID, and two hex colours per script, one for the body and a
 * darker one for the title. Operator-role users are redirected to Index. A failure leaves the
 * lists as filled so far and puts an error response in ViewData["message"].
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using ELLEDEX.COMMON;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace LantaTec.Pages
{
    public class TouchModel : PageModel
    {
        [BindProperty]
        public List<string> scriptNames { get; set; }

        public List<string> scriptID { get; set; }

        public List<string> scriptHashTitle { get; set; }

        public List<string> scriptHashBody { get; set; }

        /// <summary>
        /// Shifts each 8-bit channel of a 24-bit colour by amt and clamps it to 0..255. For
        /// 0x336699 and -20, the channels 0x33, 0x66 and 0x99 become 0x1F, 0x52 and 0x85, giving
        /// 0x1F5285.
        /// </summary>
        private int LightenDarkenColor(int num, int amt)
        {
            int R = (num >> 16) + amt;
            if (R > 255) R = 255;
            else if (R < 0) R = 0;
            int B = ((num >> 8) & 0x00FF) + amt;
            if (B > 255) B = 255;
            else if (B < 0) B = 0;
            int G = (num & 0x0000FF) + amt;
            if (G > 255) G = 255;
            else if (G < 0) G = 0;
            return G | (B << 8) | (R << 16);
        }

        public IActionResult OnGet()
        {
            // The lists are created before the role check and the request, so the rendered view
            // always gets non-null, possibly empty lists.
            scriptNames = new List<string>();
            scriptID = new List<string>();
            scriptHashTitle = new List<string>();
            scriptHashBody = new List<string>();

            if (HttpContext.User.HasClaim("mm_role", "Operator"))
            {
                return new RedirectToPageResult("Index");
            }

            try
            {
                MM_SCRIPT_INSTANCE _SCRIPT = new MM_SCRIPT_INSTANCE();
                MM_MESSAGE message = new MM_MESSAGE();
                // An empty instance is serialized as the payload, with the type name as the
                // message, to ask the composer for the script list.
                message.mmResult = JsonConvert.SerializeObject(_SCRIPT);
                message.mmMessage = "MM_SCRIPT_INSTANCE";

                var _webResult = MMComposer.SendMessage(message, null);
                if (MMJsonHelper.WebResponseSuccess(_webResult))
                {
                    message = JsonConvert.DeserializeObject<MM_MESSAGE>(_webResult);
                    List<MM_SCRIPT_INSTANCE> _scriptList = JsonConvert.DeserializeObject<List<MM_SCRIPT_INSTANCE>>(message.mmResult.ToString());
                    foreach (MM_SCRIPT_INSTANCE data in _scriptList)
                    {
                        // "X6" writes upper-case hex padded to six digits, so 0x00FF00 becomes
                        // "00FF00". The body colour is read here because the next line overwrites
                        // the hash with the darker value.
                        scriptHashBody.Add(data.mmScriptHash.ToString("X6"));
                        data.mmScriptHash = LightenDarkenColor(data.mmScriptHash, -20);
                        scriptHashTitle.Add(data.mmScriptHash.ToString("X6"));
                        scriptNames.Add(data.mmScriptName);
                        scriptID.Add(data.mmScriptID);
                    }
                }
                
            }
            catch(Exception e)
            {
                ViewData["message"] = MMJsonHelper.WebResponse(-1, string.Format(Properties.strings.MM_EXCEPTION_CAUGHT, e.Message));
            }

            return Page();
            
        }

        
    }
}
