/*
 * Sets up the ASP.NET Core host. ConfigureServices registers HTTPS redirection when Program holds
 * a certificate and sets an upload size limit. When the LoginEnable setting is 1 it also registers
 * sessions, cookie-or-JWT authentication and page authorization rules, and Configure then builds
 * the request pipeline in a matching order. The LoginEnable value is read in both methods and
 * again on each WebSocket request, so the two branches must stay in step. WebSocket requests are
 * handled by an inline middleware that authenticates them itself and passes the accepted socket to
 * MMCallbackWS, so they never reach the endpoints.
 */
using System;
using System.Net;
using System.Net.WebSockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.HttpsPolicy;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;
using Microsoft.Net.Http.Headers;
using ELLEDEX.COMMON;
using LantaTec.Properties;

namespace LantaTec {
    public class Startup {
        /// <summary>
        /// The configuration is kept because LoginEnable is read again in Configure and on every
        /// WebSocket request, not only while services are registered.
        /// </summary>
        public Startup(IConfiguration configuration) {
            Configuration = configuration;
        }

        public IConfiguration Configuration { get; }

        // This method gets called by the runtime. Use this method to add services to the container.
        public void ConfigureServices(IServiceCollection services) {
            // Redirection is registered only when Program has loaded a certificate; Configure
            // applies the same check, so plain HTTP is served unredirected without one.
            if (Program._sslCertificate != null) {
                services.AddHttpsRedirection(options => {
                    options.RedirectStatusCode = StatusCodes.Status307TemporaryRedirect;
                    // HTTPS is expected on the port after the application port, so a value of 8080
                    // sends clients to 8081; 307 keeps the method and body of redirected POSTs.
                    options.HttpsPort = Program._awpPort + 1;
                });
            }

            services.Configure<FormOptions>(options => {
                // 3221225472 is 3 × 1024 × 1024 × 1024 bytes, the largest multipart form body
                // accepted.
                options.MultipartBodyLengthLimit = 3221225472L;     // 3 GB
            });

            // GetValue returns 0 when the key is missing, so only an explicit 1 turns login on; 0,
            // 2 or no entry all select the open branch.
            int loginEnable = Configuration.GetValue<int>("LoginEnable");
            if (loginEnable == 1) {
                services.Configure<CookiePolicyOptions>(options => {
                    // This lambda determines whether user consent for non-essential cookies is needed for a given request.
                    options.CheckConsentNeeded = context => true;
                    options.MinimumSameSitePolicy = Microsoft.AspNetCore.Http.SameSiteMode.None;
                });

                // The session expires after 30 idle minutes. Its cookie is marked essential so
                // that it is still written while the consent check is on.
                services.AddSession(options => {
                    options.IdleTimeout = TimeSpan.FromMinutes(30);
                    options.Cookie.HttpOnly = true;
                    options.Cookie.IsEssential = true;
                });

                services.AddAuthentication(options => {
                    options.DefaultScheme = "JWT_OR_COOKIE";
                    options.DefaultChallengeScheme = "JWT_OR_COOKIE";
                })
                .AddCookie("Cookies", options => {
                    options.LoginPath = new PathString("/Account/Login");
                    options.LogoutPath = new PathString("/Account/Logout");
                    options.ExpireTimeSpan = TimeSpan.FromDays(1);

                    options.Events = new CookieAuthenticationEvents {
                        OnRedirectToLogin = redirectContext => {
                            // Browser page loads (GET) are sent to the login page, while POSTs and
                            // other API calls get a bare 401 instead of an HTML redirect.
                            if (redirectContext.Request.Method == "GET") {
                                redirectContext.Response.Redirect("/Account/Login");
                                return Task.CompletedTask;
                            } else { //Otherwise cause an unauthorized error back to calling API
                                redirectContext.HttpContext.Response.StatusCode = 401;
                                return Task.FromResult(AuthenticateResult.Fail(strings.MM_UNAUTHORIZED));
                            }
                        }
                    };
                })
                .AddJwtBearer("Bearer", options => {
                    // Configure JWT Bearer Auth to expect our security key
                    options.TokenValidationParameters = new TokenValidationParameters {
                        ValidateIssuer = true,
                        ValidIssuer = "https://appliance.example",
                        ValidateAudience = true,
                        ValidAudience = "https://appliance.example",
                        ValidateIssuerSigningKey = true,
                        IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(MMLogin.JwtSigningKey))
                    };
                })
                .AddPolicyScheme("JWT_OR_COOKIE", "JWT_OR_COOKIE", options => {
                    // runs on each request
                    options.ForwardDefaultSelector = context => {
                        // filter by auth type
                        string authorization = (string)context.Request.Headers[HeaderNames.Authorization];
                        // Only a header beginning with the exact text "Bearer " selects JWT
                        // validation. For example, "Bearer abc" goes to JWT, while "bearer abc" or
                        // no header falls through to the cookie scheme.
                        if (!string.IsNullOrEmpty(authorization) && authorization.StartsWith("Bearer ")) {
                            return "Bearer";
                        } else {
                            // otherwise always check cookie auth
                            return "Cookies";
                        }
                    };
                });

                services.AddAuthorization();
                services.AddHttpContextAccessor();
                // AuthorizeFolder("/") requires a signed-in user for every page. The
                // AllowAnonymous calls then open the help, login, logout, access-denied and
                // version pages and the whole Json folder.
                services.AddRazorPages().AddRazorPagesOptions(options => {
                    //Secure areas
                    options.Conventions.AuthorizeFolder("/");

                    //Allow root level pages
                    options.Conventions.AuthorizeFolder("/").AllowAnonymousToPage("/Help");
                    options.Conventions.AuthorizeFolder("/").AllowAnonymousToPage("/Account/Login");
                    options.Conventions.AuthorizeFolder("/").AllowAnonymousToPage("/Account/Logout");
                    options.Conventions.AuthorizeFolder("/").AllowAnonymousToPage("/Account/AccessDenied");
                    options.Conventions.AuthorizeFolder("/").AllowAnonymousToPage("/quanomex/login");
                    options.Conventions.AuthorizeFolder("/").AllowAnonymousToPage("/mmvb/login");
                    options.Conventions.AuthorizeFolder("/").AllowAnonymousToPage("/quanomex/version");

                    //Allow Json folder - this is for livevideos.
                    options.Conventions.AuthorizeFolder("/").AllowAnonymousToFolder("/Json");
                    // Page handlers accept form posts without an antiforgery token.
                    options.Conventions.ConfigureFilter(new IgnoreAntiforgeryTokenAttribute());
                });

                // The same conventions are registered again through the controllers' MVC builder,
                // so any change to the list above must be copied here.
                services.AddControllers().AddRazorPagesOptions(options => {
                    //Secure areas
                    options.Conventions.AuthorizeFolder("/");

                    //Allow root level pages
                    options.Conventions.AuthorizeFolder("/").AllowAnonymousToPage("/Help");
                    options.Conventions.AuthorizeFolder("/").AllowAnonymousToPage("/Account/Login");
                    options.Conventions.AuthorizeFolder("/").AllowAnonymousToPage("/Account/Logout");
                    options.Conventions.AuthorizeFolder("/").AllowAnonymousToPage("/Account/AccessDenied");
                    options.Conventions.AuthorizeFolder("/").AllowAnonymousToPage("/quanomex/login");
                    options.Conventions.AuthorizeFolder("/").AllowAnonymousToPage("/mmvb/login");
                    options.Conventions.AuthorizeFolder("/").AllowAnonymousToPage("/quanomex/version");

                    //Allow Json folder - this is for livevideos.
                    options.Conventions.AuthorizeFolder("/").AllowAnonymousToFolder("/Json");
                    options.Conventions.ConfigureFilter(new IgnoreAntiforgeryTokenAttribute());
                });
            } else {
                // No authentication scheme is registered and no page carries an authorize
                // convention, so every page and controller is open.
                services.AddAuthorization();
                services.AddRazorPages().AddRazorPagesOptions(options => {
                    options.Conventions.ConfigureFilter(new IgnoreAntiforgeryTokenAttribute());
                });
                services.AddControllers().AddRazorPagesOptions(options => {
                    options.Conventions.ConfigureFilter(new IgnoreAntiforgeryTokenAttribute());
                });

            }
        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public void Configure(IApplicationBuilder app, IWebHostEnvironment env, ILoggerFactory loggerFactory, IHostApplicationLifetime lifetime) {
            if (env.IsDevelopment()) {
                app.UseDeveloperExceptionPage();
            } else {
                // Outside Development, unhandled exceptions are re-executed at /Error and
                // responses carry the HSTS header.
                app.UseExceptionHandler("/Error");
                app.UseHsts();
            }

            if (Program._sslCertificate != null) {
                app.UseHttpsRedirection();
            }

            app.UseStaticFiles();
            app.UseRouting();
            // WebSocket support must come before the inline middleware below, which checks
            // IsWebSocketRequest.
            app.UseWebSockets();
            app.Use(async (context, next) => {
                if (context.WebSockets.IsWebSocketRequest) {
                    // This middleware runs before UseAuthentication, so it authenticates on its
                    // own through the default JWT_OR_COOKIE scheme. The LoginEnable test comes
                    // first, so AuthenticateAsync is never called when no scheme was registered.
                    if (Configuration.GetValue<int>("LoginEnable") == 1 && !(await context.AuthenticateAsync()).Succeeded) {
                        context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                        return;
                    }
                    // The socket is disposed as soon as RegisterClient's task completes, so that
                    // task must cover the client's whole connection.
                    using (WebSocket webSocket = await context.WebSockets.AcceptWebSocketAsync()) {
                        await MMCallbackWS.RegisterClient(context, webSocket);
                    }
                } else {
                    // Requests that are not WebSocket requests continue down the pipeline to the
                    // cookie, session and auth middleware and then to the endpoints.
                    await next();
                }
            });

            int loginEnable = Configuration.GetValue<int>("LoginEnable");
            if (loginEnable == 1) {
                // Authentication must run before authorization so that the user is set when the
                // page conventions are checked.
                app.UseCookiePolicy();
                app.UseSession();
                app.UseAuthentication();
                app.UseAuthorization();
            } else {
                app.UseAuthorization();
            }

            // Razor pages and attribute-routed controllers share the routing set up by UseRouting
            // above.
            app.UseEndpoints(endpoints => {
                    endpoints.MapRazorPages();
                    endpoints.MapControllers();
                }
            );

            // Both callbacks are registered only once Configure has run; OnAppStarted fires after
            // the server starts listening.
            lifetime.ApplicationStarted.Register(OnAppStarted);
            lifetime.ApplicationStopping.Register(OnAppStopping);
        }
        public void OnAppStarted() {
            MMDebug.ConsoleWriteLine("Host initialised");
            // MMUpdate.Reset runs once per host start, after the startup log line.
            MMUpdate.Reset();
        }
        public void OnAppStopping() {
            MMDebug.ConsoleWriteLine("Host Stopping");
        }
    }      
}
