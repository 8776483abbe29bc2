/*
 * Calls the appliance web services over HTTP POST and decodes their MM_MESSAGE replies. Each
 * public call builds its header with CreateAuthHeader, which logs in first when bAuth is 1 and
 * wraps the returned token as a Bearer header, so every authenticated call costs a login round
 * trip. Failures never throw to the caller: they surface as a nonzero status, taken from the
 * service reply, an exception's HResult or the local error constants.
 */
using System;
using Newtonsoft.Json;

namespace ELLEDEX.COMMON
{
    public static class MMmvx
    {
        private const int MM_STS_NONE = 0;
        private const int MM_STS_SRC_ERROR_PARSING = unchecked((int)0x11000017);
        private const int MM_STS_SRC_ERROR_SOURCE_NOT_FOUND = unchecked((int)0x11000004);

        /// <summary>
        /// Returns null when bAuth is not 1, when the login reply has a nonzero status, or when the
        /// login request or its parsing throws; callers pass that null on as the header.
        /// </summary>
        private static string[] CreateAuthHeader(string coreURL, int bAuth)
        {
            string[] header = null;
            if (bAuth == 1)
            {
                try
                {
                    // construct username:password
                    var auth = new[] { "Authorization", string.Format("Basic {0}:{1}", MMIPHelper.EncodeBase64(Uri.EscapeDataString("USERNAME_PLACEHOLDER")), MMIPHelper.EncodeBase64(Uri.EscapeDataString("PASSWORD_PLACEHOLDER"))) };

                    // send login request to get the access token
                    MM_MESSAGE loginResponse = JsonConvert.DeserializeObject<MM_MESSAGE>(MMWebReq.Post_with_header(null, "text/html; charset=utf-8", coreURL + "/quanomex/login", "POST", auth));

                    // load auth header with token
                    if (loginResponse.mmStatus == 0)
                    {
                        header = new string[2];
                        header[0] = "Authorization";
                        // On a successful login, mmResult holds the access token, which is
                        // formatted into the header text.
                        header[1] = string.Format("Bearer {0}", loginResponse.mmResult);
                    }
                }
                catch
                {
                }
            }
            return header;
        }

        // Blocking web call
        public static MM_MESSAGE ApplianceBridgeBlocking(MM_MESSAGE message, string coreURL, int bAuth)
        {
            try
            {
                var serviceLocation = coreURL + "/mmvb/applianceBridge";
                // The whole message is serialized as the request body, and the reply replaces it.
                var response = MMWebReq.Post_with_header(JsonConvert.SerializeObject(message), "application/json; charset=utf-8", serviceLocation, "POST", CreateAuthHeader(coreURL, bAuth));

                if (!string.IsNullOrEmpty(response))
                {
                    // On success a new object is returned and the argument is left as it was; on
                    // failure the argument itself is updated, so callers must use the return
                    // value.
                    message = JsonConvert.DeserializeObject<MM_MESSAGE>(response);
                }
                else
                {
                    message.mmStatus = MM_STS_SRC_ERROR_SOURCE_NOT_FOUND;
                    message.mmMessage = "source not found";
                    message.mmResult = null;
                }
            }
            catch (Exception ex)
            {
                message.mmStatus = ex.HResult;
                message.mmMessage = ex.Message;
                message.mmResult = null;
            }
            return message;
        }

        // Non-blocking web call
        public static void ApplianceBridgeNonBlocking(MM_MESSAGE message, string coreURL, int bAuth)
        {
            // Fire and forget: the reply and any error are discarded, and the task may still write
            // error fields into message after this returns, so the caller should not reuse that
            // object meanwhile.
            System.Threading.Tasks.Task.Run(() => ApplianceBridgeBlocking(message, coreURL, bAuth));
        }

        // Get local playlist composition
        public static int LocalComposition(string coreURL, int bAuth, ref MM_COMPOSITION mmComposition)
        {
            // Returns 0 on success; mmComposition is assigned only when the service reports status
            // 0, and if that parse yields null the parsing status is returned.
            var status = 0;
            try
            {
                var serviceLocation = coreURL + "/quanomex/compositionList";
                var response = MMWebReq.Post_with_header(null, "application/json; charset=utf-8", serviceLocation, "POST", CreateAuthHeader(coreURL, bAuth));

                if (!string.IsNullOrEmpty(response))
                {
                    MM_MESSAGE message = JsonConvert.DeserializeObject<MM_MESSAGE>(response);
                    if (message.mmStatus == 0)
                    {
                        // The result is turned back into JSON text and parsed as a composition; a
                        // null result throws, and that exception's HResult is returned.
                        mmComposition = JsonConvert.DeserializeObject<MM_COMPOSITION>(message.mmResult.ToString());
                        if (mmComposition == null)
                            status = MM_STS_SRC_ERROR_PARSING;
                    }
                    else
                        status = message.mmStatus;
                }
                else
                {
                    status = MM_STS_SRC_ERROR_SOURCE_NOT_FOUND;
                }
            }
            catch (Exception ex)
            {
                status = ex.HResult;
            }
            return status;
		}
	}
}
