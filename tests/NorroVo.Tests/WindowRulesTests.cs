using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BrabeMex.Tests;
using Xunit;

// Mono's Windows Forms takes one UI thread at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NorroVo.Tests
{
    /// <summary>Runs NorroVo's Window on one UI thread and reaches its controls and handlers.</summary>
    internal static class Ui
    {
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        public static void Run(Action action)
        {
            Exception error = null;
            Thread ui = new Thread(() =>
            {
                try { action(); }
                catch (Exception ex) { error = ex; }
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            ui.Join();
            if (error != null)
            {
                throw new Exception("on the UI thread: " + error.Message, error);
            }
        }

        public static T Get<T>(Window w, string field) => (T)typeof(Window).GetField(field, Private).GetValue(w);

        public static object Call(Window w, string method, params object[] args) => typeof(Window).GetMethod(method, Private).Invoke(w, args);

        public static void Click(Window w, string handler) => Call(w, handler, w, EventArgs.Empty);
    }

    public class WindowRulesTests
    {
        const string Defaults = " -start_time=0 -end_time=0 -cache_video=1000 -speed=3 -repeat=1 -net_tcp=0 -reverse=0 -borders=0 -seperateprocess=1";

        [Theory]
        [InlineData(false, "", Defaults + " -t=0 -l=0 -r=100 -b=100")]
        // every control changed, dewarp on with Wall: speed x4 is index 4 -> 5, NVIDIA -> reserved 32
        [InlineData(true, "dewarpWall", " -start_time=10 -end_time=100 -cache_video=500 -speed=5 -repeat=0 -net_tcp=1 -reverse=1 -borders=1 -seperateprocess=0 -reserved=32 -t=10 -l=20 -r=60 -b=70 -wall")]
        // a mode chosen while dewarp is off is not sent
        [InlineData(false, "dewarpDesk", Defaults + " -t=0 -l=0 -r=100 -b=100")]
        public void ArgumentListIsBuiltFromTheControls(bool changeAll, string mode, string expected)
        {
            string argv = null;
            Ui.Run(() =>
            {
                using (Window w = new Window(BrabeMexHost.FreePort()))
                {
                    if (changeAll)
                    {
                        Ui.Get<TextBox>(w, "textBoxStartTime").Text = "10";
                        Ui.Get<TextBox>(w, "textBoxEndTime").Text = "100";
                        Ui.Get<TextBox>(w, "textBoxCache").Text = "500";
                        Ui.Get<ComboBox>(w, "comboBoxSpeed").SelectedIndex = 4;
                        Ui.Get<ComboBox>(w, "comboBoxRes").SelectedIndex = 4;
                        Ui.Get<CheckBox>(w, "checkBox_loop").Checked = false;
                        Ui.Get<CheckBox>(w, "checkBoxTCP").Checked = true;
                        Ui.Get<CheckBox>(w, "checkBoxReverse").Checked = true;
                        Ui.Get<CheckBox>(w, "checkBoxBorders").Checked = true;
                        Ui.Get<CheckBox>(w, "checkBoxSepProc").Checked = false;
                        Ui.Get<TextBox>(w, "textBox_zoomT").Text = "10";
                        Ui.Get<TextBox>(w, "textBox_zoomL").Text = "20";
                        Ui.Get<TextBox>(w, "textBox_zoomR").Text = "60";
                        Ui.Get<TextBox>(w, "textBox_zoomB").Text = "70";
                        Ui.Get<CheckBox>(w, "dewarpCheckBox").Checked = true;
                    }
                    if (mode != "")
                    {
                        Ui.Get<RadioButton>(w, mode).Checked = true;
                    }
                    argv = (string)Ui.Call(w, "GetArgumentList", "");
                }
            });
            Assert.Equal(expected, argv);
        }

        [Theory]
        [InlineData("radioFFMPEG", "", "", "rtsp://127.0.0.1:554/cam1", "RTSP://127.0.0.1:554/cam1")]
        [InlineData("radioLive555", "ad min", "p@ss", "RTSP://127.0.0.1:554/cam1", "RTSP://ad%20min:p%40ss@127.0.0.1:554/cam1")]
        [InlineData("radioLive555", "user", "", "http://127.0.0.1/rtsp/1", "http://user:@127.0.0.1/rtsp/1")]
        [InlineData("radioFFMPEG", "user", "pw", "stream:c:\\video\\1.h264", "stream:c:\\video\\1.h264")]
        public void RtspUrlIsRewrittenWithCredentials(string transport, string user, string pass, string url, string expected)
        {
            string sent = null;
            Ui.Run(() =>
            {
                using (Window w = new Window(BrabeMexHost.FreePort()))
                {
                    Ui.Get<RadioButton>(w, transport).Checked = true;
                    Ui.Get<TextBox>(w, "textBox_username").Text = user;
                    Ui.Get<TextBox>(w, "textBox_password").Text = pass;
                    sent = (string)Ui.Call(w, "InsertUserPass", url);
                }
            });
            Assert.Equal(expected, sent);
        }
    }
}
