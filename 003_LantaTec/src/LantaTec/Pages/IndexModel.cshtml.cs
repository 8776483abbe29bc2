/*
 * Backs the start page; a GET renders the view with no data.
 */
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace LantaTec.Pages
{
    public class IndexModel : PageModel
    {
        public void OnGet()
        {
        }
    }
}
