/*
 * Runs the add path in a fixed order: build credentials from the request, refuse an input that
 * already exists, check the format, and check the connection, which yields the input object. It
 * then stores the row and updates the input group. Each step runs only if the previous response
 * was a success. Thrown ArgumentExceptions and any other exception end as a -1 response.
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
    /// Adds an input's credentials from the query (the fields of UpdateCredentials, without
    /// MM_CRD_GUID): checked as UpdateCredentials checks them, connected, stored, then the input
    /// joins the composition.
    /// </summary>
    public class AddNewCredentialsModel : PageModel {
        public void OnGet() {
            string response;
            try {
                // This stays null until CheckCredentialsConnection fills it through ref;
                // InputGroupUpdate is reached only after that call has succeeded.
                AltaTec.AltaTecBase input = null;
                MM_CREDENTIALS cred = AltaTec.AltaTecHelper.BuildCredentials(HttpContext);
                if (cred == null)
                    throw new System.ArgumentException(strings.MM_INVALID + " " + strings.MM_SERVER + " " + strings.MM_SETTINGS);

                if (MMComposer.InputExists(cred))
                    throw new System.ArgumentException(strings.MM_INPUT + " " + strings.MM_ALREADY_EXISTS);

                response = AltaTec.AltaTecHelper.CheckCredentialsFormat(cred);
                if (MMJsonHelper.WebResponseSuccess(response))
                    response = AltaTec.AltaTecHelper.CheckCredentialsConnection(AltaTec.AltaTecHelper.MM_MODE.MM_ADD, cred, ref input);

                if (MMJsonHelper.WebResponseSuccess(response)) {
                    // AddCredentialToDatabase must report exactly one row; any other result
                    // throws, so the input is never added to the group.
                    if (MMDatabaseAccess.AddCredentialToDatabase(cred) != 1)
                        throw new System.ArgumentException(string.Format(strings.MM_ERROR_DB, strings.MM_ADD));
                    response = MMComposer.InputGroupUpdate(input);
                }
            } catch (System.Exception e) {
                response = MMJsonHelper.WebResponse(-1, string.Format(strings.MM_EXCEPTION_CAUGHT, e.Message));
            }
            ViewData["message"] = response;
        }
    }
}
