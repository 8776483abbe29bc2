/*
 * Serves support downloads picked by the "mode" query value, which is either the database file or
 * a zip of the log directory, to users without the Operator role. Any failure, empty result or
 * unknown mode ends in a redirect back to Support carrying an error message.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using ELLEDEX.COMMON;
using System;
using System.IO;

namespace LantaTec
{
    public class SupportDownloadModel : PageModel
    {
        public IActionResult OnGet()
        {
            var isOperator = HttpContext.User.HasClaim("mm_role", "Operator");
            if (isOperator)
                return new RedirectToPageResult("Index");

            // A missing "mode" value yields null, which matches neither branch and falls through
            // to "unknown".
            var mode = (string)HttpContext.Request.Query["mode"];
            var error = "Unknown";

            try
            {
                if (mode == "db")
                {
                    var dbfile = Path.Combine(Program.DIR_CORE, "svr//bb.db");
                    var bytes = System.IO.File.ReadAllBytes(dbfile);
                    if(bytes != null)
                        return File(bytes, "application/bin", "db_" + DateTime.Now.ToString("yyyy-dd-MM--HH-mm-ss") + ".db");
                    else
                        error = "db is empty";
                }
                else if (mode == "logs")
                {
                    byte[] bytes = null;

                    // CloseAll runs before zipping, and Reset sits in finally so it runs even when
                    // zipping throws.
                    MMUpdate.CloseAll();
                    try
                    {
                        bytes = MMDebug.LogDirByteStreamAsZip();
                    }
                    catch (Exception e)
                    {
                        error = e.Message;
                    }
                    finally
                    {
                        MMUpdate.Reset();
                    }

                    if (bytes != null)
                        return File(bytes, "application/zip", "logs_" + DateTime.Now.ToString("yyyy-dd-MM--HH-mm-ss")+".zip");
                    else
                        error = "logs folder is empty";
                }
                else
                {
                    error = "unknown";
                }
            }
            catch(Exception e)
            {
                error = e.Message;
            }

            // Null error becomes empty, and the message is escaped to fit the query string.
            return Redirect("~/Support?error=" + Uri.EscapeDataString(error ?? string.Empty));
        }
    }
}
