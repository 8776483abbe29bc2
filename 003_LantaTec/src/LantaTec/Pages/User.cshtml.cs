/*
 * Manages login accounts in the users table: lists user names as JSON, changes a password, and
 * creates and deletes accounts. Each change handler turns away Operator-role users and reads the
 * current list from MMComposer.GetUserList. It then matches by exact user name and writes one SQL
 * statement through MMDatabaseAccess.WriteToTable, treating a result of 1 as success. On success
 * it also updates the list it read and redirects to /User with an id such as "Success" or
 * "DeleteFail". Input errors instead re-render the page with a model error.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using ELLEDEX.COMMON;
using System.ComponentModel.DataAnnotations;
using LantaTec.Properties;

namespace LantaTec.Pages
{
    public class UserAccountModel : PageModel
    {
        [BindProperty]
        public InputModel Input { get; set; }

        [BindProperty]
        public NewUserModel NewAccount { get; set; }

        [BindProperty]
        public string Status { get; set; }

        [BindProperty]
        public List<string> UserNames { get; set; }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted SQL literal; a'b becomes
        /// a''b, and null stays null.
        /// </summary>
        private static string SqlText(string value)
        {
            return value?.Replace("'", "''");
        }

        public IActionResult OnGet()
        {
            if (HttpContext.User.HasClaim("mm_role", "Operator"))
            {
                return new RedirectToPageResult("Index");
            }

            return Page();
        }

        /// <summary>
        /// Returns a JSON array of user names, leaving out each entry whose account name is "OEM".
        /// The list is rebuilt on every call.
        /// </summary>
        public ActionResult OnGetLoadUsers()
        {
            UserNames = new List<string>();

            var _data = MMComposer.GetUserList();
            foreach (var d in _data)
            {
                if (d.MM_USR_ACCOUNTNAME != "OEM")
                {
                    UserNames.Add(d.MM_USR_USERNAME);
                }
            }

            return new JsonResult(UserNames);
        }

        public async Task<IActionResult> OnPostUpdate()
        {
            if (HttpContext.User.HasClaim("mm_role", "Operator"))
            {
                return new RedirectToPageResult("Index");
            }

            // ModelState covers all bound properties, including the StringLength and Compare rules
            // on Input. Both of those rules pass when the fields are empty, so an empty
            // confirmation is refused separately.
            if (!ModelState.IsValid || string.IsNullOrEmpty(Input.ConfirmPassword))
            {
                return RedirectToPage("/User", new { id = "Fail" });
            }

            var _data = MMComposer.GetUserList();
            foreach (var d in _data)
            {
                if (Input.UserName == d.MM_USR_USERNAME)
                {
                    // The password is encrypted together with the user name and the salt returned
                    // for that name.
                    string _enc = MMCipher.Encrypt(Input.ConfirmPassword, Input.UserName, MMCipher.GetSalt(Input.UserName));
                    // The WHERE clause uses the stored name of the matched entry, and both values
                    // pass through SqlText first.
                    string _cmd = string.Concat("UPDATE users SET MM_USR_PASSWORD='", SqlText(_enc), "' WHERE MM_USR_USERNAME='", SqlText(d.MM_USR_USERNAME), "';");
                    // Exactly one written row counts as success; any other count redirects with
                    // "Fail".
                    if (MMDatabaseAccess.WriteToTable(_cmd) == 1)
                    {
                        // Keeps the fetched entry in step with the table.
                        d.MM_USR_PASSWORD = _enc;
                        return RedirectToPage("/User", new { id = "Success" });
                    }
                    else
                    {
                        return RedirectToPage("/User", new { id = "Fail" });
                    }
                }
            }

            // Reached only when no listed user has the posted name.
            ModelState.AddModelError("UpdateError", strings.MM_ACCOUNT + " " + strings.MM_NOT_FOUND);
            return Page();
        }

        public async Task<IActionResult> OnPostCreate()
        {
            if (HttpContext.User.HasClaim("mm_role", "Operator"))
            {
                return new RedirectToPageResult("Index");
            }

            if (!ModelState.IsValid)
            {
                return RedirectToPage("/User", new { id = "CreateFail" });
            }

            // Besides empty names, "oemadmin" is refused. The 4-to-32 length rule was already
            // checked through ModelState.
            if (string.IsNullOrEmpty(NewAccount.UserName) || NewAccount.UserName == "oemadmin")
            {
                ModelState.AddModelError("CreateError", strings.MM_USERNAME + " " + strings.MM_INVALID);
                return Page();
            }
            else if (string.IsNullOrEmpty(NewAccount.NewPassword))
            {
                ModelState.AddModelError("CreateError", strings.MM_PASSWORD + " " + strings.MM_NOT_FOUND);
                return Page();
            }
            else if (NewAccount.NewPassword != NewAccount.ConfirmPassword)
            {
                ModelState.AddModelError("CreateError", strings.MM_PASSWORD + " " + strings.MM_NOT_FOUND);
                return Page();
            }

            // Names compare with ==, so case matters: "Admin" does not clash with "admin".
            var _data = MMComposer.GetUserList();
            foreach (var d in _data)
            {
                if (NewAccount.UserName == d.MM_USR_USERNAME)
                {
                    ModelState.AddModelError("CreateError", strings.MM_USERNAME + " " + strings.MM_ALREADY_EXISTS);
                    return Page();
                }
            }

            string _enc = MMCipher.Encrypt(NewAccount.ConfirmPassword, NewAccount.UserName, MMCipher.GetSalt(NewAccount.UserName));
            string _field = "MM_USR_USERNAME, MM_USR_PASSWORD, MM_USR_ROLE, MM_USR_ACCOUNTNAME";
            // Name, encrypted password and role are quoted after SqlText; the account name is
            // always the literal 'User'.
            string _value = "'" + SqlText(NewAccount.UserName) + "', '" + SqlText(_enc) + "', '" + SqlText(NewAccount.Role) + "', 'User'";
            string _cmd = "INSERT INTO users (" + _field + ") VALUES (" + _value + ");";
            if (MMDatabaseAccess.WriteToTable(_cmd) == 1)
            {
                // The entry added to the fetched list carries only name, encrypted password and
                // role.
                MM_USER _temp = new MM_USER();
                _temp.MM_USR_USERNAME = NewAccount.UserName;
                _temp.MM_USR_PASSWORD = _enc;
                _temp.MM_USR_ROLE = NewAccount.Role;
                _data.Add(_temp);
                // Clears the plain-text password from the bound model before redirecting.
                NewAccount.NewPassword = "";
                return RedirectToPage("/User", new { id = "CreateSuccess" });
            }
            else
            {
                return RedirectToPage("/User", new { id = "CreateFail" });
            }
        }

        public async Task<IActionResult> OnPostDelete()
        {
            if (HttpContext.User.HasClaim("mm_role", "Operator"))
            {
                return new RedirectToPageResult("Index");
            }

            if(!ModelState.IsValid)
            {
                return RedirectToPage("/User", new { id = "DeleteFail" });
            }
            // Only the posted user name matters here; the password fields of Input are not read.
            if (string.IsNullOrEmpty(Input.UserName))
            {
                ModelState.AddModelError("DeleteError", strings.MM_USERNAME + " " + strings.MM_NOT_FOUND);
                return Page();
            }

            var _data = MMComposer.GetUserList();
            foreach (var d in _data)
            {
                if (Input.UserName == d.MM_USR_USERNAME)
                {
                    string _cmd = "DELETE FROM users WHERE MM_USR_USERNAME='" + SqlText(d.MM_USR_USERNAME) + "';";
                    if (MMDatabaseAccess.WriteToTable(_cmd) == 1)
                    {
                        // The list changes only right before returning, so the foreach never
                        // advances after the removal.
                        _data.Remove(d);
                        return RedirectToPage("/User", new { id = "DeleteSuccess" });
                    }
                    else
                    {
                        return RedirectToPage("/User", new { id = "DeleteFail" });
                    }
                }
            }

            ModelState.AddModelError("DeleteError", strings.MM_ACCOUNT + " " + strings.MM_NOT_FOUND);
            return Page();
        }

        /// <summary>
        /// Form fields for update and delete: a user name, a new password of 8 to 40 characters,
        /// and a matching confirmation. A length error renders as "'Password' must be at least 8
        /// and at max 40 characters long."
        /// </summary>
        public class InputModel
        {
            public string UserName { get; set; }
            [StringLength(40, ErrorMessage = "'Password' must be at least {2} and at max {1} characters long.", MinimumLength = 8)]
            [DataType(DataType.Password)]
            public string NewPassword { get; set; }
            [DataType(DataType.Password)]
            [Compare("NewPassword", ErrorMessage = "The new password and confirmation password do not match.")]
            public string ConfirmPassword { get; set; }
        }

        /// <summary>
        /// Form fields for a new account: a user name of 4 to 32 characters, a password of 8 to 40
        /// characters with a matching confirmation, and a role that is stored as posted.
        /// </summary>
        public class NewUserModel
        {
            [StringLength(32, ErrorMessage = "'Username' must be at least {2} and at max {1} characters long.", MinimumLength = 4)]
            public string UserName { get; set; }
            [StringLength(40, ErrorMessage = "'Password' must be at least {2} and at max {1} characters long.", MinimumLength = 8)]
            [DataType(DataType.Password)]
            public string NewPassword { get; set; }
            [DataType(DataType.Password)]
            [Compare("NewPassword", ErrorMessage = "The new password and confirmation password do not match.")]
            public string ConfirmPassword { get; set; }
            public string Role { get; set; }
        }
    }
}
