/*
 * Backs the help page; a GET just renders the view unchanged.
 */
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace LantaTec.Pages
{
    public class HelpModel : PageModel
    {
        public void OnGet()
        {
        }
    }
}
