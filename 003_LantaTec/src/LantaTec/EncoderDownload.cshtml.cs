/*
 * Serves an encoder executable from the enc folder under the core directory as a file download. It
 * redirects to the Settings page with an error text in the query string when the folder is empty
 * or anything fails. The stored file is read wholly into memory and sent under a different
 * download name.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using ELLEDEX.COMMON;

namespace LantaTec
{
    public class EncoderDownloadModel : PageModel
    {
        private bool IsDirectoryEmpty(string path)
        {
            // A missing folder throws rather than returning true, and OnGet reports that as the
            // exception message.
            return !Directory.EnumerateFileSystemEntries(path).Any();
        }

        public async Task<IActionResult> OnGet()
        {
            string err = "";

            try
            {
                string path = Path.Combine(Program.DIR_CORE, "enc");
                bool engine_dir_exists = !IsDirectoryEmpty(path);

                if (engine_dir_exists == true)
                {
                    string displayFileName = "rtspencoder.exe";
                    string filePath = Path.Combine(path, "DrateTec.exe");
                    byte[] fileBytes;
                    fileBytes = await System.IO.File.ReadAllBytesAsync(filePath);

                    return File(fileBytes, "application/vnd.microsoft.portable-executable", displayFileName);
                }
                else
                {
                    err = "Download is unavailable";
                }
            }
            catch (System.Exception exception)
            {
                err = exception.Message;
            }

            return Redirect("~/Settings?error=" + err);
        }
    }
}
