/*
 * Razor page model that redirects Operator-role users to the index page and shows the page to
 * everyone else.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System;

namespace LantaTec
{
    public class NetworkSettingsModel : PageModel
    {
        public IActionResult OnGet()
        {
            var isOperator = HttpContext.User.HasClaim("mm_role", "Operator");
            // Redirect target is relative: "../Index".
            if (isOperator)
                return new RedirectToPageResult("../Index");

            return Page();
        }
    }
}
