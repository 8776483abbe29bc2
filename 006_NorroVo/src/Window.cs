/*
 * A control panel form that turns its settings into text commands and sends them one at a time to
 * a server through MMTCPClient, showing each command and reply in its text boxes. Each control's
 * change handler parses its value into an m_ field; GetArgumentList later reads those fields to
 * build the shared flag string that every -OPEN command carries. sendTCPcmd is the single exit
 * point: it picks the host from the Name/IP choice, sends, and prepends the reply to the Response
 * box. Wall mode first asks the server for its desktop size, then splits that area into an Across
 * × Down grid with one URL per cell. The constructor seeds the controls from the field defaults
 * and ends by asking the server for its configured inputs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Timers;
using System.Windows.Forms;
using ELLEDEX.COMMON;
using Timer = System.Timers.Timer;

namespace NorroVo
{
    public partial class Window : Form
    {
        /// <summary>
        /// Overwritten from the Name or IP box on every send, so this starting value is only what
        /// the IP box shows at start-up.
        /// </summary>
        private string m_ipAddr = "127.0.0.1";
        /// <summary>
        /// Replaces the first "rtsp" in each URL. The constructor checks the FFMPEG radio, whose
        /// handler sets "RTSP", so this lowercase value applies only after Live555 is picked.
        /// </summary>
        private string m_rtspScheme =  "rtsp";
        private int m_port = 27015;
        private int m_grid_x = 4;
        private int m_grid_y = 2;
        /// <summary>
        /// Each int below is copied verbatim into a "-name=value" flag. The 0/1 fields stand for
        /// checkbox states.
        /// </summary>
        private int m_cache = 1000;
        private int m_loop = 1;
        private int m_tcp = 0;
        private int m_reverse = 0;
        private int m_borders = 0;
        /// <summary>
        /// Speed code, not a multiplier: one more than the combo index, so the default 3 matches
        /// "x1" at index 2.
        /// </summary>
        private int m_speed = 3;
        private int m_start_time = 0;
        private int m_end_time = 0;
        private int m_seperateProcess = 1;
        private int m_fisheye = FISHEYE_CEILING;
        private int m_win_x = 0;
        private int m_win_y = 0;
        private int m_win_w = 640;
        private int m_win_h = 480;
        /// <summary>
        /// Engine code from the Eng combo. It is sent as -reserved only when non-zero, so AUTO (0)
        /// adds no flag.
        /// </summary>
        private int m_reserved = 0;
        private int m_zoom_t = 0;
        private int m_zoom_l = 0;
        /// <summary>
        /// Zoom edges are percentages of the frame. A full frame is T=0, L=0, R=100, B=100.
        /// </summary>
        private int m_zoom_r = 100;
        private int m_zoom_b = 100;

        private const int FISHEYE_WALL = 0;
        private const int FISHEYE_CEILING = 1;
        private const int FISHEYE_DESK = 2;


        /// <summary>
        /// The port comes from the caller, so the Port box starts with it. Each control assignment
        /// below runs after InitializeComponent and raises that control's change handler, which
        /// copies the value back into the same field.
        /// </summary>
        public Window(int port)
        {
            m_port = port;
            this.Text = Path.GetFileNameWithoutExtension(System.Windows.Forms.Application.ExecutablePath);

            InitializeComponent();

            textBoxAcross.Text = m_grid_x.ToString();
            textBoxDown.Text = m_grid_y.ToString();
            // Setting the grid boxes has already run their handlers. This call refreshes the
            // cell-count label for the defaults, 4 × 2 = 8.
            UpdateGridSize();

            setFishEye(false);

            // Checking these radios fires their handlers: the wall handler enables the grid boxes,
            // and the FFMPEG handler sets the scheme to "RTSP".
            radioCreateWall.Checked = true;
            radioFFMPEG.Checked = true;
            setCreateControlState(true);

            textBoxX.Text = m_win_x.ToString();
            textBoxY.Text = m_win_y.ToString();
            textBoxW.Text = m_win_w.ToString();
            textBoxH.Text = m_win_h.ToString();

            textBoxStartTime.Text = m_start_time.ToString();
            textBoxEndTime.Text = m_end_time.ToString();
            textBoxCache.Text = m_cache.ToString();
            comboBoxSpeed.Items.Add("0.25");
            comboBoxSpeed.Items.Add("0.5");
            comboBoxSpeed.Items.Add("x1");
            comboBoxSpeed.Items.Add("x2");
            comboBoxSpeed.Items.Add("x4");
            comboBoxSpeed.Items.Add("x16");
            comboBoxSpeed.Items.Add("x32");
            // FindStringExact returns index 2 for "x1". The SelectedIndexChanged handler then sets
            // m_speed to 3.
            comboBoxSpeed.SelectedIndex = comboBoxSpeed.FindStringExact("x1");
            comboBoxRes.Items.Add("AUTO");
            comboBoxRes.Items.Add("CPU");
            comboBoxRes.Items.Add("INTEL");
            comboBoxRes.Items.Add("AMD");
            comboBoxRes.Items.Add("NVIDIA");
            comboBoxRes.Items.Add("VCM");
            comboBoxRes.Items.Add("ISOFT");
            // AUTO is index 0, so the engine handler leaves m_reserved at 0.
            comboBoxRes.SelectedIndex = comboBoxRes.FindStringExact("AUTO");

            textBoxIP.Text = m_ipAddr;
            textBoxPort.Text = m_port.ToString();
            textBoxMachineName.Text = Environment.MachineName;
            radioButtonIPAddr.Checked = true;

            textBoxIP.Enabled = true;
            textBoxMachineName.Enabled = false;
            textBoxIP.Enabled = true;
            textBoxPort.Enabled = true;

            if (m_loop == 1)
            {
                checkBox_loop.CheckState = CheckState.Checked;
            }
            else
            {
                checkBox_loop.CheckState = CheckState.Unchecked;
            }

            if (m_tcp == 1)
            {
                checkBoxTCP.CheckState = CheckState.Checked;
            }
            else
            {
                checkBoxTCP.CheckState = CheckState.Unchecked;
            }

            if (m_reverse == 1)
            {
                checkBoxReverse.CheckState = CheckState.Checked;
            }
            else
            {
                checkBoxReverse.CheckState = CheckState.Unchecked;
            }

            if (m_borders == 1)
            {
                checkBoxBorders.CheckState = CheckState.Checked;
            }
            else
            {
                checkBoxBorders.CheckState = CheckState.Unchecked;
            }

            if (m_seperateProcess == 1)
            {
                checkBoxSepProc.CheckState = CheckState.Checked;
            }
            else
            {
                checkBoxSepProc.CheckState = CheckState.Unchecked;
            }

            textBox_zoomT.Text = m_zoom_t.ToString();
            textBox_zoomL.Text = m_zoom_l.ToString();
            textBox_zoomR.Text = m_zoom_r.ToString();
            textBox_zoomB.Text = m_zoom_b.ToString();

            // The CMD(s) box is a read-only cheat sheet of command syntax. Nothing parses it.
            textBox_cmds.Clear();
            textBox_cmds.Text += "*** Use Documentation For Full Details ***\r\n";
            textBox_cmds.Text += "-OPEN=-url=stream:c:\\multimedia\\video\\1.h264 -repeat -cache_video=1000 -x=10 -y=10 -w=640 -h=480 | -id=[id]..\r\n";
            textBox_cmds.Text += "-CLOSE=-id=[id]\r\n";
            textBox_cmds.Text += "-CLEAR\r\n";
            textBox_cmds.Text += "-POSITION=-id=[id] -x=100 -y=100 -w=1280 -h=720\r\n";
            textBox_cmds.Text += "-WINDOW=-id=[id] -borders=1 -hide | -show | -restore | -minimize | -maximize\r\n";
            textBox_cmds.Text += "-PLAY=-id=[id] -start_time=10 -end_time=100 -speed=3 -reverse=0 \r\n";
            textBox_cmds.Text += "-DEWARP=-id=[id] -off | -ceiling | -desk | -wall\r\n";
            textBox_cmds.Text += "-ZOOM=-id=[id] -t=20 -l=20 -r=60 -b=60\r\n";
            textBox_cmds.Text += "-CHILD=-id=[id] -x=200 -y=200 -w=1280 -h=720 -borders=0\r\n";
            textBox_cmds.Text += "-SOURCE=-id=[id] -aspect_ratio=1 -render=0\r\n";
            textBox_cmds.Text += "-PAUSE=-id=[id]\r\n";
            textBox_cmds.Text += "-INFO=-desktop\r\n";
            textBox_cmds.Text += "-DEVICE=-power=restart | shutdown\r\n";
            textBox_cmds.Text += "-LAYOUT=-save=C:\\multimedia\\layouts\\alarm.json | -open=C:\\multimedia\\layouts\\alarm.json\r\n";

            // The server is contacted while the form is still being built. Any exception inside
            // GetServerInputs is swallowed there, so an unreachable server leaves the URL box
            // empty.
            GetServerInputs();
        }

        /// <summary>
        /// TryParse failure leaves _out untouched, so the caller keeps its previous value.
        /// </summary>
        private void parseInt(string _in, ref int _out)
        {
            int tmp;
            if (int.TryParse(_in, out tmp)) _out = tmp;
        }

        /// <summary>
        /// Writing the boxes back re-enters the Across/Down handlers. They parse the same digits
        /// and store the same values, so each box ends up showing exactly the number in use.
        /// </summary>
        private void UpdateGridSize()
        {
            int x = m_grid_x * m_grid_y;
            labelGridSize.Text = x.ToString();
            textBoxAcross.Text = m_grid_x.ToString();
            textBoxDown.Text = m_grid_y.ToString();
        }

        /// <summary>
        /// Accepts only non-empty text made of ASCII digits, up to maxDigits long. Nothing else
        /// changes value, nor does a value above int.MaxValue (such as "9999999999").
        /// </summary>
        private bool GetTextBoxInt(TextBox tb, int maxDigits, ref int value)
        {
            if (tb.Text.Length > 0 && !Regex.IsMatch(tb.Text, "[^0-9]") && tb.Text.Length <= maxDigits && int.TryParse(tb.Text, out int parsed))
            {
                value = parsed;
                return true;
            }

            return false;
        }

        /// <summary>
        /// The value starts at 0, and a rejected or literal "0" entry becomes 1. The grid therefore
        /// never has a zero dimension, which CreateWall divides by. Two digits caps the grid at 99.
        /// Clearing the box makes it show "1" again through UpdateGridSize.
        /// </summary>
        private void textBoxAcross_TextChanged(object sender, EventArgs e)
        {
            int value = 0;
            GetTextBoxInt(textBoxAcross, 2, ref value);
            if (value == 0) value = 1;
            m_grid_x = value;
            UpdateGridSize();
        }

        private void textBoxDown_TextChanged(object sender, EventArgs e)
        {
            int value = 0;
            GetTextBoxInt(textBoxDown, 2, ref value);
            if (value == 0) value = 1;
            m_grid_y = value;
            UpdateGridSize();
        }

        /// <summary>
        /// Appends the settings shared by every -OPEN command to the given prefix. For example, the
        /// defaults add " -start_time=0 -end_time=0 -cache_video=1000 -speed=3 -repeat=1 -net_tcp=0
        /// -reverse=0 -borders=0 -seperateprocess=1 -t=0 -l=0 -r=100 -b=100".
        /// </summary>
        private string GetArgumentList(string concat)
        {
            string argv = concat;

            argv += " -start_time=" + m_start_time;
            argv += " -end_time=" + m_end_time;
            argv += " -cache_video=" + m_cache;
            argv += " -speed=" + m_speed;
            argv += " -repeat=" + m_loop;
            argv += " -net_tcp=" + m_tcp;
            argv += " -reverse=" + m_reverse;
            argv += " -borders=" + m_borders;
            argv += " -seperateprocess=" + m_seperateProcess;

            if (m_reserved != 0)
            {
                argv += " -reserved=" + m_reserved;
            }

            argv += String.Format(" -t={0} -l={1} -r={2} -b={3}",m_zoom_t,m_zoom_l,m_zoom_r,m_zoom_b);

            // A dewarp mode flag is sent only while the Dewarp box is ticked; otherwise m_fisheye
            // is ignored.
            if (dewarpCheckBox.Checked)
            {
                if (m_fisheye == FISHEYE_CEILING)
                {
                    argv += " -ceiling";
                }
                else if (m_fisheye == FISHEYE_DESK)
                {
                    argv += " -desk";
                }
                else if (m_fisheye == FISHEYE_WALL)
                {
                    argv += " -wall";
                }
            }
           
            return argv;
        }

        /// <summary>
        /// Sends one command and returns the server's reply text. The host is read from the enabled
        /// choice at each call, so switching Name/IP takes effect on the next send, while the port
        /// comes from m_port. With echo, the command is prepended to the Command box. The reply is
        /// always prepended to the Response box, so the newest entries sit on top. Update()
        /// repaints each box before the next step instead of waiting for the message loop.
        /// </summary>
        private string sendTCPcmd(string cmd, bool echo)
        {
            if (radioButtonMachineName.Checked)
            {
                m_ipAddr = textBoxMachineName.Text;
            }
            else
            {
                m_ipAddr = textBoxIP.Text;
            }

            MMTCPClient tcpclient = new MMTCPClient(m_ipAddr, m_port);
            if (echo)
            {
                textBox_cmd.Text = cmd + "\r\n" + textBox_cmd.Text;
                textBox_cmd.Update();
            }

            cmd = tcpclient.Send(cmd,true);
            textBox_response.Text = cmd + "\r\n" + textBox_response.Text;
            textBox_response.Update();

            return cmd;
        }

        private void button_Launch_Click(object sender, EventArgs e)
        {
            if (radioCreateWall.Checked)
            {
                CreateWall();
            }
            else
            {
                CreateWindow();
            }
        }

        private void CreateWindow()
        {
            // Only the first line of the URL box is used for a single window; an empty box sends nothing.
            if (textBox_url.Lines.Length == 0)
                return;
            string line = InsertUserPass(textBox_url.Lines[0]);
            // Uses the X/Y/W/H box values last accepted by GetTextBoxInt, for example
            // "-OPEN=-url=… -x=0 -y=0 -w=640 -h=480" with the defaults.
            string cmd = "-OPEN=-url=" + line  + " -x=" + m_win_x + " -y=" + m_win_y + " -w=" + m_win_w + " -h=" + m_win_h;
            cmd = GetArgumentList(cmd);
            cmd = sendTCPcmd(cmd, true);
        }

        /// <summary>
        /// Builds the wall in this order: query the desktop, check the reply, clear the server,
        /// then open one window per URL line.
        /// </summary>
        private void CreateWall()
        {
            int line_count = 0;
            
            int server_w = 0;
            int server_h = 0;
            int w, h, y, x;

            Dictionary<string, string> dictionary = new Dictionary<string, string>();

            string info = "-INFO=-desktop";
            // The reply is read as "\r\n"-separated key=value lines. Only the first "=" part and
            // the one after it are kept, and a repeated key makes Dictionary.Add throw.
            info = sendTCPcmd(info, true);
            string[] pairs = info.Split(new[] { "\r\n" }, StringSplitOptions.None);

            foreach (string pair in pairs)
            {
                string[] pair1 = pair.Split('=');
                if (pair1.Length > 1)
                {
                    dictionary.Add(pair1[0], pair1[1]);
                }
            }
            
            // Anything other than exactly four pairs stops the wall before -CLEAR is sent, so
            // windows already open stay. The reply must include integer "w" and "h" values for the
            // Parse calls below.
            if(dictionary.Count != 4)
                return;

            server_w = Int32.Parse(dictionary["w"]);
            server_h = Int32.Parse(dictionary["h"]);

            // Integer division can leave a margin. For example, 1920×1080 on a 4 × 2 grid gives
            // cells of 480×540, and 1000 wide over 3 columns gives 333 each, leaving 1 pixel
            // unused.
            w = server_w / m_grid_x;
            h = server_h / m_grid_y;

            int lines = textBox_url.Lines.Count();
            // A trailing blank line, such as the one after the last URL written by
            // GetServerInputs, is not counted as a stream. Blank lines in the middle still count
            // and are sent as empty URLs. An empty box opens no window.
            lines -= string.IsNullOrWhiteSpace(textBox_url.Lines.LastOrDefault()) ? 1 : 0;
            
            cleanUp();

            for (int k = 0; k < m_grid_x; k++)
            {
                x = k * w;
                for (int l = 0; l < m_grid_y; l++)
                {
                    if (line_count < lines)
                    {
                        y = l * h;
                        string line = InsertUserPass(textBox_url.Lines[line_count]);
                        string cmd = "-OPEN=-url=" + line + " -x=" + x + " -y=" + y + " -w=" + w + " -h=" + h;
                        cmd = GetArgumentList(cmd);
                        cmd = sendTCPcmd(cmd, true);
                        line_count++;
                    }
                }
            }
        }

        private string InsertUserPass(string url)
        {
            
            int index = url.IndexOf("rtsp");
            
            if (index != -1)
            {
                url = url.Substring(0, index) + m_rtspScheme + url.Substring(index + "rtsp".Length);
            }

            if (!string.IsNullOrEmpty(textBox_username.Text))
            {
                int secondDotIndex = url.IndexOf("://");

                if (secondDotIndex != -1)
                {
                    string pass = textBox_password.Text;
                    if (string.IsNullOrEmpty(pass))
                    {
                        pass = "";
                    }

                    url = url.Insert(secondDotIndex + "://".Length, Uri.EscapeDataString(textBox_username.Text) + ":" + Uri.EscapeDataString(pass) + "@");
                }
            }

            return url;
        }
        /// <summary>
        /// Sends -CLEAR, which CreateWall uses to empty the server before laying out a new wall.
        /// </summary>
        private void cleanUp()
        {
            sendTCPcmd("-CLEAR",true);
        }

        private void buttonClear_Click(object sender, EventArgs e)
        {
            cleanUp();
        }

        /// <summary>
        /// Five digits caps the cache at 99999 ms. Writing the field back replaces rejected text
        /// with the last accepted value: typing "a" after "12" shows "12" again.
        /// </summary>
        private void textBoxCache_TextChanged(object sender, EventArgs e)
        {
            GetTextBoxInt(textBoxCache, 5, ref m_cache);
            textBoxCache.Text = m_cache.ToString();
        }

        private void checkBox_loop_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBox_loop.Checked)
            {
                m_loop = 1;
            }
            else
            {
                m_loop = 0;
            }
        }

        private void checkBoxReverse_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBoxReverse.Checked)
            {
                m_reverse = 1;
            }
            else
            {
                m_reverse = 0;
            }
            
        }

        private void checkBoxTCP_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBoxTCP.Checked)
            {
                m_tcp = 1;
            }
            else
            {
                m_tcp = 0;
            }
        }

        private void checkBoxBorders_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBoxBorders.Checked)
            {
                m_borders = 1;
            }
            else
            {
                m_borders = 0;
            }
        }

        private void textBoxEndTime_TextChanged(object sender, EventArgs e)
        {
            // Start and end times accept up to ten digits. Rejected text reverts to the previous
            // value, as with the cache box.
            GetTextBoxInt(textBoxEndTime, 10, ref m_end_time);
            textBoxEndTime.Text = m_end_time.ToString();
        }

        private void textBoxStartTime_TextChanged(object sender, EventArgs e)
        {
            GetTextBoxInt(textBoxStartTime, 10, ref m_start_time);
            textBoxStartTime.Text = m_start_time.ToString();
        }

        /// <summary>
        /// There is no write-back here, so rejected text stays visible while m_port keeps its last
        /// accepted value.
        /// </summary>
        private void textBoxPort_TextChanged(object sender, EventArgs e)
        {
            GetTextBoxInt(textBoxPort, 10, ref m_port);
        }

        private void button_send_cmd_Click(object sender, EventArgs e)
        {
            // Only the top line is sent, none from an empty box. It is not echoed, since it is already in the box.
            if (textBox_cmd.Lines.Length == 0)
                return;
            string cmd = textBox_cmd.Lines[0];
            cmd = sendTCPcmd(cmd,false);
        }

        private void checkBoxSepProc_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBoxSepProc.Checked)
            {
                m_seperateProcess = 1;
            }
            else
            {
                m_seperateProcess = 0;
            }
        }

        /// <summary>
        /// Only the chosen file path goes to the server, unquoted after "-open=". This form does
        /// not open or read the file.
        /// </summary>
        private void buttonOpenLayout_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog1 = new OpenFileDialog();
    
            openFileDialog1.Filter = "Json files (*.json)|*.json";

            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                string cmd = "-LAYOUT=-open=" + openFileDialog1.FileName;
                cmd = sendTCPcmd(cmd,true);
            }
        }

        /// <summary>
        /// AddExtension with DefaultExt makes a name typed without an extension end in ".json"
        /// before it is sent after "-save=".
        /// </summary>
        private void buttonSaveLayout_Click(object sender, EventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            
            saveFileDialog.FileName = "layout";
            
            saveFileDialog.Filter = "Json files (*.json)|*.json";
            saveFileDialog.DefaultExt = "json";
            saveFileDialog.AddExtension = true;

            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                string cmd = "-LAYOUT=-save=" + saveFileDialog.FileName;
                cmd = sendTCPcmd(cmd,true);
            }
        }
        /// <summary>
        /// Selects the radio matching the current mode and sets whether the three mode radios can
        /// be used. Checking a radio here fires its handler, which writes the mode back into
        /// m_fisheye.
        /// </summary>
        private void setFishEye(bool enabled)
        {
            if ((m_fisheye & FISHEYE_CEILING) == FISHEYE_CEILING)
            {
                dewarpCeiling.Checked = true;
            }
            else if ((m_fisheye & FISHEYE_WALL) == FISHEYE_WALL)
            {
                dewarpWall.Checked = true;
            }
            else if ((m_fisheye & FISHEYE_DESK) == FISHEYE_DESK)
            {
                dewarpDesk.Checked = true;
            }

            dewarpCeiling.Enabled = enabled;
            dewarpWall.Enabled = enabled;
            dewarpDesk.Enabled = enabled;
        }

        /// <summary>
        /// Only enables or disables the mode radios. Whether a mode flag is sent is decided in
        /// GetArgumentList, which reads this checkbox directly.
        /// </summary>
        private void dewarpCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            dewarpCeiling.Enabled = dewarpCheckBox.Checked;
            dewarpWall.Enabled = dewarpCheckBox.Checked;
            dewarpDesk.Enabled = dewarpCheckBox.Checked;
        }

        private void dewarpCeiling_CheckedChanged(object sender, EventArgs e)
        {
            m_fisheye = FISHEYE_CEILING;
        }

        private void dewarpWall_CheckedChanged(object sender, EventArgs e)
        {
            m_fisheye = FISHEYE_WALL;
        }

        private void dewarpDesk_CheckedChanged(object sender, EventArgs e)
        {
            m_fisheye = FISHEYE_DESK;
        }

        /// <summary>
        /// Wall mode uses Across/Down, and single-window mode uses X/Y/W/H, so each group is
        /// enabled only when its mode is chosen.
        /// </summary>
        private void setCreateControlState(bool wall)
        {
            labelAcross.Enabled = wall;
            textBoxAcross.Enabled = wall;
            labelDown.Enabled = wall;
            textBoxDown.Enabled = wall;
            labelX.Enabled = !wall;
            textBoxX.Enabled = !wall;
            labelY.Enabled = !wall;
            textBoxY.Enabled = !wall;
            labelW.Enabled = !wall;
            textBoxW.Enabled = !wall;
            labelH.Enabled = !wall;
            textBoxH.Enabled = !wall;
        }

        private void radioCreateWindow_CheckedChanged(object sender, EventArgs e)
        {
            setCreateControlState(false);
            // Single-window mode opens exactly one stream, so the count label shows 1 whatever the
            // grid holds.
            labelGridSize.Text = "1";
        }

        private void radioCreateWall_CheckedChanged(object sender, EventArgs e)
        {
            setCreateControlState(true);
            UpdateGridSize();
        }

        /// <summary>
        /// Window geometry boxes accept up to five digits. Rejected text leaves the previous
        /// coordinate in place without rewriting the box.
        /// </summary>
        private void textBoxX_TextChanged(object sender, EventArgs e)
        {
            GetTextBoxInt(textBoxX, 5, ref m_win_x);
        }

        private void textBoxY_TextChanged(object sender, EventArgs e)
        {
            GetTextBoxInt(textBoxY, 5, ref m_win_y);

        }

        private void textBoxW_TextChanged(object sender, EventArgs e)
        {
            GetTextBoxInt(textBoxW, 5, ref m_win_w);
        }

        private void textBoxH_TextChanged(object sender, EventArgs e)
        {
            GetTextBoxInt(textBoxH, 5, ref m_win_h);
        }

        private void radioButtonMachineName_CheckedChanged(object sender, EventArgs e)
        {
            textBoxIP.Enabled = false;
            textBoxMachineName.Enabled = true;
        }

        private void radioButtonIPAddr_CheckedChanged(object sender, EventArgs e)
        {
            textBoxIP.Enabled = true;
            textBoxMachineName.Enabled = false;
        }

        /// <summary>
        /// Maps the seven entries to codes 1–7, from "0.25" → 1 to "x32" → 7. With no selection
        /// (index -1), the code would be 0.
        /// </summary>
        private void comboBoxSpeed_SelectedIndexChanged(object sender, EventArgs e)
        {
            m_speed = comboBoxSpeed.SelectedIndex + 1;
        }

        /// <summary>
        /// Program.m_doc_open is shared state, read here to decide between opening a new help
        /// window and focusing the existing one. A new window is placed a quarter of this form's
        /// width and height in from its top-left corner.
        /// </summary>
        private void buttonDoc_Click(object sender, EventArgs e)
        {
            if (!Program.m_doc_open)
            {
                Program.m_documentationForm = new Documentation(this);
                Program.m_documentationForm.StartPosition = FormStartPosition.Manual;
                Program.m_documentationForm.Left = this.DesktopLocation.X + this.Width / 4;
                Program.m_documentationForm.Top = this.DesktopLocation.Y + this.Height / 4;
                Program.m_documentationForm.Show();
            }
            else
            {
                Program.m_documentationForm.Activate();
            }
        }
      
        private void GetServerInputs()
        {
            try
            {
                string cmd = "-INPUT=-setup=1";
                cmd = sendTCPcmd(cmd, true);
                string reponse = cmd;
                string inputs = "";
                // Substring(0, 3) throws on replies shorter than three characters. The catch below
                // then abandons the whole refresh and leaves the URL box as it was.
                if (reponse.Substring(0, 3) != "err")
                {
                    foreach (var pair in reponse.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        cmd = String.Format("-INPUT={0}", pair);
                        cmd = sendTCPcmd(cmd, true);
                        if (cmd.Substring(0, 3) != "err")
                        {
                            foreach (var pair2 in cmd.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
                            {
                                string[] pair3 = pair2.Split(new[] { "url=" }, StringSplitOptions.RemoveEmptyEntries);
                                if (pair2 != pair3[0])
                                {
                                    inputs += pair3[0] + "\r\n";
                                }
                            }
                        }
                    }
                    // The box is replaced only after a non-"err" first reply. A server with no
                    // matching inputs gets a notice line, which CreateWindow would send as a URL
                    // if Create is pressed.
                    textBox_url.Clear();
                    if (!String.IsNullOrEmpty(inputs))
                    {
                        textBox_url.Text = inputs;
                    }
                    else
                    {
                        textBox_url.Text = "No server configured inputs found";
                    }
                }
            }
            catch
            {

            }
        }

        private void buttonInputs_Click(object sender, EventArgs e)
        {
            GetServerInputs();
        }

        /// <summary>
        /// Converts the combo position into the engine code. Codes are powers of two from 4 to 128,
        /// and AUTO gives 0.
        /// </summary>
        private void comboBoxRes_SelectedIndexChanged(object sender, EventArgs e)
        {
            //AUTO, CPU, INTEL, AMD, NVIDIA, VCM, ISOFT
            switch (comboBoxRes.SelectedIndex)
            {
                    case 0:
                        m_reserved = 0;
                        break;
                    case 1:
                        m_reserved = 4;
                        break;
                    case 2:
                        m_reserved = 8;
                        break;
                    case 3:
                        m_reserved = 16;
                        break;
                    case 4:
                        m_reserved = 32;
                        break;
                    case 5:
                        m_reserved = 64;
                        break;
                    case 6:
                        m_reserved = 128;
                        break;
            }
        }

        /// <summary>
        /// A rejected top or left edge resets the box to "0". That text fires this handler again
        /// and stores 0, so the field returns to its default rather than to its previous value. Two
        /// digits limits these edges to 0–99.
        /// </summary>
        private void textBox_zoomT_TextChanged(object sender, EventArgs e)
        {
            if(!GetTextBoxInt(textBox_zoomT, 2, ref m_zoom_t))
            {
                textBox_zoomT.Text = "0";
            }
        }

        private void textBox_zoomL_TextChanged(object sender, EventArgs e)
        {
            if (!GetTextBoxInt(textBox_zoomL, 2, ref m_zoom_l))
            {
                textBox_zoomL.Text = "0";
            }
        }

        /// <summary>
        /// A rejected right or bottom edge resets the box to "100", which re-enters the handler and
        /// stores 100. Three digits allows 0–999 here.
        /// </summary>
        private void textBox_zoomR_TextChanged(object sender, EventArgs e)
        {
            if (!GetTextBoxInt(textBox_zoomR, 3, ref m_zoom_r))
            {
                textBox_zoomR.Text = "100";
            }
        }

        private void textBox_zoomB_TextChanged(object sender, EventArgs e)
        {
            if (!GetTextBoxInt(textBox_zoomB, 3, ref m_zoom_b))
            {
                textBox_zoomB.Text = "100";
            }
        }

        /// <summary>
        /// Picks the uppercase scheme that InsertUserPass writes into RTSP URLs when FFMPEG is
        /// chosen.
        /// </summary>
        private void radioFFMPEG_CheckedChanged_1(object sender, EventArgs e)
        {
            m_rtspScheme = "RTSP";
        }

        /// <summary>
        /// Picks the lowercase scheme, which leaves "rtsp" URLs unchanged apart from any inserted
        /// credentials.
        /// </summary>
        private void radioLive555_CheckedChanged_1(object sender, EventArgs e)
        {
            m_rtspScheme = "rtsp";
        }
    }
}
