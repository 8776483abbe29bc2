namespace NorroVo
{
    partial class Window
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>

        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.Label label_window_total;
        private System.Windows.Forms.Label labelGridSize;
        private System.Windows.Forms.Label labelDown;
        private System.Windows.Forms.TextBox textBoxDown;
        private System.Windows.Forms.TextBox textBoxAcross;
        private System.Windows.Forms.Button button_Launch;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.CheckBox checkBox_loop;
        private System.Windows.Forms.TextBox textBox_url;
        private System.Windows.Forms.TextBox textBoxCache;
        private System.Windows.Forms.Label cache;
        private System.Windows.Forms.Button buttonClear;
        private System.Windows.Forms.CheckBox checkBoxBorders;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.CheckBox checkBoxTCP;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.GroupBox groupBox6;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox textBoxEndTime;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox textBoxStartTime;
        private System.Windows.Forms.CheckBox checkBoxReverse;
        private System.Windows.Forms.GroupBox groupBoxUsage;
        private System.Windows.Forms.Label labelPort;
        private System.Windows.Forms.TextBox textBoxPort;
        private System.Windows.Forms.TextBox textBoxIP;
        private System.Windows.Forms.TextBox textBox_cmd;
        private System.Windows.Forms.GroupBox groupBox7;
        private System.Windows.Forms.TextBox textBox_response;
        private System.Windows.Forms.GroupBox groupBox8;
        private System.Windows.Forms.TextBox textBox_cmds;
        private System.Windows.Forms.GroupBox groupBox9;
        private System.Windows.Forms.Button button_send_cmd;
        private System.Windows.Forms.CheckBox checkBoxSepProc;
        private System.Windows.Forms.Button buttonOpenLayout;
        private System.Windows.Forms.Button buttonSaveLayout;
        private System.Windows.Forms.GroupBox groupBoxLayout;
        private System.Windows.Forms.GroupBox groupBoxVideoWall;
        private System.Windows.Forms.GroupBox groupBox10;
        private System.Windows.Forms.RadioButton dewarpDesk;
        private System.Windows.Forms.RadioButton dewarpWall;
        private System.Windows.Forms.RadioButton dewarpCeiling;
        private System.Windows.Forms.CheckBox dewarpCheckBox;
        private System.Windows.Forms.Label labelAcross;
        private System.Windows.Forms.Label labelH;
        private System.Windows.Forms.Label labelW;
        private System.Windows.Forms.Label labelY;
        private System.Windows.Forms.Label labelX;
        private System.Windows.Forms.TextBox textBoxH;
        private System.Windows.Forms.TextBox textBoxY;
        private System.Windows.Forms.TextBox textBoxW;
        private System.Windows.Forms.TextBox textBoxX;
        private System.Windows.Forms.RadioButton radioCreateWindow;
        private System.Windows.Forms.RadioButton radioCreateWall;
        private System.Windows.Forms.RadioButton radioButtonIPAddr;
        private System.Windows.Forms.TextBox textBoxMachineName;
        private System.Windows.Forms.RadioButton radioButtonMachineName;
        private System.Windows.Forms.ComboBox comboBoxSpeed;
        private System.Windows.Forms.Button buttonDoc;
        private System.Windows.Forms.Button buttonInputs;
        private System.Windows.Forms.ComboBox comboBoxRes;
        private System.Windows.Forms.Label labelRes;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textBox_password;
        private System.Windows.Forms.TextBox textBox_username;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.TextBox textBox_zoomB;
        private System.Windows.Forms.TextBox textBox_zoomL;
        private System.Windows.Forms.TextBox textBox_zoomR;
        private System.Windows.Forms.TextBox textBox_zoomT;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.GroupBox groupBox11;
        private System.Windows.Forms.RadioButton radioFFMPEG;
        private System.Windows.Forms.RadioButton radioLive555;




        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Window));
            this.label_window_total = new System.Windows.Forms.Label();
            this.labelGridSize = new System.Windows.Forms.Label();
            this.labelDown = new System.Windows.Forms.Label();
            this.textBoxDown = new System.Windows.Forms.TextBox();
            this.textBoxAcross = new System.Windows.Forms.TextBox();
            this.button_Launch = new System.Windows.Forms.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.buttonInputs = new System.Windows.Forms.Button();
            this.textBox_url = new System.Windows.Forms.TextBox();
            this.checkBox_loop = new System.Windows.Forms.CheckBox();
            this.textBoxCache = new System.Windows.Forms.TextBox();
            this.cache = new System.Windows.Forms.Label();
            this.buttonClear = new System.Windows.Forms.Button();
            this.checkBoxBorders = new System.Windows.Forms.CheckBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.checkBoxTCP = new System.Windows.Forms.CheckBox();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.checkBoxSepProc = new System.Windows.Forms.CheckBox();
            this.groupBox6 = new System.Windows.Forms.GroupBox();
            this.comboBoxSpeed = new System.Windows.Forms.ComboBox();
            this.checkBoxReverse = new System.Windows.Forms.CheckBox();
            this.label7 = new System.Windows.Forms.Label();
            this.textBoxEndTime = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.textBoxStartTime = new System.Windows.Forms.TextBox();
            this.groupBoxUsage = new System.Windows.Forms.GroupBox();
            this.comboBoxRes = new System.Windows.Forms.ComboBox();
            this.labelRes = new System.Windows.Forms.Label();
            this.radioButtonIPAddr = new System.Windows.Forms.RadioButton();
            this.textBoxMachineName = new System.Windows.Forms.TextBox();
            this.radioButtonMachineName = new System.Windows.Forms.RadioButton();
            this.labelPort = new System.Windows.Forms.Label();
            this.textBoxPort = new System.Windows.Forms.TextBox();
            this.textBoxIP = new System.Windows.Forms.TextBox();
            this.textBox_cmd = new System.Windows.Forms.TextBox();
            this.groupBox7 = new System.Windows.Forms.GroupBox();
            this.button_send_cmd = new System.Windows.Forms.Button();
            this.textBox_response = new System.Windows.Forms.TextBox();
            this.groupBox8 = new System.Windows.Forms.GroupBox();
            this.textBox_cmds = new System.Windows.Forms.TextBox();
            this.groupBox9 = new System.Windows.Forms.GroupBox();
            this.buttonDoc = new System.Windows.Forms.Button();
            this.buttonOpenLayout = new System.Windows.Forms.Button();
            this.buttonSaveLayout = new System.Windows.Forms.Button();
            this.groupBoxLayout = new System.Windows.Forms.GroupBox();
            this.groupBoxVideoWall = new System.Windows.Forms.GroupBox();
            this.labelAcross = new System.Windows.Forms.Label();
            this.labelH = new System.Windows.Forms.Label();
            this.labelW = new System.Windows.Forms.Label();
            this.labelY = new System.Windows.Forms.Label();
            this.labelX = new System.Windows.Forms.Label();
            this.textBoxH = new System.Windows.Forms.TextBox();
            this.textBoxY = new System.Windows.Forms.TextBox();
            this.textBoxW = new System.Windows.Forms.TextBox();
            this.textBoxX = new System.Windows.Forms.TextBox();
            this.radioCreateWindow = new System.Windows.Forms.RadioButton();
            this.radioCreateWall = new System.Windows.Forms.RadioButton();
            this.groupBox10 = new System.Windows.Forms.GroupBox();
            this.dewarpDesk = new System.Windows.Forms.RadioButton();
            this.dewarpWall = new System.Windows.Forms.RadioButton();
            this.dewarpCeiling = new System.Windows.Forms.RadioButton();
            this.dewarpCheckBox = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.textBox_password = new System.Windows.Forms.TextBox();
            this.textBox_username = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.textBox_zoomB = new System.Windows.Forms.TextBox();
            this.textBox_zoomL = new System.Windows.Forms.TextBox();
            this.textBox_zoomR = new System.Windows.Forms.TextBox();
            this.textBox_zoomT = new System.Windows.Forms.TextBox();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.groupBox11 = new System.Windows.Forms.GroupBox();
            this.radioFFMPEG = new System.Windows.Forms.RadioButton();
            this.radioLive555 = new System.Windows.Forms.RadioButton();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.groupBox6.SuspendLayout();
            this.groupBoxUsage.SuspendLayout();
            this.groupBox7.SuspendLayout();
            this.groupBox8.SuspendLayout();
            this.groupBox9.SuspendLayout();
            this.groupBoxLayout.SuspendLayout();
            this.groupBoxVideoWall.SuspendLayout();
            this.groupBox10.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.groupBox11.SuspendLayout();
            this.SuspendLayout();
            // 
            // label_window_total
            // 
            this.label_window_total.AutoSize = true;
            this.label_window_total.Location = new System.Drawing.Point(263, 54);
            this.label_window_total.Name = "label_window_total";
            this.label_window_total.Size = new System.Drawing.Size(59, 13);
            this.label_window_total.TabIndex = 14;
            this.label_window_total.Text = "URL Total:";
            // 
            // labelGridSize
            // 
            this.labelGridSize.AutoSize = true;
            this.labelGridSize.Location = new System.Drawing.Point(323, 54);
            this.labelGridSize.Name = "labelGridSize";
            this.labelGridSize.Size = new System.Drawing.Size(26, 13);
            this.labelGridSize.TabIndex = 15;
            this.labelGridSize.Text = "Grid";
            // 
            // labelDown
            // 
            this.labelDown.AutoSize = true;
            this.labelDown.Location = new System.Drawing.Point(182, 54);
            this.labelDown.Name = "labelDown";
            this.labelDown.Size = new System.Drawing.Size(35, 13);
            this.labelDown.TabIndex = 12;
            this.labelDown.Text = "Down";
            // 
            // textBoxDown
            // 
            this.textBoxDown.Location = new System.Drawing.Point(220, 50);
            this.textBoxDown.Name = "textBoxDown";
            this.textBoxDown.Size = new System.Drawing.Size(38, 20);
            this.textBoxDown.TabIndex = 13;
            this.textBoxDown.TextChanged += new System.EventHandler(this.textBoxDown_TextChanged);

            // textBoxAcross
            // 
            this.textBoxAcross.Location = new System.Drawing.Point(138, 50);
            this.textBoxAcross.Name = "textBoxAcross";
            this.textBoxAcross.Size = new System.Drawing.Size(38, 20);
            this.textBoxAcross.TabIndex = 11;
            this.textBoxAcross.TextChanged += new System.EventHandler(this.textBoxAcross_TextChanged);
            // 
            // button_Launch
            // 
            this.button_Launch.Location = new System.Drawing.Point(353, 49);
            this.button_Launch.Name = "button_Launch";
            this.button_Launch.Size = new System.Drawing.Size(75, 23);
            this.button_Launch.TabIndex = 17;
            this.button_Launch.Text = "Create";
            this.button_Launch.UseVisualStyleBackColor = true;
            this.button_Launch.Click += new System.EventHandler(this.button_Launch_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.buttonInputs);
            this.groupBox2.Controls.Add(this.textBox_url);
            this.groupBox2.Location = new System.Drawing.Point(12, 26);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(295, 159);
            this.groupBox2.TabIndex = 0;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "URL(s)";
            // 
            // buttonInputs
            // 
            this.buttonInputs.Location = new System.Drawing.Point(6, 124);
            this.buttonInputs.Name = "buttonInputs";
            this.buttonInputs.Size = new System.Drawing.Size(282, 25);
            this.buttonInputs.TabIndex = 2;
            this.buttonInputs.Text = "Get Inputs";
            this.buttonInputs.UseVisualStyleBackColor = true;
            this.buttonInputs.Click += new System.EventHandler(this.buttonInputs_Click);
            // 
            // textBox_url
            // 
            this.textBox_url.AllowDrop = true;
            this.textBox_url.Location = new System.Drawing.Point(6, 20);
            this.textBox_url.Multiline = true;
            this.textBox_url.Name = "textBox_url";
            this.textBox_url.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textBox_url.Size = new System.Drawing.Size(282, 98);
            this.textBox_url.TabIndex = 0;
            this.textBox_url.WordWrap = false;

            // 
            // checkBox_loop
            // 
            this.checkBox_loop.AutoSize = true;
            this.checkBox_loop.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.checkBox_loop.Location = new System.Drawing.Point(10, 22);
            this.checkBox_loop.Name = "checkBox_loop";
            this.checkBox_loop.Size = new System.Drawing.Size(89, 17);
            this.checkBox_loop.TabIndex = 0;
            this.checkBox_loop.Text = "Loop on EOF";
            this.checkBox_loop.UseVisualStyleBackColor = true;
            this.checkBox_loop.CheckedChanged += new System.EventHandler(this.checkBox_loop_CheckedChanged);
            // 
            // textBoxCache
            // 
            this.textBoxCache.Location = new System.Drawing.Point(73, 22);
            this.textBoxCache.Name = "textBoxCache";
            this.textBoxCache.Size = new System.Drawing.Size(66, 20);
            this.textBoxCache.TabIndex = 1;
            this.textBoxCache.TextChanged += new System.EventHandler(this.textBoxCache_TextChanged);
            // 
            // cache
            // 
            this.cache.AutoSize = true;
            this.cache.Location = new System.Drawing.Point(10, 26);
            this.cache.Name = "cache";
            this.cache.Size = new System.Drawing.Size(57, 13);
            this.cache.TabIndex = 0;
            this.cache.Text = "Cache MS";
            // 
            // buttonClear
            // 
            this.buttonClear.Location = new System.Drawing.Point(353, 17);
            this.buttonClear.Name = "buttonClear";
            this.buttonClear.Size = new System.Drawing.Size(75, 23);
            this.buttonClear.TabIndex = 16;
            this.buttonClear.Text = "Clear";
            this.buttonClear.UseVisualStyleBackColor = true;
            this.buttonClear.Click += new System.EventHandler(this.buttonClear_Click);
            // 
            // checkBoxBorders
            // 
            this.checkBoxBorders.AutoSize = true;
            this.checkBoxBorders.Location = new System.Drawing.Point(14, 24);
            this.checkBoxBorders.Name = "checkBoxBorders";
            this.checkBoxBorders.Size = new System.Drawing.Size(151, 17);
            this.checkBoxBorders.TabIndex = 0;
            this.checkBoxBorders.Text = "Show Borders and Titlebar";
            this.checkBoxBorders.UseVisualStyleBackColor = true;
            this.checkBoxBorders.CheckedChanged += new System.EventHandler(this.checkBoxBorders_CheckedChanged);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.checkBoxTCP);
            this.groupBox3.Controls.Add(this.cache);
            this.groupBox3.Controls.Add(this.textBoxCache);
            this.groupBox3.Location = new System.Drawing.Point(1003, 278);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(148, 77);
            this.groupBox3.TabIndex = 9;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Network";
            // 
            // checkBoxTCP
            // 
            this.checkBoxTCP.AutoSize = true;
            this.checkBoxTCP.Location = new System.Drawing.Point(18, 50);
            this.checkBoxTCP.Name = "checkBoxTCP";
            this.checkBoxTCP.Size = new System.Drawing.Size(128, 17);
            this.checkBoxTCP.TabIndex = 2;
            this.checkBoxTCP.Text = "Prefer TCP over UDP";
            this.checkBoxTCP.UseVisualStyleBackColor = true;
            this.checkBoxTCP.CheckedChanged += new System.EventHandler(this.checkBoxTCP_CheckedChanged);
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.checkBoxSepProc);
            this.groupBox4.Controls.Add(this.checkBoxBorders);
            this.groupBox4.Location = new System.Drawing.Point(592, 278);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(190, 77);
            this.groupBox4.TabIndex = 7;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Window";
            // 
            // checkBoxSepProc
            // 
            this.checkBoxSepProc.AutoSize = true;
            this.checkBoxSepProc.Location = new System.Drawing.Point(14, 50);
            this.checkBoxSepProc.Name = "checkBoxSepProc";
            this.checkBoxSepProc.Size = new System.Drawing.Size(160, 17);
            this.checkBoxSepProc.TabIndex = 1;
            this.checkBoxSepProc.Text = "Launch in Seperate Process";
            this.checkBoxSepProc.UseVisualStyleBackColor = true;
            this.checkBoxSepProc.CheckedChanged += new System.EventHandler(this.checkBoxSepProc_CheckedChanged);
            // 
            // groupBox6
            // 
            this.groupBox6.Controls.Add(this.comboBoxSpeed);
            this.groupBox6.Controls.Add(this.checkBoxReverse);
            this.groupBox6.Controls.Add(this.label7);
            this.groupBox6.Controls.Add(this.textBoxEndTime);
            this.groupBox6.Controls.Add(this.label5);
            this.groupBox6.Controls.Add(this.label4);
            this.groupBox6.Controls.Add(this.checkBox_loop);
            this.groupBox6.Controls.Add(this.textBoxStartTime);
            this.groupBox6.Location = new System.Drawing.Point(592, 191);
            this.groupBox6.Name = "groupBox6";
            this.groupBox6.Size = new System.Drawing.Size(280, 76);
            this.groupBox6.TabIndex = 5;
            this.groupBox6.TabStop = false;
            this.groupBox6.Text = "Media";
            // 
            // comboBoxSpeed
            // 
            this.comboBoxSpeed.FormattingEnabled = true;
            this.comboBoxSpeed.Location = new System.Drawing.Point(224, 45);
            this.comboBoxSpeed.Name = "comboBoxSpeed";
            this.comboBoxSpeed.Size = new System.Drawing.Size(42, 21);
            this.comboBoxSpeed.TabIndex = 7;
            this.comboBoxSpeed.SelectedIndexChanged += new System.EventHandler(this.comboBoxSpeed_SelectedIndexChanged);
            // 
            // checkBoxReverse
            // 
            this.checkBoxReverse.AutoSize = true;
            this.checkBoxReverse.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.checkBoxReverse.Location = new System.Drawing.Point(10, 47);
            this.checkBoxReverse.Name = "checkBoxReverse";
            this.checkBoxReverse.Size = new System.Drawing.Size(89, 17);
            this.checkBoxReverse.TabIndex = 1;
            this.checkBoxReverse.Text = "Reverse Play";
            this.checkBoxReverse.UseVisualStyleBackColor = true;
            this.checkBoxReverse.CheckedChanged += new System.EventHandler(this.checkBoxReverse_CheckedChanged);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(116, 51);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(26, 13);
            this.label7.TabIndex = 4;
            this.label7.Text = "End";
            // 
            // textBoxEndTime
            // 
            this.textBoxEndTime.Location = new System.Drawing.Point(147, 45);
            this.textBoxEndTime.Name = "textBoxEndTime";
            this.textBoxEndTime.Size = new System.Drawing.Size(60, 20);
            this.textBoxEndTime.TabIndex = 5;
            this.textBoxEndTime.TextChanged += new System.EventHandler(this.textBoxEndTime_TextChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(222, 24);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(38, 13);
            this.label5.TabIndex = 6;
            this.label5.Text = "Speed";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(115, 26);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(29, 13);
            this.label4.TabIndex = 2;
            this.label4.Text = "Start";
            // 
            // textBoxStartTime
            // 
            this.textBoxStartTime.Location = new System.Drawing.Point(147, 20);
            this.textBoxStartTime.Name = "textBoxStartTime";
            this.textBoxStartTime.Size = new System.Drawing.Size(60, 20);
            this.textBoxStartTime.TabIndex = 3;
            this.textBoxStartTime.TextChanged += new System.EventHandler(this.textBoxStartTime_TextChanged);
            // 
            // groupBoxUsage
            // 
            this.groupBoxUsage.Controls.Add(this.comboBoxRes);
            this.groupBoxUsage.Controls.Add(this.labelRes);
            this.groupBoxUsage.Controls.Add(this.radioButtonIPAddr);
            this.groupBoxUsage.Controls.Add(this.textBoxMachineName);
            this.groupBoxUsage.Controls.Add(this.radioButtonMachineName);
            this.groupBoxUsage.Controls.Add(this.labelPort);
            this.groupBoxUsage.Controls.Add(this.textBoxPort);
            this.groupBoxUsage.Controls.Add(this.textBoxIP);
            this.groupBoxUsage.Location = new System.Drawing.Point(891, 191);
            this.groupBoxUsage.Name = "groupBoxUsage";
            this.groupBoxUsage.Size = new System.Drawing.Size(260, 76);
            this.groupBoxUsage.TabIndex = 6;
            this.groupBoxUsage.TabStop = false;
            this.groupBoxUsage.Text = "Usage";
            // 
            // comboBoxRes
            // 
            this.comboBoxRes.FormattingEnabled = true;
            this.comboBoxRes.Location = new System.Drawing.Point(198, 18);
            this.comboBoxRes.Name = "comboBoxRes";
            this.comboBoxRes.Size = new System.Drawing.Size(55, 21);
            this.comboBoxRes.TabIndex = 8;
            this.comboBoxRes.SelectedIndexChanged += new System.EventHandler(this.comboBoxRes_SelectedIndexChanged);
            // 
            // labelRes
            // 
            this.labelRes.AutoSize = true;
            this.labelRes.Location = new System.Drawing.Point(171, 23);
            this.labelRes.Name = "labelRes";
            this.labelRes.Size = new System.Drawing.Size(26, 13);
            this.labelRes.TabIndex = 6;
            this.labelRes.Text = "Eng";
            // 
            // radioButtonIPAddr
            // 
            this.radioButtonIPAddr.AutoSize = true;
            this.radioButtonIPAddr.Location = new System.Drawing.Point(11, 47);
            this.radioButtonIPAddr.Name = "radioButtonIPAddr";
            this.radioButtonIPAddr.Size = new System.Drawing.Size(60, 17);
            this.radioButtonIPAddr.TabIndex = 2;
            this.radioButtonIPAddr.TabStop = true;
            this.radioButtonIPAddr.Text = "IP Addr";
            this.radioButtonIPAddr.UseVisualStyleBackColor = true;
            this.radioButtonIPAddr.CheckedChanged += new System.EventHandler(this.radioButtonIPAddr_CheckedChanged);
            // 
            // textBoxMachineName
            // 
            this.textBoxMachineName.Location = new System.Drawing.Point(75, 20);
            this.textBoxMachineName.Name = "textBoxMachineName";
            this.textBoxMachineName.Size = new System.Drawing.Size(87, 20);
            this.textBoxMachineName.TabIndex = 1;
            // 
            // radioButtonMachineName
            // 
            this.radioButtonMachineName.AutoSize = true;
            this.radioButtonMachineName.Location = new System.Drawing.Point(11, 22);
            this.radioButtonMachineName.Name = "radioButtonMachineName";
            this.radioButtonMachineName.Size = new System.Drawing.Size(53, 17);
            this.radioButtonMachineName.TabIndex = 0;
            this.radioButtonMachineName.TabStop = true;
            this.radioButtonMachineName.Text = "Name";
            this.radioButtonMachineName.UseVisualStyleBackColor = true;
            this.radioButtonMachineName.CheckedChanged += new System.EventHandler(this.radioButtonMachineName_CheckedChanged);
            // 
            // labelPort
            // 
            this.labelPort.AutoSize = true;
            this.labelPort.Location = new System.Drawing.Point(171, 48);
            this.labelPort.Name = "labelPort";
            this.labelPort.Size = new System.Drawing.Size(26, 13);
            this.labelPort.TabIndex = 4;
            this.labelPort.Text = "Port";
            // 
            // textBoxPort
            // 
            this.textBoxPort.Location = new System.Drawing.Point(198, 45);
            this.textBoxPort.Name = "textBoxPort";
            this.textBoxPort.Size = new System.Drawing.Size(55, 20);
            this.textBoxPort.TabIndex = 5;
            this.textBoxPort.TextChanged += new System.EventHandler(this.textBoxPort_TextChanged);
            // 
            // textBoxIP
            // 
            this.textBoxIP.Location = new System.Drawing.Point(75, 45);
            this.textBoxIP.Name = "textBoxIP";
            this.textBoxIP.Size = new System.Drawing.Size(87, 20);
            this.textBoxIP.TabIndex = 3;
            // 
            // textBox_cmd
            // 
            this.textBox_cmd.AllowDrop = true;
            this.textBox_cmd.Location = new System.Drawing.Point(18, 212);
            this.textBox_cmd.MaxLength = 0;
            this.textBox_cmd.Multiline = true;
            this.textBox_cmd.Name = "textBox_cmd";
            this.textBox_cmd.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textBox_cmd.Size = new System.Drawing.Size(560, 190);
            this.textBox_cmd.TabIndex = 3;
            this.textBox_cmd.WordWrap = false;

            // 
            // groupBox7
            // 
            this.groupBox7.Controls.Add(this.button_send_cmd);
            this.groupBox7.Location = new System.Drawing.Point(12, 191);
            this.groupBox7.Name = "groupBox7";
            this.groupBox7.Size = new System.Drawing.Size(574, 261);
            this.groupBox7.TabIndex = 2;
            this.groupBox7.TabStop = false;
            this.groupBox7.Text = "Command";
            // 
            // button_send_cmd
            // 
            this.button_send_cmd.Location = new System.Drawing.Point(6, 227);
            this.button_send_cmd.Name = "button_send_cmd";
            this.button_send_cmd.Size = new System.Drawing.Size(562, 25);
            this.button_send_cmd.TabIndex = 0;
            this.button_send_cmd.Text = "Send Top Line Command";
            this.button_send_cmd.UseVisualStyleBackColor = true;
            this.button_send_cmd.Click += new System.EventHandler(this.button_send_cmd_Click);
            // 
            // textBox_response
            // 
            this.textBox_response.AllowDrop = true;
            this.textBox_response.Location = new System.Drawing.Point(6, 19);
            this.textBox_response.MaxLength = 0;
            this.textBox_response.Multiline = true;
            this.textBox_response.Name = "textBox_response";
            this.textBox_response.ReadOnly = true;
            this.textBox_response.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textBox_response.Size = new System.Drawing.Size(268, 134);
            this.textBox_response.TabIndex = 0;
            this.textBox_response.WordWrap = false;
            // 
            // groupBox8
            // 
            this.groupBox8.Controls.Add(this.textBox_response);
            this.groupBox8.Location = new System.Drawing.Point(592, 26);
            this.groupBox8.Name = "groupBox8";
            this.groupBox8.Size = new System.Drawing.Size(280, 159);
            this.groupBox8.TabIndex = 4;
            this.groupBox8.TabStop = false;
            this.groupBox8.Text = "Response";
            // 
            // textBox_cmds
            // 
            this.textBox_cmds.AllowDrop = true;
            this.textBox_cmds.Location = new System.Drawing.Point(10, 19);
            this.textBox_cmds.Multiline = true;
            this.textBox_cmds.Name = "textBox_cmds";
            this.textBox_cmds.ReadOnly = true;
            this.textBox_cmds.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textBox_cmds.Size = new System.Drawing.Size(255, 99);
            this.textBox_cmds.TabIndex = 0;
            this.textBox_cmds.WordWrap = false;
            // 
            // groupBox9
            // 
            this.groupBox9.Controls.Add(this.buttonDoc);
            this.groupBox9.Controls.Add(this.textBox_cmds);
            this.groupBox9.Location = new System.Drawing.Point(313, 26);
            this.groupBox9.Name = "groupBox9";
            this.groupBox9.Size = new System.Drawing.Size(273, 159);
            this.groupBox9.TabIndex = 1;
            this.groupBox9.TabStop = false;
            this.groupBox9.Text = "CMD(s)";
            // 
            // buttonDoc
            // 
            this.buttonDoc.Location = new System.Drawing.Point(10, 124);
            this.buttonDoc.Name = "buttonDoc";
            this.buttonDoc.Size = new System.Drawing.Size(257, 25);
            this.buttonDoc.TabIndex = 1;
            this.buttonDoc.Text = "Documentation";
            this.buttonDoc.UseVisualStyleBackColor = true;
            this.buttonDoc.Click += new System.EventHandler(this.buttonDoc_Click);
            // 
            // buttonOpenLayout
            // 
            this.buttonOpenLayout.Location = new System.Drawing.Point(14, 17);
            this.buttonOpenLayout.Name = "buttonOpenLayout";
            this.buttonOpenLayout.Size = new System.Drawing.Size(75, 23);
            this.buttonOpenLayout.TabIndex = 13;
            this.buttonOpenLayout.Text = "Open";
            this.buttonOpenLayout.UseVisualStyleBackColor = true;
            this.buttonOpenLayout.Click += new System.EventHandler(this.buttonOpenLayout_Click);
            // 
            // buttonSaveLayout
            // 
            this.buttonSaveLayout.Location = new System.Drawing.Point(14, 49);
            this.buttonSaveLayout.Name = "buttonSaveLayout";
            this.buttonSaveLayout.Size = new System.Drawing.Size(75, 23);
            this.buttonSaveLayout.TabIndex = 14;
            this.buttonSaveLayout.Text = "Save";
            this.buttonSaveLayout.UseVisualStyleBackColor = true;
            this.buttonSaveLayout.Click += new System.EventHandler(this.buttonSaveLayout_Click);
            // 
            // groupBoxLayout
            // 
            this.groupBoxLayout.Controls.Add(this.buttonSaveLayout);
            this.groupBoxLayout.Controls.Add(this.buttonOpenLayout);
            this.groupBoxLayout.Location = new System.Drawing.Point(592, 369);
            this.groupBoxLayout.Name = "groupBoxLayout";
            this.groupBoxLayout.Size = new System.Drawing.Size(103, 83);
            this.groupBoxLayout.TabIndex = 10;
            this.groupBoxLayout.TabStop = false;
            this.groupBoxLayout.Text = "Layout";
            // 
            // groupBoxVideoWall
            // 
            this.groupBoxVideoWall.Controls.Add(this.labelAcross);
            this.groupBoxVideoWall.Controls.Add(this.textBoxAcross);
            this.groupBoxVideoWall.Controls.Add(this.labelH);
            this.groupBoxVideoWall.Controls.Add(this.textBoxDown);
            this.groupBoxVideoWall.Controls.Add(this.labelW);
            this.groupBoxVideoWall.Controls.Add(this.labelDown);
            this.groupBoxVideoWall.Controls.Add(this.labelY);
            this.groupBoxVideoWall.Controls.Add(this.labelGridSize);
            this.groupBoxVideoWall.Controls.Add(this.labelX);
            this.groupBoxVideoWall.Controls.Add(this.label_window_total);
            this.groupBoxVideoWall.Controls.Add(this.textBoxH);
            this.groupBoxVideoWall.Controls.Add(this.textBoxY);
            this.groupBoxVideoWall.Controls.Add(this.textBoxW);
            this.groupBoxVideoWall.Controls.Add(this.textBoxX);
            this.groupBoxVideoWall.Controls.Add(this.radioCreateWindow);
            this.groupBoxVideoWall.Controls.Add(this.radioCreateWall);
            this.groupBoxVideoWall.Controls.Add(this.buttonClear);
            this.groupBoxVideoWall.Controls.Add(this.button_Launch);
            this.groupBoxVideoWall.Location = new System.Drawing.Point(714, 369);
            this.groupBoxVideoWall.Name = "groupBoxVideoWall";
            this.groupBoxVideoWall.Size = new System.Drawing.Size(437, 83);
            this.groupBoxVideoWall.TabIndex = 11;
            this.groupBoxVideoWall.TabStop = false;
            this.groupBoxVideoWall.Text = "Create";
            // 
            // labelAcross
            // 
            this.labelAcross.AutoSize = true;
            this.labelAcross.Location = new System.Drawing.Point(99, 54);
            this.labelAcross.Name = "labelAcross";
            this.labelAcross.Size = new System.Drawing.Size(39, 13);
            this.labelAcross.TabIndex = 10;
            this.labelAcross.Text = "Across";
            // 
            // labelH
            // 
            this.labelH.AutoSize = true;
            this.labelH.Location = new System.Drawing.Point(283, 22);
            this.labelH.Name = "labelH";
            this.labelH.Size = new System.Drawing.Size(15, 13);
            this.labelH.TabIndex = 8;
            this.labelH.Text = "H";
            // 
            // labelW
            // 
            this.labelW.AutoSize = true;
            this.labelW.Location = new System.Drawing.Point(220, 22);
            this.labelW.Name = "labelW";
            this.labelW.Size = new System.Drawing.Size(18, 13);
            this.labelW.TabIndex = 6;
            this.labelW.Text = "W";
            // 
            // labelY
            // 
            this.labelY.AutoSize = true;
            this.labelY.Location = new System.Drawing.Point(160, 22);
            this.labelY.Name = "labelY";
            this.labelY.Size = new System.Drawing.Size(14, 13);
            this.labelY.TabIndex = 4;
            this.labelY.Text = "Y";
            // 
            // labelX
            // 
            this.labelX.AutoSize = true;
            this.labelX.Location = new System.Drawing.Point(100, 22);
            this.labelX.Name = "labelX";
            this.labelX.Size = new System.Drawing.Size(14, 13);
            this.labelX.TabIndex = 2;
            this.labelX.Text = "X";
            // 
            // textBoxH
            // 
            this.textBoxH.Location = new System.Drawing.Point(301, 18);
            this.textBoxH.Name = "textBoxH";
            this.textBoxH.Size = new System.Drawing.Size(38, 20);
            this.textBoxH.TabIndex = 9;
            this.textBoxH.TextChanged += new System.EventHandler(this.textBoxH_TextChanged);
            // 
            // textBoxY
            // 
            this.textBoxY.Location = new System.Drawing.Point(177, 18);
            this.textBoxY.Name = "textBoxY";
            this.textBoxY.Size = new System.Drawing.Size(38, 20);
            this.textBoxY.TabIndex = 5;
            this.textBoxY.TextChanged += new System.EventHandler(this.textBoxY_TextChanged);
            // 
            // textBoxW
            // 
            this.textBoxW.Location = new System.Drawing.Point(241, 18);
            this.textBoxW.Name = "textBoxW";
            this.textBoxW.Size = new System.Drawing.Size(38, 20);
            this.textBoxW.TabIndex = 7;
            this.textBoxW.TextChanged += new System.EventHandler(this.textBoxW_TextChanged);
            // 
            // textBoxX
            // 
            this.textBoxX.Location = new System.Drawing.Point(118, 18);
            this.textBoxX.Name = "textBoxX";
            this.textBoxX.Size = new System.Drawing.Size(38, 20);
            this.textBoxX.TabIndex = 3;
            this.textBoxX.TextChanged += new System.EventHandler(this.textBoxX_TextChanged);
            // 
            // radioCreateWindow
            // 
            this.radioCreateWindow.AutoSize = true;
            this.radioCreateWindow.Location = new System.Drawing.Point(6, 20);
            this.radioCreateWindow.Name = "radioCreateWindow";
            this.radioCreateWindow.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.radioCreateWindow.Size = new System.Drawing.Size(64, 17);
            this.radioCreateWindow.TabIndex = 0;
            this.radioCreateWindow.TabStop = true;
            this.radioCreateWindow.Text = "Window";
            this.radioCreateWindow.UseVisualStyleBackColor = true;
            this.radioCreateWindow.CheckedChanged += new System.EventHandler(this.radioCreateWindow_CheckedChanged);
            // 
            // radioCreateWall
            // 
            this.radioCreateWall.AutoSize = true;
            this.radioCreateWall.Location = new System.Drawing.Point(6, 52);
            this.radioCreateWall.Name = "radioCreateWall";
            this.radioCreateWall.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.radioCreateWall.Size = new System.Drawing.Size(76, 17);
            this.radioCreateWall.TabIndex = 1;
            this.radioCreateWall.TabStop = true;
            this.radioCreateWall.Text = "Video Wall";
            this.radioCreateWall.UseVisualStyleBackColor = true;
            this.radioCreateWall.CheckedChanged += new System.EventHandler(this.radioCreateWall_CheckedChanged);
            // 
            // groupBox10
            // 
            this.groupBox10.Controls.Add(this.dewarpDesk);
            this.groupBox10.Controls.Add(this.dewarpWall);
            this.groupBox10.Controls.Add(this.dewarpCeiling);
            this.groupBox10.Controls.Add(this.dewarpCheckBox);
            this.groupBox10.Location = new System.Drawing.Point(803, 278);
            this.groupBox10.Name = "groupBox10";
            this.groupBox10.Size = new System.Drawing.Size(182, 77);
            this.groupBox10.TabIndex = 8;
            this.groupBox10.TabStop = false;
            this.groupBox10.Text = "FishEye";
            // 
            // dewarpDesk
            // 
            this.dewarpDesk.AutoSize = true;
            this.dewarpDesk.Location = new System.Drawing.Point(131, 50);
            this.dewarpDesk.Name = "dewarpDesk";
            this.dewarpDesk.Size = new System.Drawing.Size(50, 17);
            this.dewarpDesk.TabIndex = 3;
            this.dewarpDesk.TabStop = true;
            this.dewarpDesk.Text = "Desk";
            this.dewarpDesk.UseVisualStyleBackColor = true;
            this.dewarpDesk.CheckedChanged += new System.EventHandler(this.dewarpDesk_CheckedChanged);
            // 
            // dewarpWall
            // 
            this.dewarpWall.AutoSize = true;
            this.dewarpWall.Location = new System.Drawing.Point(79, 50);
            this.dewarpWall.Name = "dewarpWall";
            this.dewarpWall.Size = new System.Drawing.Size(46, 17);
            this.dewarpWall.TabIndex = 2;
            this.dewarpWall.TabStop = true;
            this.dewarpWall.Text = "Wall";
            this.dewarpWall.UseVisualStyleBackColor = true;
            this.dewarpWall.CheckedChanged += new System.EventHandler(this.dewarpWall_CheckedChanged);
            // 
            // dewarpCeiling
            // 
            this.dewarpCeiling.AutoSize = true;
            this.dewarpCeiling.Location = new System.Drawing.Point(13, 50);
            this.dewarpCeiling.Name = "dewarpCeiling";
            this.dewarpCeiling.Size = new System.Drawing.Size(56, 17);
            this.dewarpCeiling.TabIndex = 1;
            this.dewarpCeiling.TabStop = true;
            this.dewarpCeiling.Text = "Ceiling";
            this.dewarpCeiling.UseVisualStyleBackColor = true;
            this.dewarpCeiling.CheckedChanged += new System.EventHandler(this.dewarpCeiling_CheckedChanged);
            // 
            // dewarpCheckBox
            // 
            this.dewarpCheckBox.AutoSize = true;
            this.dewarpCheckBox.Location = new System.Drawing.Point(13, 24);
            this.dewarpCheckBox.Name = "dewarpCheckBox";
            this.dewarpCheckBox.Size = new System.Drawing.Size(63, 17);
            this.dewarpCheckBox.TabIndex = 0;
            this.dewarpCheckBox.Text = "Dewarp";
            this.dewarpCheckBox.UseVisualStyleBackColor = true;
            this.dewarpCheckBox.CheckedChanged += new System.EventHandler(this.dewarpCheckBox_CheckedChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.textBox_password);
            this.groupBox1.Controls.Add(this.textBox_username);
            this.groupBox1.Location = new System.Drawing.Point(891, 26);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(260, 77);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Credentials";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(11, 52);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(53, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Password";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(11, 26);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(55, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Username";
            // 
            // textBox_password
            // 
            this.textBox_password.Location = new System.Drawing.Point(75, 47);
            this.textBox_password.Name = "textBox_password";
            this.textBox_password.Size = new System.Drawing.Size(176, 20);
            this.textBox_password.TabIndex = 1;
            // 
            // textBox_username
            // 
            this.textBox_username.Location = new System.Drawing.Point(75, 20);
            this.textBox_username.Name = "textBox_username";
            this.textBox_username.Size = new System.Drawing.Size(176, 20);
            this.textBox_username.TabIndex = 0;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(70, 49);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(14, 13);
            this.label3.TabIndex = 24;
            this.label3.Text = "B";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(10, 49);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(15, 13);
            this.label6.TabIndex = 22;
            this.label6.Text = "R";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(70, 23);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(13, 13);
            this.label8.TabIndex = 20;
            this.label8.Text = "L";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(10, 23);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(14, 13);
            this.label9.TabIndex = 18;
            this.label9.Text = "T";
            // 
            // textBox_zoomB
            // 
            this.textBox_zoomB.Location = new System.Drawing.Point(87, 45);
            this.textBox_zoomB.Name = "textBox_zoomB";
            this.textBox_zoomB.Size = new System.Drawing.Size(38, 20);
            this.textBox_zoomB.TabIndex = 25;
            this.textBox_zoomB.TextChanged += new System.EventHandler(this.textBox_zoomB_TextChanged);
            // 
            // textBox_zoomL
            // 
            this.textBox_zoomL.Location = new System.Drawing.Point(87, 19);
            this.textBox_zoomL.Name = "textBox_zoomL";
            this.textBox_zoomL.Size = new System.Drawing.Size(38, 20);
            this.textBox_zoomL.TabIndex = 21;
            this.textBox_zoomL.TextChanged += new System.EventHandler(this.textBox_zoomL_TextChanged);
            // 
            // textBox_zoomR
            // 
            this.textBox_zoomR.Location = new System.Drawing.Point(28, 45);
            this.textBox_zoomR.Name = "textBox_zoomR";
            this.textBox_zoomR.Size = new System.Drawing.Size(38, 20);
            this.textBox_zoomR.TabIndex = 23;
            this.textBox_zoomR.TextChanged += new System.EventHandler(this.textBox_zoomR_TextChanged);
            // 
            // textBox_zoomT
            // 
            this.textBox_zoomT.Location = new System.Drawing.Point(28, 19);
            this.textBox_zoomT.Name = "textBox_zoomT";
            this.textBox_zoomT.Size = new System.Drawing.Size(38, 20);
            this.textBox_zoomT.TabIndex = 19;
            this.textBox_zoomT.TextChanged += new System.EventHandler(this.textBox_zoomT_TextChanged);
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.label3);
            this.groupBox5.Controls.Add(this.textBox_zoomB);
            this.groupBox5.Controls.Add(this.textBox_zoomT);
            this.groupBox5.Controls.Add(this.label6);
            this.groupBox5.Controls.Add(this.textBox_zoomR);
            this.groupBox5.Controls.Add(this.textBox_zoomL);
            this.groupBox5.Controls.Add(this.label8);
            this.groupBox5.Controls.Add(this.label9);
            this.groupBox5.Location = new System.Drawing.Point(891, 110);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new System.Drawing.Size(133, 75);
            this.groupBox5.TabIndex = 26;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "Zoom (%)";
            // 
            // groupBox11
            // 
            this.groupBox11.Controls.Add(this.radioFFMPEG);
            this.groupBox11.Controls.Add(this.radioLive555);
            this.groupBox11.Location = new System.Drawing.Point(1031, 110);
            this.groupBox11.Name = "groupBox11";
            this.groupBox11.Size = new System.Drawing.Size(120, 75);
            this.groupBox11.TabIndex = 27;
            this.groupBox11.TabStop = false;
            this.groupBox11.Text = "RTSP Transport";
            // 
            // radioFFMPEG
            // 
            this.radioFFMPEG.AutoSize = true;
            this.radioFFMPEG.Location = new System.Drawing.Point(6, 24);
            this.radioFFMPEG.Name = "radioFFMPEG";
            this.radioFFMPEG.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.radioFFMPEG.Size = new System.Drawing.Size(68, 17);
            this.radioFFMPEG.TabIndex = 18;
            this.radioFFMPEG.TabStop = true;
            this.radioFFMPEG.Text = "FFMPEG";
            this.radioFFMPEG.UseVisualStyleBackColor = true;
            this.radioFFMPEG.CheckedChanged += new System.EventHandler(this.radioFFMPEG_CheckedChanged_1);
            // 
            // radioLive555
            // 
            this.radioLive555.AutoSize = true;
            this.radioLive555.Location = new System.Drawing.Point(6, 48);
            this.radioLive555.Name = "radioLive555";
            this.radioLive555.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.radioLive555.Size = new System.Drawing.Size(63, 17);
            this.radioLive555.TabIndex = 19;
            this.radioLive555.TabStop = true;
            this.radioLive555.Text = "Live555";
            this.radioLive555.UseVisualStyleBackColor = true;
            this.radioLive555.CheckedChanged += new System.EventHandler(this.radioLive555_CheckedChanged_1);
            // 
            // Window
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1167, 464);
            this.Controls.Add(this.groupBox11);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.groupBox10);
            this.Controls.Add(this.groupBox9);
            this.Controls.Add(this.groupBox8);
            this.Controls.Add(this.groupBoxUsage);
            this.Controls.Add(this.groupBox4);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox6);
            this.Controls.Add(this.groupBoxLayout);
            this.Controls.Add(this.groupBoxVideoWall);
            this.Controls.Add(this.textBox_cmd);
            this.Controls.Add(this.groupBox7);
            this.Controls.Add(this.groupBox5);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Window";
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.groupBox6.ResumeLayout(false);
            this.groupBox6.PerformLayout();
            this.groupBoxUsage.ResumeLayout(false);
            this.groupBoxUsage.PerformLayout();
            this.groupBox7.ResumeLayout(false);
            this.groupBox8.ResumeLayout(false);
            this.groupBox8.PerformLayout();
            this.groupBox9.ResumeLayout(false);
            this.groupBox9.PerformLayout();
            this.groupBoxLayout.ResumeLayout(false);
            this.groupBoxVideoWall.ResumeLayout(false);
            this.groupBoxVideoWall.PerformLayout();
            this.groupBox10.ResumeLayout(false);
            this.groupBox10.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            this.groupBox11.ResumeLayout(false);
            this.groupBox11.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
