/*
 * Checks only that MM_CRD_GUID is present and hands it to inputServerGroupRem, whose response
 * string is shown unchanged.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Collections.Concurrent;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using ELLEDEX.COMMON;
using LantaTec.Properties;

namespace LantaTec {
    /// <summary>
    /// Removes an input's credentials (?MM_CRD_GUID=): its row, its media table and its input, as
    /// inputServerGroupRemove does.
    /// </summary>
    public class DeleteCredentialsModel : PageModel {
        public void OnGet() {
            string guid = (string)HttpContext.Request.Query["MM_CRD_GUID"];
            // An absent or empty guid gets an error reply without any call into the composer.
            if (string.IsNullOrEmpty(guid))
                ViewData["message"] = MMJsonHelper.WebResponse(-1, strings.MM_ERROR + ": " + strings.MM_INVALID + " " + strings.MM_INPUT);
            else
                ViewData["message"] = MMComposer.inputServerGroupRem(guid);
        }
    }
}
