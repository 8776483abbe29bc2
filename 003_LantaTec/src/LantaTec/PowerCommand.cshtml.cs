using System;
using Microsoft.AspNetCore.Mvc.RazorPages;
using ELLEDEX.COMMON;
using LantaTec.Properties;

namespace LantaTec {

	/// <summary>
	/// Restarts or shuts down the appliance: ?option=restart|shutdown goes to BrabeMex as MM_POWER
	/// (its MMPower.MM_POWER: 1 restart, 2 shutdown).
	/// </summary>
	public class PowerCommandModel : PageModel {
		public void OnGet(){
			String response;

			try {
				string option = (string)HttpContext.Request.Query["option"];
				MM_MESSAGE msg = new MM_MESSAGE();
				msg.mmMessage = "MM_POWER";
				// Any other option, including a missing one, throws before any message is sent and
				// returns the error reply.
				if (option == "restart")
					msg.mmResult = 1;
				else if (option == "shutdown")
					msg.mmResult = 2;
				else
					throw new ArgumentException(strings.MM_UNKNOWN);

				response = MMComposer.SendMessage(msg, null);
			} catch (Exception ex) {
				response = MMJsonHelper.WebResponse(-1, string.Format(strings.MM_EXCEPTION_CAUGHT, ex.Message), null);
			}
			ViewData["message"] = response;
		}
	}
}
