/*
 * Saves an uploaded file into the local folder under Program.DIR_CORE and registers it with the
 * layout bridge as a new source. OnPost checks and writes the file, then Body builds the source
 * record and sends it. The outcome, or an error response, ends up in ViewData["message"]. A GET
 * only reports that POST is required.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.IO;
using LantaTec.Properties;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using ELLEDEX.COMMON;
using Newtonsoft.Json;

namespace LantaTec.Pages.mmvb
{
    public class sourceUploadModel : PageModel
    {
        public void OnGet()
        {
            ViewData["message"] = MMJsonHelper.WebResponse(-1, strings.MM_ERROR + ": " + strings.MM_ERROR_USE_POST);
        }

        [BindProperty]
        [Display(Name = "File")]
        public IFormFile SourceUpload { get; set; }

        public void OnPost()
        {
            try
            {
                if (SourceUpload != null && SourceUpload.Length > 0)
                {
                    // GetFileName drops any directory part sent by the client, so "a/b/c.png"
                    // becomes "c.png".
                    string _fileName = Path.GetFileName(SourceUpload.FileName);
                    // Trimmed so it can equal GetDirectoryName's result, which has no trailing
                    // separator.
                    string _localDir = Path.TrimEndingDirectorySeparator(Path.GetFullPath(Program.DIR_CORE + "//local//"));
                    string _filePath = Path.GetFullPath(Program.DIR_CORE + "//local//" + _fileName);
                    // Refuses empty, "." and ".." names, and any name whose full path does not sit
                    // directly inside the local folder.
                    if (string.IsNullOrEmpty(_fileName) || _fileName == "." || _fileName == ".."
                        || !string.Equals(Path.GetDirectoryName(_filePath), _localDir, StringComparison.Ordinal))
                    {
                        ViewData["message"] = MMJsonHelper.WebResponse(-1, strings.MM_ERROR + ": " + strings.MM_INVALID);
                        return;
                    }

                    // FileMode.Create replaces an existing file of the same name.
                    using (var _stream = new FileStream(_filePath, FileMode.Create))
                    {
                        SourceUpload.CopyTo(_stream);
                    }

                    Body(_fileName);
                }
                else
                {
                    // Reached when no file was posted or the file has zero bytes.
                    ViewData["message"] = MMJsonHelper.WebResponse(-1, strings.MM_ERROR + ": " + strings.MM_ERROR_FILE_SIZE);
                }
            }
            catch(Exception e)
            {
                ViewData["message"] = MMJsonHelper.WebResponse(-1, string.Format(strings.MM_EXCEPTION_CAUGHT, e.Message));
            }
        }

        void Body(string strFileName)
        {
            string _ext = Path.GetExtension(strFileName);
            // The extension check is case-sensitive: "page.html" is a web page, while "PAGE.HTML"
            // and every other extension count as an image.
            MM_INPUT_TYPE _type = (_ext == ".htm" || _ext == ".html") ? MM_INPUT_TYPE.MM_WEBPAGE : MM_INPUT_TYPE.MM_IMAGE;
            MM_SOURCE _source = new MM_SOURCE();
            _source.mmSourceLabel = strFileName;
            // Web pages get a file URL relative to the local folder; images keep the bare file
            // name.
            _source.mmResource = _type == MM_INPUT_TYPE.MM_WEBPAGE ? "file://../local/" + strFileName : strFileName;
            _source.mmSourceID = strFileName;
            _source.mmType = _type;
            // The group ID counts down from int.MaxValue by the type's enum value; a value of 2
            // gives "2147483645".
            _source.mmSourceGroupID = (int.MaxValue - (int)_type).ToString();

            MM_MESSAGE _temp = new MM_MESSAGE();
            _temp.mmStatus = (int)MM_STATUS.SOURCE_ADD;
            _temp.mmMessage = (string)MMComposer.ComposerWorkerGet(MMComposer.MM_IDENTIFIER.MM_APPLIANCE_LOCAL, null, MMComposer.MM_IDENTIFIER.MM_APPLIANCE_ID);
            _temp.mmResult = JsonConvert.SerializeObject(_source);

            ViewData["message"] = MMComposer.LayoutModelBridge(HttpContext, _temp);
        }
    }
}
