/*
 * Marks the response as UTF-8 plain text and hands the MMJsonHelper.JSON_OBJ query value to the
 * view as ViewData["message"].
 */
using System;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Data.Sqlite;
using ELLEDEX.COMMON;
using MM.Properties;

namespace LantaTec
{
    public class UpdateSupportModel : PageModel
    {
        public void OnGet()
        {
            Response.ContentType = "text/plain; charset=utf-8";
            // Without nosniff, browsers may guess a different content type than the declared one.
            Response.Headers[ "X-Content-Type-Options" ] = "nosniff";
            ViewData["message"] = ( String )HttpContext.Request.Query[ MMJsonHelper.JSON_OBJ ];
        }
    }
}
