/*
 * Signs users in and out of the web application with both a cookie and a JWT. Login finds the user
 * in the list from MMComposer, checks the role and the encrypted password, and hands a match to
 * CreateCookieAndToken. That method issues a one-hour cookie sign-in and returns a bearer token
 * signed with JwtSigningKey. Login_APIToken unpacks credentials from an Authorization header and
 * sends them through Login in admin-only mode. GetTokenClaims later validates such tokens against
 * the same in-memory key, so tokens issued before a restart no longer validate.
 */
using LantaTec.Properties;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Http;
using Microsoft.IdentityModel.Tokens;
using ELLEDEX.COMMON;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using System.Text;

namespace LantaTec
{
    /// <summary>
    /// The only shared state is JwtSigningKey, a 44-character Base64 text of 32 random bytes; the
    /// bytes of that text, not the 32 raw bytes, are the HMAC key in both GetJwtToken and
    /// GetTokenClaims.
    /// </summary>
    public static class MMLogin
    {
        // The tokens' signing key, new at each start.
        internal static readonly string JwtSigningKey = Convert.ToBase64String(System.Security.Cryptography.RandomNumberGenerator.GetBytes(32));

        //
        //   logout
        //
        public static string Logout(HttpContext httpContext)
        {
            try
            {
                // Remove Auth cookies before logout
                if (httpContext.Request.Cookies.Count > 0)
                {
                    // Matches cookies whose names contain either marker anywhere, so the
                    // cookie-auth cookie and the session cookie are both caught here.
                    var authCookies = httpContext.Request.Cookies
                        .Where(c =>
                            c.Key.Contains(".AspNetCore.")
                            || c.Key.Contains("Microsoft.Authentication"));

                    foreach (var cookie in authCookies)
                    {
                        httpContext.Response.Cookies.Delete(cookie.Key);
                    }
                }

                // Remove Session cookie
                foreach (var cookie in httpContext.Request.Cookies.Keys)
                {
                    if (cookie == ".AspNetCore.Session")
                        httpContext.Response.Cookies.Delete(cookie);
                }

                // Blocks until the cookie scheme has written its sign-out, before the session and
                // the request's user are cleared.
                httpContext.SignOutAsync(CookieAuthenticationDefaults.AuthenticationScheme).Wait();
                httpContext.Session.Clear();
                httpContext.User = null;
            }
            catch (Exception e)
            {
                // Failures are only logged, so the caller still gets the success response below.
                MMDebug.ConsoleWriteLineDbg(DebugType.Error, ConsoleColor.Black, String.Format("Logout exception {0}", e.Message));
            }
            return MMJsonHelper.WebResponse(0, strings.MM_SUCCESS ?? "", null);
        }
        //
        //   login
        public static string Login(HttpContext httpContext, bool bAdminOnly, string username, string password)
        {
            try
            {
                // With login disabled the reply carries code 0 and a message rather than 401, and
                // no cookie or token is issued.
                if (Program._loginEnable == 0)
                    return MMJsonHelper.WebResponse(0, "Login not enabled", null);

                List<MM_USER> users = MMComposer.GetUserList();
                foreach (MM_USER user in users)
                {
                    // Exact, case-sensitive comparison of the user name.
                    if (user.MM_USR_USERNAME == username)
                    {
                        // The stored password is the encrypted form, so the entered password is
                        // encrypted with the same per-username salt and the results are compared.
                        if ((bAdminOnly && user.MM_USR_ROLE != "Administrator")
                        || (MMCipher.Encrypt(password, username, MMCipher.GetSalt(username)) != user.MM_USR_PASSWORD))
                        {
                            // Stops at the first user with this name; a role or password mismatch
                            // falls through to the 401 response.
                            break;
                        }
                        return CreateCookieAndToken(httpContext, user);
                    }
                }
            }
            catch (Exception e)
            {
                MMDebug.ConsoleWriteLineDbg(DebugType.Error, ConsoleColor.Black, String.Format("Login exception {0}", e.ToString()));
                MMJsonHelper.WebResponse(401, strings.MM_ERROR + ": " + strings.MM_UNAUTHORIZED + " " + e.Message, null);
            }
            // Reached for an unknown user, a wrong password, a non-administrator in admin-only
            // mode, or any exception.
            return MMJsonHelper.WebResponse(401, strings.MM_ERROR + ": " + strings.MM_UNAUTHORIZED, null);
        }

        //
        // Login for LWS API
        // Auth header required
        public static string Login_APIToken(HttpContext httpContext)
        {
            try
            {
                string auth = httpContext.Request.Headers["Authorization"].ToString();
                // A missing header gives an empty string, which fails this test and leads to 401.
                if (auth.StartsWith("Basic", StringComparison.OrdinalIgnoreCase))
                {
                    // Expects "Basic <user>:<password>" with each half Base64-encoded on its own
                    // and then URL-unescaped after decoding.
                    string encodedUsernamePassword = auth.Substring("Basic ".Length).Trim();
                    string[] temp = encodedUsernamePassword.Split(':');
                    // Any other split, such as no colon or two colons, returns 401.
                    if (temp.Length == 2)
                    {
                        string decodedUsername = Uri.UnescapeDataString(MMIPHelper.DecodeBase64(temp[0]));
                        string decodedPassword = Uri.UnescapeDataString(MMIPHelper.DecodeBase64(temp[1]));
                        // Only an Administrator can log in through this API path.
                        return Login(httpContext, bAdminOnly:true, decodedUsername, decodedPassword);
                    }
                }
            }
            catch (Exception e)
            {
                MMDebug.ConsoleWriteLineDbg(DebugType.Error, ConsoleColor.Black, String.Format("MMComposer Login() exception {0}", e.ToString()));
                MMJsonHelper.WebResponse(401, strings.MM_ERROR + ": " + strings.MM_UNAUTHORIZED + " " + e.Message, null);
            }
            return MMJsonHelper.WebResponse(401, strings.MM_ERROR + ": " + strings.MM_UNAUTHORIZED, null);
        }

        static string CreateCookieAndToken(HttpContext httpContext, MM_USER loginUser)
        {
            // Create Auth Token
            TimeSpan _expireSeconds = TimeSpan.FromMinutes(60*1);
            // Sixty minutes, so 3600 seconds; the token and the cookie below expire at the same
            // moment.
            JwtSecurityToken jwt_token = MMLogin.GetJwtToken(
                JwtSigningKey,
                "https://appliance.example",
                "https://appliance.example",
                _expireSeconds,
                new[]
                {
                new Claim("mm_user", loginUser.MM_USR_USERNAME),
                new Claim("mm_role", loginUser.MM_USR_ROLE),
            });
            // Create Auth Cookie
            ClaimsIdentity identity = new ClaimsIdentity(CookieAuthenticationDefaults.AuthenticationScheme,
                ClaimTypes.Name, ClaimTypes.Role);
            // The cookie identity carries the same two claims as the JWT.
            identity.AddClaim(new Claim("mm_user", loginUser.MM_USR_USERNAME));
            identity.AddClaim(new Claim("mm_role", loginUser.MM_USR_ROLE));

            ClaimsPrincipal principal = new ClaimsPrincipal(identity);

            // IsPersistent keeps the cookie across browser restarts, and AllowRefresh lets the
            // cookie middleware renew it.
            httpContext.SignInAsync(CookieAuthenticationDefaults.AuthenticationScheme, principal,
                    new AuthenticationProperties
                    {
                        IsPersistent = true,
                        AllowRefresh = true,
                        ExpiresUtc = DateTime.UtcNow.AddSeconds(_expireSeconds.TotalSeconds)
                    }).Wait();

            string sToken = new JwtSecurityTokenHandler().WriteToken(jwt_token);
            // The message reads "Expire seconds:3600" and the signed token travels as the response
            // data.
            return MMJsonHelper.WebResponse(0, $"Expire seconds:{_expireSeconds.TotalSeconds}", sToken);
        }

        public static JwtSecurityToken GetJwtToken(
        string signingKey,
        string issuer,
        string audience,
        TimeSpan expiration,
        Claim[] claims = null)
        {
            // Signs with HMAC-SHA256; claims may be null, giving a token with only issuer,
            // audience and expiry.
            var symmetricKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(signingKey));
            var credential = new SigningCredentials(symmetricKey, SecurityAlgorithms.HmacSha256);

            return new JwtSecurityToken(
                  issuer: issuer,
                  audience: audience,
                  claims: claims,
                  expires: DateTime.UtcNow.Add(expiration),
                  signingCredentials: credential);
        }

        public static ClaimsPrincipal GetTokenClaims(string token)
        {
            string securityKey = JwtSigningKey;
            // ASCII here matches the UTF-8 used when signing because the Base64 key text is pure
            // ASCII, so both yield identical key bytes.
            byte[] symmetricKey = Encoding.ASCII.GetBytes(securityKey);
            JwtSecurityTokenHandler myhandler = new JwtSecurityTokenHandler();
            // Issuer and audience are not checked, while expiry is still checked by the library
            // default.
            TokenValidationParameters validationParameters = new TokenValidationParameters
            {
                ValidateIssuerSigningKey = true,
                IssuerSigningKey = new SymmetricSecurityKey(symmetricKey),
                ValidateIssuer = false,
                ValidateAudience = false
            };
            // ValidateToken throws on a bad signature, a malformed token or an expired one, so
            // callers must handle the exception.
            return myhandler.ValidateToken(token, validationParameters, out _);
        }
    }
}
