/*
 * Empty GET handler; nothing is prepared before the page renders.
 */
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace LantaTec {

	public class UpdateCredentialsModel : PageModel {
		public void OnGet(){ }
	}
}
