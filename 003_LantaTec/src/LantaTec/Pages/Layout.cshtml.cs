/*
 * Backs the layout page; a GET renders the view with no server work.
 */
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace LantaTec.Pages
{
    public class LayoutModel : PageModel
    {
        public void OnGet()
        {
        }
    }
}
