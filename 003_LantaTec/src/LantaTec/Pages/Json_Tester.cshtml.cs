/*
 * Backs the JSON tester page; a GET renders the view without setup.
 */
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace LantaTec.Pages
{
    public class JsonTesterModel : PageModel
    {
        public void OnGet()
        {
        }
    }

}
