/*
 * Drives NorroVo's Window form through its named button handlers inside Ui.Run, against the
 * BrabeMex host shared by the "BrabeMex" test collection. Results are checked three ways: the
 * lines the form writes into its command and response boxes, replies from _host.Send, and the
 * placement of the decoder windows the server opens, polled with BrabeMexHost.WaitFor after the
 * form is disposed. Decoder finds such a window by its title. AnswerFileDialog must be armed
 * before the click that opens a file dialog, because its timer waits for the dialog to appear.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BrabeMex.Tests;
using Newtonsoft.Json.Linq;
using Xunit;

namespace NorroVo.Tests
{
    /// <summary>NorroVo's buttons, each through Window's handler, against a running BrabeMex.</summary>
    [Collection("BrabeMex")]
    public class WindowJobsTests
    {
        /// <summary>
        /// Host from the collection fixture, shared by every test in the collection, so its windows
        /// outlive a single test.
        /// </summary>
        readonly BrabeMexHost _host;

        public WindowJobsTests(BrabeMexHost host)
        {
            _host = host;
            // xUnit builds a new instance per test, so this -CLEAR runs before each Fact and
            // removes windows left by earlier tests.
            _host.Send("-CLEAR");
        }

        /// <summary>
        /// Matches the title exactly and yields null when no window has it; callers use ?. so a
        /// missing window compares unequal and WaitFor keeps polling.
        /// </summary>
        static BrabeMexHost.Window Decoder(string url) => BrabeMexHost.Windows().FirstOrDefault(w => w.Name == "app_decode_client " + url);

        /// <summary>
        /// Depth-first walk that yields each control before its children, so controls nested inside
        /// panels of the dialog are reached too.
        /// </summary>
        static IEnumerable<Control> All(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control k in All(c)) yield return k;
            }
        }

        /// <summary>Answers the next file dialog with this file, as a user typing its name.</summary>
        static void AnswerFileDialog(string file)
        {
            // Mono's dialog opens on the desktop folder, which a fresh machine's home lacks.
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
            // A Forms timer ticks on the UI thread's message loop, which keeps pumping while a
            // modal dialog is shown, so it can answer a dialog opened by the click that follows.
            Timer t = new Timer { Interval = 200 };
            t.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().FullName.EndsWith("DialogForm"));
                // Polls every 200 ms until the dialog exists; stopping only afterwards answers
                // exactly one dialog.
                if (dialog == null) return;
                t.Stop();
                // The exact-type check skips ComboBox subclasses, and the text test skips the
                // "(*.json)" filter box, leaving the file name box; First throws if none matches.
                All(dialog).OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && !c.Text.Contains("(*.json)")).Text = file;
                // The same helper serves both the save and the open dialog, whichever button text
                // is shown.
                All(dialog).OfType<Button>().First(b => b.Text == "Save" || b.Text == "Open").PerformClick();
            };
            t.Start();
        }

        string Response(Window w) => Ui.Get<TextBox>(w, "textBox_response").Text;

        [Fact]
        public void GetInputsAtStartAndOnClickListTheServerSources()
        {
            // The URL box is already filled when the form is constructed, before any click.
            Ui.Run(() =>
            {
                using (Window w = new Window(_host.TcpPort))
                {
                    TextBox urls = Ui.Get<TextBox>(w, "textBox_url");
                    Assert.StartsWith("rtsp://127.0.0.1:8554/cam1\r\n", urls.Text);
                    Assert.Contains("clips/a.mp4\r\n", urls.Text);

                    // Emptying the box first shows that the click itself refills it.
                    urls.Text = "";
                    Ui.Click(w, "buttonInputs_Click");
                    Assert.StartsWith("rtsp://127.0.0.1:8554/cam1\r\n", urls.Text);
                }
            });
        }

        [Fact]
        public void CreateVideoWallAsksTheDesktopClearsThenFillsItColumnByColumn()
        {
            // Expected cells split the screen 2 by 2, filled down a column first: on a 1920 by
            // 1080 screen a is (0,0,960,540), b is (0,540,960,540) and c is (960,0,960,540).
            int sw = BrabeMexHost.ScreenWidth, sh = BrabeMexHost.ScreenHeight;
            Ui.Run(() =>
            {
                using (Window w = new Window(_host.TcpPort))
                {
                    Ui.Get<TextBox>(w, "textBoxAcross").Text = "2";
                    Ui.Get<TextBox>(w, "textBoxDown").Text = "2";
                    Ui.Get<TextBox>(w, "textBox_url").Text = "rtsp://127.0.0.1:8554/a\r\nrtsp://127.0.0.1:8554/b\r\nrtsp://127.0.0.1:8554/c\r\n";
                    // Emptied so only this click's lines are counted.
                    Ui.Get<TextBox>(w, "textBox_cmd").Text = "";
                    Ui.Click(w, "button_Launch_Click");
                    // newest first: -INFO, -CLEAR, then one -OPEN per URL line
                    string[] sent = Ui.Get<TextBox>(w, "textBox_cmd").Lines.Where(l => l.Length > 0).Reverse().ToArray();
                    // Each line's text before '=' is compared, so -OPEN=... lines collapse to
                    // "-OPEN" while "-INFO=-desktop" stays whole; Take(5) ignores any further
                    // lines.
                    Assert.Equal(new[] { "-INFO=-desktop", "-CLEAR", "-OPEN", "-OPEN", "-OPEN" }, sent.Select(l => l.Split('=')[0] == "-OPEN" ? "-OPEN" : l).Take(5));
                    // One id= line per opened URL, three here.
                    Assert.Equal(3, Response(w).Split('\n').Count(l => l.StartsWith("id=")));
                }
            });
            BrabeMexHost.WaitFor(() => Decoder("RTSP://127.0.0.1:8554/a")?.Place == new Rectangle(0, 0, sw / 2, sh / 2)
                                    && Decoder("RTSP://127.0.0.1:8554/b")?.Place == new Rectangle(0, sh / 2, sw / 2, sh / 2)
                                    && Decoder("RTSP://127.0.0.1:8554/c")?.Place == new Rectangle(sw / 2, 0, sw / 2, sh / 2), "the wall's windows");
        }

        [Fact]
        public void CreateWindowOpensTheFirstUrlAtItsPlace()
        {
            Ui.Run(() =>
            {
                using (Window w = new Window(_host.TcpPort))
                {
                    Ui.Get<RadioButton>(w, "radioCreateWindow").Checked = true;
                    Ui.Get<TextBox>(w, "textBoxX").Text = "100";
                    Ui.Get<TextBox>(w, "textBoxY").Text = "50";
                    Ui.Get<TextBox>(w, "textBoxW").Text = "320";
                    Ui.Get<TextBox>(w, "textBoxH").Text = "240";
                    // Two URL lines; only the first should become a window.
                    Ui.Get<TextBox>(w, "textBox_url").Text = "rtsp://127.0.0.1:8554/one\r\nrtsp://127.0.0.1:8554/two";
                    Ui.Click(w, "button_Launch_Click");
                    Assert.StartsWith("id=", Response(w));
                }
            });
            BrabeMexHost.WaitFor(() => Decoder("RTSP://127.0.0.1:8554/one")?.Place == new Rectangle(100, 50, 320, 240), "the window");
            // Checked once the first window is placed; a window for the second URL would mean
            // Launch used more than the first line.
            Assert.Null(Decoder("RTSP://127.0.0.1:8554/two"));
        }

        /// <summary>Empty boxes send nothing, a wall of no URLs only clears, and a port past int's range keeps the last.</summary>
        [Fact]
        public void EmptyBoxesSendNothingAndAPortPastIntsRangeKeepsTheLast()
        {
            Ui.Run(() =>
            {
                using (Window w = new Window(_host.TcpPort))
                {
                    TextBox cmds = Ui.Get<TextBox>(w, "textBox_cmd");
                    Ui.Get<TextBox>(w, "textBox_url").Text = "";
                    cmds.Text = "";
                    Ui.Get<RadioButton>(w, "radioCreateWindow").Checked = true;
                    Ui.Click(w, "button_Launch_Click");
                    Ui.Click(w, "button_send_cmd_Click");
                    // With no URLs in window mode and an empty command box, neither click writes
                    // any line.
                    Assert.Equal("", cmds.Text);

                    Ui.Get<RadioButton>(w, "radioCreateWall").Checked = true;
                    Ui.Click(w, "button_Launch_Click");
                    // Wall mode with no URLs still asks for the desktop and clears, listed newest
                    // first, with no -OPEN.
                    Assert.Equal(new[] { "-CLEAR", "-INFO=-desktop" }, cmds.Lines.Where(l => l.Length > 0));

                    // 9999999999 is above int.MaxValue (2147483647), so the port cannot be parsed;
                    // the send still reaches the host on the last port, shown by the desktop reply
                    // starting x=0.
                    Ui.Get<TextBox>(w, "textBoxPort").Text = "9999999999";
                    cmds.Text = "-INFO=-desktop";
                    Ui.Click(w, "button_send_cmd_Click");
                    Assert.StartsWith("x=0\r\n", Response(w));
                }
            });
        }

        [Fact]
        public void ClearClosesTheServerWindows()
        {
            // The reply has the form "id=7\r\n"; Trim then Substring(3) leaves "7".
            string id = _host.Send("-OPEN=-url=rtsp://127.0.0.1:8554/clear -x=0 -y=0 -w=320 -h=240").Trim().Substring(3);
            Ui.Run(() =>
            {
                using (Window w = new Window(_host.TcpPort))
                {
                    Ui.Click(w, "buttonClear_Click");
                    Assert.StartsWith("-CLEAR", Ui.Get<TextBox>(w, "textBox_cmd").Text);
                }
            });
            // An error= reply for the saved id shows the Clear click removed that window.
            Assert.StartsWith("error=", _host.Send("-CLOSE=-id=" + id));
        }

        [Fact]
        public void SendTopLineCommandSendsOnlyTheFirstLine()
        {
            Ui.Run(() =>
            {
                using (Window w = new Window(_host.TcpPort))
                {
                    // The second line's -CLEAR would remove the window, so the placement check
                    // below proves only the first line was sent.
                    Ui.Get<TextBox>(w, "textBox_cmd").Text = "-OPEN=-url=rtsp://127.0.0.1:8554/top -x=20 -y=30 -w=200 -h=100\r\n-CLEAR";
                    Ui.Click(w, "button_send_cmd_Click");
                    Assert.StartsWith("id=", Response(w));
                }
            });
            BrabeMexHost.WaitFor(() => Decoder("rtsp://127.0.0.1:8554/top")?.Place == new Rectangle(20, 30, 200, 100), "the window");
        }

        [Fact]
        public void LayoutSaveWritesTheWindowsAndOpenGivesThemBack()
        {
            string file = Path.Combine(_host.Core, "wall.json");
            _host.Send("-OPEN=-url=rtsp://127.0.0.1:8554/left -x=10 -y=20 -w=300 -h=200");
            _host.Send("-OPEN=-url=rtsp://127.0.0.1:8554/right -x=400 -y=20 -w=300 -h=200");
            Ui.Run(() =>
            {
                using (Window w = new Window(_host.TcpPort))
                {
                    AnswerFileDialog(file);
                    Ui.Click(w, "buttonSaveLayout_Click");
                    Assert.StartsWith("-LAYOUT=-save=" + file, Ui.Get<TextBox>(w, "textBox_cmd").Text);
                    JArray saved = JArray.Parse(File.ReadAllText(file));
                    // Each saved entry holds its window's left edge under
                    // Window.WindowParms.Placement.Left; the order follows the two opens, 10 then
                    // 400.
                    Assert.Equal(new[] { 10, 400 }, saved.Select(p => (int)p["Window"]["WindowParms"]["Placement"]["Left"]));

                    // Clearing first means the two id lines after opening the layout come from
                    // recreating both windows.
                    _host.Send("-CLEAR");
                    AnswerFileDialog(file);
                    Ui.Click(w, "buttonOpenLayout_Click");
                    Assert.StartsWith("-LAYOUT=-open=" + file, Ui.Get<TextBox>(w, "textBox_cmd").Text);
                    Assert.Matches("^id=\\d+\r\nid=\\d+\r\n", Response(w));
                }
            });
        }

        [Fact]
        public void DocumentationOpensOnceAndClosing()
        {
            Ui.Run(() =>
            {
                using (Window w = new Window(_host.TcpPort))
                {
                    w.Show();
                    Ui.Click(w, "buttonDoc_Click");
                    // Program's statics hold the documentation form and its open flag.
                    Form doc = Program.m_documentationForm;
                    Assert.True(Program.m_doc_open);
                    Assert.True(doc.Visible);
                    Assert.Contains("-OPEN >> open or update a window", doc.Controls[0].Text);

                    Ui.Click(w, "buttonDoc_Click");
                    // A second click keeps the same form instead of making another.
                    Assert.Same(doc, Program.m_documentationForm);

                    // Closing the form resets the open flag.
                    doc.Close();
                    Assert.False(Program.m_doc_open);
                }
            });
        }
    }
}
