using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace BBIdentify.Tests
{
    public class BBIdentifyTests
    {
        static string Exe => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BBIdentify.exe");

        static Process Start(string args)
        {
            var psi = new ProcessStartInfo("mono", "\"" + Exe + "\" " + args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            return Process.Start(psi);
        }

        static string Windows()
        {
            var psi = new ProcessStartInfo("xwininfo", "-root -tree") { UseShellExecute = false, RedirectStandardOutput = true };
            using (var p = Process.Start(psi))
            {
                string text = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return text;
            }
        }

        [Theory]
        [InlineData("-txt=Display_1")]
        [InlineData("")] // no text: the flashing frame
        public void ShowsWindowAtRectangleThenClosesAfterDelay(string txt)
        {
            var watch = Stopwatch.StartNew();
            using (var p = Start(txt + " -argb=16711680 -x=40 -y=30 -w=320 -h=120 -delay=8000"))
            {
                bool seen = false;
                while (!seen && watch.ElapsedMilliseconds < 7000)
                {
                    Thread.Sleep(250);
                    seen = Regex.IsMatch(Windows(), @"320x120\+\d+\+\d+\s+\+40\+30");
                }
                Assert.True(seen, "no 320x120 window at 40,30");
                Assert.True(p.WaitForExit(20000));
                Assert.Equal(0, p.ExitCode);
                Assert.True(watch.ElapsedMilliseconds >= 8000);
                Assert.DoesNotContain("usage", p.StandardOutput.ReadToEnd());
            }
        }

        [Theory]
        [InlineData("-txt=a -w=0 -h=100")]       // zero width
        [InlineData("-w=10 -h=10 -w=20")]        // a repeated key
        public void BadArgumentsPrintUsage(string args)
        {
            using (var p = Start(args))
            {
                string output = p.StandardOutput.ReadToEnd();
                Assert.True(p.WaitForExit(10000));
                Assert.Contains("usage: -txt=[text]", output);
            }
        }
    }
}
