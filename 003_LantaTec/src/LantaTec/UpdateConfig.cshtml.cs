/*
 * Renders its page through an empty GET handler with no model state.
 */
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace LantaTec {

	public class UpdateConfigModel : PageModel {
		public void OnGet(){ }
	}
}
