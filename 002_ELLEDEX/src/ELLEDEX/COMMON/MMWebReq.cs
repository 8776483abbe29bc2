/*
 * Wraps HttpWebRequest in blocking helpers that each send one HTTP request and return the response
 * body, as text or (for Get_b) as bytes, plus two reachability probes built on an ICMP ping and a
 * timed TCP connect. Every request helper follows the same path: set the process-wide
 * ServicePointManager protocol, create the request, apply optional credentials, a bearer token or
 * a custom header, attach a per-request certificate callback, write a body where the verb carries
 * one, and read the whole response. Failures do not propagate: each helper logs through
 * MMDebug.ConsoleWriteLineDbg and returns null, or false for the probes, so callers must treat
 * null as failure. The only shared state is the static ServicePointManager setting, which every
 * request call rewrites.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Net.NetworkInformation;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Net.Sockets;

namespace ELLEDEX.COMMON
{
    //*****************************************************************************
    //*****************************************************************************
    public static class MMWebReq
    {
        //*****************************************************************************
        // POST
        //*****************************************************************************
        public static string Post_with_header(string data, string content, string url, string method, string[] headers)
        {
            // Sends data using the caller's method and at most one custom header. Because
            // GetRequestStream is always called, method must be a verb that allows a body; for GET
            // or HEAD that call throws ProtocolViolationException, which the general catch turns
            // into null.
            try
            {
                HttpWebRequest httpWebRequest;
                // SecurityProtocol is static and process-wide, so this assignment also affects
                // every other request in the process. Any exception from it is swallowed, so the
                // request is still attempted with whatever setting is already in place.
                try
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;
                }
                catch { }

                // WebRequest.Create picks the request class from the URL scheme. For a scheme that
                // does not produce an HttpWebRequest, the cast yields null and the next line
                // throws; a malformed URL throws UriFormatException here. Both end in the general
                // catch and return null.
                httpWebRequest = WebRequest.Create(url) as HttpWebRequest;
                httpWebRequest.ContentType = content;
                httpWebRequest.Method = method;

                if (headers != null)
                {
                    // The array is read as one name/value pair and is used only when it has
                    // exactly two elements. For example, {"X-Api-Key","abc"} adds one header,
                    // while a one- or four-element array adds nothing. A restricted name such as
                    // Accept or Content-Length makes Headers.Add throw, which ends in a null
                    // result.
                    if (headers.Length == 2)
                    {
                        httpWebRequest.Headers.Add(headers[0], headers[1]);
                    }
                }

                // The callback is attached to this request only, not to ServicePointManager, so it
                // leaves validation for other requests unchanged. It accepts a certificate only
                // when there is no name mismatch, chain error or missing certificate. Returning
                // false fails the TLS handshake, which surfaces as a WebException from
                // GetRequestStream or GetResponse.
                httpWebRequest.ServerCertificateValidationCallback += delegate (object sender,
                                                                        X509Certificate cert,
                                                                        X509Chain chain,
                                                                        SslPolicyErrors error)
                {
                    if (error == SslPolicyErrors.None)
                        return (true);

                    MMDebug.ConsoleWriteLineDbg(1,
                        ConsoleColor.Black,
                        "Rejecting POST certificate error: " + error);
                    return (false);
                };

                // ContentType, Method and the headers must all be set before this call, because
                // HttpWebRequest refuses property changes once the request stream has been
                // obtained. Obtaining the stream is also what opens the connection and runs the
                // TLS handshake.
                using (StreamWriter streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                {
                    // When data is null or empty, the stream is still opened and closed, so the
                    // request goes out with an empty body rather than being skipped. StreamWriter
                    // encodes the text as UTF-8 by default.
                    if (!string.IsNullOrEmpty(data))
                        streamWriter.Write(data);

                    // The body must be fully written and the stream closed before GetResponse is
                    // called. The using block would also dispose the writer, so the explicit Close
                    // repeats that.
                    streamWriter.Flush();
                    streamWriter.Close();
                }

                // GetResponse blocks until the server answers. It throws a WebException for
                // non-success status codes such as 404 or 500, so those return null instead of the
                // error body.
                HttpWebResponse httpResponse = httpWebRequest.GetResponse() as HttpWebResponse;
                // ReadToEnd holds the whole body in memory and decodes it as UTF-8 unless a byte
                // order mark indicates another encoding.
                using (StreamReader streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    var result = streamReader.ReadToEnd();
                    streamReader.Close();
                    return result;
                }
            }
            catch (WebException web)
            {
                // Transport and protocol failures (name resolution, refused connection, rejected
                // certificate, HTTP error status, timeout) are logged with their message and
                // WebExceptionStatus, for example ProtocolError for an HTTP error code. The caller
                // only sees null.
                MMDebug.ConsoleWriteLineDbg(1,
                                            ConsoleColor.Black,
                                            "WebException raised!");

                MMDebug.ConsoleWriteLineDbg(1,
                                            ConsoleColor.Black,
                                            "\t{0}", web.Message);
                MMDebug.ConsoleWriteLineDbg(1,
                                            ConsoleColor.Black,
                                            "\t{0}", web.Status);
                return null;
            }
            catch (Exception e)
            {
                // Any other exception, such as an invalid URL, a null cast result or a rejected
                // header, is logged with its source and message. It is likewise mapped to null.
                MMDebug.ConsoleWriteLineDbg(1,
                                            ConsoleColor.Black,
                                            "Exception raised!");

                MMDebug.ConsoleWriteLineDbg(1,
                                            ConsoleColor.Black,
                                            "\tSource : " + e.Source);
                MMDebug.ConsoleWriteLineDbg(1,
                                            ConsoleColor.Black,
                                            "\tMessage : " + e.Message);

                return null;
            }
        }

        //*****************************************************************************
        public static string Post(string data, string content, string url, string user, string pass, string token = null)
        {
            // Sends data as a POST with optional credentials and/or a bearer token, and returns
            // the response text or null. Credentials are attached only when both user and pass are
            // non-empty, so user "admin" with pass "" sends none.
            try
            {
                try
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;
                }
                catch { }

                var httpWebRequest = WebRequest.Create(url) as HttpWebRequest;
                // A NetworkCredential is not sent up front: HttpWebRequest supplies it only in
                // answer to an authentication challenge, so the first attempt to a URI goes out
                // without it.
                if (!string.IsNullOrEmpty(user) && !string.IsNullOrEmpty(pass))
                    httpWebRequest.Credentials = new NetworkCredential(user, pass);

                httpWebRequest.ContentType = content;
                httpWebRequest.Method = "POST";

                // A null or empty token leaves the request unchanged. A non-empty token adds
                // "Authorization: Bearer <token>" and sets Accept to application/json; in Delete
                // and the Get helpers, this replaces the Accept value taken from content.
                if (token != null)
                {
                    if (token.Length > 0)
                    {
                        // PreAuthenticate applies to the NetworkCredential mechanism. The bearer
                        // header added next is sent on this request either way.
                        httpWebRequest.PreAuthenticate = true;
                        httpWebRequest.Headers.Add("Authorization", "Bearer " + token);
                        httpWebRequest.Accept = "application/json";
                    }
                }

                // The same per-request rule as in Post_with_header applies: only a certificate
                // with no SslPolicyErrors is accepted.
                httpWebRequest.ServerCertificateValidationCallback += delegate (object sender,
                                                                    X509Certificate cert,
                                                                    X509Chain chain,
                                                                    SslPolicyErrors error)
                {
                    if (error == SslPolicyErrors.None)
                        return (true);

                    MMDebug.ConsoleWriteLineDbg(1,
                        ConsoleColor.Black,
                        "Rejecting POST certificate error: " + error);
                    return (false);
                };

                using (StreamWriter streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                {
                    if (!string.IsNullOrEmpty(data))
                        streamWriter.Write(data);

                    streamWriter.Flush();
                    streamWriter.Close();
                }

                HttpWebResponse httpResponse = httpWebRequest.GetResponse() as HttpWebResponse;
                using (StreamReader streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    var result = streamReader.ReadToEnd();
                    streamReader.Close();
                    return result;
                }
            }
            catch (WebException web)
            {
                // Every failure returns null, while a successful response with no body returns an
                // empty string. Callers can tell these apart only by checking null versus empty.
                MMDebug.ConsoleWriteLineDbg(1,
                                            ConsoleColor.Black,
                                            "WebException raised!");

                MMDebug.ConsoleWriteLineDbg(1,
                                            ConsoleColor.Black,
                                            "\t{0}", web.Message);
                MMDebug.ConsoleWriteLineDbg(1,
                                            ConsoleColor.Black,
                                            "\t{0}", web.Status);
                return null;
            }
            catch (Exception e)
            {
                MMDebug.ConsoleWriteLineDbg(1,
                                            ConsoleColor.Black,
                                            "Exception raised!");

                MMDebug.ConsoleWriteLineDbg(1,
                                            ConsoleColor.Black,
                                            "\tSource : " + e.Source);
                MMDebug.ConsoleWriteLineDbg(1,
                                            ConsoleColor.Black,
                                            "\tMessage : " + e.Message);

                return null;
            }
        }

        //*****************************************************************************
        public static string Delete(string content, string url, string user, string pass, string token = null)
        {

            // Sends a DELETE with no request body and returns the response text or null. Here
            // content becomes the Accept header, not ContentType.
            try
            {
                try
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;
                }
                catch { }

                var httpWebRequest = WebRequest.Create(url) as HttpWebRequest;
                if (!string.IsNullOrEmpty(user) && !string.IsNullOrEmpty(pass))
                    httpWebRequest.Credentials = new NetworkCredential(user, pass);

                // For example, content "text/plain" with token null sends "Accept: text/plain",
                // but with token "abc" the token block replaces it with application/json.
                httpWebRequest.Accept = content;
                httpWebRequest.Method = "DELETE";

                if (token != null)
                {
                    if (token.Length > 0)
                    {
                        httpWebRequest.PreAuthenticate = true;
                        httpWebRequest.Headers.Add("Authorization", "Bearer " + token);
                        httpWebRequest.Accept = "application/json";
                    }
                }

                httpWebRequest.ServerCertificateValidationCallback += delegate (object sender,
                                                                    X509Certificate cert,
                                                                    X509Chain chain,
                                                                    SslPolicyErrors error)
                {
                    if (error == SslPolicyErrors.None)
                        return (true);

                    MMDebug.ConsoleWriteLineDbg(1,
                        ConsoleColor.Black,
                        "Rejecting DELETE certificate error: " + error);
                    return (false);
                };

                // No request stream is opened, so GetResponse sends the request directly without a
                // body.
                HttpWebResponse httpResponse = httpWebRequest.GetResponse() as HttpWebResponse;
                using (StreamReader streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    var result = streamReader.ReadToEnd();
                    streamReader.Close();
                    return result;
                }

            }
            catch (WebException web)
            {
                MMDebug.ConsoleWriteLineDbg(1,
                                            ConsoleColor.Black,
                                            "WebException raised!");

                MMDebug.ConsoleWriteLineDbg(1,
                                            ConsoleColor.Black,
                                            "\t{0}", web.Message);
                MMDebug.ConsoleWriteLineDbg(1,
                                            ConsoleColor.Black,
                                            "\t{0}", web.Status);
                return null;
            }
            catch (Exception e)
            {
                MMDebug.ConsoleWriteLineDbg(1,
                                            ConsoleColor.Black,
                                            "Exception raised!");

                MMDebug.ConsoleWriteLineDbg(1,
                                            ConsoleColor.Black,
                                            "\tSource : " + e.Source);
                MMDebug.ConsoleWriteLineDbg(1,
                                            ConsoleColor.Black,
                                            "\tMessage : " + e.Message);

                return null;
            }
        }

        //*****************************************************************************
        public static string Get_s(string content, string url, string user, string pass, string token = null)
        {

            // Performs a GET and returns the body as text, or null. The parameters work as in
            // Delete; nxFunc.nxGetMajorVersion calls this with null user and pass, so no
            // credentials are attached there.
            try
            {
                try
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;
                }
                catch { }

                var httpWebRequest = WebRequest.Create(url) as HttpWebRequest;
                if (!string.IsNullOrEmpty(user) && !string.IsNullOrEmpty(pass))
                    httpWebRequest.Credentials = new NetworkCredential(user, pass);

                httpWebRequest.Accept = content;
                httpWebRequest.Method = "GET";

                if (token != null)
                {
                    if (token.Length > 0)
                    {
                        httpWebRequest.PreAuthenticate = true;
                        httpWebRequest.Headers.Add("Authorization", "Bearer " + token);
                        httpWebRequest.Accept = "application/json";
                    }
                }
                httpWebRequest.ServerCertificateValidationCallback += delegate (object sender,
                                                                    X509Certificate cert,
                                                                    X509Chain chain,
                                                                    SslPolicyErrors error)
                {
                    if (error == SslPolicyErrors.None)
                        return (true);

                    MMDebug.ConsoleWriteLineDbg(1,
                        ConsoleColor.Black,
                        "Rejecting GET certificate error: " + error);
                    return (false);
                };

                // A GET cannot have a request stream (GetRequestStream would throw
                // ProtocolViolationException), so this helper goes straight to GetResponse.
                HttpWebResponse httpResponse = httpWebRequest.GetResponse() as HttpWebResponse;

                using (StreamReader streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    var result = streamReader.ReadToEnd();
                    streamReader.Close();
                    return result;
                }

            }
            catch (WebException web)
            {
                MMDebug.ConsoleWriteLineDbg(1,
                                            ConsoleColor.Black,
                                            "WebException raised!");

                MMDebug.ConsoleWriteLineDbg(1,
                                            ConsoleColor.Black,
                                            "\t{0}", web.Message);
                MMDebug.ConsoleWriteLineDbg(1,
                                            ConsoleColor.Black,
                                            "\t{0}", web.Status);
                return null;
            }
            catch (Exception e)
            {
                MMDebug.ConsoleWriteLineDbg(1,
                                            ConsoleColor.Black,
                                            "Exception raised!");

                MMDebug.ConsoleWriteLineDbg(1,
                                            ConsoleColor.Black,
                                            "\tSource : " + e.Source);
                MMDebug.ConsoleWriteLineDbg(1,
                                            ConsoleColor.Black,
                                            "\tMessage : " + e.Message);

                return null;
            }
        }

        //*****************************************************************************
        public static byte[] Get_b(string content, string url, string user, string pass, string token = null)
        {

            // Performs a GET with the same request setup as Get_s, but returns the raw body bytes
            // without any text decoding.
            try
            {
                try
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;
                }
                catch { }

                var httpWebRequest = WebRequest.Create(url) as HttpWebRequest;
                if (!string.IsNullOrEmpty(user) && !string.IsNullOrEmpty(pass))
                    httpWebRequest.Credentials = new NetworkCredential(user, pass);

                httpWebRequest.Accept = content;
                httpWebRequest.Method = "GET";

                if (token != null)
                {
                    if (token.Length > 0)
                    {
                        httpWebRequest.PreAuthenticate = true;
                        httpWebRequest.Headers.Add("Authorization", "Bearer " + token);
                        httpWebRequest.Accept = "application/json";
                    }
                }
                httpWebRequest.ServerCertificateValidationCallback += delegate (object sender,
                                                                    X509Certificate cert,
                                                                    X509Chain chain,
                                                                    SslPolicyErrors error)
                {
                    if (error == SslPolicyErrors.None)
                        return (true);

                    MMDebug.ConsoleWriteLineDbg(1,
                        ConsoleColor.Black,
                        "Rejecting GET certificate error: " + error);
                    return (false);
                };

                HttpWebResponse response = httpWebRequest.GetResponse() as HttpWebResponse;

                byte[] fileBytes;
                using (BinaryReader reader = new BinaryReader(response.GetResponseStream()))
                { 
                    // ContentLength is -1 when the response has no Content-Length header (for
                    // example, with chunked transfer); the stream is then copied into a
                    // MemoryStream until it ends. With a known length such as 2048,
                    // ReadBytes(2048) returns up to 2048 bytes, fewer if the stream ends first. A
                    // length of 0 returns an empty array, not null.
                    if (response.ContentLength >= 0)
                    {
                        fileBytes = reader.ReadBytes((int)response.ContentLength);
                    }
                    else
                    {
                        using (MemoryStream memoryStream = new MemoryStream())
                        {
                            reader.BaseStream.CopyTo(memoryStream);
                            fileBytes = memoryStream.ToArray();
                        }
                    }
                    reader.Close();
                }

                return fileBytes;
            }
            catch (WebException web)
            {
                MMDebug.ConsoleWriteLineDbg(1,
                                            ConsoleColor.Black,
                                            "WebException raised!");

                MMDebug.ConsoleWriteLineDbg(1,
                                            ConsoleColor.Black,
                                            "\t{0}", web.Message);
                MMDebug.ConsoleWriteLineDbg(1,
                                            ConsoleColor.Black,
                                            "\t{0}", web.Status);
                return null;
            }
            catch (Exception e)
            {
                MMDebug.ConsoleWriteLineDbg(1,
                                            ConsoleColor.Black,
                                            "Exception raised!");

                MMDebug.ConsoleWriteLineDbg(1,
                                            ConsoleColor.Black,
                                            "\tSource : " + e.Source);
                MMDebug.ConsoleWriteLineDbg(1,
                                            ConsoleColor.Black,
                                            "\tMessage : " + e.Message);

                return null;
            }
        }

        //*****************************************************************************
        public static string Patch(string data, string content, string url, string user, string pass, string token = null)
        {
            // Sends data with the PATCH verb. Credentials, token, certificate check, body writing
            // and the null-on-failure result all follow the same rules as Post.
            try
            {
                try
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;
                }
                catch { }

                var httpWebRequest = WebRequest.Create(url) as HttpWebRequest;
                if (!string.IsNullOrEmpty(user) && !string.IsNullOrEmpty(pass))
                    httpWebRequest.Credentials = new NetworkCredential(user, pass);

                // Here content is the ContentType of the body written below, as in Post; in Delete
                // and the Get helpers, content is the Accept header.
                httpWebRequest.ContentType = content;
                httpWebRequest.Method = "PATCH";

                if (token != null)
                {
                    if (token.Length > 0)
                    {
                        httpWebRequest.PreAuthenticate = true;
                        httpWebRequest.Headers.Add("Authorization", "Bearer " + token);
                        httpWebRequest.Accept = "application/json";
                    }
                }

                httpWebRequest.ServerCertificateValidationCallback += delegate (object sender,
                                                                    X509Certificate cert,
                                                                    X509Chain chain,
                                                                    SslPolicyErrors error)
                {
                    if (error == SslPolicyErrors.None)
                        return (true);

                    MMDebug.ConsoleWriteLineDbg(1,
                        ConsoleColor.Black,
                        "Rejecting PATCH certificate error: " + error);
                    return (false);
                };

                using (StreamWriter streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                {
                    if (!string.IsNullOrEmpty(data))
                        streamWriter.Write(data);

                    streamWriter.Flush();
                    streamWriter.Close();
                }

                HttpWebResponse httpResponse = httpWebRequest.GetResponse() as HttpWebResponse;
                using (StreamReader streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    var result = streamReader.ReadToEnd();
                    streamReader.Close();
                    return result;
                }
            }
            catch (WebException web)
            {
                MMDebug.ConsoleWriteLineDbg(1,
                                            ConsoleColor.Black,
                                            "WebException raised!");

                MMDebug.ConsoleWriteLineDbg(1,
                                            ConsoleColor.Black,
                                            "\t{0}", web.Message);
                MMDebug.ConsoleWriteLineDbg(1,
                                            ConsoleColor.Black,
                                            "\t{0}", web.Status);
                return null;
            }
            catch (Exception e)
            {
                MMDebug.ConsoleWriteLineDbg(1,
                                            ConsoleColor.Black,
                                            "Exception raised!");

                MMDebug.ConsoleWriteLineDbg(1,
                                            ConsoleColor.Black,
                                            "\tSource : " + e.Source);
                MMDebug.ConsoleWriteLineDbg(1,
                                            ConsoleColor.Black,
                                            "\tMessage : " + e.Message);

                return null;
            }
        }

        //*****************************************************************************
        public static bool Ping(string url)
        {
            // Sends one ICMP echo to url, which must be a bare host name or IP address; a value
            // with a scheme or path makes Send throw. Send waits with its default timeout. The
            // method returns true only for IPStatus.Success, and false for any other status or any
            // exception, such as an unresolvable host.
            try
            {
                Ping ping = new Ping();

                PingReply pingReply = ping.Send(url);

                if (pingReply.Status == IPStatus.Success)
                {
                    return true;
                }
            }
            catch { }

            return false;
        }

        //*****************************************************************************
        public static bool TestURLExists(string url, string port, int timeOutMS)
        {
            // Checks reachability in one of two ways. With a port, it opens a TCP connection to
            // url:port within timeOutMS; with an empty port, it pings url and ignores timeOutMS.
            // The result is false unless the chosen check succeeds.
            bool testExists = false;

            try
            {
                // For example, ("host","8080",500) tries a TCP connect, ("host","",500) pings, and
                // ("","80",500) reaches the final throw and is logged. A null url or port throws
                // NullReferenceException here, which is caught, so the result is false.
                if((url.Length > 0)&&(port.Length > 0))
                {
                    int p = 0;

                    // A port that fails to parse, such as "80a", leaves testExists false without
                    // an exception or log entry. A value that parses but is out of range, such as
                    // "70000", is rejected by ConnectAsync with an exception, which is logged and
                    // returns false.
                    if(int.TryParse(port, out p))
                    {
                        TcpClient c = new TcpClient();

                        // Wait returns false when the connect has not finished within timeOutMS. A
                        // connect that fails sooner (refused, unknown host) makes Wait throw an
                        // AggregateException instead. Both cases reach the catch; a timeOutMS of
                        // -1 waits without limit.
                        if (!c.ConnectAsync(url, p).Wait(timeOutMS))
                        {
                            throw new ArgumentException("Failed to connect to remote server");
                        }

                        c.Close();

                        // true is set only after a completed connect and close, so it means a
                        // listener accepted a TCP connection. No data is exchanged.
                        testExists = true;
                    }
                }
                else if(url.Length > 0)
                {
                    // timeOutMS is not passed on, so this branch can take as long as Ping's
                    // default wait.
                    testExists = Ping(url);
                }
                else
                {
                    throw new ArgumentException("testURL is invalid");
                }
            }
            catch (Exception e)
            {
                // Every exception, including the two thrown on purpose above, is logged and
                // swallowed, so the method returns false.
                MMDebug.ConsoleWriteLineDbg(1,
                                            ConsoleColor.Black,
                                            "Exception raised!");

                MMDebug.ConsoleWriteLineDbg(1,
                                            ConsoleColor.Black,
                                            "\tSource : " + e.Source);
                MMDebug.ConsoleWriteLineDbg(1,
                                            ConsoleColor.Black,
                                            "\tMessage : " + e.Message);
            }

            return testExists;
        }

        //*****************************************************************************
    }
    //*****************************************************************************
    //*****************************************************************************
}
