/*
 * Backs the status page; a GET returns the rendered page and loads no data.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace LantaTec.Pages
{
    public class StatusModel : PageModel
    {
        public IActionResult OnGet()
        {
            return Page();
        }
    }
}
