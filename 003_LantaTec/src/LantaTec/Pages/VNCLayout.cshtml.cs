/*
 * Backs the VNC layout page; a GET renders the view without extra work.
 */
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace LantaTec.Pages
{
    public class VNCLayoutModel : PageModel
    {
        public void OnGet()
        {
        }
    }
}
