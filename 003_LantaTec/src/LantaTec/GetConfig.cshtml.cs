/*
 * Has an empty GET handler, so the page renders with no model-side work.
 */
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace LantaTec {

	public class GetConfigModel : PageModel {
		public void OnGet(){ }
	}
}
