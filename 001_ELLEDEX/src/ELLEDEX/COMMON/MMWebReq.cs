/*
 * Synchronous HTTP helpers built on HttpWebRequest for POST, PATCH, DELETE and GET, plus
 * reachability checks by ICMP ping or a timed TCP connect. Each request method runs the same
 * sequence: widen the process-wide TLS protocol set, build the request with an optional custom
 * header, basic credentials or bearer token, register a certificate callback, send any body, then
 * read the whole response. Exceptions are caught inside every method, so callers see null, or
 * false for the reachability checks.
 */
using System;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Net.Sockets;

namespace ELLEDEX.COMMON
{
    public static class MMWebReq
    {
        /// <summary>
        /// Sends data with any HTTP method and content type and returns the response body as a
        /// string, or null on failure. It takes no credentials or token; headers is used only when
        /// it holds exactly two entries, read as name then value, and is otherwise ignored. A body
        /// stream is always opened, so a method that forbids one, such as GET, makes
        /// GetRequestStream throw and the call returns null.
        /// </summary>
        public static string Post_with_header(string data, string content, string url, string method, string[] headers)
        {
            try
            {
#pragma warning disable SYSLIB0014 // Type or member is obsolete
#pragma warning disable SYSLIB0039 // Type or member is obsolete
                // ServicePointManager.SecurityProtocol is process-wide, so this affects every
                // later request in the process; if the runtime rejects a listed protocol the
                // exception is swallowed and the previous setting stays.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3
                                                       | SecurityProtocolType.Tls
                                                       | SecurityProtocolType.Tls11
                                                       | SecurityProtocolType.Tls12;
#pragma warning restore SYSLIB0039 // Type or member is obsolete
#pragma warning restore SYSLIB0014 // Type or member is obsolete
            }
            catch
            {
                // Ignore
            }

            try
            {
                // WebRequest.Create picks the handler from the URL scheme; a non-HTTP scheme such
                // as ftp fails the cast and a malformed URL throws, both ending in the general
                // catch and a null result.
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                httpWebRequest.ContentType = content;
                httpWebRequest.Method = method;
                if (headers != null && headers.Length == 2)
                    httpWebRequest.Headers.Add(headers[0], headers[1]);

                // The callback logs the policy errors and returns true only when there are none,
                // so it accepts exactly the certificates default validation would.
                httpWebRequest.ServerCertificateValidationCallback += (sender, cert, chain, error) =>
                {
                    MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "POST certificate validation result: {0}", error);
                    return error == SslPolicyErrors.None;
                };

                // The request stream is opened even when data is null or empty, which sends a
                // zero-length body.
                using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                {
                    if (!String.IsNullOrEmpty(data))
                    {
                        streamWriter.Write(data);
                    }

                    streamWriter.Flush();
                    streamWriter.Close();
                }

                // A non-success HTTP status makes GetResponse throw a WebException with Status
                // ProtocolError, so error responses also end as null.
                var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                string internalResult;

                using (var sr = new StreamReader(httpResponse.GetResponseStream()))
                {
                    internalResult = sr.ReadToEnd();
                    sr.Close();
                }

                return internalResult;
            }
            catch (WebException ex)
            {
                // Logs the message and WebException status, such as Timeout or
                // NameResolutionFailure, which separates network causes in the log.
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "WebException raised!");
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "\t{0}", ex.Message);
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "\t{0}", ex.Status);

                return null;
            }
            catch (Exception ex)
            {
                // Any other failure, including one from opening the request stream, is logged with
                // source and message and also returns null.
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "Exception raised!");
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "\tSource : " + ex.Source);
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "\tMessage : " + ex.Message);

                return null;
            }
        }

        /// <summary>
        /// POST variant returning the response body, or null on failure. Basic credentials are
        /// attached only when both user and pass are non-empty; a non-empty token adds a Bearer
        /// Authorization header, sets PreAuthenticate and asks for JSON through Accept.
        /// </summary>
        public static string Post(
            string data,
            string content,
            string url,
            string user = null,
            string pass = null,
            string token = null)
        {
            try
            {
#pragma warning disable SYSLIB0014 // Type or member is obsolete
#pragma warning disable SYSLIB0039 // Type or member is obsolete
                // Repeated in every method so the protocol set is widened whichever helper runs
                // first.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3
                                                       | SecurityProtocolType.Tls
                                                       | SecurityProtocolType.Tls11
                                                       | SecurityProtocolType.Tls12;
#pragma warning restore SYSLIB0039 // Type or member is obsolete
#pragma warning restore SYSLIB0014 // Type or member is obsolete
            }
            catch
            {
                // Ignore
            }

            try
            {
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                // A null or empty user or pass leaves Credentials unset rather than sending a
                // half-filled credential.
                if (!String.IsNullOrEmpty(user) && !String.IsNullOrEmpty(pass))
                    httpWebRequest.Credentials = new NetworkCredential(user, pass);
                // Here content is the request Content-Type; Accept keeps its default unless a
                // token is given.
                httpWebRequest.ContentType = content;
                httpWebRequest.Method = "POST";

                // Credentials and a token can both be applied on one request; neither excludes the
                // other.
                if (!String.IsNullOrEmpty(token))
                {
                    // The Bearer value goes out as an explicit header on this request, independent
                    // of PreAuthenticate.
                    httpWebRequest.PreAuthenticate = true;
                    httpWebRequest.Headers.Add("Authorization", "Bearer " + token);
                    httpWebRequest.Accept = "application/json";
                }

                httpWebRequest.ServerCertificateValidationCallback += (sender, cert, chain, error) =>
                {
                    MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "POST certificate validation result: {0}", error);
                    return error == SslPolicyErrors.None;
                };

                using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                {
                    if (!String.IsNullOrEmpty(data))
                    {
                        streamWriter.Write(data);
                    }

                    streamWriter.Flush();
                    streamWriter.Close();
                }

                var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                string internalResult;

                // ReadToEnd buffers the entire response body in memory before returning.
                using (var sr = new StreamReader(httpResponse.GetResponseStream()))
                {
                    internalResult = sr.ReadToEnd();
                    sr.Close();
                }

                return internalResult;
            }
            catch (WebException ex)
            {
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "WebException raised!");
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "\t{0}", ex.Message);
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "\t{0}", ex.Status);

                return null;
            }
            catch (Exception ex)
            {
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "Exception raised!");
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "\tSource : " + ex.Source);
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "\tMessage : " + ex.Message);

                return null;
            }
        }

        /// <summary>
        /// Sends DELETE without a body and returns the response text, or null on failure. Here
        /// content is used as the Accept header, not Content-Type, and a non-empty token overrides
        /// it with application/json.
        /// </summary>
        public static string Delete(string content, string url, string user, string pass, string token = null)
        {
            try
            {
#pragma warning disable SYSLIB0014 // Type or member is obsolete
#pragma warning disable SYSLIB0039 // Type or member is obsolete
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3
                                                       | SecurityProtocolType.Tls
                                                       | SecurityProtocolType.Tls11
                                                       | SecurityProtocolType.Tls12;
#pragma warning restore SYSLIB0039 // Type or member is obsolete
#pragma warning restore SYSLIB0014 // Type or member is obsolete
            }
            catch
            {
                // Ignore
            }

            try
            {
                // Unlike Post and Patch, no Content-Type is set, since no body is written.
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                if (!String.IsNullOrEmpty(user) && !String.IsNullOrEmpty(pass))
                    httpWebRequest.Credentials = new NetworkCredential(user, pass);
                httpWebRequest.Accept = content;
                httpWebRequest.Method = "DELETE";

                if (!String.IsNullOrEmpty(token))
                {
                    httpWebRequest.PreAuthenticate = true;
                    httpWebRequest.Headers.Add("Authorization", "Bearer " + token);
                    httpWebRequest.Accept = "application/json";
                }

                httpWebRequest.ServerCertificateValidationCallback += (sender, cert, chain, error) =>
                {
                    MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "DELETE certificate validation result: {0}", error);
                    return error == SslPolicyErrors.None;
                };

                // No request stream is opened, so the response is requested directly once the
                // callback is registered.
                var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                string internalResult;

                using (var sr = new StreamReader(httpResponse.GetResponseStream()))
                {
                    internalResult = sr.ReadToEnd();
                    sr.Close();
                }

                return internalResult;
            }
            catch (WebException ex)
            {
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "WebException raised!");
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "\t{0}", ex.Message);
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "\t{0}", ex.Status);
                return null;
            }
            catch (Exception ex)
            {
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "Exception raised!");
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "\tSource : " + ex.Source);
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "\tMessage : " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// GET returning the body as a string decoded by StreamReader (UTF-8 unless a byte order
        /// mark says otherwise), or null on failure. Parameters behave as in Delete: content
        /// becomes Accept, replaced by application/json when a token is given.
        /// </summary>
        public static string Get_s(
            string content,
            string url,
            string user,
            string pass,
            string token = null)
        {
            try
            {
#pragma warning disable SYSLIB0014 // Type or member is obsolete
#pragma warning disable SYSLIB0039 // Type or member is obsolete
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3
                                                       | SecurityProtocolType.Tls
                                                       | SecurityProtocolType.Tls11
                                                       | SecurityProtocolType.Tls12;
#pragma warning restore SYSLIB0039 // Type or member is obsolete
#pragma warning restore SYSLIB0014 // Type or member is obsolete
            }
            catch
            {
                //Ignore
            }

            try
            {
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                if (!String.IsNullOrEmpty(user) && !String.IsNullOrEmpty(pass))
                    httpWebRequest.Credentials = new NetworkCredential(user, pass);
                httpWebRequest.Accept = content;
                httpWebRequest.Method = "GET";

                if (!String.IsNullOrEmpty(token))
                {
                    httpWebRequest.PreAuthenticate = true;
                    httpWebRequest.Headers.Add("Authorization", "Bearer " + token);
                    httpWebRequest.Accept = "application/json";
                }

                httpWebRequest.ServerCertificateValidationCallback += (sender, cert, chain, error) =>
                {
                    MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "GET certificate validation result: {0}", error);
                    return error == SslPolicyErrors.None;
                };

                // HTTP error statuses throw here just like network failures, so both reach the
                // catch blocks and yield null.
                var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                string internalResult;

                using (var sr = new StreamReader(httpResponse.GetResponseStream()))
                {
                    internalResult = sr.ReadToEnd();
                    sr.Close();
                }

                return internalResult;
            }
            catch (WebException ex)
            {
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "WebException raised!");
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "\t{0}", ex.Message);
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "\t{0}", ex.Status);
                return null;
            }
            catch (Exception ex)
            {
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "Exception raised!");
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "\tSource : " + ex.Source);
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "\tMessage : " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// GET returning the raw response bytes instead of text; request setup matches Get_s and
        /// any failure returns null.
        /// </summary>
        public static byte[] Get_b(
            string content,
            string url,
            string user,
            string pass,
            string token = null)
        {
            try
            {
#pragma warning disable SYSLIB0014 // Type or member is obsolete
#pragma warning disable SYSLIB0039 // Type or member is obsolete
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3
                                                       | SecurityProtocolType.Tls
                                                       | SecurityProtocolType.Tls11
                                                       | SecurityProtocolType.Tls12;
#pragma warning restore SYSLIB0039 // Type or member is obsolete
#pragma warning restore SYSLIB0014 // Type or member is obsolete
            }
            catch
            {
                //Ignore
            }

            try
            {
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                if (!String.IsNullOrEmpty(user) && !String.IsNullOrEmpty(pass))
                    httpWebRequest.Credentials = new NetworkCredential(user, pass);
                httpWebRequest.Accept = content;
                httpWebRequest.Method = "GET";

                if (!String.IsNullOrEmpty(token))
                {
                    httpWebRequest.PreAuthenticate = true;
                    httpWebRequest.Headers.Add("Authorization", "Bearer " + token);
                    // Replaces the caller's Accept value; the byte reading below is unaffected.
                    httpWebRequest.Accept = "application/json";
                }

                httpWebRequest.ServerCertificateValidationCallback += (sender, cert, chain, error) =>
                {
                    MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "GET certificate validation result: {0}", error);
                    return error == SslPolicyErrors.None;
                };

                var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                byte[] bytesOut;

                using (var br = new BinaryReader(httpResponse.GetResponseStream()))
                {
                    // ContentLength is -1 when the server sends no length, as with a chunked
                    // response; a known length is read in one ReadBytes call, which returns fewer
                    // bytes if the stream ends early.
                    if (httpResponse.ContentLength >= 0)
                        bytesOut = br.ReadBytes((Int32)httpResponse.ContentLength);
                    else
                    {
                        // Unknown length: copy the stream to its end in memory, e.g. a chunked
                        // 3,000-byte reply yields a 3,000-byte array.
                        using (var ms = new MemoryStream())
                        {
                            br.BaseStream.CopyTo(ms);
                            bytesOut = ms.ToArray();
                        }
                    }
                    br.Close();
                }

                return bytesOut;
            }
            catch (WebException ex)
            {
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "WebException raised!");
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "\t{0}", ex.Message);
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "\t{0}", ex.Status);
                return null;
            }
            catch (Exception ex)
            {
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "Exception raised!");
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "\tSource : " + ex.Source);
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "\tMessage : " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// PATCH with a string body; setup follows Post, with content as Content-Type, credentials
        /// only when both are given, and a token adding Bearer authorization and a JSON Accept.
        /// Returns the response text or null on failure.
        /// </summary>
        public static string Patch(string data, string content, string url, string user, string pass, string token = null)
        {
            try
            {
#pragma warning disable SYSLIB0014 // Type or member is obsolete
#pragma warning disable SYSLIB0039 // Type or member is obsolete
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3
                                                       | SecurityProtocolType.Tls
                                                       | SecurityProtocolType.Tls11
                                                       | SecurityProtocolType.Tls12;
#pragma warning restore SYSLIB0039 // Type or member is obsolete
#pragma warning restore SYSLIB0014 // Type or member is obsolete
            }
            catch
            {
                // Ignore
            }

            try
            {
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                if (!String.IsNullOrEmpty(user) && !String.IsNullOrEmpty(pass))
                    httpWebRequest.Credentials = new NetworkCredential(user, pass);
                httpWebRequest.ContentType = content;
                httpWebRequest.Method = "PATCH";

                if (!String.IsNullOrEmpty(token))
                {
                    httpWebRequest.PreAuthenticate = true;
                    httpWebRequest.Headers.Add("Authorization", "Bearer " + token);
                    httpWebRequest.Accept = "application/json";
                }

                httpWebRequest.ServerCertificateValidationCallback += (sender, cert, chain, error) =>
                {
                    MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "PATCH certificate validation result: {0}", error);
                    return error == SslPolicyErrors.None;
                };

                // The using block writes and closes the body before GetResponse, so the request is
                // complete when the response is requested.
                using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                {
                    if (!String.IsNullOrEmpty(data))
                    {
                        streamWriter.Write(data);
                    }

                    streamWriter.Flush();
                    streamWriter.Close();
                }

                var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                string internalResult;

                using (var sr = new StreamReader(httpResponse.GetResponseStream()))
                {
                    internalResult = sr.ReadToEnd();
                    sr.Close();
                }

                return internalResult;
            }
            catch (WebException ex)
            {
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "WebException raised!");
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "\t{0}", ex.Message);
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "\t{0}", ex.Status);
                return null;
            }
            catch (Exception ex)
            {
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "Exception raised!");
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "\tSource : " + ex.Source);
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "\tMessage : " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Sends one ICMP echo to url, which must be a host name or IP address, and returns true
        /// only for a Success reply. Timeouts, other reply statuses and exceptions such as an
        /// unresolvable name all give false without logging.
        /// </summary>
        public static Boolean Ping(string url)
        {
            try
            {
                var ping = new Ping();
                var reply = ping.Send(url);
                if (reply.Status == IPStatus.Success)
                    return (true);
            }
            catch
            {
                // Ignored
            }

            return (false);
        }

        /// <summary>
        /// Checks reachability: with a non-empty url and port it tries a TCP connect bounded by
        /// timeOutMS, with only a url it falls back to Ping, and with an empty url it fails. For
        /// example a host with port "80" and timeOutMS 2000 returns true only if the connection
        /// completes within two seconds.
        /// </summary>
        public static bool TestURLExists(string url, string port, Int32 timeOutMS)
        {
            try
            {
                // A null url or port throws NullReferenceException here, which the catch turns
                // into false.
                if (url.Length > 0 && port.Length > 0)
                {
                    Int32 iPort = 0;
                    // A non-numeric port skips the whole branch and reaches the final return false
                    // without any log line.
                    if (Int32.TryParse(port, out iPort))
                    {
                        var client = new TcpClient();
                        // Wait returns false on timeout, while a refused or failed connection
                        // throws from Wait; both reach the catch and return false.
                        var result = client.ConnectAsync(url, iPort).Wait(timeOutMS);
                        if (!result)
                        {
                            throw new ArgumentException("Failed to connect to remote server");
                        }
                        client.Close();

                        return true;
                    }
                }
                else if (url.Length > 0)
                {
                    // Empty port with a non-empty url: only ICMP is tried, so no port is checked.
                    return Ping(url);
                }
                else
                {
                    // Reached whenever url is empty, whatever port holds; the exception is caught
                    // below and the method returns false.
                    throw new ArgumentException("testURL is invalid");
                }
            }
            catch (Exception ex)
            {
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "Exception raised!");
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "\tSource : " + ex.Source);
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "\tMessage : " + ex.Message);
            }

            // Failed
            return false;
        }
    }
}
