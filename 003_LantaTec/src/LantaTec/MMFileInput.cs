/*
 * Applies an uploaded file to the installation according to its extension: a firmware installer,
 * region config, EDID text or binary, a database file, or a JSON input group. UpdateSoftware is
 * the entry point and holds Program._mutexLock for the whole update. Most handlers move the upload
 * to a fixed place under Program.DIR_CORE. The firmware path instead backs up the app and svr
 * folders to a sibling _core folder, runs the installer, and restores the backup when the
 * installer reports failure.
 */
using ELLEDEX.COMMON;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.IO;

namespace LantaTec
{
    public class MMFileInput
    {
        /// <summary>
        /// Returns 2 when the file does not exist and 1 for an unrecognized extension; otherwise it
        /// returns the handler's result. Extensions are matched case-sensitively, so .BIN falls to
        /// the default case. Exceptions from handlers are not caught here; they propagate to the
        /// caller after the lock is released.
        /// </summary>
        static public int UpdateSoftware(string path)
        {
            int result = 0;
            lock (Program._mutexLock)
            {
                if (!File.Exists(path))
                {
                    return 2;
                }

                switch (System.IO.Path.GetExtension(path))
                {
                    case ".bin":
                        MMUpdate.CloseAll();
                        result = UpdateFirmware(path);
                        break;

                    case ".ini":
                        MMUpdate.CloseAll();
                        result = UpdateRegionConfig(path);
                        break;

                    case ".edt":
                        result = UpdateEDIDText(path);
                        break;

                    case ".edb":
                        result = UpdateEDIDBin(path);
                        break;

                    case ".db":
                        result = UpdateDatabase(path);
                        break;
 
                    case ".json":
                        result = UpdateGroupInput(path);
                        break;

                    default:
                        result = 1;
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Sends the file text to MMComposer.LayoutModelBridge as an MM_COMPOSER_INFO message
        /// tagged with the local appliance ID. Returns -1 when the response reports success. A
        /// failure throws an ArgumentException carrying the response, which reaches the caller of
        /// UpdateSoftware. The uploaded file is left in place.
        /// </summary>
        static int UpdateGroupInput(string srcPath)
        {
            using (FileStream fs = new FileStream(srcPath, System.IO.FileMode.Open))
            {
                using (var reader = new StreamReader(fs))
                {
                    string fileText = reader.ReadToEnd();

                    MM_MESSAGE body = new MM_MESSAGE();
                    body.mmStatus = (int)MMConst.MM_STATUS.MM_COMPOSER_INFO;

                    // SEND OVER  composer layoutInputModelBridge 
                    body.mmMessage = (string)MMComposer.ComposerWorkerGet(
                         MMComposer.MM_IDENTIFIER.MM_APPLIANCE_LOCAL,
                         null,
                         MMComposer.MM_IDENTIFIER.MM_APPLIANCE_ID);
                    body.mmResult = fileText;

                    string response = MMComposer.LayoutModelBridge(null, body);


                    if (MMJsonHelper.WebResponseSuccess(response))
                    {
                        return -1;
                    }
                    else
                    {
                        throw new ArgumentException(response);
                    }
                }
            }

        }

        /// <summary>
        /// Renames the uploaded .bin to .exe, backs up the app and svr folders, runs the installer
        /// elevated, and waits up to 120 seconds. Exit codes 0 and the reboot request keep the new
        /// files; any other code copies the backup back. The backup folder is deleted in both
        /// cases, and the exit code is returned.
        /// </summary>
        static int UpdateFirmware(string srcPath)
        {
            // Removes _delme files left anywhere under DIR_CORE by an earlier update before a new
            // one starts.
            CleanUpLastFirmwareUpdate();

            // change dest to the exe
            string dstPath = srcPath.Substring(0, srcPath.Length - 4) + ".exe";

            // if it exists in core, remove it
            if (File.Exists(dstPath))
            {
                File.Delete(dstPath);
            }

            // move
            File.Move(srcPath, dstPath);

            // get parent of lantaTec, this is correct target
            string dstDirParent = Directory.GetParent(Program.DIR_CORE).FullName;

            //copy core to _core
            DirectoryCopy(Program.DIR_CORE + "/app", dstDirParent + "/_core/app", true); // copySubDirs true
            DirectoryCopy(Program.DIR_CORE + "/svr", dstDirParent + "/_core/svr", true); // copySubDirs true

            // The process is started with needAdmin set and a hidden window; the last flag is true
            // only on Windows.
            MMProcess loadProcess = new MMProcess(true /*needAdmin*/, ProcessWindowStyle.Hidden, Program.PLATFORM == MMConst.MM_PLATFORM.MM_WINDOWS);
            loadProcess.Load(Program.DIR_CORE, dstPath, true);
            int exitCode = loadProcess.WaitForExit(120000);

            switch (exitCode)
            {
                case 0:
                case MMConst.EXIT_3010_REBOOT_RQST:
                    break;

                default:
                    //copy _core back to core - if the startup of the installed failed.
                    DirectoryCopy(dstDirParent + "/_core/app", Program.DIR_CORE + "/app", true); // copySubDirs true
                    DirectoryCopy(dstDirParent + "/_core/svr", Program.DIR_CORE + "/svr", true); // copySubDirs true
                    break;
            }

            // delete _core from parent directory where we temporarily hold the core firmware
            Directory.Delete(dstDirParent + "/_core", true);

            return exitCode;
        }

        /// <summary>
        /// Moves a non-empty .ini over devconfigex.ini in the app folder, or deletes that target
        /// when the upload is empty, and then returns EXIT_3010_REBOOT_RQST. Returns 2 only when
        /// the source file is missing.
        /// </summary>
        static int UpdateRegionConfig(string srcPath)
        {
            int result = 2;

            // if the .ini exists, read it
            if (File.Exists(srcPath))
            {
                var fi = new System.IO.FileInfo(srcPath);
                if (fi.Length > 0)
                {
                    // Overwrite is true, so an existing devconfigex.ini is replaced.
                    File.Move(srcPath, Path.Combine(Program.DIR_CORE, "app//devconfigex.ini"), true);
                }
                else
                {
                    // zero length file
                    File.Delete(Path.Combine(Program.DIR_CORE, "app//devconfigex.ini"));
                }

                result = MMConst.EXIT_3010_REBOOT_RQST;
            }
            return result;
        }

        /// <summary>
        /// Replaces the fixed text EDID file in the edid folder. Always returns 0; any IO error
        /// propagates to the caller.
        /// </summary>
        static int UpdateEDIDText(string srcPath)
        {
            int result = 0;
            File.Move(srcPath, Path.Combine(Program.DIR_CORE, "edid//SMPTE_1080_60.txt"), true);
            return result;
        }

        /// <summary>
        /// Binary counterpart of UpdateEDIDText; it replaces the .bin EDID file.
        /// </summary>
        static int UpdateEDIDBin(string srcPath)
        {
            int result = 0;
            File.Move(srcPath, Path.Combine(Program.DIR_CORE, "edid//SMPTE_1080_60.bin"), true);
            return result;
        }

        /// <summary>
        /// Overwrites bb.db in the svr folder with the upload and returns 0.
        /// </summary>
        static int UpdateDatabase(string srcPath)
        {
            int result = 0;
            File.Move(srcPath, Path.Combine(Program.DIR_CORE, "svr//bb.db"), true);
            return result;
        }


        /// <summary>
        /// An error deleting a single file is logged and the scan continues. An error enumerating
        /// the tree is logged and ends the scan.
        /// </summary>
        static void CleanUpLastFirmwareUpdate()
        {
            try
            {
                foreach (string file in Directory.EnumerateFiles(Program.DIR_CORE, "*.*", SearchOption.AllDirectories))
                {
                    string fileName = Path.GetFileName(file);
                    // Matching is by name prefix only, in any subfolder.
                    if (fileName.StartsWith("_delme"))
                    {
                        try
                        {
                            File.Delete(file);
                            MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "Info: deleteing: " + file);
                        }
                        catch (Exception exception)
                        {
                            MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "Error: CleanUpLastFirmwareUpdate exception: " + exception.Message);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "Error: CleanUpLastFirmwareUpdate exception: " + e.Message);
            }
        }

        /// <summary>
        /// Recursive copy that overwrites existing files. A missing source returns quietly, failed
        /// file copies are skipped, and any other error ends the copy silently, so the copy can be
        /// partial without the caller knowing.
        /// </summary>
        static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            try
            {
                // Get the subdirectories for the specified directory.
                DirectoryInfo dir = new DirectoryInfo(sourceDirName);

                if (!dir.Exists)
                {
                    return;
                }

                // The subdirectory list is taken before the destination is created or any file is
                // copied.
                DirectoryInfo[] dirs = dir.GetDirectories();
                // If the destination directory doesn't exist, create it.       
                Directory.CreateDirectory(destDirName);

                // Get the files in the directory and copy them to the new location.
                FileInfo[] files = dir.GetFiles();
                foreach (FileInfo file in files)
                {
                    try
                    {
                        string temppath = Path.Combine(destDirName, file.Name);
                        file.CopyTo(temppath, true);
                    }
                    catch
                    {
                        // ignore read-only failures
                    }
                }

                // copy subdirectories
                if (copySubDirs)
                {
                    foreach (DirectoryInfo subdir in dirs)
                    {
                        string temppath = Path.Combine(destDirName, subdir.Name);
                        DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                    }
                }
            }
            catch
            {}
        }
    }
}
