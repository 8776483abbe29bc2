/*
 * Replaces or removes the device configuration override file, then reloads the core configuration.
 * A non-empty devconfig query value is parsed as a list of regions and rejected if empty or if any
 * region has zero width or height. Accepted regions are written as JSON under the shared program
 * lock; an empty value deletes the file instead. The reload result or the error goes to ViewData.
 */
using System;
using System.IO;
using System.Text;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using ELLEDEX.COMMON;
using Newtonsoft.Json;
using LantaTec.Properties;

namespace LantaTec
{
    public class UpdateDevConfigModel : PageModel
    {
        public void OnGet()
        {
            string msg;

            try
            {
                string mux = HttpContext.Request.Query["devconfig"];
                if(string.IsNullOrEmpty(mux) == false)
                {
                    // The value carries comma-separated region objects without brackets; wrapping
                    // turns '{...},{...}' into a JSON array.
                    mux = mux.Insert(0, "[");
                    mux = mux.Insert(mux.Length, "]");

                    var dev_config = JsonConvert.DeserializeObject<System.Collections.Generic.List<MM_REGION>>(mux, new JsonSerializerSettings() { DefaultValueHandling = DefaultValueHandling.Include, NullValueHandling = NullValueHandling.Ignore });
                    if (dev_config.Count == 0)
                    {
                        throw new ArgumentException(LantaTec.Properties.strings.MM_UNKNOWN);
                    }

                    foreach (var v in dev_config)
                    {
                        // One bad region rejects the whole request before the file is touched.
                        if (v.mmArea.mmWidth == 0 || v.mmArea.mmHeight == 0)
                        {
                            throw new ArgumentException(LantaTec.Properties.strings.MM_INVALID + " " + LantaTec.Properties.strings.MM_WIDTH + " " + LantaTec.Properties.strings.MM_HEIGHT);
                        }
                    }

                    // The file stores the array as the mmRegionList property of one object.
                    mux = mux.Insert(0, "{\"mmRegionList\": ");
                    mux = mux.Insert(mux.Length, "}");

                    lock (Program._mutexLock)
                    {
                        /* Update the display override */
                        string path = Program.DIR_CORE + "//app//devconfigex.ini";
                        // FileMode.Create truncates any existing file first.
                        using (FileStream fs = new FileStream(path, FileMode.Create))
                        {
                            // GetBytes never emits the byte-order mark, so the file holds only the
                            // JSON text.
                            byte[] info = new UTF8Encoding(true).GetBytes(mux);
                            fs.Write(info, 0, info.Length);
                        }
                    }
                }
                else
                {
                    // A file that is already missing is not an error here.
                    System.IO.File.Delete(Program.DIR_CORE + "//app//devconfigex.ini");
                }

                /* Reload configuration */
                msg = MMUpdate.Reset();
                ViewData["message"] = msg;
            }
            catch (Exception exception)
            {
                msg = MMJsonHelper.WebResponse(-1, string.Format(LantaTec.Properties.strings.MM_EXCEPTION_CAUGHT, exception.Message), null);
                ViewData["message"] = msg;
            }
        }
    }
}
