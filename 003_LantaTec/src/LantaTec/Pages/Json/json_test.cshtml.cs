/*
 * Test page that decodes a JSONCommand and answers with a small JSON object whose RESPONSE text
 * depends on Command. POST reads the JSON from the name of the first form field, while GET passes
 * a fixed literal string to Body.
 */
using System;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Newtonsoft.Json;
using System.Linq;

namespace LantaTec.Pages.Json
{
    public class JSONCommand
    {
        public int Command
        {
            get;
            set;
        }

        public String Details
        {
            get;
            set;
        }
    }

    public class json_testModel: PageModel
    {
        public void OnGet()
        {
            String cmd = (string)HttpContext.Request.Query["cmd"];
            Body("TODO: parse url parms to json string");
        }

        public void OnPost()
        {
            // The JSON arrives as the first form key, not as a value, so a form with no fields
            // makes ElementAt throw.
            string param = Request.Form.Keys.ElementAt<string>(0);
            Body(param);
        }

        private void Body(String strJSONCommand)
        {
            String Result = "";
            var jsonCommand = JsonConvert.DeserializeObject<JSONCommand>(strJSONCommand);

            switch(jsonCommand.Command)
            {
                case 1:
                    Result = "These are the details you sent: " + jsonCommand.Details;
                    break;
                case 2:
                    Result = "From the second button: " + jsonCommand.Details;
                    break;
                default:
                    Result = "Unknown Command: " + strJSONCommand;
                    break;
            }

            // Example: Command 1 with Details "abc" yields {"RESPONSE":"These are the details you
            // sent: abc"}.
            ViewData["result"] = "{\"RESPONSE\":\"" + Result + "\"}";
        }
    }
}
