/*
 * Page model whose GET handler does nothing; the page renders as is.
 */
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace LantaTec {

	public class GetCredentialsModel : PageModel {
		public void OnGet(){ }
	}
}
