/*
 * Serves as the window for maintaining a БСУ over a serial line: it edits alert names in a grid,
 * reads and shows an event log, and edits network addresses and two extra numeric parameters. Each
 * exchange is tracked by boolean operation flags. While any flag is set and the port is open, the
 * TRX_tmr tick resends the current frame on every tick from the third onward. Once timeout_cnt
 * passes timeout_max * 10, the tick clears the first active flag, closes the port and reports the
 * failure. Every frame is 0xAA 0x55, a length byte, a command, an address, optional EEPROM address
 * and data bytes, and an XOR checksum, and writeDataToPortF puts one system-address byte in front
 * of it. Settings persist as one value per line in DataFiles\config.cit, written in a fixed order
 * by saveConfigFile through writeStrDataF, which stores Cyrillic letters as single bytes via
 * charToAsciiF.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.IO.Ports;
using System.Resources;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace SZ_alerts
{
    public partial class Form1 : Form
    {
        private GroupBox alert_group;
        private DataGridView alert_tab;
        private DataGridView hex_tab;
        private Button rd_alert_btn;
        private Button wr_alert_btn;
        private GroupBox com_group;
        private GroupBox log_group;
        private Button log_print_btn;
        private Button log_save_btn;
        private Button log_read_btn;
        private DataGridView log_tab;
        private Button set_com_btn;
        private TextBox net_address;
        private System.IO.Ports.SerialPort serialPort1;
        private System.ComponentModel.IContainer components = null;
        private Button connect_btn;
        private PrintDialog printDialog1;
        private PrintDocument printDocument1;
        private PrintPreviewDialog printPreviewDialog1;
        private System.Windows.Forms.Timer TRX_tmr;
        private SaveFileDialog saveFileDialog1;
        private ProgressBar alert_bar;
        private ProgressBar log_bar;
        /// <summary>
        /// Number of alert rows. Loops run 1..alerts_num and index rows 0..alerts_num-1, so
        /// alert_tab must hold at least this many rows before those loops run.
        /// </summary>
        private byte alerts_num;
        /// <summary>
        /// Counts every TRX_tmr tick, whatever the operation state.
        /// </summary>
        private int trx_cnt;
        /// <summary>
        /// EEPROM address carried in read and write frames as a high byte, then a low byte; only
        /// its low 16 bits reach the wire.
        /// </summary>
        private uint ee_addr;
        /// <summary>
        /// Alert and log operation flags. start_rd_b, start_wr_b and start_log_rd_b mark an
        /// exchange in progress. rd_alert_b, wr_alert_b and rd_log_b are one-shot completion
        /// signals that TRXElapsedF turns into a message box.
        /// </summary>
        private bool start_wr_b, set_bit0_b, wr_byte2_b, wr_alert_b,
                     start_rd_b, get_bit0_b, rd_byte2_b, rd_alert_b,
                     rd_log_b, rd_cnt_b, start_log_rd_b;
        /// <summary>
        /// While any of these is set, TRXElapsedF resends a 6-byte telemetry frame built from
        /// last_cmd and bsu_adr, ahead of every other frame kind.
        /// </summary>
        private bool tele_off_b, tele_stop_b, tele_start_b;
        /// <summary>
        /// Address read operations. bsu_rd_b also drives the address scan at the top of
        /// TRXElapsedF.
        /// </summary>
        private bool bsu_rd_b, gsm_rd_b, pd_rd_b;
        /// <summary>
        /// Timer interval of the first address-scan pass. TRXElapsedF compares TRX_tmr.Interval
        /// with it to tell which pass has just ended.
        /// </summary>
        private byte bsu_search_time;
        private bool bsu_wr_b, gsm_wr_b, pd_wr_b; 
        /// <summary>
        /// Threshold and filter operations. Their frames go to ee_net_adr_uc instead of bsu_adr,
        /// and writeDataToPortF prefixes them with ee_sys_adr_uc unless the command is a telemetry
        /// one.
        /// </summary>
        bool porog1_rd_b, porog1_wr_b;
        bool porog2_rd_b, porog2_wr_b;
        bool filtr_rd_b, filtr_wr_b;
        /// <summary>
        /// Threshold and filter values as text. saveConfigFile stores them, and a timed-out
        /// operation blanks the matching one.
        /// </summary>
        string porog1_s, porog2_s, filtr_s;
        /// <summary>
        /// ActionStop branches on bsu_on_b: true sends a telemetry-start frame to the БСУ; false
        /// ends the current ee-addressed operation and calls DownloadForm. The timeout path in
        /// TRXElapsedF always sets it back to true.
        /// </summary>
        bool load_first_b, bsu_on_b;
        /// <summary>
        /// ee_beg_wr_b keeps TRXElapsedF resending data_ee_wr. ee_end_wr_b is a one-shot success
        /// signal shown once by the timer.
        /// </summary>
        bool ee_beg_wr_b, ee_end_wr_b;
        /// <summary>
        /// Prefix byte and target address for ee-addressed frames. saveConfigFile stores both as
        /// decimal lines.
        /// </summary>
        byte ee_sys_adr_uc, ee_net_adr_uc;
        ushort ee_row_uc;
        byte ee_col_uc, ee_col_max_uc;
        /// <summary>
        /// Complete frame that TRXElapsedF resends unchanged while ee_beg_wr_b is set. The timer
        /// does not rebuild it or recompute its checksum.
        /// </summary>
        byte[] data_ee_wr;
        string hex_file_dir, hex_file_name, hex_file_dir_def;
        bool freq_div_rd_b, ignor_time_rd_b;
        bool freq_div_wr_b, ignor_time_wr_b;
        /// <summary>
        /// bsu_find_0_b lets the scan probe address 0 once before it starts incrementing.
        /// </summary>
        bool bsu_find_0_b, txtbox_wr_en_b;
        /// <summary>
        /// error_state 0 means no error; 1, 2 and 3 each select one message in TRXElapsedF, which
        /// then resets it to 0. checkbox_i is the loop counter of chk_btn_Click and
        /// unchk_btn_Click.
        /// </summary>
        int error_state, error_cnt, alert_n_i, alert_s_i, alert_s_max_i, rd_wrbox_l, checkbox_i; 
        byte chk_uc;
        int rd_alert_l;
        bool rd_alert_en_b;
        /// <summary>
        /// Both values count TRX_tmr ticks, not milliseconds. Resends happen while timeout_cnt is
        /// 3..timeout_max * 10, and the operation aborts above that.
        /// </summary>
        int timeout_cnt, timeout_max;
        /// <summary>
        /// Command codes placed in byte 3 of each frame. The three telemetry codes also decide the
        /// prefix byte in writeDataToPortF.
        /// </summary>
        byte cmdSetBitFile, cmdReadByte, cmdReadByteEE, cmdWriteByte,
             cmdWriteByteEE, cmdOK, cmdError, cmdTelemetryOff, cmdTelemetryStop,
             cmdTelemetryStart, cmdReadLog, cmdReadWordEE;
        /// <summary>
        /// Each resend rebuilds the frame from these two, so they must hold the pending frame's
        /// command and data byte for as long as its flag is set.
        /// </summary>
        byte last_cmd, last_data;
        /// <summary>
        /// sys_adr is the prefix byte of ordinary frames, taken from sys_address. bsu_adr is the
        /// target of БСУ frames, and bsu_adr_new is the address restored when a scan finds nothing.
        /// </summary>
        byte sys_adr, bsu_adr, bsu_adr_new, gsm_adr, pd_adr, freq_div, ignor_time;
        uint log_cnt_uc, log_cur_uc;
        byte[] bytes_to_read, bytes_send;
        byte bytes_send_CS, byte_uc;
        bool rcv_AA_b, rcv_55_b;
        int rd_cnt, rd_len, wr_cnt, wr_len, bytes_to_read_len, bytes_rd_pos, bytes_wr_pos;
        byte[] data_wr_s;
        /// <summary>
        /// EEPROM start address of each alert name, rebuilt by max_chars_SelectedIndexChanged
        /// whenever the name length changes.
        /// </summary>
        int[] data_adr_s;
        byte day_uc, month_uc;
        uint year_i, num_i;
        bool read_all_b;
        string net_s, alerts_s;
        /// <summary>
        /// State of the Insert, Q, W, E, R key sequence. downloader_en_cnt counts timer ticks since
        /// the last accepted key.
        /// </summary>
        bool downloader_en_b;
        byte downloader_en_cnt;
        byte key_cnt;
        private Font printFont;
        private StreamReader streamToPrint;
        private ToolTip tooltips;
        private System.Windows.Forms.Timer RCV_tmr;
        private Button rst_alert_btn;
        private Button chk_btn;
        private Button unchk_btn;
        private TextBox pd_address;
        private TextBox gsm_address;
        private Label label1;
        private Label label3;
        private Label label2;
        private GroupBox groupBox2;
        private GroupBox groupBox1;
        private DataGridViewTextBoxColumn Column9;
        private DataGridViewTextBoxColumn Column4;
        private DataGridViewTextBoxColumn Column5;
        private DataGridViewTextBoxColumn Column8;
        private OpenFileDialog openFileDialog1;
        private Button log_open_btn;
        private Label label4;
        private TextBox sys_address;
        private GroupBox groupBox3;
        private Label label5;
        private TextBox ig_time;
        private TextBox f_div;
        private Label label6;
        private Button download_btn;
        private Button btn_help;
        private ComboBox max_chars;
        private DataGridViewCheckBoxColumn Column6;
        private DataGridViewTextBoxColumn Column1;
        private DataGridViewTextBoxColumn Column2;
        private DataGridViewCheckBoxColumn Column3;

        /// <summary>
        /// Builds every control, and the serial port, timers and tooltip that InitializeComponent
        /// registers in components.
        /// </summary>
        public Form1()
        {
            //
            // The InitializeComponent() call is required for Windows Forms designer support.
            //
            InitializeComponent();
        }
       
        /// <summary>
        /// Release the resources.
        /// </summary>
        /// <param name="disposing">true - manage resources and controlled resources</param>
        protected override void Dispose(bool disposing)
        {
            // Only a disposing call releases managed parts. components holds serialPort1, both
            // timers and the tooltip, so disposing it releases them.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            // The base Form releases its window handle and child controls whether or not disposing
            // is true.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Instantiate components.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle17 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle18 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle19 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle20 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle21 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle22 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle23 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle24 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle25 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle26 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle27 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.alert_group = new System.Windows.Forms.GroupBox();
            this.max_chars = new System.Windows.Forms.ComboBox();
            this.chk_btn = new System.Windows.Forms.Button();
            this.unchk_btn = new System.Windows.Forms.Button();
            this.rst_alert_btn = new System.Windows.Forms.Button();
            this.alert_bar = new System.Windows.Forms.ProgressBar();
            this.wr_alert_btn = new System.Windows.Forms.Button();
            this.rd_alert_btn = new System.Windows.Forms.Button();
            this.alert_tab = new System.Windows.Forms.DataGridView();
            this.Column6 = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.Column1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column3 = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.com_group = new System.Windows.Forms.GroupBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.label6 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.ig_time = new System.Windows.Forms.TextBox();
            this.f_div = new System.Windows.Forms.TextBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.download_btn = new System.Windows.Forms.Button();
            this.set_com_btn = new System.Windows.Forms.Button();
            this.connect_btn = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label4 = new System.Windows.Forms.Label();
            this.sys_address = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.pd_address = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.gsm_address = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.net_address = new System.Windows.Forms.TextBox();
            this.btn_help = new System.Windows.Forms.Button();
            this.log_group = new System.Windows.Forms.GroupBox();
            this.log_open_btn = new System.Windows.Forms.Button();
            this.log_bar = new System.Windows.Forms.ProgressBar();
            this.log_tab = new System.Windows.Forms.DataGridView();
            this.Column9 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column4 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column5 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column8 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.log_print_btn = new System.Windows.Forms.Button();
            this.log_save_btn = new System.Windows.Forms.Button();
            this.log_read_btn = new System.Windows.Forms.Button();
            this.serialPort1 = new System.IO.Ports.SerialPort(this.components);
            this.printDialog1 = new System.Windows.Forms.PrintDialog();
            this.printDocument1 = new System.Drawing.Printing.PrintDocument();
            this.printPreviewDialog1 = new System.Windows.Forms.PrintPreviewDialog();
            this.TRX_tmr = new System.Windows.Forms.Timer(this.components);
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.tooltips = new System.Windows.Forms.ToolTip(this.components);
            this.RCV_tmr = new System.Windows.Forms.Timer(this.components);
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.alert_group.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.alert_tab)).BeginInit();
            this.com_group.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.log_group.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.log_tab)).BeginInit();
            this.SuspendLayout();
            // 
            // alert_group
            // 
            this.alert_group.Controls.Add(this.max_chars);
            this.alert_group.Controls.Add(this.chk_btn);
            this.alert_group.Controls.Add(this.unchk_btn);
            this.alert_group.Controls.Add(this.rst_alert_btn);
            this.alert_group.Controls.Add(this.alert_bar);
            this.alert_group.Controls.Add(this.wr_alert_btn);
            this.alert_group.Controls.Add(this.rd_alert_btn);
            this.alert_group.Controls.Add(this.alert_tab);
            this.alert_group.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.alert_group.Location = new System.Drawing.Point(4, 13);
            this.alert_group.Name = "alert_group";
            this.alert_group.Size = new System.Drawing.Size(525, 485);
            this.alert_group.TabIndex = 3;
            this.alert_group.TabStop = false;
            this.alert_group.Text = "НАСТРОЙКА АВАРИЙ";
            // 
            // max_chars
            // 
            this.max_chars.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.max_chars.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.max_chars.Items.AddRange(new object[] {
            "1",
            "2",
            "3",
            "4",
            "5",
            "6",
            "7",
            "8",
            "9",
            "10",
            "11",
            "12",
            "13",
            "14",
            "15",
            "16",
            "17",
            "18",
            "19",
            "20"});
            this.max_chars.Location = new System.Drawing.Point(333, 29);
            this.max_chars.Name = "max_chars";
            this.max_chars.Size = new System.Drawing.Size(65, 22);
            this.max_chars.TabIndex = 11;
            this.max_chars.SelectedIndexChanged += new System.EventHandler(this.max_chars_SelectedIndexChanged);
            // 
            // chk_btn
            // 
            this.chk_btn.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("chk_btn.BackgroundImage")));
            this.chk_btn.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.chk_btn.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.chk_btn.Location = new System.Drawing.Point(40, 183);
            this.chk_btn.Name = "chk_btn";
            this.chk_btn.Size = new System.Drawing.Size(32, 41);
            this.chk_btn.TabIndex = 10;
            this.chk_btn.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.chk_btn.UseVisualStyleBackColor = true;
            this.chk_btn.Click += new System.EventHandler(this.chk_btn_Click);
            // 
            // unchk_btn
            // 
            this.unchk_btn.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("unchk_btn.BackgroundImage")));
            this.unchk_btn.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.unchk_btn.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.unchk_btn.Location = new System.Drawing.Point(6, 183);
            this.unchk_btn.Name = "unchk_btn";
            this.unchk_btn.Size = new System.Drawing.Size(32, 41);
            this.unchk_btn.TabIndex = 9;
            this.unchk_btn.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.unchk_btn.UseVisualStyleBackColor = true;
            this.unchk_btn.Click += new System.EventHandler(this.unchk_btn_Click);
            // 
            // rst_alert_btn
            // 
            this.rst_alert_btn.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.rst_alert_btn.Location = new System.Drawing.Point(372, 183);
            this.rst_alert_btn.Name = "rst_alert_btn";
            this.rst_alert_btn.Size = new System.Drawing.Size(147, 41);
            this.rst_alert_btn.TabIndex = 8;
            this.rst_alert_btn.Text = "Сбросить названия аварий";
            this.rst_alert_btn.UseVisualStyleBackColor = true;
            this.rst_alert_btn.Click += new System.EventHandler(this.rst_alert_btn_Click);
            // 
            // alert_bar
            // 
            this.alert_bar.Location = new System.Drawing.Point(6, 230);
            this.alert_bar.Maximum = 360;
            this.alert_bar.Name = "alert_bar";
            this.alert_bar.Size = new System.Drawing.Size(513, 20);
            this.alert_bar.TabIndex = 7;
            // 
            // wr_alert_btn
            // 
            this.wr_alert_btn.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.wr_alert_btn.Location = new System.Drawing.Point(223, 183);
            this.wr_alert_btn.Name = "wr_alert_btn";
            this.wr_alert_btn.Size = new System.Drawing.Size(147, 41);
            this.wr_alert_btn.TabIndex = 6;
            this.wr_alert_btn.Text = "Записать названия аварий";
            this.wr_alert_btn.UseVisualStyleBackColor = true;
            this.wr_alert_btn.Click += new System.EventHandler(this.wr_alert_btn_Click);
            // 
            // rd_alert_btn
            // 
            this.rd_alert_btn.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.rd_alert_btn.Location = new System.Drawing.Point(74, 183);
            this.rd_alert_btn.Name = "rd_alert_btn";
            this.rd_alert_btn.Size = new System.Drawing.Size(147, 41);
            this.rd_alert_btn.TabIndex = 5;
            this.rd_alert_btn.Text = "Читать названия аварий";
            this.rd_alert_btn.UseVisualStyleBackColor = true;
            this.rd_alert_btn.Click += new System.EventHandler(this.rd_alert_btn_Click);
            // 
            // alert_tab
            // 
            this.alert_tab.AllowUserToAddRows = false;
            this.alert_tab.AllowUserToDeleteRows = false;
            this.alert_tab.AllowUserToResizeColumns = false;
            this.alert_tab.AllowUserToResizeRows = false;
            this.alert_tab.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.alert_tab.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.Raised;
            dataGridViewCellStyle17.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle17.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle17.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            dataGridViewCellStyle17.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle17.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle17.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle17.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.alert_tab.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle17;
            this.alert_tab.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.alert_tab.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Column6,
            this.Column1,
            this.Column2,
            this.Column3});
            this.alert_tab.EnableHeadersVisualStyles = false;
            this.alert_tab.Location = new System.Drawing.Point(6, 27);
            this.alert_tab.MultiSelect = false;
            this.alert_tab.Name = "alert_tab";
            this.alert_tab.RowHeadersVisible = false;
            this.alert_tab.Size = new System.Drawing.Size(513, 150);
            this.alert_tab.TabIndex = 4;
            this.alert_tab.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.alert_tab_CellClick);
            // 
            // Column6
            // 
            this.Column6.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            dataGridViewCellStyle18.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle18.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            dataGridViewCellStyle18.NullValue = false;
            this.Column6.DefaultCellStyle = dataGridViewCellStyle18;
            this.Column6.HeaderText = "Чтение/запись";
            this.Column6.Name = "Column6";
            this.Column6.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.Column6.ToolTipText = "Участвует в операциях чтения и записи наименований аварий, если отмечено";
            this.Column6.Width = 109;
            // 
            // Column1
            // 
            this.Column1.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            dataGridViewCellStyle19.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle19.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.Column1.DefaultCellStyle = dataGridViewCellStyle19;
            this.Column1.HeaderText = "№";
            this.Column1.MaxInputLength = 2;
            this.Column1.Name = "Column1";
            this.Column1.ReadOnly = true;
            this.Column1.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.Column1.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.Column1.ToolTipText = "Номер аварии";
            this.Column1.Width = 30;
            // 
            // Column2
            // 
            this.Column2.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            dataGridViewCellStyle20.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.Column2.DefaultCellStyle = dataGridViewCellStyle20;
            this.Column2.HeaderText = "Текст аварии, символов:";
            this.Column2.MaxInputLength = 20;
            this.Column2.Name = "Column2";
            this.Column2.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.Column2.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.Column2.Width = 260;
            // 
            // Column3
            // 
            this.Column3.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            dataGridViewCellStyle21.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle21.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            dataGridViewCellStyle21.NullValue = false;
            this.Column3.DefaultCellStyle = dataGridViewCellStyle21;
            this.Column3.HeaderText = "Закр. клапан";
            this.Column3.Name = "Column3";
            this.Column3.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.Column3.ToolTipText = "Авария закрывает клапан, если отмечено";
            this.Column3.Width = 110;
            // 
            // com_group
            // 
            this.com_group.Controls.Add(this.groupBox3);
            this.com_group.Controls.Add(this.groupBox2);
            this.com_group.Controls.Add(this.groupBox1);
            this.com_group.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.com_group.Location = new System.Drawing.Point(532, 13);
            this.com_group.Name = "com_group";
            this.com_group.Size = new System.Drawing.Size(481, 240);
            this.com_group.TabIndex = 4;
            this.com_group.TabStop = false;
            this.com_group.Text = "НАСТРОЙКА СВЯЗИ";
            this.com_group.Click += new System.EventHandler(this.com_group_Click);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.label6);
            this.groupBox3.Controls.Add(this.label5);
            this.groupBox3.Controls.Add(this.ig_time);
            this.groupBox3.Controls.Add(this.f_div);
            this.groupBox3.Location = new System.Drawing.Point(20, 160);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(441, 75);
            this.groupBox3.TabIndex = 19;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Дополнительные  параметры";
            // 
            // label6
            // 
            this.label6.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label6.Location = new System.Drawing.Point(9, 46);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(357, 23);
            this.label6.TabIndex = 21;
            this.label6.Text = "Время нереагирования БСУ на пороги, сек:";
            this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label5
            // 
            this.label5.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label5.Location = new System.Drawing.Point(156, 17);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(210, 23);
            this.label5.TabIndex = 19;
            this.label5.Text = "Делитель частоты опроса:";
            this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // ig_time
            // 
            this.ig_time.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.ig_time.Location = new System.Drawing.Point(372, 46);
            this.ig_time.MaxLength = 3;
            this.ig_time.Name = "ig_time";
            this.ig_time.Size = new System.Drawing.Size(60, 23);
            this.ig_time.TabIndex = 20;
            this.ig_time.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.tooltips.SetToolTip(this.ig_time, "Время нереагирования БСУ на пороги");
            this.ig_time.DoubleClick += new System.EventHandler(this.ig_time_DClick);
            this.ig_time.TextChanged += new System.EventHandler(this.ig_time_TextChanged);
            // 
            // f_div
            // 
            this.f_div.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.f_div.Location = new System.Drawing.Point(372, 17);
            this.f_div.MaxLength = 3;
            this.f_div.Name = "f_div";
            this.f_div.Size = new System.Drawing.Size(60, 23);
            this.f_div.TabIndex = 19;
            this.f_div.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.tooltips.SetToolTip(this.f_div, "Делитель частоты опроса");
            this.f_div.DoubleClick += new System.EventHandler(this.f_div_DClick);
            this.f_div.TextChanged += new System.EventHandler(this.f_div_TextChanged);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.download_btn);
            this.groupBox2.Controls.Add(this.set_com_btn);
            this.groupBox2.Controls.Add(this.connect_btn);
            this.groupBox2.Location = new System.Drawing.Point(283, 19);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(178, 140);
            this.groupBox2.TabIndex = 18;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "COM - порт";
            // 
            // download_btn
            // 
            this.download_btn.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.download_btn.Location = new System.Drawing.Point(9, 19);
            this.download_btn.Name = "download_btn";
            this.download_btn.Size = new System.Drawing.Size(160, 40);
            this.download_btn.TabIndex = 10;
            this.download_btn.Text = "Включить опрос сигнализаторов";
            this.download_btn.UseVisualStyleBackColor = true;
            this.download_btn.Click += new System.EventHandler(this.download_btn_Click);
            // 
            // set_com_btn
            // 
            this.set_com_btn.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.set_com_btn.Location = new System.Drawing.Point(9, 62);
            this.set_com_btn.Name = "set_com_btn";
            this.set_com_btn.Size = new System.Drawing.Size(160, 35);
            this.set_com_btn.TabIndex = 8;
            this.set_com_btn.Text = "Настройки порта";
            this.set_com_btn.UseVisualStyleBackColor = true;
            this.set_com_btn.Click += new System.EventHandler(this.set_com_btn_Click);
            // 
            // connect_btn
            // 
            this.connect_btn.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.connect_btn.Location = new System.Drawing.Point(9, 100);
            this.connect_btn.Name = "connect_btn";
            this.connect_btn.Size = new System.Drawing.Size(160, 35);
            this.connect_btn.TabIndex = 9;
            this.connect_btn.Text = "Соединить";
            this.connect_btn.UseVisualStyleBackColor = true;
            this.connect_btn.Click += new System.EventHandler(this.connect_btn_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.sys_address);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.pd_address);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.gsm_address);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.net_address);
            this.groupBox1.Location = new System.Drawing.Point(20, 19);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(247, 140);
            this.groupBox1.TabIndex = 17;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Сетевой адрес";
            // 
            // label4
            // 
            this.label4.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label4.Location = new System.Drawing.Point(6, 23);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(165, 23);
            this.label4.TabIndex = 18;
            this.label4.Text = "Система:";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // sys_address
            // 
            this.sys_address.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.sys_address.Location = new System.Drawing.Point(177, 23);
            this.sys_address.MaxLength = 3;
            this.sys_address.Name = "sys_address";
            this.sys_address.Size = new System.Drawing.Size(60, 23);
            this.sys_address.TabIndex = 17;
            this.sys_address.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.tooltips.SetToolTip(this.sys_address, "Адрес свой/чужой");
            this.sys_address.TextChanged += new System.EventHandler(this.sys_address_TextChange);
            // 
            // label3
            // 
            this.label3.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label3.Location = new System.Drawing.Point(6, 52);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(165, 23);
            this.label3.TabIndex = 16;
            this.label3.Text = "БСУ:";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // pd_address
            // 
            this.pd_address.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.pd_address.Location = new System.Drawing.Point(177, 110);
            this.pd_address.MaxLength = 3;
            this.pd_address.Name = "pd_address";
            this.pd_address.Size = new System.Drawing.Size(60, 23);
            this.pd_address.TabIndex = 0;
            this.pd_address.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.tooltips.SetToolTip(this.pd_address, "Сетевой адрес пульта диспетчерского");
            this.pd_address.DoubleClick += new System.EventHandler(this.pd_address_DClick);
            this.pd_address.TextChanged += new System.EventHandler(this.pd_address_TextChange);
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label2.Location = new System.Drawing.Point(6, 81);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(165, 23);
            this.label2.TabIndex = 15;
            this.label2.Text = "GSM-извещатель:";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // gsm_address
            // 
            this.gsm_address.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.gsm_address.Location = new System.Drawing.Point(177, 81);
            this.gsm_address.MaxLength = 3;
            this.gsm_address.Name = "gsm_address";
            this.gsm_address.Size = new System.Drawing.Size(60, 23);
            this.gsm_address.TabIndex = 0;
            this.gsm_address.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.tooltips.SetToolTip(this.gsm_address, "Сетевой адрес GSM-извещателя");
            this.gsm_address.DoubleClick += new System.EventHandler(this.gsm_address_DClick);
            this.gsm_address.TextChanged += new System.EventHandler(this.gsm_address_TextChange);
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label1.Location = new System.Drawing.Point(6, 110);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(165, 23);
            this.label1.TabIndex = 14;
            this.label1.Text = "Пульт диспетчерский:";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // net_address
            // 
            this.net_address.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.net_address.Location = new System.Drawing.Point(177, 52);
            this.net_address.MaxLength = 3;
            this.net_address.Name = "net_address";
            this.net_address.Size = new System.Drawing.Size(60, 23);
            this.net_address.TabIndex = 0;
            this.net_address.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.tooltips.SetToolTip(this.net_address, "Сетевой адрес БСУ");
            this.net_address.DoubleClick += new System.EventHandler(this.net_address_DClick);
            this.net_address.TextChanged += new System.EventHandler(this.net_address_TextChange);
            // 
            // btn_help
            // 
            this.btn_help.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_help.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.btn_help.Location = new System.Drawing.Point(946, -1);
            this.btn_help.Margin = new System.Windows.Forms.Padding(0);
            this.btn_help.Name = "btn_help";
            this.btn_help.Size = new System.Drawing.Size(66, 21);
            this.btn_help.TabIndex = 6;
            this.btn_help.Text = "помощь";
            this.btn_help.UseVisualStyleBackColor = true;
            this.btn_help.Click += new System.EventHandler(this.btn_help_Click);
            // 
            // log_group
            // 
            this.log_group.Controls.Add(this.log_open_btn);
            this.log_group.Controls.Add(this.log_bar);
            this.log_group.Controls.Add(this.log_tab);
            this.log_group.Controls.Add(this.log_print_btn);
            this.log_group.Controls.Add(this.log_save_btn);
            this.log_group.Controls.Add(this.log_read_btn);
            this.log_group.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.log_group.Location = new System.Drawing.Point(532, 261);
            this.log_group.Name = "log_group";
            this.log_group.Size = new System.Drawing.Size(481, 289);
            this.log_group.TabIndex = 5;
            this.log_group.TabStop = false;
            this.log_group.Text = "ЖУРНАЛ СОБЫТИЙ";
            // 
            // log_open_btn
            // 
            this.log_open_btn.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.log_open_btn.Location = new System.Drawing.Point(241, 206);
            this.log_open_btn.Name = "log_open_btn";
            this.log_open_btn.Size = new System.Drawing.Size(116, 41);
            this.log_open_btn.TabIndex = 11;
            this.log_open_btn.Text = "Открыть журнал";
            this.log_open_btn.UseVisualStyleBackColor = true;
            this.log_open_btn.Click += new System.EventHandler(this.log_open_btn_Click);
            // 
            // log_bar
            // 
            this.log_bar.Location = new System.Drawing.Point(5, 253);
            this.log_bar.Name = "log_bar";
            this.log_bar.Size = new System.Drawing.Size(470, 20);
            this.log_bar.TabIndex = 8;
            // 
            // log_tab
            // 
            this.log_tab.AllowUserToAddRows = false;
            this.log_tab.AllowUserToDeleteRows = false;
            this.log_tab.AllowUserToResizeColumns = false;
            this.log_tab.AllowUserToResizeRows = false;
            this.log_tab.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            dataGridViewCellStyle22.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle22.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle22.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            dataGridViewCellStyle22.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle22.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle22.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle22.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.log_tab.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle22;
            this.log_tab.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.log_tab.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Column9,
            this.Column4,
            this.Column5,
            this.Column8});
            dataGridViewCellStyle23.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle23.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle23.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            dataGridViewCellStyle23.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle23.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle23.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle23.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.log_tab.DefaultCellStyle = dataGridViewCellStyle23;
            this.log_tab.EnableHeadersVisualStyles = false;
            this.log_tab.Location = new System.Drawing.Point(5, 22);
            this.log_tab.Name = "log_tab";
            this.log_tab.ReadOnly = true;
            this.log_tab.RowHeadersVisible = false;
            this.log_tab.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.log_tab.Size = new System.Drawing.Size(470, 178);
            this.log_tab.TabIndex = 10;
            // 
            // Column9
            // 
            this.Column9.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            dataGridViewCellStyle24.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle24.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.Column9.DefaultCellStyle = dataGridViewCellStyle24;
            this.Column9.HeaderText = "№";
            this.Column9.MaxInputLength = 5;
            this.Column9.Name = "Column9";
            this.Column9.ReadOnly = true;
            this.Column9.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.Column9.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.Column9.Width = 50;
            // 
            // Column4
            // 
            this.Column4.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            dataGridViewCellStyle25.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle25.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            dataGridViewCellStyle25.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.Column4.DefaultCellStyle = dataGridViewCellStyle25;
            this.Column4.HeaderText = "Дата/Время";
            this.Column4.MaxInputLength = 10;
            this.Column4.Name = "Column4";
            this.Column4.ReadOnly = true;
            this.Column4.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.Column4.Width = 170;
            // 
            // Column5
            // 
            this.Column5.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            dataGridViewCellStyle26.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle26.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            dataGridViewCellStyle26.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.Column5.DefaultCellStyle = dataGridViewCellStyle26;
            this.Column5.HeaderText = "Текст сообщения";
            this.Column5.MaxInputLength = 20;
            this.Column5.Name = "Column5";
            this.Column5.ReadOnly = true;
            this.Column5.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.Column5.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.Column5.Width = 180;
            // 
            // Column8
            // 
            this.Column8.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            dataGridViewCellStyle27.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle27.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            dataGridViewCellStyle27.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.Column8.DefaultCellStyle = dataGridViewCellStyle27;
            this.Column8.HeaderText = "Адрес";
            this.Column8.MaxInputLength = 3;
            this.Column8.Name = "Column8";
            this.Column8.ReadOnly = true;
            this.Column8.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.Column8.Width = 48;
            // 
            // log_print_btn
            // 
            this.log_print_btn.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.log_print_btn.Location = new System.Drawing.Point(359, 206);
            this.log_print_btn.Name = "log_print_btn";
            this.log_print_btn.Size = new System.Drawing.Size(116, 41);
            this.log_print_btn.TabIndex = 9;
            this.log_print_btn.Text = "Печатать журнал";
            this.log_print_btn.UseVisualStyleBackColor = true;
            this.log_print_btn.Click += new System.EventHandler(this.log_print_btn_Click);
            // 
            // log_save_btn
            // 
            this.log_save_btn.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.log_save_btn.Location = new System.Drawing.Point(123, 206);
            this.log_save_btn.Name = "log_save_btn";
            this.log_save_btn.Size = new System.Drawing.Size(116, 41);
            this.log_save_btn.TabIndex = 8;
            this.log_save_btn.Text = "Сохранить журнал";
            this.log_save_btn.UseVisualStyleBackColor = true;
            this.log_save_btn.Click += new System.EventHandler(this.log_save_btn_Click);
            // 
            // log_read_btn
            // 
            this.log_read_btn.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.log_read_btn.Location = new System.Drawing.Point(5, 206);
            this.log_read_btn.Name = "log_read_btn";
            this.log_read_btn.Size = new System.Drawing.Size(116, 41);
            this.log_read_btn.TabIndex = 7;
            this.log_read_btn.Text = " Читать   журнал";
            this.log_read_btn.UseVisualStyleBackColor = true;
            this.log_read_btn.Click += new System.EventHandler(this.log_read_btn_Click);
            // 
            // serialPort1
            // 
            this.serialPort1.BaudRate = 57600;
            this.serialPort1.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(this.serialPort1_DataReceived);
            // 
            // printDialog1
            // 
            this.printDialog1.UseEXDialog = true;
            // 
            // printPreviewDialog1
            // 
            this.printPreviewDialog1.AutoScrollMargin = new System.Drawing.Size(0, 0);
            this.printPreviewDialog1.AutoScrollMinSize = new System.Drawing.Size(0, 0);
            this.printPreviewDialog1.ClientSize = new System.Drawing.Size(400, 300);
            this.printPreviewDialog1.Enabled = true;
            this.printPreviewDialog1.Icon = ((System.Drawing.Icon)(resources.GetObject("printPreviewDialog1.Icon")));
            this.printPreviewDialog1.Name = "printPreviewDialog1";
            this.printPreviewDialog1.Visible = false;
            // 
            // TRX_tmr
            // 
            this.TRX_tmr.Tick += new System.EventHandler(this.TRXElapsedF);
            // 
            // saveFileDialog1
            // 
            this.saveFileDialog1.FileOk += new System.ComponentModel.CancelEventHandler(this.fileSaveDialog_OK);
            // 
            // RCV_tmr
            // 
            this.RCV_tmr.Interval = 1;
            this.RCV_tmr.Tick += new System.EventHandler(this.RCVElapsedF);
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileOk += new System.ComponentModel.CancelEventHandler(this.fileOpenDialog_OK);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1014, 555);
            this.Controls.Add(this.btn_help);
            this.Controls.Add(this.log_group);
            this.Controls.Add(this.com_group);
            this.Controls.Add(this.alert_group);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Программа обслуживания БСУ-КС";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.Closed += new System.EventHandler(this.Form1_Close);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Form1_KeyPress);
            this.alert_group.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.alert_tab)).EndInit();
            this.com_group.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.log_group.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.log_tab)).EndInit();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Recognises the sequence Insert, Q, W, E, R and toggles download_btn's visibility on the
        /// final R. key_cnt holds the next expected step (1 after Insert, up to 4 before R). Every
        /// accepted key zeroes downloader_en_cnt, and TRXElapsedF drops an open sequence after more
        /// than 10 ticks without an accepted key. Wired to KeyDown, so it sees key codes, not
        /// characters.
        /// </summary>
        private void Form1_KeyPress(object sender, KeyEventArgs e)
        {
            // Insert always restarts at step 1, even in the middle of a sequence.
            if (e.KeyCode == Keys.Insert)
            {
                downloader_en_b = true;
                key_cnt = 1;
            }
            else
            {
                // Without a preceding Insert, letters are ignored and the counters just reset.
                if (downloader_en_b)
                {
                    if (key_cnt == 1 && e.KeyCode == Keys.Q)
                    {
                        key_cnt++;
                        downloader_en_cnt = 0;
                    }
                    else
                    {
                        if (key_cnt == 2 && e.KeyCode == Keys.W)
                        {
                            key_cnt++;
                            downloader_en_cnt = 0;
                        }
                        else
                        {
                            if (key_cnt == 3 && e.KeyCode == Keys.E)
                            {
                                key_cnt++;
                                downloader_en_cnt = 0;
                            }
                            else
                            {
                                if (key_cnt == 4 && e.KeyCode == Keys.R)
                                {
                                    // Each complete sequence flips visibility, so entering it
                                    // twice restores the previous state.
                                    download_btn.Visible = download_btn.Visible ? false : true;
                                    key_cnt = 0;
                                    downloader_en_b = false;
                                    downloader_en_cnt = 0;
                                }
                                else
                                {
                                    // Any wrong or out-of-order key cancels the sequence, and it
                                    // must begin again with Insert.
                                    key_cnt = 0;
                                    downloader_en_b = false;
                                    downloader_en_cnt = 0;
                                }
                            }
                        }
                    }
                }
                else
                {
                    key_cnt = 0;
                    downloader_en_cnt = 0;
                }
            }
        }

        /// <summary>
        /// Assigns tooltips to the alert, log and port buttons and both progress bars. The address
        /// and parameter boxes get theirs in InitializeComponent and in their TextChanged handlers.
        /// </summary>
        private void initTooltipsF()
        {
            tooltips.SetToolTip(rd_alert_btn, "Кнопка чтения наименований аварий из БСУ");
            tooltips.SetToolTip(wr_alert_btn, "Кнопка записи наименований аварий в БСУ");
            tooltips.SetToolTip(rst_alert_btn, "Кнопка сброса наименований аварий к значениям по умолчанию");
            tooltips.SetToolTip(alert_bar, "Состояние процесса чтения/записи аварий");
            tooltips.SetToolTip(log_bar, "Состояние процесса чтения/сохранения/печати журнала");
            tooltips.SetToolTip(log_read_btn, "Кнопка чтения записей журнала из БСУ");
            tooltips.SetToolTip(log_print_btn, "Кнопка печати записей журнала на принтере");
            tooltips.SetToolTip(log_save_btn, "Кнопка сохранения журнала на жестком диске компьютера");
            tooltips.SetToolTip(log_open_btn, "Кнопка открытия ранее сохраненного журнала в формате xls или html");
            tooltips.SetToolTip(set_com_btn, "Кнопка настройки параметров COM-порта");
            tooltips.SetToolTip(connect_btn, "Кнопка соединения/разъединения с COM-портом");
            tooltips.SetToolTip(unchk_btn, "Снять все флажки чтение/запись");
            tooltips.SetToolTip(chk_btn, "Установить все флажки чтение/запись");
        }

        /// <summary>
        /// Turns one stored byte into a one-character string. 184, 168 and 185 are checked first.
        /// 224–255 index the lowercase table, 192–223 index the uppercase table, and anything else
        /// is cast to char. Example: 193 is 1 past 192, giving "Б"; 65 gives "A". For the letters
        /// in its tables it is the inverse of charToAsciiF.
        /// </summary>
        private string asciiToCharF(byte code_uc)
        {
            string char_s = null;
            string letter_low_s = null, letter_high_s = null;
            // The lowercase string has 34 characters, but only offsets 0–31 are reachable here,
            // since 255 − 224 = 31.
            letter_low_s = "абвгдежзийклмнопрстуфхцчшщъыьэюяё№";
            letter_high_s = "АБВГДЕЖЗИЙКЛМНОПРСТУФХЦЧШЩЪЫЬЭЮЯЁ";
            if (code_uc == 184)
            {
                char_s = "ё";
            }
            else
            {
                if (code_uc == 168)
                {
                    char_s = "Ё";
                }
                else
                {
                    if (code_uc == 185)
                    {
                        char_s = "№";
                    }
                    else
                    {
                        if (code_uc >= 224 && code_uc <= 255)
                        {
                            char_s = letter_low_s.Substring(code_uc - 224, 1);
                        }
                        else
                        {
                            if (code_uc >= 192 && code_uc <= 223)
                            {
                                char_s = letter_high_s.Substring(code_uc - 192, 1);
                            }
                            else
                            {
                                // Codes below 192, apart from 168, 184 and 185, become the char
                                // with the same number, so plain ASCII passes through unchanged.
                                char code_char = (char)code_uc;
                                char_s = code_char.ToString();
                            }
                        }
                    }
                }
            }
            return char_s;
        }
        
        /// <summary>
        /// Converts one char into the single byte stored in files and sent to the device, the
        /// reverse of asciiToCharF. 0x451, 0x401 and 0x2116 are the Unicode code points of ё, Ё and
        /// №. Letters found in a table map to 224 or 192 plus their position. Example: 'ж' is at
        /// index 6 of the lowercase string, giving 230. Any other char is cast to byte, which keeps
        /// only its low 8 bits, so U+0100 gives 0.
        /// </summary>
        private byte charToAsciiF(char code_wc)
        {
            byte code_uc;
            string letter_low_s = null, letter_high_s = null;
            letter_low_s = "абвгдежзийклмнопрстуфхцчшщъыьэюяё";
            letter_high_s = "АБВГДЕЖЗИЙКЛМНОПРСТУФХЦЧШЩЪЫЬЭЮЯЁ";
            if (code_wc == 0x451)
            {
                code_uc = 184;
            }
            else
            {
                if (code_wc == 0x401)
                {
                    code_uc = 168;
                }
                else
                {
                    if (code_wc == 0x2116)
                    {
                        code_uc = 185;
                    }
                    else
                    {
                        // ё is also in the lowercase string, but it never gets this far because of
                        // the 0x451 check above.
                        if (letter_low_s.IndexOf(code_wc) >= 0)
                        {
                            code_uc = (byte)(letter_low_s.IndexOf(code_wc) + 224);
                        }
                        else
                        {
                            if (letter_high_s.IndexOf(code_wc) >= 0)
                            {
                                code_uc = (byte)(letter_high_s.IndexOf(code_wc) + 192);
                            }
                            else
                            {
                                code_uc = (byte)code_wc;
                            }
                        }
                    }
                }
            }
            return code_uc;
        }

        /// <summary>
        /// Rewrites config.cit from scratch: one "text|flag" line per alert row, then a fixed run
        /// of settings, one per line. An empty value is written as a single space so each field
        /// still takes exactly one line. Line position is the file's only layout, so inserting or
        /// reordering a write here shifts every later field. Needs alert_tab to hold alerts_num
        /// rows with non-null values in cells 2 and 3, because ToString is called on them. Example:
        /// a row named "Пожар" with column 3 ticked becomes "Пожар|1".
        /// </summary>
        private void saveConfigFile()
        {
            string id_s, cur_char_s;
            string char_s = null, time_s = null;
            id_s = null;
            // Cell 3 may hold a bool, which ToString renders "True", or the string "true" put
            // there by the row-building code; both spellings map to "1".
            time_s = alert_tab.Rows[0].Cells[3].Value.ToString();
            char_s = alert_tab.Rows[0].Cells[2].Value.ToString();
            if (char_s == "")
            {
                id_s = " " + "|" + ((time_s == "true") || (time_s == "True") ? "1" : "0");
            }
            else
            {
                id_s = char_s + "|" + ((time_s == "true") || (time_s == "True") ? "1" : "0");
            }
            // This is the only call with rewrite true, which truncates the file. It must stay
            // first, or earlier lines would be lost.
            writeStrDataF("config.cit", Application.StartupPath + "\\DataFiles\\", id_s, true);
            // Local loop variable; it hides the field of the same name, which this loop leaves
            // unchanged.
            for (int alert_n_i = 1; alert_n_i < alerts_num; alert_n_i++)
            {
                time_s = alert_tab.Rows[alert_n_i].Cells[3].Value.ToString();
                char_s = alert_tab.Rows[alert_n_i].Cells[2].Value.ToString();
                if (char_s == "")
                {
                    id_s = " " + "|" + ((time_s == "true") || (time_s == "True") ? "1" : "0");
                }
                else
                {
                    id_s = char_s + "|" + ((time_s == "true") || (time_s == "True") ? "1" : "0");
                }
                writeStrDataF("config.cit", Application.StartupPath + "\\DataFiles\\", id_s, false);
            }
            cur_char_s = net_address.Text != "" ? net_address.Text : " ";
            writeStrDataF("config.cit", Application.StartupPath + "\\DataFiles\\", cur_char_s, false);
            // Port settings go in as ToString text. StopBits, Parity and Handshake are enums, so
            // their names such as "One" or "None" are stored, not numbers.
            writeStrDataF("config.cit", Application.StartupPath + "\\DataFiles\\", serialPort1.PortName, false);
            writeStrDataF("config.cit", Application.StartupPath + "\\DataFiles\\", serialPort1.BaudRate.ToString(), false);
            writeStrDataF("config.cit", Application.StartupPath + "\\DataFiles\\", serialPort1.DataBits.ToString(), false);
            writeStrDataF("config.cit", Application.StartupPath + "\\DataFiles\\", serialPort1.StopBits.ToString(), false);
            writeStrDataF("config.cit", Application.StartupPath + "\\DataFiles\\", serialPort1.Parity.ToString(), false);
            writeStrDataF("config.cit", Application.StartupPath + "\\DataFiles\\", serialPort1.Handshake.ToString(), false);
            cur_char_s = gsm_address.Text != "" ? gsm_address.Text : " ";
            writeStrDataF("config.cit", Application.StartupPath + "\\DataFiles\\", cur_char_s, false);
            cur_char_s = pd_address.Text != "" ? pd_address.Text : " ";
            writeStrDataF("config.cit", Application.StartupPath + "\\DataFiles\\", cur_char_s, false);
            cur_char_s = sys_address.Text != "" ? sys_address.Text : " ";
            writeStrDataF("config.cit", Application.StartupPath + "\\DataFiles\\", cur_char_s, false);
            cur_char_s = f_div.Text != "" ? f_div.Text : " ";
            writeStrDataF("config.cit", Application.StartupPath + "\\DataFiles\\", cur_char_s, false);
            cur_char_s = ig_time.Text != "" ? ig_time.Text : " ";
            writeStrDataF("config.cit", Application.StartupPath + "\\DataFiles\\", cur_char_s, false);
            cur_char_s = hex_file_dir != "" ? hex_file_dir : " ";
            writeStrDataF("config.cit", Application.StartupPath + "\\DataFiles\\", cur_char_s, false);
            cur_char_s = hex_file_name != "" ? hex_file_name : " ";
            writeStrDataF("config.cit", Application.StartupPath + "\\DataFiles\\", cur_char_s, false);
            // ee addresses are stored as decimal text, for example 12 as "12".
            cur_char_s = ee_net_adr_uc >= 0 ? ee_net_adr_uc.ToString() : "-1";
            writeStrDataF("config.cit", Application.StartupPath + "\\DataFiles\\", cur_char_s, false);
            cur_char_s = ee_sys_adr_uc >= 0 ? ee_sys_adr_uc.ToString() : "-1";
            writeStrDataF("config.cit", Application.StartupPath + "\\DataFiles\\", cur_char_s, false);
            cur_char_s = hex_file_dir_def != "" ? hex_file_dir_def : " ";
            writeStrDataF("config.cit", Application.StartupPath + "\\DataFiles\\", cur_char_s, false);
            cur_char_s = porog1_s != "" ? porog1_s : " ";
            writeStrDataF("config.cit", Application.StartupPath + "\\DataFiles\\", cur_char_s, false);
            cur_char_s = porog2_s != "" ? porog2_s : " ";
            writeStrDataF("config.cit", Application.StartupPath + "\\DataFiles\\", cur_char_s, false);
            cur_char_s = filtr_s != "" ? filtr_s : " ";
            writeStrDataF("config.cit", Application.StartupPath + "\\DataFiles\\", cur_char_s, false);
        }

        /// <summary>
        /// Restores default settings and saves them. It rebuilds the grid with "Emergency n" names,
        /// every row ticked for read/write, and column 3 ticked and locked on the first two rows.
        /// It then trims names to alert_s_max_i, resets the port to COM1, 57600 baud, 8 data bits,
        /// one stop bit and no parity, blanks the other fields, and writes everything through
        /// saveConfigFile. Handshake is not reset, so its current value is what gets saved.
        /// </summary>
        private void refreshConfigFile()
        {
            int alert_n_i, alert_s_i;
            string[] data_s = null;
            string char_s = null;
            data_s = null;
            char_s = null;
            alert_tab.Rows.Clear();
            for (alert_n_i = 1; alert_n_i <= alerts_num; alert_n_i++)
            {
                // Rows 1 and 2 get column 3 ticked and made read-only, so the user cannot clear it
                // on those two alerts.
                if (alert_n_i < 3)
                {
                    data_s = new string[] { "true", alert_n_i.ToString(), "Emergency " + alert_n_i.ToString(), "true" };
                    alert_tab.Rows.Add(data_s);
                    alert_tab.Rows[alert_n_i - 1].Cells[3].ReadOnly = true;
                }
                else
                {
                    data_s = new string[] { "true", alert_n_i.ToString(), "Emergency " + alert_n_i.ToString(), "false" };
                    alert_tab.Rows.Add(data_s);
                }
            }
            for (alert_s_i = 0; alert_s_i < alert_tab.Rows.Count; alert_s_i++)
            {
                DataGridViewTextBoxCell cell = (DataGridViewTextBoxCell)alert_tab.Rows[alert_s_i].Cells[2];
                char_s = cell.Value.ToString();
                // Example: with alert_s_max_i = 5, "Emergency 12" becomes "Emerg". MaxInputLength
                // then limits later typing in the cell to the same length.
                if (char_s.Length > alert_s_max_i)
                {
                    cell.Value = char_s.Remove(alert_s_max_i);
                }
                cell.MaxInputLength = alert_s_max_i;
            }
            // Setting Text raises the TextChanged handlers, which run textChange and refresh the
            // tooltips before saveConfigFile reads the boxes back.
            net_address.Text = "0";
            serialPort1.PortName = "COM1";
            serialPort1.BaudRate = 57600;
            serialPort1.DataBits = 8;
            serialPort1.StopBits = System.IO.Ports.StopBits.One;
            serialPort1.Parity = System.IO.Ports.Parity.None;
            gsm_address.Text = " ";
            pd_address.Text = " ";
            sys_address.Text = " ";
            f_div.Text = " ";
            ig_time.Text = " ";
            // ee addresses return to 0 and the path and threshold strings to one space, which is
            // how saveConfigFile writes an empty field anyway.
            ee_net_adr_uc = 0;
            ee_sys_adr_uc = 0;
            hex_file_dir = " ";
            hex_file_name = " ";
            hex_file_dir_def = " ";
            porog1_s = " ";
            porog2_s = " ";
            filtr_s = " ";
            saveConfigFile();
        }

        /// <summary>
        /// Offers the save dialog only when the log grid has rows. The file itself is written by
        /// fileSaveDialog_OK, wired to the dialog's FileOk event, so cancelling writes nothing.
        /// </summary>
        private void log_save_btn_Click(object sender, EventArgs e)
        {
            if (log_tab.RowCount > 0)
            {
                // Starts in the Logs folder next to the executable, with "jurnal" proposed as the
                // name and an .html filter.
                saveFileDialog1.InitialDirectory = Application.StartupPath + "\\Logs\\";
                saveFileDialog1.FileName = "jurnal";
                saveFileDialog1.AddExtension = true;
                saveFileDialog1.Filter = "Веб страницы (.html)|*.html";
                saveFileDialog1.ShowDialog();
            }
            else
            {
                MessageBox.Show("Записи журнала отсутствуют!", "Ошибка сохранения журнала", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Shows the open dialog for .html or .xls logs. Loading is done by fileOpenDialog_OK on
        /// FileOk. FileName is cleared so no earlier name is preselected.
        /// </summary>
        private void log_open_btn_Click(object sender, EventArgs e)
        {
            openFileDialog1.InitialDirectory = Application.StartupPath + "\\Logs\\";
            openFileDialog1.FileName = "";
            openFileDialog1.Filter = "Веб страницы (.html)|*.html"+"|Таблицы Excel (.xls)|*.xls";
            openFileDialog1.ShowDialog();
        }
        /// <summary>
        /// Maps an event code from the log to a fixed label for display. Codes 28–31 share one
        /// label. Any code above 31 gets "SMS №" and its number, so 40 gives "SMS №40".
        /// </summary>
        private string getSMSnameF(byte SMS_uc)
        {
            string name_s;
            switch (SMS_uc)
            {
                case 0:
                    name_s = "Порог 1 СО";
                    break;
                case 1:
                    name_s = "Порог 2 СО";
                    break;
                case 2:
                    name_s = "Порог 1 СН";
                    break;
                case 3:
                    name_s = "Порог 2 СН";
                    break;
                case 4:
                    name_s = "Обрыв клап.";
                    break;
                case 5:
                    name_s = "Неиспр. СО";
                    break;
                case 6:
                    name_s = "Неиспр. Rt";
                    break;
                case 7:
                    name_s = "Неиспр. СН";
                    break;
                case 8:
                    name_s = "Контроль";
                    break;
                case 9:
                    name_s = "Программ.1";
                    break;
                case 10:
                    name_s = "Программ.2";
                    break;
                case 11:
                    name_s = "Сбой закрытия клап.";
                    break;
                case 12:
                    name_s = "Клапан абонента";
                    break;
                case 13:
                    name_s = "Абонент не отвечает";
                    break;
                case 14:
                    name_s = "Закрывает клап.";
                    break;
                case 15:
                    name_s = "Выдает звук";
                    break;
                case 16:
                    name_s = "Обнаружена помеха";
                    break;
                case 17:
                    name_s = "Пожар";
                    break;
                case 18:
                    name_s = "Обрыв клап.БСУ";
                    break;
                case 19:
                    name_s = "Клапан БСУ закрыт";
                    break;
                case 20:
                    name_s = "Режим блокировки";
                    break;
                case 21:
                    name_s = "Режим наладки";
                    break;
                case 22:
                    name_s = "Звук отключён";
                    break;
                case 23:
                    name_s = "Нет сети";
                    break;
                case 24:
                    name_s = "Взлом";
                    break;
                case 25:
                    name_s = "Линейный режим";
                    break;
                case 26:
                    name_s = "Включение БСУ";
                    break;
                case 27:
                    name_s = "Сбой закр. кл. БСУ";
                    break;
                case 28:
                    name_s = "Резерв";
                    break;
                case 29:
                    name_s = "Резерв";
                    break;
                case 30:
                    name_s = "Резерв";
                    break;
                case 31:
                    name_s = "Резерв";
                    break;
                default:
                    name_s = "SMS №" + SMS_uc.ToString();
                    break;
            }
            return name_s;
        }

        /// <summary>
        /// Tick handler for TRX_tmr and the heart of the exchange logic. During an address scan
        /// each tick probes the next address. Otherwise, on ticks 3 to timeout_max * 10 it resends
        /// the frame chosen by the first matching operation flag. Past that window it aborts: it
        /// clears the flags of one operation, closes the port and shows a message. Every tick then
        /// turns one-shot completion and error flags into message boxes and ages the key sequence
        /// of Form1_KeyPress.
        /// </summary>
        private void TRXElapsedF(object sender, EventArgs e)
        {
            byte[] data_new_error = null, data_new_telemetry_off = null;
            byte[] data_new_byte = null, data_new_alert = null, data_new_initial_addr = null, data_new_initial_byte = null;
            byte[] data_new_max_chars = null;
            byte cur_addr;
            trx_cnt++;
            timeout_cnt++;
            // The exchange part runs only with an operation active and the port open. Otherwise
            // timeout_cnt is zeroed so an old count cannot trip the next operation.
            if (IsActiveLine() && serialPort1.IsOpen)
            {
                if (bsu_rd_b == true)
                {
                    // The scan moves up one address per tick until bsu_adr reaches 255.
                    if (bsu_adr < 255)
                    {
                        timeout_cnt = 0;
                        // With bsu_adr at 0 and bsu_find_0_b still false, the first scan tick
                        // probes address 0 itself instead of skipping to 1.
                        if ((bsu_find_0_b == false) && (bsu_adr == 0))
                        {
                            bsu_find_0_b = true;
                        }
                        else
                        {
                            // After 0, the following ticks probe 1, 2, …, 255, and net_address
                            // shows the address being probed.
                            bsu_adr++;
                            net_address.Text = bsu_adr.ToString();
                        }
                        // The length byte 0x04 counts itself, the command, the address and the
                        // checksum. The checksum XORs those bytes after the 0xAA 0x55 header.
                        // Example: command 0x21 and address 5 give 0x21 ^ 0x04 ^ 0x05 = 0x20.
                        data_new_telemetry_off = new byte[6];
                        data_new_telemetry_off[0] = 0xAA;
                        data_new_telemetry_off[1] = 0x55;
                        data_new_telemetry_off[2] = 0x04;
                        data_new_telemetry_off[3] = cmdTelemetryOff;
                        data_new_telemetry_off[4] = bsu_adr;
                        data_new_telemetry_off[5] = (byte)(cmdTelemetryOff ^ 0x04 ^ bsu_adr);
                        writeDataToPortF(data_new_telemetry_off);
                    }
                    else
                    {
                        // At the end of the scan, an interval still equal to bsu_search_time means
                        // the fast pass found nothing: the scan restarts from address 0 at a 100 ms
                        // interval. Any other interval means the slower pass found nothing either
                        // (a reply ends the scan in RCVElapsedF). In that case the old address is
                        // restored, and timeout_cnt is pushed past the limit so the abort branch
                        // below ends the operation on this same tick.
                        if (TRX_tmr.Interval == bsu_search_time)
                        {
                            timeout_cnt = 0;
                            TRX_tmr.Interval = 100;
                            bsu_adr = 0;
                            bsu_find_0_b = false;
                        }
                        else
                        {
                            bsu_adr = bsu_adr_new;
                            net_address.Text = bsu_adr_new.ToString();
                            timeout_cnt = timeout_max * 10 + 1;
                        }
                    }
                }
                // Resend window. With timeout_max = 3, ticks 3 to 30 resend and tick 31 aborts.
                // Scan ticks zero timeout_cnt first, so they never resend.
                if (timeout_cnt > 2 && timeout_cnt <= timeout_max * 10)
                {
                    // Telemetry frames come first: while a telemetry flag is set, no other frame
                    // is resent.
                    if ((tele_off_b == true) || (tele_stop_b == true) || (tele_start_b == true))
                    {
                        cur_addr = bsu_adr;
                        data_new_error = new byte[6];
                        data_new_error[0] = 0xAA;
                        data_new_error[1] = 0x55;
                        data_new_error[2] = 0x04;
                        data_new_error[3] = last_cmd;
                        data_new_error[4] = cur_addr;
                        data_new_error[5] = (byte)(last_cmd ^ 0x04 ^ cur_addr);
                        writeDataToPortF(data_new_error);
                    }
                    else
                    {
                        // 8-byte read frame. Length 0x06 also counts the two EEPROM address bytes,
                        // and both are in the XOR. Example: ee_addr 0x0123 goes out as 0x01, then
                        // 0x23.
                        if ((start_rd_b == true) || (start_log_rd_b == true) || (gsm_rd_b == true) ||
                             (pd_rd_b == true) || (bsu_rd_b == true) || (freq_div_rd_b == true) || (ignor_time_rd_b == true))
                        {
                            data_new_byte = new byte[8];
                            data_new_byte[0] = 0xAA;
                            data_new_byte[1] = 0x55;
                            data_new_byte[2] = 0x06;
                            data_new_byte[3] = last_cmd;
                            data_new_byte[4] = bsu_adr;
                            data_new_byte[5] = (byte)(ee_addr >> 8);
                            data_new_byte[6] = (byte)(ee_addr & 0xFF);
                            data_new_byte[7] = (byte)(last_cmd ^ 0x06 ^ bsu_adr ^ (ee_addr >> 8) ^ (ee_addr & 0xFF));
                            writeDataToPortF(data_new_byte);
                        }
                        else
                        {
                            // Same layout as the read frame above, but sent to ee_net_adr_uc, with
                            // ee_sys_adr_uc as the prefix byte.
                            if ((porog1_rd_b == true) || (porog2_rd_b == true) || (filtr_rd_b == true))
                            {
                                data_new_max_chars = new byte[8];
                                data_new_max_chars[0] = 0xAA;
                                data_new_max_chars[1] = 0x55;
                                data_new_max_chars[2] = 0x06;
                                data_new_max_chars[3] = last_cmd;
                                data_new_max_chars[4] = ee_net_adr_uc;
                                data_new_max_chars[5] = (byte)(ee_addr >> 8);
                                data_new_max_chars[6] = (byte)(ee_addr & 0xFF);
                                data_new_max_chars[7] = (byte)(last_cmd ^ 0x06 ^ ee_net_adr_uc ^ (ee_addr >> 8) ^ (ee_addr & 0xFF));
                                writeDataToPortF(data_new_max_chars);
                            }
                            else
                            {
                                // Until get_bit0_b is set, an alert write resends the 8-byte frame
                                // with no data byte; after it, the 9-byte frame carrying
                                // last_data.
                                if (start_wr_b == true)
                                {
                                    if (get_bit0_b == false)
                                    {
                                        data_new_initial_addr = new byte[8];
                                        data_new_initial_addr[0] = 0xAA;
                                        data_new_initial_addr[1] = 0x55;
                                        data_new_initial_addr[2] = 0x06;
                                        data_new_initial_addr[3] = last_cmd;
                                        data_new_initial_addr[4] = bsu_adr;
                                        data_new_initial_addr[5] = (byte)(ee_addr >> 8);
                                        data_new_initial_addr[6] = (byte)(ee_addr & 0xFF);
                                        data_new_initial_addr[7] = (byte)(last_cmd ^ 0x06 ^ bsu_adr ^ (ee_addr >> 8) ^ (ee_addr & 0xFF));
                                        writeDataToPortF(data_new_initial_addr);
                                    }
                                    else
                                    {
                                        // Length 0x07 adds last_data, which is also XORed into the
                                        // checksum.
                                        data_new_initial_byte = new byte[9];
                                        data_new_initial_byte[0] = 0xAA;
                                        data_new_initial_byte[1] = 0x55;
                                        data_new_initial_byte[2] = 0x07;
                                        data_new_initial_byte[3] = last_cmd;
                                        data_new_initial_byte[4] = bsu_adr;
                                        data_new_initial_byte[5] = (byte)(ee_addr >> 8);
                                        data_new_initial_byte[6] = (byte)(ee_addr & 0xFF);
                                        data_new_initial_byte[7] = last_data;
                                        data_new_initial_byte[8] = (byte)(last_cmd ^ 0x07 ^ bsu_adr ^ (ee_addr >> 8) ^ (ee_addr & 0xFF) ^ last_data);
                                        writeDataToPortF(data_new_initial_byte);
                                    }
                                }
                                else
                                {
                                    if ((gsm_wr_b == true) || (pd_wr_b == true) || (bsu_wr_b == true) || (freq_div_wr_b == true) || (ignor_time_wr_b == true))
                                    {
                                        data_new_byte = new byte[9];
                                        data_new_byte[0] = 0xAA;
                                        data_new_byte[1] = 0x55;
                                        data_new_byte[2] = 0x07;
                                        data_new_byte[3] = last_cmd;
                                        data_new_byte[4] = bsu_adr;
                                        data_new_byte[5] = (byte)(ee_addr >> 8);
                                        data_new_byte[6] = (byte)(ee_addr & 0xFF);
                                        data_new_byte[7] = last_data;
                                        data_new_byte[8] = (byte)(last_cmd ^ 0x07 ^ bsu_adr ^ (ee_addr >> 8) ^ (ee_addr & 0xFF) ^ last_data);
                                        writeDataToPortF(data_new_byte);
                                    }
                                    else
                                    {
                                        if ((porog1_wr_b == true) || (porog2_wr_b == true) || (filtr_wr_b == true))
                                        {
                                            data_new_max_chars = new byte[9];
                                            data_new_max_chars[0] = 0xAA;
                                            data_new_max_chars[1] = 0x55;
                                            data_new_max_chars[2] = 0x07;
                                            data_new_max_chars[3] = last_cmd;
                                            data_new_max_chars[4] = ee_net_adr_uc;
                                            data_new_max_chars[5] = (byte)(ee_addr >> 8);
                                            data_new_max_chars[6] = (byte)(ee_addr & 0xFF);
                                            data_new_max_chars[7] = last_data;
                                            data_new_max_chars[8] = (byte)(last_cmd ^ 0x07 ^ ee_net_adr_uc ^ (ee_addr >> 8) ^ (ee_addr & 0xFF) ^ last_data);
                                            writeDataToPortF(data_new_max_chars);
                                        }
                                        else
                                        {
                                            // The last choice: a pending ee download resends
                                            // data_ee_wr exactly as built.
                                            if (ee_beg_wr_b == true)
                                            {
                                                writeDataToPortF(data_ee_wr);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Abort branch. It is entered once timeout_cnt passes timeout_max * 10, or on
                    // the same tick a failed second scan pass forced it there.
                    if (timeout_cnt > timeout_max * 10)
                    {
                        tele_off_b = false;
                        tele_start_b = false;
                        tele_stop_b = false;
                        // ControlEnable closes the port. Clearing the flags below then makes
                        // IsActiveLine false, so later ticks stay idle.
                        ControlEnable();
                        alert_bar.Value = 0;
                        log_bar.Value = 0;
                        log_group.Text = "ЖУРНАЛ СОБЫТИЙ";
                        // Only the first active operation in this order is cleared. The order
                        // matters if more than one flag were ever set at once.
                        if (start_rd_b == true)
                        {
                            start_rd_b = false;
                            rd_alert_b = false;
                            get_bit0_b = false;
                            rd_byte2_b = false;
                        }
                        else
                        {
                            if (start_wr_b == true)
                            {
                                start_wr_b = false;
                                wr_byte2_b = false;
                                wr_alert_b = false;
                            }
                            else
                            {
                                if (start_log_rd_b == true)
                                {
                                    start_log_rd_b = false;
                                    rd_cnt_b = false;
                                    rd_log_b = false;
                                }
                                else
                                {
                                    if (gsm_rd_b == true)
                                    {
                                        gsm_rd_b = false;
                                    }
                                    else
                                    {
                                        if (gsm_wr_b == true)
                                        {
                                            gsm_wr_b = false;
                                        }
                                        else
                                        {
                                            if (pd_rd_b == true)
                                            {
                                                pd_rd_b = false;
                                            }
                                            else
                                            {
                                                if (pd_wr_b == true)
                                                {
                                                    pd_wr_b = false;
                                                }
                                                else
                                                {
                                                    if (bsu_rd_b == true)
                                                    {
                                                        // Ending a scan also drops the fast scan interval
                                                        // back to 100 ms and frees net_address for editing.
                                                        TRX_tmr.Interval = 100;
                                                        bsu_rd_b = false;
                                                        net_address.Enabled = true;
                                                        bsu_find_0_b = false;
                                                    }
                                                    else
                                                    {
                                                        if (bsu_wr_b == true)
                                                        {
                                                            bsu_wr_b = false;
                                                            net_address.Enabled = true;
                                                        }
                                                        else
                                                        {
                                                            if (freq_div_rd_b == true)
                                                            {
                                                                freq_div_rd_b = false;
                                                            }
                                                            else
                                                            {
                                                                if (freq_div_wr_b == true)
                                                                {
                                                                    freq_div_wr_b = false;
                                                                }
                                                                else
                                                                {
                                                                    if (ignor_time_rd_b == true)
                                                                    {
                                                                        ignor_time_rd_b = false;
                                                                    }
                                                                    else
                                                                    {
                                                                        if (ignor_time_wr_b == true)
                                                                        {
                                                                            ignor_time_wr_b = false;
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        timeout_cnt = 0;
                        // A detector operation that timed out leaves the next operation with the BSU.
                        bsu_on_b = true;
                        // A timed-out download clears both ee flags, re-enables download_btn,
                        // reports the failure and calls DownloadForm.
                        if (ee_beg_wr_b == true)
                        {
                            ee_beg_wr_b = false;
                            ee_end_wr_b = false;
                            download_btn.Enabled = true;
                            TRX_tmr.Interval = 100;
                            MessageBox.Show("Нет связи с устройством!", "Ошибка связи", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            load_first_b = false;
                            DownloadForm();
                        }
                        else
                        {
                            // A timed-out threshold or filter operation blanks the string of the
                            // first matching pair, so saveConfigFile stores a space instead of an
                            // old value. Then all six flags are cleared.
                            if ((porog1_rd_b == true) || (porog2_rd_b == true) || (filtr_rd_b == true) ||
                                 (porog1_wr_b == true) || (porog2_wr_b == true) || (filtr_wr_b == true))
                            {
                                if ((porog1_rd_b == true) || (porog1_wr_b == true)) { porog1_s = ""; }
                                else
                                {
                                    if ((porog2_rd_b == true) || (porog2_wr_b == true)) { porog2_s = ""; }
                                    else
                                    {
                                        if ((filtr_rd_b == true) || (filtr_wr_b == true)) { filtr_s = ""; }
                                    }
                                }
                                porog1_rd_b = false;
                                porog2_rd_b = false;
                                filtr_rd_b = false;
                                porog1_wr_b = false;
                                porog2_wr_b = false;
                                filtr_wr_b = false;
                                MessageBox.Show("Нет связи с устройством!", "Ошибка связи", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                load_first_b = false;
                                DownloadForm();
                            }
                            else
                            {
                                // Every other operation gets the generic no-link message.
                                MessageBox.Show("Нет связи с БСУ!", "Ошибка связи", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                        }
                    }
                }
            }
            else
            {
                timeout_cnt = 0;
            }
            // One-shot notices. Each flag is cleared before its modal box, because MessageBox
            // keeps pumping messages and the timer can tick again while the box is open.
            if (rd_alert_b == true)
            {
                rd_alert_b = false;
                MessageBox.Show("Записи названий аварий прочитаны!", "Процесс завершен", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            if (wr_alert_b == true)
            {
                wr_alert_b = false;
                MessageBox.Show("Записи названий аварий записаны!", "Процесс завершен", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            if (rd_log_b == true)
            {
                rd_log_b = false;
                MessageBox.Show("Записи журнала прочитаны!", "Процесс завершен", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            if (ee_end_wr_b == true)
            {
                ee_end_wr_b = false;
                MessageBox.Show("Прошивка сигнализатора завершена успешно!", "Процесс завершен", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                download_btn.Enabled = true;
            }
            // Only one error message is shown per tick, and error_state is reset before the box
            // opens.
            if (error_state == 1)
            {
                error_state = 0;
                MessageBox.Show("Записей названий аварий нет!", "Ошибка чтения названий аварий", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else
            {
                if (error_state == 2)
                {
                    error_state = 0;
                    MessageBox.Show("Проверьте состояние СОМ-порта!", "Ошибка чтения/записи", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else
                {
                    if (error_state == 3)
                    {
                        error_state = 0;
                        MessageBox.Show("Записей в журнале нет!", "Ошибка чтения журнала", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            }
            // Expires an unfinished key sequence. At the 100 ms interval the code restores
            // elsewhere, the 11th idle tick, about 1.1 s, cancels it.
            if (downloader_en_b == true)
            {
                downloader_en_cnt++;
                if (downloader_en_cnt > 10)
                {
                    downloader_en_b = false;
                    key_cnt = 0;
                    downloader_en_cnt = 0;
                }
            }
        }

        private void alert_tab_CellClick(object sender, DataGridViewCellEventArgs e)
        {
        }

        /// <summary>
        /// Makes sure config.cit exists by creating it empty when absent, so later appends by
        /// writeStrDataF can open it. The DataFiles directory must already exist, or GetFiles
        /// throws DirectoryNotFoundException.
        /// </summary>
        private void refreshConfigFileF()
        {
            System.IO.FileInfo config_i = null;
            System.IO.DirectoryInfo dir = null;
            System.IO.FileStream fs = null;
            config_i = new System.IO.FileInfo(Application.StartupPath + "\\DataFiles\\config.cit");
            dir = new System.IO.DirectoryInfo(Application.StartupPath + "\\DataFiles\\");
            if (dir.GetFiles("config.cit").Length == 0)
            {
                fs = config_i.Create();
            }
            // The stream from Create is closed at once so the file is not left locked.
            if (fs != null) { fs.Close(); }
        }

        /// <summary>
        /// Parses decimal digits into an int by adding each digit times a power of ten. Example:
        /// "207" gives 2·100 + 0·10 + 7 = 207. An empty string gives 0. Each char is taken as c −
        /// 48 with no digit check, so callers must pass digits only.
        /// </summary>
        private int strToNumberF(string number_s)
        {
            int number_i, byte_i;
            char[] chars_c = null;          //массив символов для приема числа
            if (number_s != "")
            {
                chars_c = number_s.ToCharArray(); //получаем символы заданного для приема числа
                number_i = 0;
                for (byte_i = 0; byte_i < chars_c.Length; byte_i++)
                {
                    number_i = number_i + digPow10F(chars_c[byte_i] - 48, chars_c.Length - 1 - byte_i);
                }
            }
            else
            {
                number_i = 0;
            }
            return number_i;
        }

        /// <summary>
        /// Returns dig · 10^pow by recursion, with pow ≤ 0 returning dig unchanged. Example: (3, 2)
        /// goes 3 → 30 → 300.
        /// </summary>
        private int digPow10F(int dig, int pow)  // цифра, умноженная на 10 в степени
        {
            int pow10_i;
            if (pow <= 0)
            {
                pow10_i = dig;
            }
            else
            {
                pow10_i = digPow10F(dig, pow - 1) * 10;
            }
            return pow10_i;
        }

        /// <summary>
        /// Returns dig^pow by recursion. pow 0 gives 1, and (2, 3) gives 8. pow must be zero or
        /// more, since the base case tests only for zero.
        /// </summary>
        private int dPowF(int dig, int pow)
        {
            int pow10_i;
            if (pow == 0)
            {
                pow10_i = 1;
            }
            else
            {
                pow10_i = dPowF(dig, pow - 1) * dig;
            }
            return pow10_i;
        }

        /// <summary>
        /// Writes one line ending in CR LF. rewrite_b true truncates the file. False appends at the
        /// end of the file.
        /// </summary>
        private void writeStrDataF(string new_file_path, string new_file_dir, string data_s, bool rewrite_b)
        {
            System.IO.FileStream fs = null;
            System.IO.FileInfo config_i = null;
            byte[] data_uc;
            // The path is dir + name with no separator added, so the dir argument must end in a
            // backslash, as the "\\DataFiles\\" callers do.
            config_i = new System.IO.FileInfo(new_file_dir + new_file_path);
            if (rewrite_b == true)
            {
                fs = config_i.Create();
            }
            else
            {
                // Append path. OpenRead throws when the file is absent, so a file must first be
                // made by a rewrite call or refreshConfigFileF.
                long fs_pos_l = 0;
                // Appending starts at the file's length, whatever the size of the read below.
                fs = config_i.OpenRead();
                byte[] buf = new byte[4096];
                fs.Read(buf, 0, buf.Length);
                fs_pos_l = fs.Length;
                if (fs != null) { fs.Close(); }
                // OpenWrite opens without truncating and at position 0. Adding the old length
                // moves the write to the end.
                fs = config_i.OpenWrite();
                fs.Position += fs_pos_l;
            }
            char[] char_wc = data_s.ToCharArray();
            // GetBytes gives one byte per UTF-16 code unit, so data_uc has one slot per char. The
            // loop then replaces each slot with the charToAsciiF byte. Example: "Ёж|1" is stored
            // as 168, 230, 124, 49.
            data_uc = new System.Text.ASCIIEncoding().GetBytes(data_s);
            for (int char_i = 0; char_i < char_wc.Length; char_i++)
            {
                data_uc[char_i] = charToAsciiF(char_wc[char_i]);
            }
            // Every call ends its line with CR LF, so one call writes one config line.
            byte[] data_n = { 0x0D }, data_s_n = { 0x0A };
            fs.Write(data_uc, 0, data_uc.Length);
            fs.Write(data_n, 0, data_n.Length);
            fs.Write(data_s_n, 0, data_s_n.Length);
            if (fs != null) { fs.Close(); }
        }

        /// <summary>
        /// UTF-8 variant for log files. Appending writes at the file's length. GetBytes
        /// does not emit the byte-order mark, even though the encoding is created with it.
        /// </summary>
        private void writeUTFStrDataF(string new_file_dir, string data_s, bool rewrite_b)
        {
            System.IO.FileStream fs = null;
            System.IO.FileInfo config_i = null;
            // Unlike writeStrDataF, this takes the full file path in one argument.
            config_i = new System.IO.FileInfo(new_file_dir);
            if (rewrite_b == true)
            {
                fs = config_i.Create();
            }
            else
            {
                long fs_pos_l = 0;
                // Appending needs an existing file, just as in writeStrDataF.
                fs = config_i.OpenRead();
                byte[] buf = new byte[640000];
                fs.Read(buf, 0, buf.Length);
                fs_pos_l = fs.Length;
                if (fs != null) { fs.Close(); }
                fs = config_i.OpenWrite();
                fs.Position += fs_pos_l;
            }
            // Cyrillic letters take two bytes each here, unlike the one-byte form of
            // writeStrDataF.
            byte[] data_uc = new System.Text.UTF8Encoding(true).GetBytes(data_s);
            byte[] data_n = { 0x0D }, data_rowend = { 0x0A };
            fs.Write(data_uc, 0, data_uc.Length);
            fs.Write(data_n, 0, data_n.Length);
            fs.Write(data_rowend, 0, data_rowend.Length);
            if (fs != null) { fs.Close(); }
        }

        /// <summary>
        /// Resets the window after the serial link is given up. It re-enables the buttons and
        /// zeroes the bars, clears the flags of the first active operation in the same order as the
        /// timeout branch (log reading also rewinds log_cur_uc), then always clears threshold,
        /// filter and telemetry flags and restores the 100 ms interval. It does not close the port
        /// itself.
        /// </summary>
        private void SerialPortClose()
        {
            EnableButtons();
            alert_bar.Value = 0;
            log_bar.Value = 0;
            log_group.Text = "ЖУРНАЛ СОБЫТИЙ";
            if (start_rd_b == true)
            {
                start_rd_b = false;
                get_bit0_b = false;
                rd_byte2_b = false;
            }
            else
            {
                if (start_wr_b == true)
                {
                    start_wr_b = false;
                    wr_byte2_b = false;
                }
                else
                {
                    if (start_log_rd_b == true)
                    {
                        start_log_rd_b = false;
                        rd_cnt_b = false;
                        log_cur_uc = 0;
                    }
                    else
                    {
                        if (gsm_rd_b == true)
                        {
                            gsm_rd_b = false;
                        }
                        else
                        {
                            if (gsm_wr_b == true)
                            {
                                gsm_wr_b = false;
                            }
                            else
                            {
                                if (pd_rd_b == true)
                                {
                                    pd_rd_b = false;
                                }
                                else
                                {
                                    if (pd_wr_b == true)
                                    {
                                        pd_wr_b = false;
                                    }
                                    else
                                    {
                                        if (bsu_rd_b == true)
                                        {
                                            TRX_tmr.Interval = 100;
                                            bsu_rd_b = false;
                                            net_address.Enabled = true;
                                            bsu_find_0_b = false;
                                        }
                                        else
                                        {
                                            if (bsu_wr_b == true)
                                            {
                                                bsu_wr_b = false;
                                                net_address.Enabled = true;
                                            }
                                            else
                                            {
                                                if (freq_div_rd_b == true)
                                                {
                                                    freq_div_rd_b = false;
                                                }
                                                else
                                                {
                                                    if (freq_div_wr_b == true)
                                                    {
                                                        freq_div_wr_b = false;
                                                    }
                                                    else
                                                    {
                                                        if (ignor_time_rd_b == true)
                                                        {
                                                            ignor_time_rd_b = false;
                                                        }
                                                        else
                                                        {
                                                            if (ignor_time_wr_b == true)
                                                            {
                                                                ignor_time_wr_b = false;
                                                            }
                                                            else
                                                            {
                                                                if (ee_beg_wr_b == true)
                                                                {
                                                                    ee_beg_wr_b = false;
                                                                    ee_end_wr_b = false;
                                                                    download_btn.Enabled = true;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            porog1_rd_b = false;
            porog1_wr_b = false;
            porog2_rd_b = false;
            porog2_wr_b = false;
            filtr_rd_b = false;
            filtr_wr_b = false;
            tele_off_b = false;
            tele_start_b = false;
            tele_stop_b = false;
            TRX_tmr.Interval = 100;
        }

        /// <summary>
        /// Left-pads num_s with sim until it has at least num_uc characters. Example: ("7", 3, "0")
        /// gives "07", then "007". When num_s is shorter than num_uc, sim must be non-empty, or the
        /// recursion never grows the string.
        /// </summary>
        private string fill0_num(string num_s, byte num_uc, string sim)
        {
            string number_row;
            if (num_s.Length >= num_uc) { number_row = num_s; }
            else { number_row = fill0_num(sim + num_s, num_uc, sim); }
            return number_row;
        }

        /// <summary>
        /// Rebuilds the grid with the same defaults as refreshConfigFile: names "Emergency n",
        /// read/write ticked, column 3 ticked and locked on rows 1 and 2, names trimmed to
        /// alert_s_max_i. It neither saves to config.cit nor touches the address fields.
        /// </summary>
        private void rst_alert_btn_Click(object sender, EventArgs e)
        {
            int alert_n_i;
            string[] data_s = null;
            string char_s = null;
            int alert_s_i;
            data_s = null;
            char_s = null;
            alert_tab.Rows.Clear();
            for (alert_n_i = 1; alert_n_i <= alerts_num; alert_n_i++)
            {
                if (alert_n_i < 3)
                {
                    data_s = new string[] { "true", alert_n_i.ToString(), "Emergency " + alert_n_i.ToString(), "true" };
                    alert_tab.Rows.Add(data_s);
                    alert_tab.Rows[alert_n_i - 1].Cells[3].ReadOnly = true;
                }
                else
                {
                    data_s = new string[] { "true", alert_n_i.ToString(), "Emergency " + alert_n_i.ToString(), "false" };
                    alert_tab.Rows.Add(data_s);
                }
            }
            for (alert_s_i = 0; alert_s_i < alert_tab.Rows.Count; alert_s_i++)
            {
                DataGridViewTextBoxCell cell = (DataGridViewTextBoxCell)alert_tab.Rows[alert_s_i].Cells[2];
                char_s = cell.Value.ToString();
                if (char_s.Length > alert_s_max_i)
                {
                    cell.Value = char_s.Remove(alert_s_max_i);
                }
                cell.MaxInputLength = alert_s_max_i;
            }
        }

        /// <summary>
        /// Clears the read/write tick on the first alerts_num rows, so no alert takes part in later
        /// reads or writes until ticked again.
        /// </summary>
        private void unchk_btn_Click(object sender, EventArgs e)
        {
            for (checkbox_i = 1; checkbox_i <= alerts_num; checkbox_i++)
            {
                alert_tab.Rows[checkbox_i - 1].Cells[0].Value = false;
            }
        }

        /// <summary>
        /// Sets the read/write tick on the first alerts_num rows.
        /// </summary>
        private void chk_btn_Click(object sender, EventArgs e)
        {
            for (checkbox_i = 1; checkbox_i <= alerts_num; checkbox_i++)
            {
                alert_tab.Rows[checkbox_i - 1].Cells[0].Value = true;
            }
        }

        /// <summary>
        /// Runs textChange with bounds 0 and 255, then shows the value in hex in the tooltip.
        /// Example: 200 shows "C8". ToUInt16 followed by a byte cast keeps only the low byte, so
        /// 300 would become 44. "\n\r" puts the hex part on its own line.
        /// </summary>
        private void net_address_TextChange(object sender, EventArgs e)
        {
            textChange(net_address, 0, 255);
            if (net_address.Text != "")
            {
                byte byte_uc = (byte)System.Convert.ToUInt16(net_address.Text);
                tooltips.SetToolTip(net_address, "Сетевой адрес БСУ\n\rhex: " + byte_uc.ToString("X"));
            }
            else
            {
                tooltips.SetToolTip(net_address, "Сетевой адрес БСУ");
            }
        }

        /// <summary>
        /// Same pattern as net_address_TextChange, with bounds 0–255.
        /// </summary>
        private void gsm_address_TextChange(object sender, EventArgs e)
        {
            textChange(gsm_address, 0, 255);
            if (gsm_address.Text != "")
            {
                byte byte_uc = (byte)System.Convert.ToUInt16(gsm_address.Text);
                tooltips.SetToolTip(gsm_address, "Сетевой адрес GSM-извещателя\n\rhex: " + byte_uc.ToString("X"));
            }
            else
            {
                tooltips.SetToolTip(gsm_address, "Сетевой адрес GSM-извещателя");
            }
        }

        /// <summary>
        /// Same pattern as net_address_TextChange, with bounds 0–255.
        /// </summary>
        private void pd_address_TextChange(object sender, EventArgs e)
        {
            textChange(pd_address, 0, 255);
            if (pd_address.Text != "")
            {
                byte byte_uc = (byte)System.Convert.ToUInt16(pd_address.Text);
                tooltips.SetToolTip(pd_address, "Сетевой адрес пульта диспетчерского\n\rhex: " + byte_uc.ToString("X"));
            }
            else
            {
                tooltips.SetToolTip(pd_address, "Сетевой адрес пульта диспетчерского");
            }
        }

        /// <summary>
        /// Besides the tooltip, this stores sys_adr, the prefix byte of every frame sent outside
        /// the ee-addressed operations.
        /// </summary>
        private void sys_address_TextChange(object sender, EventArgs e)
        {
            textChange(sys_address, 0, 255);
            if (sys_address.Text != "")
            {
                sys_adr = (byte)System.Convert.ToUInt16(sys_address.Text);
                byte byte_uc = sys_adr;
                tooltips.SetToolTip(sys_address, "Адрес свой/чужой\n\rhex: " + byte_uc.ToString("X"));
            }
            else
            {
                tooltips.SetToolTip(sys_address, "Адрес свой/чужой");
            }
        }

        /// <summary>
        /// Bounds are 1–255 here, passed to textChange before the value is parsed.
        /// </summary>
        private void f_div_TextChanged(object sender, EventArgs e)
        {
            textChange(f_div, 1, 255);
            if (f_div.Text != "")
            {
                byte byte_uc = (byte)System.Convert.ToUInt16(f_div.Text);
                tooltips.SetToolTip(f_div, "Делитель частоты опроса\n\rhex: " + byte_uc.ToString("X"));
            }
            else
            {
                tooltips.SetToolTip(f_div, "Делитель частоты опроса");
            }
        }

        /// <summary>
        /// Bounds are 1–50 here.
        /// </summary>
        private void ig_time_TextChanged(object sender, EventArgs e)
        {
            textChange(ig_time, 1, 50);
            if (ig_time.Text != "")
            {
                byte byte_uc = (byte)System.Convert.ToUInt16(ig_time.Text);
                tooltips.SetToolTip(ig_time, "Время нереагирования БСУ на пороги\n\rhex: " + byte_uc.ToString("X"));
            }
            else
            {
                tooltips.SetToolTip(ig_time, "Время нереагирования БСУ на пороги");
            }
        }

        /// <summary>
        /// True while any read, write, scan, download, threshold or filter operation is pending.
        /// The telemetry flags and bsu_on_b are not part of it, so a telemetry flag on its own does
        /// not make TRXElapsedF send anything.
        /// </summary>
        private bool IsActiveLine()
        {
            return (start_rd_b || start_wr_b || start_log_rd_b || gsm_rd_b || pd_rd_b || bsu_rd_b || gsm_wr_b || pd_wr_b || bsu_wr_b ||
                   freq_div_rd_b || freq_div_wr_b || ignor_time_rd_b || ignor_time_wr_b || ee_beg_wr_b ||
                   porog1_rd_b || porog2_rd_b || filtr_rd_b || porog1_wr_b || porog2_wr_b || filtr_wr_b) ? true : false;
        }
        
        /// <summary>
        /// Sends a frame with one system-address byte in front of it. During a download or a
        /// threshold or filter operation that byte is ee_sys_adr_uc, except for telemetry commands.
        /// In all other cases it is sys_adr.
        /// </summary>
        private void writeDataToPortF(byte[] data_rd)
        {
            byte[] data_wr = null;
            if ((ee_beg_wr_b == true) || (porog1_rd_b == true) || (porog2_rd_b == true) || (filtr_rd_b == true) ||
                 (porog1_wr_b == true) || (porog2_wr_b == true) || (filtr_wr_b == true))
            {
                // Telemetry commands keep the БСУ's own prefix even during ee-addressed
                // operations.
                if ((last_cmd == cmdTelemetryOff) || (last_cmd == cmdTelemetryStop) || (last_cmd == cmdTelemetryStart))
                {
                    data_wr = new byte[] { sys_adr };
                }
                else
                {
                    data_wr = new byte[] { ee_sys_adr_uc };
                }
            }
            else
            {
                data_wr = new byte[] { sys_adr };
            }
            // Resize keeps the prefix at index 0 and grows the array by the frame length; Copy
            // then fills the rest. Example: a 6-byte telemetry frame goes out as 7 bytes: prefix,
            // 0xAA, 0x55, 0x04, command, address, checksum.
            System.Array.Resize(ref data_wr, data_rd.Length + 1);
            System.Array.Copy(data_rd, 0, data_wr, 1, data_rd.Length);
            // Write blocks until the bytes are handed to the driver, and throws
            // InvalidOperationException if the port is closed.
            serialPort1.Write(data_wr, 0, data_wr.Length);
        }

        /// <summary>
        /// Clicking the connection group frame flips download_btn between two fixed captions. Only
        /// an exact match with the first caption switches to the second; any other text switches
        /// back to the first.
        /// </summary>
        private void com_group_Click(object sender, EventArgs e)
        {
            if (download_btn.Text == "Включить опрос сигнализаторов")
            {
                download_btn.Text = "Прошивка сигнализаторов";
            }
            else
            {
                download_btn.Text = "Включить опрос сигнализаторов";
            }
        }

        /// <summary>
        /// Locks the alert grid and log controls during an exchange. Port, address and download
        /// controls are not affected.
        /// </summary>
        private void DisableButtons() {
            rst_alert_btn.Enabled = false;
            rd_alert_btn.Enabled = false;
            wr_alert_btn.Enabled = false;
            alert_tab.Enabled = false;
            log_read_btn.Enabled = false;
            log_open_btn.Enabled = false;
            log_save_btn.Enabled = false;
            log_print_btn.Enabled = false;
        }

        /// <summary>
        /// Undoes DisableButtons, control for control.
        /// </summary>
        private void EnableButtons()
        {
            rst_alert_btn.Enabled = true;
            rd_alert_btn.Enabled = true;
            wr_alert_btn.Enabled = true;
            alert_tab.Enabled = true;
            log_read_btn.Enabled = true;
            log_open_btn.Enabled = true;
            log_save_btn.Enabled = true;
            log_print_btn.Enabled = true;
        }

        /// <summary>
        /// Winds down the current action. It clears telemetry-off and telemetry-stop and zeroes
        /// alert_bar. When bsu_on_b is set it sends telemetry-start to the БСУ, and the timer keeps
        /// resending that until tele_start_b is cleared. Otherwise it sets bsu_on_b, ends the first
        /// pending threshold or filter read or write, clears ee_beg_wr_b and calls DownloadForm.
        /// </summary>
        private void ActionStop() {
            byte[] data_wr=null;
            tele_off_b = false;
            tele_stop_b = false;
            alert_bar.Value = 0;
            if(bsu_on_b==true) {
                tele_start_b = true;
                // last_cmd is set before the send, because each timer resend rebuilds the frame
                // from it.
                last_cmd = cmdTelemetryStart;
                data_wr = new byte[6];
                data_wr[0] = 0xAA;
                data_wr[1] = 0x55;
                data_wr[2] = 0x04;
                data_wr[3] = last_cmd;
                data_wr[4] = bsu_adr;
                data_wr[5] = (byte)(last_cmd ^ 0x04 ^ bsu_adr);
                writeDataToPortF(data_wr);
            } else {
                // Setting bsu_on_b here means the next ActionStop call takes the telemetry-start
                // path.
                bsu_on_b = true;
                tele_start_b = false;
                if ((porog1_rd_b == true) || (porog2_rd_b == true) || (filtr_rd_b == true))
                {
                    if (porog1_rd_b == true) { porog1_rd_b = false; }
                    else if (porog2_rd_b == true) { porog2_rd_b = false; }
                    else if (filtr_rd_b == true) { filtr_rd_b = false; }
                    // ControlEnable closes the port only when a read flag was pending; a write
                    // goes through the branch below.
                    ControlEnable();
                }
                else if ((porog1_wr_b == true) || (porog2_wr_b == true) || (filtr_wr_b == true))
                {
                    if (porog1_wr_b == true) { porog1_wr_b = false; }
                    else if (porog2_wr_b == true) { porog2_wr_b = false; }
                    else if (filtr_wr_b == true) { filtr_wr_b = false; }
                    ControlEnable();
                }
                if (ee_beg_wr_b == true) { ee_beg_wr_b = false; }
                DownloadForm();
            }
        }

        /// <summary>
        /// Puts the connection back in its idle state: the connect button caption, a closed port,
        /// enabled buttons and the default 100 ms tick.
        /// </summary>
        private void ControlEnable()
        {
            connect_btn.Text = "Соединить";
            serialPort1.Close();
            EnableButtons();
            TRX_tmr.Interval = 100;
        }

        /// <summary>
        /// Applies a new maximum name length from the 1–20 list. It recomputes each alert's EEPROM
        /// address and trims every name and the cell input limit to the new length.
        /// </summary>
        private void max_chars_SelectedIndexChanged(object sender, EventArgs e)
        {
            int alert_s_i;
            byte alert_n_i;
            DataGridViewTextBoxCell cell = null;
            string char_s = null;
            // Items are the strings "1" to "20", so a string comparison tells whether the length
            // really changed; picking the current value does nothing.
            if (alert_s_max_i.ToString() != (string)max_chars.SelectedItem)
            {
                alert_s_max_i = System.Convert.ToByte(max_chars.SelectedItem);
                data_adr_s = new int[] { }; /* Массив адреса в ЕЕ-памяти для надписи аварии */
                System.Array.Resize(ref data_adr_s, alerts_num);
                for (alert_n_i = 0; alert_n_i < alerts_num; alert_n_i++)
                {
                    // Names are packed back to back from 0x20. Example: a length of 16 puts alert
                    // 0 at 0x20, alert 1 at 0x30 and alert 2 at 0x40.
                    data_adr_s[alert_n_i] = alert_n_i * alert_s_max_i + 0x20;
                }
                for (alert_s_i = 0; alert_s_i < alert_tab.Rows.Count; alert_s_i++)
                {
                    cell = (DataGridViewTextBoxCell)alert_tab.Rows[alert_s_i].Cells[2];
                    char_s = cell.Value.ToString();
                    // Names longer than the new limit are cut, so raising the limit later does not
                    // bring the cut characters back.
                    if (char_s.Length > alert_s_max_i)
                    {
                        cell.Value = char_s.Remove(alert_s_max_i);
                    }
                    cell.MaxInputLength = alert_s_max_i;
                }
            }
        }
        
    }
}
