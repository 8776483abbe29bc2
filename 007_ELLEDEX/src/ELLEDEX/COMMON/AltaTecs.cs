/*
 * Builds source and script lists from files on disk. GetLocalInputs appends to the caller's list
 * in two passes. First it reads numbered text files bb=1.txt, bb=2.txt and so on from the
 * process's current directory, not from dir. Then it adds every file found under dir/local. Both
 * kinds of entry get the same group ID. GetScripts instead clears its list and refills it from the
 * files under dir/script. Both methods log and swallow any exception, so a failure part-way leaves
 * the list holding whatever was added before it.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;

namespace ELLEDEX.COMMON
{
    public static class AltaTecs
    {
        public static void GetLocalInputs(string dir, List<MM_SOURCE> mmSourceList)
        {
            try
            {
                // The scan starts at number 1 and goes up one at a time. It stops at the first
                // missing file, so bb=3.txt is never read if bb=2.txt does not exist.
                String path = String.Format("{0}/bb=1.txt", Environment.CurrentDirectory);
                int count = 1;
                while (File.Exists(path))
                {
                    using (StreamReader sR = new StreamReader(path, Encoding.UTF8))
                    {
                        // Each record is two lines, the url= line first and the label= line
                        // second. If a file ends on an unpaired line, line2 is null and the
                        // Substring call throws. The outer catch then ends the whole method, so
                        // the dir/local pass is skipped as well.
                        while (sR.Peek() >= 0)
                        {
                            var line1 = sR.ReadLine();
                            var line2 = sR.ReadLine();

                            MM_SOURCE mmSource = new MM_SOURCE();
                            // The prefixes are cut off by length only and never compared, so
                            // whatever the first 6 or 4 characters are, they are dropped.
                            mmSource.mmSourceLabel = line2.Substring("label=".Length);
                            mmSource.mmResource = line1.Substring("url=".Length);
                            // The ID is the URL itself, so two records with the same URL produce
                            // sources that share one ID.
                            mmSource.mmSourceID = mmSource.mmResource;
                            mmSource.mmType = MM_INPUT_TYPE.MM_LOCAL;
                            // int.MaxValue - 4 is 2147483643, so the group ID string is
                            // "2147483643". The directory pass below uses the same value.
                            mmSource.mmSourceGroupID = (int.MaxValue - 4).ToString();
                            mmSource.mmPlaybackCache = 500;
                            mmSource.mmPreferUDP = 0;
                            mmSourceList.Add(mmSource);
                        }

                        // Close the file
                        sR.Close();
                    }
                    ++count;
                    path = String.Format("{0}/bb={1}.txt", Environment.CurrentDirectory, count);
                }

                String localDir = Path.Combine(dir, "local");
                if (Directory.Exists(localDir))
                {
                    // The search is recursive, so files in subfolders are included too.
                    var files = Directory.EnumerateFiles(localDir, "*.*", SearchOption.AllDirectories);
                    foreach (var file in files)
                    {
                        MM_SOURCE mmSource = new MM_SOURCE();
                        // The label is the path relative to localDir. For example, localDir
                        // "d/local" and file "d/local/a/b.mp4" give "a/b.mp4". The resource and
                        // the ID reuse that same relative path.
                        mmSource.mmSourceLabel = file.Substring(localDir.Length+1);
                        mmSource.mmResource = mmSource.mmSourceLabel;
                        mmSource.mmSourceID = mmSource.mmSourceLabel;
                        mmSource.mmType = MM_INPUT_TYPE.MM_LOCAL;
                        mmSource.mmSourceGroupID = (int.MaxValue - 4).ToString();
                        mmSourceList.Add(mmSource);
                    }
                }
            }
            catch (Exception e)
            {
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, String.Format("GetLocalInputs Exception: {0}", e.Message));
                return;
            }
        }
        public static void GetScripts(string dir, List<MM_SCRIPT_INSTANCE> mmScriptList)
        {
            try
            {
                // Unlike GetLocalInputs, this method replaces the list's contents rather than
                // appending to them.
                mmScriptList.Clear();

                String scriptDir = Path.Combine(dir, "script");
                if (Directory.Exists(scriptDir))
                {
                    var files = Directory.EnumerateFiles(scriptDir, "*.*", SearchOption.AllDirectories);
                    foreach (var file in files)
                    {
                        // This value stays as the hash whenever the name carries no parsable hex
                        // prefix.
                        int scriptHash = 0xFFFFFF;
                        MMDebug.ConsoleWriteLine(String.Format("Info: found script input {0}", file));

                        MM_SCRIPT_INSTANCE mmScript = new MM_SCRIPT_INSTANCE();
                        // The ID is the path relative to scriptDir with its extension removed. The
                        // extension is kept separately below.
                        mmScript.mmScriptID = Path.ChangeExtension(file.Substring(scriptDir.Length + 1), null);
                        mmScript.mmScriptName = mmScript.mmScriptID;
                        try
                        {
                            // The name is indexed at [2] before its length is checked. A name
                            // shorter than 3 characters therefore throws, and the empty catch
                            // keeps the full name and the default hash. Example: "ab#00FF10_show"
                            // has '#' at index 2, and "00FF10" at 3..8 parses to 65296. The
                            // character at index 9 is skipped, and the name becomes "show".
                            if (mmScript.mmScriptName[2] == '#' && mmScript.mmScriptName.Length > 10)
                            {
                                // If parsing fails, ParseIntAsHex leaves scriptHash untouched and
                                // the name stays unchanged.
                                if (MMJsonHelper.ParseIntAsHex(mmScript.mmScriptName.Substring(3, 6), ref scriptHash))
                                {
                                    mmScript.mmScriptName = mmScript.mmScriptName.Substring(10, mmScript.mmScriptName.Length - 10);
                                }
                            }
                        }
                        catch (Exception) { }
                        mmScript.mmScriptHash = scriptHash;
                        mmScript.mmScriptExtension = Path.GetExtension(file);
                        mmScriptList.Add(mmScript);
                    }
                }
            }
            catch (Exception e)
            {
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, String.Format("GetScripts Exception: {0}", e.Message));
                return;
            }
        }
    }
}
