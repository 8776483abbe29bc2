/*
 * Razor page model that redirects Operator-role users to Index and otherwise renders the page.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace LantaTec
{
    public class SupportModel : PageModel
    {
        public IActionResult OnGet()
        {
            var isOperator = HttpContext.User.HasClaim("mm_role", "Operator");
            if (isOperator)
                return new RedirectToPageResult("Index");

            // Users without that claim land here.
            return Page();
        }
    }
}
