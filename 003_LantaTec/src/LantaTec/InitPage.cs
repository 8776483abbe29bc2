/*
 * Loads three text resources (licence, setup and help) from files under Program.DIR_CORE whose
 * names come from the strings resource table. Each getter reads its file line by line into one
 * string and treats an empty result as invalid. On any failure it logs and returns a formatted
 * exception message instead of throwing, so callers get a string either way and must tell content
 * from error text themselves.
 */
using System;
using System.IO;
using ELLEDEX.COMMON;
using LantaTec.Properties;
using Newtonsoft.Json;
using System.Security.Principal;

namespace LantaTec
{
    public class InitPage
    {
        static public string GetLicence()
        {
            string ret = "";
            try
            {
                using (StreamReader streamReader = new StreamReader(Path.Combine(Program.DIR_CORE, strings.MM_AAA_LICENCE)))
                {
                    // ReadLine drops line terminators, so lines are joined with no separator: a
                    // file holding "ab" and "cd" on two lines yields "abcd".
                    while (streamReader.Peek() >= 0)
                    {
                        ret += streamReader.ReadLine();
                    }
                    streamReader.Close();
                }

                // An empty file, or one made only of empty lines, gives "" and is turned into an
                // exception so it takes the same logged error path as a missing or unreadable
                // file.
                if (string.IsNullOrEmpty(ret))
                    throw new ArgumentException(strings.MM_INVALID + " " + strings.MM_AAA_LICENCE);
            }
            catch (Exception ex)
            {
                ret = String.Format(strings.MM_EXCEPTION_CAUGHT, ex.Message);
                MMDebug.ConsoleWriteLineDbg(DebugType.Error, ConsoleColor.Black, ret);
            }
            return ret;
        }

        /// <summary>
        /// Same read, check and catch sequence as GetLicence, using the setup file name instead.
        /// </summary>
        static public string GetSetup()
        {
            string ret = "";
            try
            {
                using (StreamReader streamReader = new StreamReader(Path.Combine(Program.DIR_CORE, strings.MM_AAA_SETUP)))
                {
                    while (streamReader.Peek() >= 0)
                    {
                        ret += streamReader.ReadLine();
                    }
                    streamReader.Close();
                }

                if (string.IsNullOrEmpty(ret))
                    throw new ArgumentException(strings.MM_INVALID + " " + strings.MM_AAA_SETUP);
            }
            catch (Exception ex)
            {
                ret = String.Format(strings.MM_EXCEPTION_CAUGHT, ex.Message);
                MMDebug.ConsoleWriteLineDbg(DebugType.Error, ConsoleColor.Black, ret);
            }
            return ret;
        }

        static public string GetHelp()
        {
            string ret = "";
            try
            {
                using (StreamReader streamReader = new StreamReader(Path.Combine(Program.DIR_CORE, strings.MM_AAA_HELP)))
                {
                    while (streamReader.Peek() >= 0)
                    {
                        ret += streamReader.ReadLine();
                    }
                    streamReader.Close();
                }

                if (string.IsNullOrEmpty(ret))
                    throw new ArgumentException(strings.MM_INVALID + " " + strings.MM_AAA_HELP);
            }
            catch (Exception ex)
            {
                ret = String.Format(strings.MM_EXCEPTION_CAUGHT, ex.Message);
                MMDebug.ConsoleWriteLineDbg(DebugType.Error, ConsoleColor.Black, ret);
            }
            return ret;
        }
    }
}
