/*
 * Shows a dialog for editing the settings of the SerialPort passed in. The constructor lists the
 * system's port names and preselects each box by the port's current value as text. OK writes the
 * choices back into that same port object and closes the dialog with OK. Cancel closes it without
 * touching the port.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;

namespace SZ_alerts
{
    /// <summary>
    /// "Настройки порта": port name (typed or picked), baud rate, data bits, stop bits, parity and
    /// handshake. OK applies them to the port handed in.
    /// </summary>
    public class PortSettingsForm : Form
    {
        private ComboBox port_name;
        private ComboBox baud_rate;
        private ComboBox data_bits;
        private ComboBox stop_bits;
        private ComboBox parity;
        private ComboBox handshake;
        private Label label1;
        private Label label2;
        private Label label3;
        private Label label4;
        private Label label5;
        private Label label6;
        private Button ok_btn;
        private Button cancel_btn;
        private SerialPort serial_port;

        public PortSettingsForm(SerialPort port)
        {
            InitializeComponent();
            serial_port = port;
            port_name.Items.AddRange(SerialPort.GetPortNames());
            // Text is used rather than SelectedItem, so a name missing from the list, or one typed
            // in, still shows.
            port_name.Text = port.PortName;
            // Matching is by string, so a rate of 9600 selects "9600"; a rate not in the list
            // leaves the box unselected.
            baud_rate.SelectedItem = port.BaudRate.ToString();
            data_bits.SelectedItem = port.DataBits.ToString();
            stop_bits.SelectedItem = port.StopBits.ToString();
            parity.SelectedItem = port.Parity.ToString();
            handshake.SelectedItem = port.Handshake.ToString();
        }

        private void InitializeComponent()
        {
            this.port_name = new System.Windows.Forms.ComboBox();
            this.baud_rate = new System.Windows.Forms.ComboBox();
            this.data_bits = new System.Windows.Forms.ComboBox();
            this.stop_bits = new System.Windows.Forms.ComboBox();
            this.parity = new System.Windows.Forms.ComboBox();
            this.handshake = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.ok_btn = new System.Windows.Forms.Button();
            this.cancel_btn = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1 .. label6
            // 
            this.label1.Location = new System.Drawing.Point(6, 12);
            this.label1.Size = new System.Drawing.Size(170, 23);
            this.label1.Text = "Порт:";
            this.label2.Location = new System.Drawing.Point(6, 41);
            this.label2.Size = new System.Drawing.Size(170, 23);
            this.label2.Text = "Скорость, бод:";
            this.label3.Location = new System.Drawing.Point(6, 70);
            this.label3.Size = new System.Drawing.Size(170, 23);
            this.label3.Text = "Биты данных:";
            this.label4.Location = new System.Drawing.Point(6, 99);
            this.label4.Size = new System.Drawing.Size(170, 23);
            this.label4.Text = "Стоповые биты:";
            this.label5.Location = new System.Drawing.Point(6, 128);
            this.label5.Size = new System.Drawing.Size(170, 23);
            this.label5.Text = "Чётность:";
            this.label6.Location = new System.Drawing.Point(6, 157);
            this.label6.Size = new System.Drawing.Size(170, 23);
            this.label6.Text = "Управление потоком:";
            // 
            // port_name: a list that also takes a typed name, such as /tmp/ttyBSU
            // 
            this.port_name.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDown;
            this.port_name.Location = new System.Drawing.Point(182, 12);
            this.port_name.Name = "port_name";
            this.port_name.Size = new System.Drawing.Size(180, 22);
            this.port_name.TabIndex = 0;
            // 
            // baud_rate
            // 
            this.baud_rate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.baud_rate.Items.AddRange(new object[] {
            "1200",
            "2400",
            "4800",
            "9600",
            "19200",
            "38400",
            "57600",
            "115200"});
            this.baud_rate.Location = new System.Drawing.Point(182, 41);
            this.baud_rate.Name = "baud_rate";
            this.baud_rate.Size = new System.Drawing.Size(180, 22);
            this.baud_rate.TabIndex = 1;
            // 
            // data_bits
            // 
            this.data_bits.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.data_bits.Items.AddRange(new object[] {
            "5",
            "6",
            "7",
            "8"});
            this.data_bits.Location = new System.Drawing.Point(182, 70);
            this.data_bits.Name = "data_bits";
            this.data_bits.Size = new System.Drawing.Size(180, 22);
            this.data_bits.TabIndex = 2;
            // 
            // stop_bits
            // 
            this.stop_bits.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.stop_bits.Items.AddRange(new object[] {
            "One",
            "OnePointFive",
            "Two"});
            this.stop_bits.Location = new System.Drawing.Point(182, 99);
            this.stop_bits.Name = "stop_bits";
            this.stop_bits.Size = new System.Drawing.Size(180, 22);
            this.stop_bits.TabIndex = 3;
            // 
            // parity
            // 
            this.parity.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.parity.Items.AddRange(new object[] {
            "None",
            "Odd",
            "Even",
            "Mark",
            "Space"});
            this.parity.Location = new System.Drawing.Point(182, 128);
            this.parity.Name = "parity";
            this.parity.Size = new System.Drawing.Size(180, 22);
            this.parity.TabIndex = 4;
            // 
            // handshake
            // 
            this.handshake.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.handshake.Items.AddRange(new object[] {
            "None",
            "XOnXOff",
            "RequestToSend",
            "RequestToSendXOnXOff"});
            this.handshake.Location = new System.Drawing.Point(182, 157);
            this.handshake.Name = "handshake";
            this.handshake.Size = new System.Drawing.Size(180, 22);
            this.handshake.TabIndex = 5;
            // 
            // ok_btn
            // 
            this.ok_btn.Location = new System.Drawing.Point(182, 192);
            this.ok_btn.Name = "ok_btn";
            this.ok_btn.Size = new System.Drawing.Size(87, 30);
            this.ok_btn.TabIndex = 6;
            this.ok_btn.Text = "OK";
            this.ok_btn.UseVisualStyleBackColor = true;
            this.ok_btn.Click += new System.EventHandler(this.ok_btn_Click);
            // 
            // cancel_btn
            // 
            this.cancel_btn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancel_btn.Location = new System.Drawing.Point(275, 192);
            this.cancel_btn.Name = "cancel_btn";
            this.cancel_btn.Size = new System.Drawing.Size(87, 30);
            this.cancel_btn.TabIndex = 7;
            this.cancel_btn.Text = "Отмена";
            this.cancel_btn.UseVisualStyleBackColor = true;
            // 
            // PortSettingsForm
            // 
            this.AcceptButton = this.ok_btn;
            this.CancelButton = this.cancel_btn;
            this.ClientSize = new System.Drawing.Size(370, 230);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.port_name);
            this.Controls.Add(this.baud_rate);
            this.Controls.Add(this.data_bits);
            this.Controls.Add(this.stop_bits);
            this.Controls.Add(this.parity);
            this.Controls.Add(this.handshake);
            this.Controls.Add(this.ok_btn);
            this.Controls.Add(this.cancel_btn);
            this.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PortSettingsForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Настройки порта";
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Applies the chosen settings to the port.
        /// </summary>
        private void ok_btn_Click(object sender, EventArgs e)
        {
            serial_port.PortName = port_name.Text;
            serial_port.BaudRate = System.Convert.ToInt32(baud_rate.SelectedItem);
            serial_port.DataBits = System.Convert.ToInt32(data_bits.SelectedItem);
            // The item strings equal the enum member names, so "OnePointFive" parses back to
            // StopBits.OnePointFive.
            serial_port.StopBits = (StopBits)Enum.Parse(typeof(StopBits), (string)stop_bits.SelectedItem);
            serial_port.Parity = (Parity)Enum.Parse(typeof(Parity), (string)parity.SelectedItem);
            serial_port.Handshake = (Handshake)Enum.Parse(typeof(Handshake), (string)handshake.SelectedItem);
            // Setting DialogResult closes the modal dialog and reports OK to its caller.
            DialogResult = DialogResult.OK;
        }
    }
}
