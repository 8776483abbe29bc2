/*
 * Copies the query value keyed by Program.JSON_OBJ into ViewData["message"] for the Razor page to
 * render.
 */
using System;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.Sqlite;

namespace LantaTec
{
    public class UpdateCredentialsModel : PageModel
    {
        public void OnGet()
        {
            ViewData["message"] = (String)HttpContext.Request.Query[Program.JSON_OBJ];
        }
    }
}
