using Microsoft.AspNetCore.Mvc.RazorPages;

namespace LantaTec {

	public class PowerCommandModel : PageModel {
		public void OnGet(){ }
	}
}
