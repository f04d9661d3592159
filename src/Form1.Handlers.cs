/*
 * Main form logic for talking to the BSU over a serial port: start-up from config.cit, the receive
 * path, the request builder, and the reply state machine behind each button.
 * serialPort1_DataReceived copies incoming bytes into the ring buffer bytes_to_read; RCVElapsedF,
 * run by the receive timer, cuts AA 55 frames out of it and passes checked ones to rcvFrameF. Each
 * operation sets a group of shared flags and ee_addr, then sends telemetry off, and every OK reply
 * advances it by one request, chosen by those flags, until ActionStop ends it. The event log can
 * also be saved to HTML, reopened and printed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace SZ_alerts
{
    public partial class Form1
    {
        /// <summary>
        /// Start-up. Creates the DataFiles and Logs folders, reads config.cit back in the order
        /// saveConfigFile writes it (a missing or short file is rewritten with the defaults), then
        /// sets the command codes and starts both timers.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            string[] lines_s;
            string line_s, name_s;
            int line_i;
            // alerts_num fixes the row count, and config.cit must then hold at least 18 + 20 lines
            // to be read.
            alerts_num = 18;
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(Application.StartupPath + "\\DataFiles");
            Directory.CreateDirectory(Application.StartupPath + "\\Logs");
            // The name length must be known before any row is made: refreshConfigFile cuts the
            // names to alert_s_max_i.
            max_chars.SelectedIndex = 19;
            refreshConfigFileF();
            line_s = "";
            // Each byte becomes one character through asciiToCharF, so the file is not decoded
            // with a .NET encoding.
            foreach (byte file_uc in File.ReadAllBytes(Application.StartupPath + "\\DataFiles\\config.cit"))
            {
                line_s = line_s + asciiToCharF(file_uc);
            }
            // Split on CR LF only; a file with bare LF endings gives one long line and falls below
            // the length check.
            lines_s = line_s.Split(new string[] { "\r\n" }, StringSplitOptions.None);
            // Fewer lines than the alert lines plus the 20 setting lines means an incomplete
            // layout, and refreshConfigFile takes over instead of reading.
            if (lines_s.Length < alerts_num + 20)
            {
                refreshConfigFile();
            }
            else
            {
                // Any rows already in the grid are replaced by the ones from the file.
                alert_tab.Rows.Clear();
                for (line_i = 0; line_i < alerts_num; line_i++)
                {
                    // "name|1": the name, then the valve flag.
                    name_s = configLineF(lines_s[line_i].Remove(lines_s[line_i].LastIndexOf('|')));
                    // Column 0 (read/write check) starts checked, column 1 is the 1-based number,
                    // column 3 the valve flag; the line "Gas|1" gives the name Gas with the valve
                    // checked.
                    alert_tab.Rows.Add(new string[] { "true", (line_i + 1).ToString(), name_s,
                                                      lines_s[line_i].EndsWith("|1") ? "true" : "false" });
                    ((DataGridViewTextBoxCell)alert_tab.Rows[line_i].Cells[2]).MaxInputLength = alert_s_max_i;
                    // Rows 0 and 1 get a read-only valve cell, matching the valve rule kept in
                    // rcvAlertReadF and rcvAlertWriteF.
                    if (line_i < 2)
                    {
                        alert_tab.Rows[line_i].Cells[3].ReadOnly = true;
                    }
                }
                // Settings sit at fixed offsets after the alert lines; adding one means shifting
                // every later offset.
                line_i = alerts_num;
                net_address.Text = configLineF(lines_s[line_i]);
                // Number and enum lines must parse: Convert.ToInt32 and Enum.Parse throw on
                // anything else, including an empty line.
                serialPort1.PortName = lines_s[line_i + 1];
                serialPort1.BaudRate = System.Convert.ToInt32(lines_s[line_i + 2]);
                serialPort1.DataBits = System.Convert.ToInt32(lines_s[line_i + 3]);
                serialPort1.StopBits = (StopBits)Enum.Parse(typeof(StopBits), lines_s[line_i + 4]);
                serialPort1.Parity = (Parity)Enum.Parse(typeof(Parity), lines_s[line_i + 5]);
                serialPort1.Handshake = (Handshake)Enum.Parse(typeof(Handshake), lines_s[line_i + 6]);
                gsm_address.Text = configLineF(lines_s[line_i + 7]);
                pd_address.Text = configLineF(lines_s[line_i + 8]);
                sys_address.Text = configLineF(lines_s[line_i + 9]);
                f_div.Text = configLineF(lines_s[line_i + 10]);
                ig_time.Text = configLineF(lines_s[line_i + 11]);
                hex_file_dir = configLineF(lines_s[line_i + 12]);
                hex_file_name = configLineF(lines_s[line_i + 13]);
                // Values above 255 wrap in the byte cast.
                ee_net_adr_uc = (byte)strToNumberF(configLineF(lines_s[line_i + 14]));
                ee_sys_adr_uc = (byte)strToNumberF(configLineF(lines_s[line_i + 15]));
                hex_file_dir_def = configLineF(lines_s[line_i + 16]);
                porog1_s = configLineF(lines_s[line_i + 17]);
                porog2_s = configLineF(lines_s[line_i + 18]);
                filtr_s = configLineF(lines_s[line_i + 19]);
            }
            // Protocol command codes; cmdOK (0x80) is the only reply code rcvFrameF acts on.
            cmdReadByte = 0x01;
            cmdWriteByte = 0x02;
            cmdReadByteEE = 0x03;
            cmdWriteByteEE = 0x04;
            cmdReadWordEE = 0x05;
            cmdReadLog = 0x06;
            cmdSetBitFile = 0x07;
            cmdTelemetryOff = 0x08;
            cmdTelemetryStop = 0x09;
            cmdTelemetryStart = 0x0A;
            cmdOK = 0x80;
            cmdError = 0x81;
            timeout_max = 5;
            // Timer interval in milliseconds for the address scan started in net_address_DClick,
            // against the normal 100.
            bsu_search_time = 20;
            bsu_on_b = true;
            // Sixteen bytes per hex_tab row; the Download part uses it for both columns and
            // addresses.
            ee_col_max_uc = 16;
            // Ring buffer shared by serialPort1_DataReceived, which writes it, and RCVElapsedF,
            // which reads it.
            bytes_to_read_len = 4096;
            bytes_to_read = new byte[bytes_to_read_len];
            // bsu_adr follows the address box loaded above.
            bsu_adr = (byte)strToNumberF(net_address.Text);
            // Form1_KeyPress only sees the keys of the focused control with KeyPreview on.
            KeyPreview = true;
            download_btn.Visible = false;
            initTooltipsF();
            // Hooked once here, so PrintPage runs for both the preview and the printout.
            printDocument1.PrintPage += new PrintPageEventHandler(printDocument1_PrintPage);
            TRX_tmr.Interval = 100;
            TRX_tmr.Start();
            RCV_tmr.Start();
        }

        /// <summary>
        /// A line of config.cit: a single space stands for an empty value.
        /// </summary>
        private string configLineF(string line_s)
        {
            // Only exactly one space is mapped; two spaces stay as they are.
            return line_s == " " ? "" : line_s;
        }

        private void Form1_Close(object sender, EventArgs e)
        {
            // Saved on every close, with whatever the boxes and fields hold at that moment.
            saveConfigFile();
            if (serialPort1.IsOpen == true)
            {
                serialPort1.Close();
            }
        }

        /// <summary>
        /// Keeps only digits in the box and a value within min_i..max_i, or leaves it empty.
        /// Example: "2a7" with 0..255 gives "27", "300" gives "255".
        /// </summary>
        private void textChange(TextBox text_box, int min_i, int max_i)
        {
            string digits_s = "";
            int number_i;
            // Every non-digit is dropped, a minus sign included, so no negative number gets
            // through.
            foreach (char char_c in text_box.Text)
            {
                if (char_c >= '0' && char_c <= '9')
                {
                    digits_s = digits_s + char_c;
                }
            }
            if (digits_s != "")
            {
                number_i = strToNumberF(digits_s);
                // The clamp compares the numeric value, so leading zeros survive when in range:
                // "007" stays "007".
                if (number_i > max_i)
                {
                    digits_s = max_i.ToString();
                }
                else
                {
                    if (number_i < min_i)
                    {
                        digits_s = min_i.ToString();
                    }
                }
            }
            // Writing Text only when it differs keeps the TextChanged handler that calls this from
            // recursing without end.
            if (text_box.Text != digits_s)
            {
                text_box.Text = digits_s;
                // Puts the caret after the last digit so typing continues at the end.
                text_box.SelectionStart = digits_s.Length;
            }
        }

        private void set_com_btn_Click(object sender, EventArgs e)
        {
            PortSettingsForm port_form = null;
            if (serialPort1.IsOpen == true)
            {
                MessageBox.Show("Сначала разъедините СОМ-порт!", "Настройки порта", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else
            {
                port_form = new PortSettingsForm(serialPort1);
                // Only an OK answer saves config.cit; Cancel leaves the file as it was.
                if (port_form.ShowDialog(this) == DialogResult.OK)
                {
                    saveConfigFile();
                }
                // Disposed here because a form shown with ShowDialog is not disposed when it
                // closes.
                port_form.Dispose();
            }
        }

        /// <summary>
        /// Opens the port when it is closed. A port that fails to open sets error_state 2.
        /// </summary>
        private bool portOpenF()
        {
            // Starts true, so an already open port counts as success and is not reopened.
            bool open_b = true;
            if (serialPort1.IsOpen == false)
            {
                try
                {
                    serialPort1.Open();
                    connect_btn.Text = "Разъединить";
                }
                catch (Exception)
                {
                    // Any exception from Open, such as a busy or missing port, becomes error_state
                    // 2 instead of a message here.
                    error_state = 2;
                    open_b = false;
                }
            }
            return open_b;
        }

        private void connect_btn_Click(object sender, EventArgs e)
        {
            if (serialPort1.IsOpen == false)
            {
                // A failure needs no handling here; it is reported through error_state.
                portOpenF();
            }
            else
            {
                SerialPortClose();
                ControlEnable();
            }
        }

        /// <summary>
        /// Moves the waiting bytes into the ring buffer bytes_to_read. Mono never raises
        /// DataReceived, so RCVElapsedF calls this too.
        /// </summary>
        private void serialPort1_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            byte[] data_rd;
            int read_i;
            // Locked because DataReceived runs on a worker thread while RCVElapsedF also calls
            // this from the timer.
            lock (bytes_to_read)
            {
                if (serialPort1.IsOpen == true)
                {
                    data_rd = new byte[serialPort1.BytesToRead];
                    // Read may return fewer bytes than asked, so only read_i bytes are copied.
                    read_i = serialPort1.Read(data_rd, 0, data_rd.Length);
                    for (int byte_i = 0; byte_i < read_i; byte_i++)
                    {
                        bytes_to_read[bytes_wr_pos] = data_rd[byte_i];
                        // The write position wraps: 4095 advances to 0.
                        bytes_wr_pos = (bytes_wr_pos + 1) % bytes_to_read_len;
                    }
                }
            }
        }

        /// <summary>
        /// Receive timer. Finds AA 55, takes L bytes (L, command, address, data, checksum) once
        /// they are all in, and hands a frame whose XOR is 0 to rcvFrameF. Anything before AA 55
        /// is skipped; a frame with a bad checksum is dropped.
        /// </summary>
        private void RCVElapsedF(object sender, EventArgs e)
        {
            byte[] frame_uc;
            byte cs_uc;
            if ((serialPort1.IsOpen == true) && (serialPort1.BytesToRead > 0))
            {
                serialPort1_DataReceived(serialPort1, null);
            }
            // Runs until the buffer is empty or a frame is still incomplete; rcv_AA_b and rcv_55_b
            // survive between ticks, so a header split across two ticks is still found.
            while (bytes_rd_pos != bytes_wr_pos)
            {
                if (rcv_55_b == false)
                {
                    byte_uc = bytes_to_read[bytes_rd_pos];
                    bytes_rd_pos = (bytes_rd_pos + 1) % bytes_to_read_len;
                    // AA AA 55 still finds the header, since the second AA keeps rcv_AA_b set; AA
                    // 12 55 does not, since 12 clears it.
                    if ((rcv_AA_b == true) && (byte_uc == 0x55))
                    {
                        rcv_55_b = true;
                    }
                    else
                    {
                        rcv_AA_b = byte_uc == 0xAA;
                    }
                }
                else
                {
                    // The length byte is peeked, not consumed: it is the frame's first byte and
                    // part of the XOR.
                    rd_len = bytes_to_read[bytes_rd_pos];
                    // Bytes waiting between the read and write positions, with wrap: read at 4090
                    // and write at 6 gives 12.
                    rd_cnt = (bytes_wr_pos - bytes_rd_pos + bytes_to_read_len) % bytes_to_read_len;
                    if (rd_cnt < rd_len)
                    {
                        // The rest of the frame comes with a later tick.
                        break;
                    }
                    frame_uc = new byte[rd_len];
                    cs_uc = 0;
                    for (int byte_i = 0; byte_i < rd_len; byte_i++)
                    {
                        frame_uc[byte_i] = bytes_to_read[bytes_rd_pos];
                        cs_uc ^= frame_uc[byte_i];
                        bytes_rd_pos = (bytes_rd_pos + 1) % bytes_to_read_len;
                    }
                    // The header is cleared even for a dropped frame, so the search starts afresh
                    // after it.
                    rcv_AA_b = false;
                    rcv_55_b = false;
                    // The checksum is the XOR of the other bytes, so a good frame XORs to 0 over
                    // all of them; shorter frames are dropped, as the handlers read the reply
                    // code, address and data at fixed positions.
                    if ((rd_len >= 4) && (cs_uc == 0))
                    {
                        rcvFrameF(frame_uc);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a request: AA 55 L C A, then the EEPROM address (8 and 9 bytes) and the data
        /// byte (9 bytes), then the XOR of the bytes from L on. C is last_cmd.
        /// </summary>
        private byte[] frameF(byte adr_uc, int len_i)
        {
            byte[] data_wr = new byte[len_i];
            data_wr[0] = 0xAA;
            data_wr[1] = 0x55;
            // L counts the bytes from itself to the checksum: a 9-byte frame gives L 7.
            data_wr[2] = (byte)(len_i - 2);
            data_wr[3] = last_cmd;
            data_wr[4] = adr_uc;
            if (len_i > 6)
            {
                // EEPROM address high byte first.
                data_wr[5] = (byte)(ee_addr >> 8);
                data_wr[6] = (byte)(ee_addr & 0xFF);
            }
            if (len_i > 8)
            {
                data_wr[7] = last_data;
            }
            // The checksum slot starts at 0 in the new array, so it ends as the XOR of bytes 2 up
            // to the one before it; a 6-byte frame with L 04, C 08, A 01 gets checksum 0D.
            for (int byte_i = 2; byte_i < len_i - 1; byte_i++)
            {
                data_wr[len_i - 1] ^= data_wr[byte_i];
            }
            return data_wr;
        }

        /// <summary>
        /// First frame of every BSU operation: telemetry off. Its reply sends the operation's
        /// first request.
        /// </summary>
        private void teleOffF()
        {
            // Tells rcvFrameF that the next OK reply answers this frame.
            tele_off_b = true;
            last_cmd = cmdTelemetryOff;
            // Six bytes: AA 55, length, command, address, checksum.
            writeDataToPortF(frameF(bsu_adr, 6));
        }

        /// <summary>
        /// Index of the first row from alert_i on that is checked for reading and writing, or
        /// alerts_num when there is none.
        /// </summary>
        private int nextAlertF(int alert_i)
        {
            // Convert.ToBoolean reads the "true" and "false" strings the rows are filled with, and
            // a null cell converts to false.
            while ((alert_i < alerts_num) && (System.Convert.ToBoolean(alert_tab.Rows[alert_i].Cells[0].Value) == false))
            {
                alert_i++;
            }
            return alert_i;
        }

        /// <summary>
        /// Takes one good reply. cmdError and other codes count as no answer, so TRXElapsedF
        /// resends. The order follows the operation's steps: telemetry start ends it, telemetry
        /// off starts it, then the operation's own flags.
        /// </summary>
        private void rcvFrameF(byte[] frame_uc)
        {
            // frame_uc starts at the length byte: [1] is the reply code, [2] the sender's address,
            // data from [3].
            if (frame_uc[1] == cmdOK)
            {
                // Any OK reply counts as an answer and restarts the timeout count.
                timeout_cnt = 0;
                if (tele_start_b == true)
                {
                    // Telemetry start is the last frame of an operation, so its OK closes the
                    // port.
                    tele_start_b = false;
                    SerialPortClose();
                }
                else
                {
                    if (tele_off_b == true)
                    {
                        tele_off_b = false;
                        // The first request after telemetry off depends on the operation: a word
                        // read for the log, a byte write for a parameter write, and a byte read
                        // for the rest, the alert write's valve-byte read included.
                        if (start_log_rd_b == true)
                        {
                            last_cmd = cmdReadWordEE;
                            // ee_addr is 0x06 from log_read_btn_Click; this word is the record
                            // count.
                            writeDataToPortF(frameF(bsu_adr, 8));
                        }
                        else
                        {
                            if (gsm_wr_b || pd_wr_b || bsu_wr_b || freq_div_wr_b || ignor_time_wr_b)
                            {
                                last_cmd = cmdWriteByteEE;
                                // last_data was taken from the box in paramStartF.
                                writeDataToPortF(frameF(bsu_adr, 9));
                            }
                            else
                            {
                                last_cmd = cmdReadByteEE;
                                writeDataToPortF(frameF(bsu_adr, 8));
                            }
                        }
                    }
                    else
                    {
                        if (bsu_rd_b == true)
                        {
                            // The scan found a unit: its own address comes in the reply.
                            bsu_adr = frame_uc[2];
                            net_address.Text = bsu_adr.ToString();
                            bsu_rd_b = false;
                            bsu_find_0_b = false;
                            net_address.Enabled = true;
                            // Back to the normal 100 ms after the scan interval set in
                            // net_address_DClick.
                            TRX_tmr.Interval = 100;
                            ActionStop();
                        }
                        else
                        {
                            // From the operation's own first reply on, the start flags route every
                            // later reply.
                            if (start_rd_b == true)
                            {
                                rcvAlertReadF(frame_uc);
                            }
                            else
                            {
                                if (start_wr_b == true)
                                {
                                    rcvAlertWriteF(frame_uc);
                                }
                                else
                                {
                                    if (start_log_rd_b == true)
                                    {
                                        rcvLogF(frame_uc);
                                    }
                                    else
                                    {
                                        rcvParamF(frame_uc);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Alerts read: alert_s_max_i name bytes of row alert_n_i, then its valve byte
        /// (get_bit0_b), then the next checked row.
        /// </summary>
        private void rcvAlertReadF(byte[] frame_uc)
        {
            // One step per reply; Math.Min keeps a value above Maximum from throwing.
            alert_bar.Value = Math.Min(alert_bar.Value + 1, alert_bar.Maximum);
            if (get_bit0_b == false)
            {
                // frame_uc[3] is the byte read at ee_addr; names come one character per request.
                alerts_s = alerts_s + asciiToCharF(frame_uc[3]);
                alert_s_i++;
                ee_addr++;
                if (alert_s_i >= alert_s_max_i)
                {
                    get_bit0_b = true;
                    // Valve bytes sit at 0x08 plus the row index: row 0 at 0x08, row 17 at 0x19.
                    ee_addr = (uint)(0x08 + alert_n_i);
                }
                // last_cmd still holds cmdReadByteEE, set by rcvFrameF for the first request.
                writeDataToPortF(frameF(bsu_adr, 8));
            }
            else
            {
                // The name is stored without its padding spaces.
                alert_tab.Rows[alert_n_i].Cells[2].Value = alerts_s.TrimEnd(' ');
                // Alerts 1 and 2 always close the valve.
                alert_tab.Rows[alert_n_i].Cells[3].Value = ((frame_uc[3] & 0x01) == 0x01) || (alert_n_i < 2);
                // Unchecked rows are skipped.
                alert_n_i = nextAlertF(alert_n_i + 1);
                if (alert_n_i >= alerts_num)
                {
                    rd_alert_b = true;
                    ActionStop();
                }
                else
                {
                    get_bit0_b = false;
                    alert_s_i = 0;
                    alerts_s = "";
                    // data_adr_s gives the address of each row's first name byte.
                    ee_addr = (uint)data_adr_s[alert_n_i];
                    writeDataToPortF(frameF(bsu_adr, 8));
                }
            }
        }

        /// <summary>
        /// Alerts write: the valve byte of row alert_n_i is read (get_bit0_b false), written back
        /// with bit 0 from the flag (set_bit0_b false), then the name bytes, padded with spaces.
        /// </summary>
        private void rcvAlertWriteF(byte[] frame_uc)
        {
            alert_bar.Value = Math.Min(alert_bar.Value + 1, alert_bar.Maximum);
            if (get_bit0_b == false)
            {
                // Only bit 0 changes and the other bits go back as read: read 06 with the flag set
                // writes 07, read 07 with it clear writes 06.
                if ((System.Convert.ToBoolean(alert_tab.Rows[alert_n_i].Cells[3].Value) == true) || (alert_n_i < 2))
                {
                    last_data = (byte)(frame_uc[3] | 0x01);
                }
                else
                {
                    last_data = (byte)(frame_uc[3] & 0xFE);
                }
                // Every request is now a byte write until the row's name is done; the next row
                // switches back to a read.
                get_bit0_b = true;
                last_cmd = cmdWriteByteEE;
                writeDataToPortF(frameF(bsu_adr, 9));
            }
            else
            {
                // The reply to the valve write arrives first and starts the name at character 0;
                // each later reply moves one character on.
                if (set_bit0_b == false)
                {
                    set_bit0_b = true;
                    alert_s_i = 0;
                    // PadRight then Substring gives exactly alert_s_max_i characters: with 8,
                    // "Gas" gains five spaces and a longer name is cut.
                    alerts_s = System.Convert.ToString(alert_tab.Rows[alert_n_i].Cells[2].Value).PadRight(alert_s_max_i).Substring(0, alert_s_max_i);
                    ee_addr = (uint)data_adr_s[alert_n_i];
                }
                else
                {
                    alert_s_i++;
                    ee_addr++;
                }
                if (alert_s_i < alert_s_max_i)
                {
                    // One character per write at ee_addr, turned into a byte by charToAsciiF.
                    last_data = charToAsciiF(alerts_s[alert_s_i]);
                    writeDataToPortF(frameF(bsu_adr, 9));
                }
                else
                {
                    // The last name character is confirmed; move to the next checked row.
                    alert_n_i = nextAlertF(alert_n_i + 1);
                    if (alert_n_i >= alerts_num)
                    {
                        wr_alert_b = true;
                        ActionStop();
                    }
                    else
                    {
                        get_bit0_b = false;
                        set_bit0_b = false;
                        last_cmd = cmdReadByteEE;
                        ee_addr = (uint)(0x08 + alert_n_i);
                        writeDataToPortF(frameF(bsu_adr, 8));
                    }
                }
            }
        }

        /// <summary>
        /// Log read: the record count (rd_cnt_b), then one record a reply: day, month, year - 2000,
        /// hour, minute, event code, unit address.
        /// </summary>
        private void rcvLogF(byte[] frame_uc)
        {
            if (rd_cnt_b == true)
            {
                rd_cnt_b = false;
                // The count is big-endian in data bytes 3 and 4: 01 2C gives 300.
                log_cnt_uc = (uint)((frame_uc[3] << 8) | frame_uc[4]);
                if (log_cnt_uc == 0)
                {
                    // error_state 3 reports a log with no records.
                    error_state = 3;
                    ActionStop();
                }
                else
                {
                    log_tab.Rows.Clear();
                    log_cur_uc = 0;
                    log_bar.Value = 0;
                    log_bar.Maximum = (int)log_cnt_uc;
                    last_cmd = cmdReadLog;
                    // Records are requested by index from 0 with cmdReadLog, not by EEPROM
                    // address.
                    ee_addr = log_cur_uc;
                    writeDataToPortF(frameF(bsu_adr, 8));
                }
            }
            else
            {
                day_uc = frame_uc[3];
                month_uc = frame_uc[4];
                year_i = (uint)(2000 + frame_uc[5]);
                num_i = log_cur_uc + 1;
                // Columns: number from 1, date and time text, the event name getSMSnameF gives for
                // the code byte, and the unit address.
                log_tab.Rows.Add(new string[] { num_i.ToString(),
                    fill0_num(day_uc.ToString(), 2, "0") + "." + fill0_num(month_uc.ToString(), 2, "0") + "." + year_i.ToString() + " " +
                    fill0_num(frame_uc[6].ToString(), 2, "0") + ":" + fill0_num(frame_uc[7].ToString(), 2, "0"),
                    getSMSnameF(frame_uc[8]), frame_uc[9].ToString() });
                log_cur_uc++;
                // The bar maximum is the record count, so it is full on the last record.
                log_bar.Value = (int)log_cur_uc;
                if (log_cur_uc < log_cnt_uc)
                {
                    ee_addr = log_cur_uc;
                    writeDataToPortF(frameF(bsu_adr, 8));
                }
                else
                {
                    rd_log_b = true;
                    ActionStop();
                }
            }
        }

        /// <summary>
        /// One-byte values: the BSU parameters at EEPROM 0x00..0x04 (ee_addr picks the box), the
        /// detector's thresholds and filter, and the firmware bytes.
        /// </summary>
        private void rcvParamF(byte[] frame_uc)
        {
            if (gsm_rd_b || pd_rd_b || freq_div_rd_b || ignor_time_rd_b)
            {
                // The array is indexed by ee_addr, the same 0x00..0x04 the DClick handlers pass:
                // net_address, gsm_address, pd_address, f_div, ig_time.
                new TextBox[] { net_address, gsm_address, pd_address, f_div, ig_time }[ee_addr].Text = frame_uc[3].ToString();
                ActionStop();
            }
            else
            {
                if (gsm_wr_b || pd_wr_b || bsu_wr_b || freq_div_wr_b || ignor_time_wr_b)
                {
                    // bsu_adr moves to the new address only after the unit confirms, so until then
                    // the old address stays in use.
                    if (bsu_wr_b == true)
                    {
                        bsu_adr = bsu_adr_new;
                    }
                    ActionStop();
                }
                else
                {
                    if (porog1_rd_b || porog2_rd_b || filtr_rd_b)
                    {
                        // The value lands in the string field; the dialog box shows it when the
                        // box values are refreshed.
                        if (porog1_rd_b == true) { porog1_s = frame_uc[3].ToString(); }
                        else
                        {
                            if (porog2_rd_b == true) { porog2_s = frame_uc[3].ToString(); }
                            else { filtr_s = frame_uc[3].ToString(); }
                        }
                        ActionStop();
                    }
                    else
                    {
                        if (porog1_wr_b || porog2_wr_b || filtr_wr_b)
                        {
                            ActionStop();
                        }
                        else
                        {
                            // A reply that matches no flag is ignored.
                            if (ee_beg_wr_b == true)
                            {
                                rcvHexF();
                            }
                        }
                    }
                }
            }
        }

        private void rd_alert_btn_Click(object sender, EventArgs e)
        {
            if (alertStartF() == true)
            {
                start_rd_b = true;
                // alertStartF left the checked-row count in Maximum; each row takes alert_s_max_i
                // name replies plus one valve reply.
                alert_bar.Maximum = alert_bar.Maximum * (alert_s_max_i + 1);
                // The first request reads the first name byte of the first checked row.
                ee_addr = (uint)data_adr_s[alert_n_i];
                teleOffF();
            }
        }

        private void wr_alert_btn_Click(object sender, EventArgs e)
        {
            if (alertStartF() == true)
            {
                start_wr_b = true;
                set_bit0_b = false;
                // Each row takes two replies besides the name: the valve byte read and its write.
                alert_bar.Maximum = alert_bar.Maximum * (alert_s_max_i + 2);
                // The write begins by reading the row's valve byte, so its other bits can be kept.
                ee_addr = (uint)(0x08 + alert_n_i);
                teleOffF();
            }
        }

        /// <summary>
        /// Checks shared by the alert read and write: port open (else error_state 2), a row
        /// checked (else error_state 1). Leaves alert_n_i at the first checked row and
        /// alert_bar.Maximum at the number of checked rows.
        /// </summary>
        private bool alertStartF()
        {
            bool start_b = false;
            if (serialPort1.IsOpen == false)
            {
                error_state = 2;
            }
            else
            {
                alert_n_i = nextAlertF(0);
                if (alert_n_i >= alerts_num)
                {
                    error_state = 1;
                }
                else
                {
                    DisableButtons();
                    alert_bar.Value = 0;
                    alert_bar.Maximum = 0;
                    // Counts checked rows with the same stepping the operations use.
                    for (checkbox_i = alert_n_i; checkbox_i < alerts_num; checkbox_i = nextAlertF(checkbox_i + 1))
                    {
                        alert_bar.Maximum++;
                    }
                    get_bit0_b = false;
                    alert_s_i = 0;
                    alerts_s = "";
                    start_b = true;
                }
            }
            return start_b;
        }

        private void log_read_btn_Click(object sender, EventArgs e)
        {
            if (serialPort1.IsOpen == false)
            {
                error_state = 2;
            }
            else
            {
                DisableButtons();
                start_log_rd_b = true;
                // Makes the first reply the record count.
                rd_cnt_b = true;
                ee_addr = 0x06;
                teleOffF();
            }
        }

        /// <summary>
        /// Writes the log as one HTML table, header row first.
        /// </summary>
        private void fileSaveDialog_OK(object sender, CancelEventArgs e)
        {
            string row_s;
            // Only this first call passes true; every later call passes false.
            writeUTFStrDataF(saveFileDialog1.FileName, "<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\">" +
                             "<title>Журнал событий</title></head><body><table border=\"1\">", true);
            row_s = "<tr>";
            foreach (DataGridViewColumn column in log_tab.Columns)
            {
                row_s = row_s + "<th>" + column.HeaderText + "</th>";
            }
            writeUTFStrDataF(saveFileDialog1.FileName, row_s + "</tr>", false);
            foreach (DataGridViewRow row in log_tab.Rows)
            {
                row_s = "<tr>";
                foreach (DataGridViewCell cell in row.Cells)
                {
                    // Cell text goes out as it is, and fileOpenDialog_OK reads it back the same
                    // way.
                    row_s = row_s + "<td>" + System.Convert.ToString(cell.Value) + "</td>";
                }
                writeUTFStrDataF(saveFileDialog1.FileName, row_s + "</tr>", false);
            }
            writeUTFStrDataF(saveFileDialog1.FileName, "</table></body></html>", false);
        }

        /// <summary>
        /// Refills the log from a saved .html file, or an .xls file that holds the same table.
        /// Rows of four cells are taken; the header row has none.
        /// </summary>
        private void fileOpenDialog_OK(object sender, CancelEventArgs e)
        {
            MatchCollection cells;
            string[] data_s;
            log_tab.Rows.Clear();
            // Non-greedy and across lines: each row runs from <tr> to the nearest </tr>.
            foreach (Match row in Regex.Matches(File.ReadAllText(openFileDialog1.FileName, Encoding.UTF8), "<tr[^>]*>(.*?)</tr>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
            {
                cells = Regex.Matches(row.Groups[1].Value, "<td[^>]*>(.*?)</td>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                // Cells beyond the fourth are ignored.
                if (cells.Count >= 4)
                {
                    data_s = new string[4];
                    for (int cell_i = 0; cell_i < 4; cell_i++)
                    {
                        // Cell text is taken raw, any tags inside the cell included.
                        data_s[cell_i] = cells[cell_i].Groups[1].Value;
                    }
                    log_tab.Rows.Add(data_s);
                }
            }
            if (log_tab.RowCount == 0)
            {
                MessageBox.Show("Записи журнала отсутствуют!", "Ошибка открытия журнала", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Shows the log in the print preview, one text line a row. Printing from the preview
        /// prints the same pages, as PrintPage rewinds streamToPrint after the last line.
        /// </summary>
        private void log_print_btn_Click(object sender, EventArgs e)
        {
            string log_s;
            if (log_tab.RowCount > 0)
            {
                // Fixed widths 6, 18 and 21 line the columns up in the monospace font; a longer
                // value is not cut and shifts the rest of its line.
                log_s = log_tab.Columns[0].HeaderText.PadRight(6) + log_tab.Columns[1].HeaderText.PadRight(18) +
                        log_tab.Columns[2].HeaderText.PadRight(21) + log_tab.Columns[3].HeaderText + "\r\n";
                foreach (DataGridViewRow row in log_tab.Rows)
                {
                    log_s = log_s + System.Convert.ToString(row.Cells[0].Value).PadRight(6) + System.Convert.ToString(row.Cells[1].Value).PadRight(18) +
                            System.Convert.ToString(row.Cells[2].Value).PadRight(21) + System.Convert.ToString(row.Cells[3].Value) + "\r\n";
                }
                // The whole log goes into one in-memory reader that PrintPage reads line by line
                // across pages.
                streamToPrint = new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(log_s)), Encoding.UTF8);
                printFont = new Font(FontFamily.GenericMonospace, 10);
                printPreviewDialog1.Document = printDocument1;
                printPreviewDialog1.ShowDialog();
                // Mono's preview has no working print button and keeps its own controller on the
                // document: the print dialog after it prints through the standard one.
                printDialog1.Document = printDocument1;
                if (printDialog1.ShowDialog() == DialogResult.OK)
                {
                    printDocument1.PrintController = new StandardPrintController();
                    printDocument1.Print();
                }
                // Closed only after both dialogs, since PrintPage reads it during the preview and
                // during printing.
                streamToPrint.Close();
            }
            else
            {
                MessageBox.Show("Записи журнала отсутствуют!", "Ошибка печати журнала", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Draws as many lines of streamToPrint as the margins hold.
        /// </summary>
        private void printDocument1_PrintPage(object sender, PrintPageEventArgs e)
        {
            float unit_f = 1;
            float lines_f;
            string line_s = null;
            int line_i = 0;
            if (printDocument1.PrintController is StandardPrintController)
            {
                // Printing draws in points (1/72 inch) from the 1/100-inch margins: Mono's print
                // surface takes display units for points. The preview keeps display units.
                e.Graphics.PageUnit = GraphicsUnit.Point;
                unit_f = 0.72F;
            }
            // Lines per page are the margin height over the line height: a 1000-unit margin at
            // 0.72 is 720 points, which at a 12-point line is 60 lines.
            lines_f = e.MarginBounds.Height * unit_f / printFont.GetHeight(e.Graphics);
            // ReadLine comes after the count check, so no line is read and lost once the page is
            // full.
            while ((line_i < (int)lines_f) && ((line_s = streamToPrint.ReadLine()) != null))
            {
                e.Graphics.DrawString(line_s, printFont, Brushes.Black, e.MarginBounds.Left * unit_f,
                                      e.MarginBounds.Top * unit_f + line_i * printFont.GetHeight(e.Graphics), new StringFormat());
                line_i++;
            }
            // Peek returns -1 only at the end of the stream.
            e.HasMorePages = streamToPrint.Peek() >= 0;
            if (e.HasMorePages == false)
            {
                // The next print run starts from the first line again.
                streamToPrint.BaseStream.Position = 0;
                streamToPrint.DiscardBufferedData();
            }
        }

        /// <summary>
        /// Double-click question for the address and parameter boxes: Yes writes the box's value,
        /// No reads it, Cancel does nothing. A closed port (error_state 2) and an empty box to
        /// write also give Cancel.
        /// </summary>
        private DialogResult askParamF(TextBox text_box, string name_s)
        {
            DialogResult answer = DialogResult.Cancel;
            if (serialPort1.IsOpen == false)
            {
                error_state = 2;
            }
            else
            {
                answer = MessageBox.Show("Да - записать значение в БСУ\nНет - прочитать значение из БСУ", name_s,
                                         MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                // Only a write needs a value; an empty box still allows a read.
                if ((answer == DialogResult.Yes) && (text_box.Text == ""))
                {
                    answer = DialogResult.Cancel;
                    MessageBox.Show("Введите значение!", name_s, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            return answer;
        }

        /// <summary>
        /// Starts a parameter read or write at EEPROM address addr_ui once its flag is set.
        /// </summary>
        private void paramStartF(DialogResult answer, uint addr_ui, TextBox text_box)
        {
            if (answer != DialogResult.Cancel)
            {
                DisableButtons();
                ee_addr = addr_ui;
                // last_data is set for reads too, but only the 9-byte write frame carries it.
                last_data = (byte)strToNumberF(text_box.Text);
                teleOffF();
            }
        }

        /// <summary>
        /// No: finds the BSU by the address scan in TRXElapsedF. Yes: writes the typed address
        /// to the unit at the old one.
        /// </summary>
        private void net_address_DClick(object sender, EventArgs e)
        {
            DialogResult answer = askParamF(net_address, "Сетевой адрес БСУ");
            if (answer == DialogResult.Yes)
            {
                bsu_wr_b = true;
                net_address.Enabled = false;
                // bsu_adr keeps the old address for the write frame; rcvParamF switches to
                // bsu_adr_new after the OK.
                bsu_adr_new = (byte)strToNumberF(net_address.Text);
                paramStartF(answer, 0x00, net_address);
            }
            else
            {
                if (answer == DialogResult.No)
                {
                    DisableButtons();
                    net_address.Enabled = false;
                    // The current address is kept in bsu_adr_new and the scan starts from address
                    // 0.
                    bsu_adr_new = bsu_adr;
                    bsu_adr = 0;
                    bsu_find_0_b = false;
                    bsu_rd_b = true;
                    // Short interval while scanning; rcvFrameF restores 100 ms when a unit
                    // answers.
                    TRX_tmr.Interval = bsu_search_time;
                }
            }
        }

        private void gsm_address_DClick(object sender, EventArgs e)
        {
            DialogResult answer = askParamF(gsm_address, "Сетевой адрес GSM-извещателя");
            // At most one of the two flags is set; on Cancel neither is, and paramStartF does
            // nothing.
            gsm_wr_b = answer == DialogResult.Yes;
            gsm_rd_b = answer == DialogResult.No;
            paramStartF(answer, 0x01, gsm_address);
        }

        private void pd_address_DClick(object sender, EventArgs e)
        {
            DialogResult answer = askParamF(pd_address, "Сетевой адрес пульта диспетчерского");
            pd_wr_b = answer == DialogResult.Yes;
            pd_rd_b = answer == DialogResult.No;
            paramStartF(answer, 0x02, pd_address);
        }

        private void f_div_DClick(object sender, EventArgs e)
        {
            DialogResult answer = askParamF(f_div, "Делитель частоты опроса");
            freq_div_wr_b = answer == DialogResult.Yes;
            freq_div_rd_b = answer == DialogResult.No;
            paramStartF(answer, 0x03, f_div);
        }

        private void ig_time_DClick(object sender, EventArgs e)
        {
            DialogResult answer = askParamF(ig_time, "Время нереагирования БСУ на пороги");
            ignor_time_wr_b = answer == DialogResult.Yes;
            ignor_time_rd_b = answer == DialogResult.No;
            paramStartF(answer, 0x04, ig_time);
        }

        private void btn_help_Click(object sender, EventArgs e)
        {
            MessageBox.Show("НАСТРОЙКА АВАРИЙ: отметьте строки в столбце \"Чтение/запись\" и нажмите " +
                            "\"Читать названия аварий\" или \"Записать названия аварий\". \"Закр. клапан\" - авария " +
                            "закрывает клапан (аварии 1 и 2 закрывают его всегда). Длина названия выбирается в списке.\n\n" +
                            "НАСТРОЙКА СВЯЗИ: \"Настройки порта\" задают СОМ-порт, \"Соединить\" открывает его. " +
                            "Двойной щелчок по полю адреса или параметра читает его из БСУ или записывает в БСУ; " +
                            "чтение адреса БСУ ищет блок на линии. \"Система\" - адрес свой/чужой.\n\n" +
                            "ЖУРНАЛ СОБЫТИЙ: \"Читать журнал\" читает записи из БСУ; журнал можно сохранить в html, " +
                            "открыть сохраненный (html или xls) и напечатать.",
                            "Помощь", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
