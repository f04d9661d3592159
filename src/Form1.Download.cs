/*
 * Builds and drives the detector service dialog: a grid of bytes loaded from an Intel HEX file,
 * boxes for the detector's system and network address, two thresholds and a filter, and read and
 * write buttons for those three values. Each operation sets ee_addr, last_data, last_cmd and one
 * flag, then sends a single frame through detectorSendF. The reply comes back through rcvParamF in
 * the other part of the class. Firmware writing is a chain: hex_wr_btn_Click sends the first byte,
 * and each reply calls rcvHexF, which uses hexNextF and the ee_row_uc and ee_col_uc cursor to find
 * and send the next byte until none is left.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace SZ_alerts
{
    public partial class Form1
    {
        /// <summary>
        /// Created on the first DownloadForm call and reused by every later one; the box fields and
        /// hex_open_dlg are made at the same time.
        /// </summary>
        private Form download_form;
        /// <summary>
        /// Kept so ee_box_TextChanged can tell which value changed by comparing the sender with
        /// each of them.
        /// </summary>
        private TextBox ee_sys_box, ee_net_box, porog1_box, porog2_box, filtr_box;
        private OpenFileDialog hex_open_dlg;

        /// <summary>
        /// The hidden button: its caption, switched by a click on com_group, picks the job.
        /// </summary>
        private void download_btn_Click(object sender, EventArgs e)
        {
            // Only this exact caption starts the polling; any other caption falls through to the
            // service dialog.
            if (download_btn.Text == "Включить опрос сигнализаторов")
            {
                if (serialPort1.IsOpen == true)
                {
                    // ActionStop with bsu_on_b set sends the telemetry start.
                    ActionStop();
                }
                else
                {
                    // With the port closed nothing is sent; error_state 2 is the same closed-port
                    // code that portOpenF and askParamF set.
                    error_state = 2;
                }
            }
            else
            {
                // Cleared so this opening reloads the remembered hex file into the grid.
                load_first_b = false;
                DownloadForm();
            }
        }

        /// <summary>
        /// The detector service dialog, built once and kept with its hex_tab. Its boxes show the
        /// values saved in config.cit. With load_first_b false the remembered hex file is loaded
        /// first. The dialog stays open while its operations run, so the call at their end only
        /// refreshes it: a dialog already shown is not shown again.
        /// </summary>
        private void DownloadForm()
        {
            // The controls are built only once; later calls go straight to refreshing the box
            // values.
            if (download_form == null)
            {
                download_form = new Form();
                download_form.Text = "Прошивка сигнализаторов";
                download_form.FormBorderStyle = FormBorderStyle.FixedDialog;
                download_form.MaximizeBox = false;
                download_form.MinimizeBox = false;
                download_form.StartPosition = FormStartPosition.CenterParent;
                download_form.ClientSize = new System.Drawing.Size(574, 400);
                // Charset byte 204 selects the Cyrillic character set used by the captions.
                download_form.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
                hex_tab = new DataGridView();
                hex_tab.AllowUserToAddRows = false;
                hex_tab.AllowUserToDeleteRows = false;
                hex_tab.AllowUserToResizeRows = false;
                // Cells change only through hexLoadF, and hexNextF reads them back as hex text.
                hex_tab.ReadOnly = true;
                hex_tab.RowHeadersVisible = false;
                hex_tab.Location = new System.Drawing.Point(6, 6);
                hex_tab.Size = new System.Drawing.Size(562, 240);
                // Column 0 holds the row's base address, so a data column index is one more than
                // the byte offset, as hexLoadF and hexNextF both assume.
                hex_tab.Columns.Add("hex_adr", "Адрес");
                hex_tab.Columns[0].Width = 50;
                // ee_col_max_uc is set to 16 in Form1_Load, giving data columns 0 to F.
                for (int col_i = 0; col_i < ee_col_max_uc; col_i++)
                {
                    hex_tab.Columns.Add("hex_" + col_i.ToString("X"), col_i.ToString("X"));
                    hex_tab.Columns[col_i + 1].Width = 31;
                }
                download_form.Controls.Add(hex_tab);
                // These two buttons get a null Tag; their handlers do not read it.
                downloadButtonF("Открыть файл", 6, 252, null, new EventHandler(hex_open_btn_Click));
                downloadButtonF("Прошить сигнализатор", 190, 252, null, new EventHandler(hex_wr_btn_Click));
                // Left column for the detector's two addresses, right column for its values;
                // downloadBoxF puts each box 76 pixels right of its label.
                ee_sys_box = downloadBoxF("Система:", 0, 290);
                ee_net_box = downloadBoxF("Адрес:", 0, 320);
                porog1_box = downloadBoxF("Порог 1:", 280, 290);
                porog2_box = downloadBoxF("Порог 2:", 280, 320);
                filtr_box = downloadBoxF("Фильтр:", 280, 350);
                // Three rows of read and write buttons at y 290, 320 and 350, level with the
                // threshold 1, threshold 2 and filter boxes; row_i goes into Tag and later becomes
                // the EEPROM address.
                for (int row_i = 0; row_i < 3; row_i++)
                {
                    downloadButtonF("Читать", 420, 290 + row_i * 30, row_i, new EventHandler(porog_rd_btn_Click));
                    downloadButtonF("Записать", 494, 290 + row_i * 30, row_i, new EventHandler(porog_wr_btn_Click));
                }
                hex_open_dlg = new OpenFileDialog();
                hex_open_dlg.Filter = "Файлы прошивки (.hex)|*.hex";
                // Disposed with the main form.
                components.Add(download_form);
                components.Add(hex_open_dlg);
            }
            // Each assignment raises ee_box_TextChanged, which runs textChange and writes the
            // value back to the same field, so a stored value with non-digits or above 255 is
            // cleaned up here.
            ee_sys_box.Text = ee_sys_adr_uc.ToString();
            ee_net_box.Text = ee_net_adr_uc.ToString();
            porog1_box.Text = porog1_s;
            porog2_box.Text = porog2_s;
            filtr_box.Text = filtr_s;
            if (load_first_b == false)
            {
                if (File.Exists(Path.Combine(hex_file_dir, hex_file_name)) == true)
                {
                    hexLoadF(Path.Combine(hex_file_dir, hex_file_name));
                }
                // Set even when no file was found, so later refresh calls keep the grid as it is
                // until download_btn_Click clears the flag again.
                load_first_b = true;
            }
            // ShowDialog blocks this call until the user closes the dialog.
            if (download_form.Visible == false)
            {
                download_form.ShowDialog(this);
            }
        }

        /// <summary>
        /// Buttons left of x 400 are the wide ones: x 190 gives a 180-pixel button, x 420 a
        /// 72-pixel one.
        /// </summary>
        private void downloadButtonF(string text_s, int x_i, int y_i, object tag, EventHandler click)
        {
            Button button = new Button();
            button.Text = text_s;
            button.Tag = tag;
            button.Location = new System.Drawing.Point(x_i, y_i);
            button.Size = new System.Drawing.Size(x_i < 400 ? 180 : 72, 26);
            button.Click += click;
            download_form.Controls.Add(button);
        }

        /// <summary>
        /// Adds a right-aligned label and a centred box at x_i + 76, wires the box to
        /// ee_box_TextChanged, and returns it for the caller to keep.
        /// </summary>
        private TextBox downloadBoxF(string text_s, int x_i, int y_i)
        {
            Label label = new Label();
            TextBox text_box = new TextBox();
            label.Text = text_s;
            label.Location = new System.Drawing.Point(x_i, y_i);
            label.Size = new System.Drawing.Size(70, 23);
            label.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            text_box.Location = new System.Drawing.Point(x_i + 76, y_i);
            text_box.Size = new System.Drawing.Size(60, 23);
            // Three characters are enough for 0..255, the range textChange enforces.
            text_box.MaxLength = 3;
            text_box.TextAlign = HorizontalAlignment.Center;
            text_box.TextChanged += new EventHandler(ee_box_TextChanged);
            download_form.Controls.Add(label);
            download_form.Controls.Add(text_box);
            return text_box;
        }

        /// <summary>
        /// The dialog's boxes edit the values that saveConfigFile writes.
        /// </summary>
        private void ee_box_TextChanged(object sender, EventArgs e)
        {
            // Only downloadBoxF wires this handler, so the sender is one of its five boxes.
            TextBox text_box = (TextBox)sender;
            // textChange may rewrite Text, which raises this handler again; the nested call finds
            // the text already clean, so both calls store the final value.
            textChange(text_box, 0, 255);
            // textChange has limited the digits to at most 255, so the byte cast does not wrap.
            if (text_box == ee_sys_box) { ee_sys_adr_uc = (byte)strToNumberF(text_box.Text); }
            else
            {
                if (text_box == ee_net_box) { ee_net_adr_uc = (byte)strToNumberF(text_box.Text); }
                else
                {
                    // The thresholds and filter stay strings; porog_wr_btn_Click reads them and
                    // rejects an empty one.
                    if (text_box == porog1_box) { porog1_s = text_box.Text; }
                    else
                    {
                        // Any box not matched above is filtr_box.
                        if (text_box == porog2_box) { porog2_s = text_box.Text; }
                        else { filtr_s = text_box.Text; }
                    }
                }
            }
        }

        private void hex_open_btn_Click(object sender, EventArgs e)
        {
            // A blank remembered folder falls back to hex_file_dir_def; both come from config.cit.
            hex_open_dlg.InitialDirectory = hex_file_dir.Trim() != "" ? hex_file_dir : hex_file_dir_def;
            // Cleared so the dialog does not offer the previous file name.
            hex_open_dlg.FileName = "";
            if (hex_open_dlg.ShowDialog(download_form) == DialogResult.OK)
            {
                // Folder and name are kept apart, as config.cit holds them on two lines, so the
                // file can be reloaded when the dialog next opens.
                hex_file_dir = Path.GetDirectoryName(hex_open_dlg.FileName);
                hex_file_name = Path.GetFileName(hex_open_dlg.FileName);
                hexLoadF(hex_open_dlg.FileName);
            }
        }

        /// <summary>
        /// Loads the data records (type 00) of an Intel HEX file into hex_tab: one row for each
        /// 16-byte line that holds a byte, its address in the first column. Example: ":02001000AB
        /// CD.." puts AB and CD in the row 0010, columns 0 and 1.
        /// </summary>
        private void hexLoadF(string file_s)
        {
            // One slot per 16-bit address; -1 marks a byte not in the file, so a real 00 can be
            // told apart from a gap.
            int[] data_i = new int[0x10000];
            string[] row_s;
            int count_i, addr_i;
            bool row_b;
            for (addr_i = 0; addr_i < data_i.Length; addr_i++) { data_i[addr_i] = -1; }
            foreach (string line_s in File.ReadAllLines(file_s))
            {
                // Only data records pass: the record type sits at characters 7 and 8, after the
                // colon, count and address. All other record types are skipped, so only the low 64
                // KiB is filled.
                if (line_s.StartsWith(":") && (line_s.Length >= 11) && (line_s.Substring(7, 2) == "00"))
                {
                    // Byte count at characters 1 and 2, load address at 3 to 6, both hex; the
                    // checksum at the end of the line is not read.
                    count_i = System.Convert.ToInt32(line_s.Substring(1, 2), 16);
                    addr_i = System.Convert.ToInt32(line_s.Substring(3, 4), 16);
                    for (int byte_i = 0; byte_i < count_i; byte_i++)
                    {
                        // Data starts at character 9, two characters per byte; the mask wraps an
                        // address past FFFF, so address FFFF with two bytes fills FFFF and 0000.
                        data_i[(addr_i + byte_i) & 0xFFFF] = System.Convert.ToInt32(line_s.Substring(9 + byte_i * 2, 2), 16);
                    }
                }
            }
            // The grid is replaced, not merged, so loading a second file drops the first.
            hex_tab.Rows.Clear();
            // Rows step by 16, giving 4096 candidate rows, and only those holding a byte are
            // added; a record at 0012 with 3 bytes yields row 0010 with columns 2 to 4 filled.
            for (addr_i = 0; addr_i < data_i.Length; addr_i += ee_col_max_uc)
            {
                row_s = new string[ee_col_max_uc + 1];
                row_s[0] = addr_i.ToString("X4");
                row_b = false;
                for (count_i = 0; count_i < ee_col_max_uc; count_i++)
                {
                    // A gap becomes an empty cell, which hexNextF skips.
                    row_s[count_i + 1] = data_i[addr_i + count_i] >= 0 ? data_i[addr_i + count_i].ToString("X2") : "";
                    row_b = row_b || (data_i[addr_i + count_i] >= 0);
                }
                if (row_b == true)
                {
                    hex_tab.Rows.Add(row_s);
                }
            }
        }

        /// <summary>
        /// Walks hex_tab from ee_row_uc, ee_col_uc to the next cell that holds a byte and sets
        /// ee_addr and last_data from it. False when no cell is left.
        /// </summary>
        private bool hexNextF()
        {
            bool found_b = false;
            // The cursor is left on the found cell, so the caller must step past it before the
            // next search, as rcvHexF does; otherwise the same byte is found again.
            while ((found_b == false) && (ee_row_uc < hex_tab.Rows.Count))
            {
                if (System.Convert.ToString(hex_tab.Rows[ee_row_uc].Cells[ee_col_uc + 1].Value) != "")
                {
                    found_b = true;
                    // Row address plus column offset: row 0010, column 3 gives ee_addr 0x13.
                    ee_addr = System.Convert.ToUInt32(hex_tab.Rows[ee_row_uc].Cells[0].Value.ToString(), 16) + ee_col_uc;
                    last_data = System.Convert.ToByte(hex_tab.Rows[ee_row_uc].Cells[ee_col_uc + 1].Value.ToString(), 16);
                }
                else
                {
                    // Moving past the last column wraps to column 0 of the next row.
                    ee_col_uc++;
                    if (ee_col_uc >= ee_col_max_uc)
                    {
                        ee_col_uc = 0;
                        ee_row_uc++;
                    }
                }
            }
            return found_b;
        }

        /// <summary>
        /// Firmware: one cmdWriteByteEE frame (data_ee_wr) to the detector per byte of hex_tab.
        /// </summary>
        private void hex_wr_btn_Click(object sender, EventArgs e)
        {
            // An empty grid means no file was loaded or the file had no data records.
            if (hex_tab.Rows.Count == 0)
            {
                MessageBox.Show("Файл прошивки не загружен!", "Ошибка прошивки", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else
            {
                if (portOpenF() == true)
                {
                    // Cursor at the first cell; hexNextF fills ee_addr and last_data, which frameF
                    // puts into the first frame.
                    ee_row_uc = 0;
                    ee_col_uc = 0;
                    hexNextF();
                    // With this flag set, rcvParamF hands each OK reply to rcvHexF.
                    ee_beg_wr_b = true;
                    download_btn.Enabled = false;
                    last_cmd = cmdWriteByteEE;
                    // Nine bytes: AA 55, length, command, detector address, two EEPROM address
                    // bytes, data byte and checksum.
                    detectorSendF(9);
                }
            }
        }

        /// <summary>
        /// Each firmware reply sends the next byte; after the last one ee_end_wr_b is set.
        /// </summary>
        private void rcvHexF()
        {
            // Steps past the byte just confirmed before searching again.
            ee_col_uc++;
            if (ee_col_uc >= ee_col_max_uc)
            {
                ee_col_uc = 0;
                ee_row_uc++;
            }
            if (hexNextF() == true)
            {
                // last_cmd is not set here, so it must still hold cmdWriteByteEE from
                // hex_wr_btn_Click.
                data_ee_wr = frameF(ee_net_adr_uc, 9);
                writeDataToPortF(data_ee_wr);
            }
            else
            {
                ee_end_wr_b = true;
                ActionStop();
            }
        }

        /// <summary>
        /// Read buttons; the button's Tag is the detector EEPROM address: 0 threshold 1,
        /// 1 threshold 2, 2 filter.
        /// </summary>
        private void porog_rd_btn_Click(object sender, EventArgs e)
        {
            if (portOpenF() == true)
            {
                // Tag is the row index 0..2 set in DownloadForm; the three flags tell rcvParamF
                // which string the reply byte goes into.
                ee_addr = System.Convert.ToUInt32(((Button)sender).Tag);
                porog1_rd_b = ee_addr == 0;
                porog2_rd_b = ee_addr == 1;
                filtr_rd_b = ee_addr == 2;
                last_cmd = cmdReadByteEE;
                // Eight bytes: the frame carries the EEPROM address but no data byte.
                detectorSendF(8);
            }
        }

        private void porog_wr_btn_Click(object sender, EventArgs e)
        {
            uint addr_ui = System.Convert.ToUInt32(((Button)sender).Tag);
            // Tag 0, 1 or 2 picks porog1_s, porog2_s or filtr_s, in the same order as the boxes.
            string value_s = new string[] { porog1_s, porog2_s, filtr_s }[addr_ui].Trim();
            // Checked before the port is touched, so an empty value sends nothing.
            if (value_s == "")
            {
                MessageBox.Show("Введите значение!", "Ошибка записи", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else
            {
                if (portOpenF() == true)
                {
                    ee_addr = addr_ui;
                    porog1_wr_b = ee_addr == 0;
                    porog2_wr_b = ee_addr == 1;
                    filtr_wr_b = ee_addr == 2;
                    // The box holds digits up to 255, so the byte cast keeps the typed value.
                    last_data = (byte)strToNumberF(value_s);
                    last_cmd = cmdWriteByteEE;
                    detectorSendF(9);
                }
            }
        }

        /// <summary>
        /// Detector operations talk to the detector directly, without telemetry: bsu_on_b is
        /// cleared, so ActionStop refreshes the dialog at the end.
        /// </summary>
        private void detectorSendF(int len_i)
        {
            bsu_on_b = false;
            // Frames go to ee_net_adr_uc, the detector address from the dialog, not to bsu_adr.
            data_ee_wr = frameF(ee_net_adr_uc, len_i);
            writeDataToPortF(data_ee_wr);
        }
    }
}
