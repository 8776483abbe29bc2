/*
 * Serves the global settings page, redirecting holders of the mm_role claim value Operator to the
 * Index page one folder up.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace LantaTec
{
    public class GlobalSettingsModel : PageModel
    {
        public IActionResult OnGet()
        {
            bool isLocalAccount = HttpContext.User.HasClaim("mm_role", "Operator");
            if (isLocalAccount)
            {
                return RedirectToPage("../Index");
            }

            return Page();
        }
    }
}
