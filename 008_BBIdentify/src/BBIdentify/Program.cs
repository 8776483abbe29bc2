/*
 * Reads key=value command-line switches for text, colour, position, size and display time, then
 * shows a transparent overlay that draws either the text or a flashing box in that rectangle. The
 * parsed values go to TransparentForm.Initialize, which runs the form on its own thread, and the
 * main thread then sleeps for the same delay the form's close timer uses. A missing size or a bad
 * delay prints the exception and usage and exits without showing anything.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using ELLEDEX.COMMON;

namespace BBIdentify
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // GetCommandLineArgs puts the program path first; it becomes a key with no value and
            // matches no switch.
            var args = Environment.GetCommandLineArgs();
            RectangleF rect = new RectangleF();
            string text = "";
            int colour = 0xFFFF; // cyan
            int delayMs = 5000;

            try
            {
                // Each argument is split at its first '=' only, so values may contain '='; keys
                // are lower-cased, values are not. A switch given twice makes ToDictionary throw
                // on the duplicate key, which is caught below and prints usage.
                var kvps = args.ToDictionary(k => k.Split(new[] { '=' }, 2)[0].ToLower(), v => (v.Split(new[] { '=' }, 2).Count() > 1) ? v.Split(new[] { '=' }, 2)[1] : null);

                foreach (var kvp in kvps)
                {
                    if (kvp.Key == "-txt")
                    {
                        text = kvp.Value;
                    }
                    else if (kvp.Key == "-argb")
                    {
                        int value;
                        // The value is parsed as a decimal integer; if it does not parse, the
                        // previous colour stays, as with every other switch.
                        if (Int32.TryParse(kvp.Value, out value))
                        {
                            colour = value;
                        }
                    }
                    else if (kvp.Key == "-x")
                    {
                        float value;
                        if (float.TryParse(kvp.Value, out value))
                        {
                            rect.X = value;
                        }
                    }
                    else if (kvp.Key == "-y")
                    {
                        float value;
                        if (float.TryParse(kvp.Value, out value))
                        {
                            rect.Y = value;
                        }
                    }
                    else if (kvp.Key == "-w")
                    {
                        float value;
                        if (float.TryParse(kvp.Value, out value))
                        {
                            rect.Width = value;
                        }
                    }
                    else if (kvp.Key == "-h")
                    {
                        float value;
                        if (float.TryParse(kvp.Value, out value))
                        {
                            rect.Height = value;
                        }
                    }
                    else if (kvp.Key == "-delay")
                    {
                        int value;
                        if (Int32.TryParse(kvp.Value, out value))
                        {
                            delayMs = value;
                        }
                    }
                }

                // Width and height default to zero, so omitting -w or -h ends here; the exception
                // only serves to reach the usage handler.
                if (rect.Width == 0 || rect.Height == 0 || delayMs <= 0)
                {
                    throw new ArgumentNullException("invalid args");
                }

            }
            catch (Exception excp)
            {
                string usage = "usage: -txt=[text] | -argb[colour] | -x=[x] | -y=[y] | -w=[w] | -h=[h]";
                Console.WriteLine(excp.ToString());
                Console.WriteLine(usage);
                return;
            }

            TransparentForm form = new TransparentForm();

            // Only the low 24 bits are used, as red, green and blue, and the colour is opaque;
            // e.g. 16711680 (0xFF0000) gives red 255, green 0, blue 0.
            form.Initialize(delayMs, text, rect, Color.FromArgb((byte)((colour >> 16) & 0xff), (byte)((colour >> 8) & 0xff), (byte)((colour >> 0) & 0xff))); 

            Thread.Sleep(delayMs);
        }
    }
}
