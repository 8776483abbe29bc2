/*
 * Hands one query-string value to this page's view through ViewData.
 */
using System;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Data.Sqlite;
using ELLEDEX.COMMON;
using AltaTec;

namespace LantaTec
{
    public class UpdateConfigModel : PageModel
    {
        public void OnGet()
        {
            // A missing key casts to null, and repeated keys are joined with commas.
            ViewData["message"] = ( String )HttpContext.Request.Query[ MMJsonHelper.JSON_OBJ ];
        }
    }
}
