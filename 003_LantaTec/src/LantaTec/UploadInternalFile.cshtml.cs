/*
 * Accepts an uploaded file, saves it under the core svr folder, hands it to the software updater
 * and restarts the server for most result codes. The saved copy is deleted afterwards whatever
 * happens. The reply goes to ViewData.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.IO;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using ELLEDEX.COMMON;
using LantaTec.Properties;

namespace LantaTec {

	public class UploadInternalFileModel : PageModel {
		[BindProperty]
		[Display(Name = "File")]
		public IFormFile FileUpload { get; set; }

		public void OnPost() {
			string msg;

			// A missing or zero-length upload is rejected without touching the disk.
			if (FileUpload != null && FileUpload.Length > 0) {
				// GetFileName drops any folder part of the client's file name.
				string path = Program.DIR_CORE + "//svr//" + Path.GetFileName(FileUpload.FileName);

				try {

					using (var fileStream = new FileStream(path, FileMode.Create)) {
						FileUpload.CopyTo(fileStream);
					}

					int code = MMFileInput.UpdateSoftware(path);

					switch(code)
                    {
						/* 
						 * Some codes should be handled on restart 
						*/
						case 0:
                        {
							// Codes 0 and 3010 both restart after MM_VALUE_2_SEC and return the
							// restart's reply.
							msg = Program.Restart(MMConst.MM_VALUE_2_SEC);
							break;
                        }
						case 3010:
                        {
							msg = Program.Restart(MMConst.MM_VALUE_2_SEC);
							break;
                        }
					    // -1 reports success without a restart.
					    case -1:
					    {
						    msg = MMJsonHelper.WebResponse(0, LantaTec.Properties.strings.MM_SUCCESS + ": " + LantaTec.Properties.strings.MM_SUCCESS_FILE_UPLOAD);
						    break;
					    }
					    default:
					    {
							// Other codes still restart, but the reply is an error naming the
							// code.
							Program.Restart(MMConst.MM_VALUE_2_SEC);
							msg = MMJsonHelper.WebResponse(-1, string.Format("{0}: {1} - {2}", LantaTec.Properties.strings.MM_ERROR, code, LantaTec.Properties.strings.MM_SERVER_RESTART));
							break;
					    }
					}
				}
				catch (Exception exception) {
					msg = MMJsonHelper.WebResponse(-1, string.Format(LantaTec.Properties.strings.MM_EXCEPTION_CAUGHT, exception.Message), null);
				}
				finally 
				{
					// Runs on every outcome, including failed saves and restarts already
					// scheduled.
					System.IO.File.Delete(path);
				}

			}
			else {
				msg = MMJsonHelper.WebResponse(-1, LantaTec.Properties.strings.MM_ERROR + ": " + LantaTec.Properties.strings.MM_ERROR_FILE_SIZE);
			}

			ViewData["message"] = msg;
		}
	}
}
