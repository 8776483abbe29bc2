/*
 * Shows the settings page, except to users holding the Operator value of the mm_role claim. Those
 * users are redirected to the Index page instead. The logger is injected but nothing is written to
 * it here.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Logging;
using ELLEDEX.COMMON;
using Newtonsoft.Json;
using System;

namespace LantaTec.Pages
{
    public class SettingsModel : PageModel
    {
        private readonly ILogger<SettingsModel> _logger;

        public SettingsModel(ILogger<SettingsModel> logger)
        {
            _logger = logger;
        }

        public IActionResult OnGet()
        {
            if (HttpContext.User.HasClaim("mm_role", "Operator"))
            {
                return new RedirectToPageResult("Index");
            }

            return Page();
        }
    }
}
