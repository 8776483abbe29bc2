/*
 * Keeps one external decoder process per distinct ID, with a reference count. Add either bumps the
 * count of an existing ID, or it validates the ID's comma-separated parts and the play times. In
 * that case it builds a command line and starts the executable, and it records the entry only when
 * that start succeeds. Remove decrements the count and releases the process at zero. Clear, which
 * the finalizer also calls, releases every process regardless of count.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using ELLEDEX.SDK;

namespace ELLEDEX.COMMON
{ 
    public class MultiCaster
    {
        /// <summary>
        /// The number of successful Add calls for this ID, minus the number of Remove calls.
        /// </summary>
        public Int32 RefCount;
        public string ID;
        public MMProcess Proc;
    }
    public class MMMultiCast
    {
        private List<MultiCaster> _MultiCaster;
        private static string _externalExecName = "app_decode_client_sample_1g";

        public MMMultiCast()
        {
            _MultiCaster = new List<MultiCaster>();
        }

        ~MMMultiCast()
        {
            Clear();
        }
        public void Clear()
        {
            // Walking backward means removing entry n never shifts an entry that has not been
            // visited yet.
            for (Int32 n = _MultiCaster.Count - 1; n >= 0; --n)
            {
                // Clear passes true to Release, while Remove passes false.
                _MultiCaster[n].Proc.Release(true);
                _MultiCaster.Remove(_MultiCaster[n]);
            }
        }
        public Boolean Remove(string id)
        {
            for (Int32 n = _MultiCaster.Count - 1; n >= 0; --n)
            {
                // Only the first entry found for the ID, scanning from the end, is affected, and
                // true is returned even when its process keeps running for other holders.
                if (_MultiCaster[n].ID == id)
                {
                    --_MultiCaster[n].RefCount;
                    if (_MultiCaster[n].RefCount <= 0)
                    {
                        _MultiCaster[n].Proc.Release(false);
                        _MultiCaster.Remove(_MultiCaster[n]);
                    }
                    return true;
                }
            }
            return false;
        }
        public Boolean Add(string id, MMParameters parms)
        {
            for (Int32 n = 0; n < _MultiCaster.Count; n += 1)
            {
                if (_MultiCaster[n].ID == id)
                {
                    // A repeated ID only gains a reference. The parms of this later call are
                    // ignored.
                    ++_MultiCaster[n].RefCount;
                    return true;
                }
            }

            MultiCaster mc = new MultiCaster();
            mc.ID = id;
            mc.RefCount = 1;
            mc.Proc = new MMProcess(true, ProcessWindowStyle.Normal, true);

            // The parts are URL, output name, UDP address, UDP port, RTSP address and RTSP port.
            // The URL therefore cannot contain a comma. Parts after the sixth are ignored, and
            // fewer than six fails before any process is loaded.
            var subs = id.Split(',');
            if (subs.Length < 6)
            {
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "Failed to multicast master, incorrect id parts.");
                return false;
            }
            for (Int32 n = 1; n < 6; ++n)
            {
                // Parts 1 to 5 are pasted into the command line unescaped. Each must therefore
                // stay a single argument, free of whitespace, control characters and double
                // quotes.
                if (!IsSingleArgumentValue(subs[n]))
                {
                    MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "Failed to multicast master, incorrect id parts.");
                    return false;
                }
            }
            if (!IsSingleArgumentValue(parms.Play.StartTime) || !IsSingleArgumentValue(parms.Play.EndTime))
            {
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "Failed to multicast master, incorrect play times.");
                return false;
            }
            var url = subs[0];
            if (!String.IsNullOrEmpty(parms.Open.UserName))
            {
                int pIndex = url.IndexOf("://");
                if (pIndex != -1)
                    url = url.Insert(pIndex + 3, parms.Open.UserName + ":" + parms.Open.PassWord + "@");
            }

            // Surrounding quotes are trimmed first. EscapeDataString then percent-encodes the
            // whole URL, including ':', '/' and spaces, so it reaches the process as one token.
            string args = "-url=" + Uri.EscapeDataString(url.TrimStart('\"').TrimEnd('\"'));
            args += " -outname=" + subs[1];
            args += " -outudpaddr=" + subs[2];
            args += " -outudpport=" + subs[3];
            args += " -outrtspaddr=" + subs[4];
            args += " -outrtspport=" + subs[5];
            args += " -cache_video=" + parms.Open.OpenParms.CacheVideo;
            args += " -speed=" + Convert.ToUInt32(parms.Play.PlayParms.Speed);
            args += " -repeat=" + parms.Open.OpenParms.BRepeat;
            args += " -net_tcp=" + parms.Open.OpenParms.BNetTCP;
            args += " -reverse=" + parms.Play.PlayParms.BReverse;
            args += " -timeout=" + parms.TimeoutMS;
            if (!String.IsNullOrEmpty(parms.Play.StartTime))
                args += " -start_time=" + parms.Play.StartTime;
            if (!String.IsNullOrEmpty(parms.Play.EndTime))
                    args += " -end_time=" + parms.Play.EndTime;
            // The -reserved flag is added only when the value differs from 1.
            if (parms.Open.Reserved != 1)
                args += " -reserved=" + parms.Open.Reserved;

            // The MMProcess was created before validation. When an earlier check fails or this
            // load fails, it is simply dropped and nothing is added to the list.
            if (!mc.Proc.Load(args, Path.Combine(MMHelper.GetMultiMediaPath(Environment.CurrentDirectory), _externalExecName), false))
            {
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "Failed to multicast master, process error.");
                return false;
            }
            _MultiCaster.Add(mc);

            return true;
        }

        private static Boolean IsSingleArgumentValue(string value)
        {
            // Null or empty counts as valid, so an empty part yields an argument such as
            // "-outname=" with no value.
            if (String.IsNullOrEmpty(value))
                return true;
            foreach (char c in value)
            {
                if (Char.IsWhiteSpace(c) || Char.IsControl(c) || c == '\"')
                    return false;
            }
            return true;
        }

    }
}
