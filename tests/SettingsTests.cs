/*
 * Drives the settings form through a Bench harness. Each test builds a Bench, either from config
 * text or from none, and touches controls only inside Do, fetching them by name with Get. Results
 * are checked against the controls, against fields read through the indexer, and against the
 * config file that ConfigLines reads back. The config layout is positional: 18 alert lines of the
 * form "name|flag", followed by settings lines.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

/// <summary>Jobs 1, 2, 7 and 14: start-up, settings kept on exit, the alert table's buttons, input limits.</summary>
public class SettingsTests
{
    static string[] ConfigLines()
    {
        // Splitting on CRLF with None keeps the empty element after the final line break, so 38
        // terminated lines yield 39 elements.
        return File.ReadAllText(Bench.Config, Encoding.ASCII).Split(new[] { "\r\n" }, StringSplitOptions.None);
    }

    /// <summary>
    /// Column 2 of the alert table holds the alert name.
    /// </summary>
    static string Name(Bench b, int row) { return b.Do(() => Convert.ToString(b.Get<DataGridView>("alert_tab").Rows[row].Cells[2].Value)); }
    /// <summary>
    /// Column 3 is the flag saved after the bar, as "Fire|1" shows in the closing test; column 0 is
    /// the check column that chk_btn and unchk_btn set.
    /// </summary>
    static bool Cell(Bench b, int row, int col) { return b.Do(() => Convert.ToBoolean(b.Get<DataGridView>("alert_tab").Rows[row].Cells[col].Value)); }

    [Fact]
    public void MissingOrShortConfigGivesTheDefaults()
    {
        // null means there is no config text, and the second string holds only two alert lines;
        // both must be rewritten to the full default layout.
        foreach (string config in new[] { null, "Gas|1\r\nSmoke|0\r\n" })
            using (Bench b = new Bench(config))
            {
                // The count is 18 alert lines, 20 settings lines and the empty element after the
                // last CRLF.
                Assert.Equal(18 + 20 + 1, ConfigLines().Length);
                Assert.Equal("Emergency 1|1", ConfigLines()[0]);
                // Index 18 is the network address and index 19 the port name.
                Assert.Equal("COM1", ConfigLines()[19]);
                Assert.Equal(18, b.Do(() => b.Get<DataGridView>("alert_tab").RowCount));
                Assert.Equal("Emergency 18", Name(b, 17));
                Assert.True(Cell(b, 1, 3));
                Assert.False(Cell(b, 2, 3));
                Assert.Equal("0", b.Do(() => b.Get<TextBox>("net_address").Text));
                Assert.Equal("", b.Do(() => b.Get<TextBox>("gsm_address").Text));
                Assert.Equal("COM1", b.Get<SerialPort>("serialPort1").PortName);
                Assert.False(b.Do(() => b.Get<Button>("download_btn").Visible));
            }
    }

    [Fact]
    public void SavedConfigIsShown()
    {
        // Range starts at 1, so names[0] is row 0 and "Alert 18" lands in row 17.
        string[] names = Enumerable.Range(1, 18).Select(n => "Alert " + n + "|0").ToArray();
        names[0] = "Gas|1";
        names[2] = "Water|1";
        // A name of a single space is shown as an empty cell.
        names[3] = " |0";
        // By position, settings index 20 to 24 hold the baud rate, data bits, stop bits, parity
        // and handshake. Index 27 is sys_adr, 29 is ig_time, 31 is the hex file name, 32 and 33
        // are the ee addresses, and 37 is filtr_s.
        string config = string.Join("\r\n", names) + "\r\n12\r\n/tmp/ttyX\r\n9600\r\n7\r\nTwo\r\nEven\r\nXOnXOff\r\n3\r\n4\r\n1\r\n10\r\n20\r\n" +
                        "/tmp/hex\r\nfw.hex\r\n5\r\n6\r\n \r\n11\r\n22\r\n33\r\n";
        using (Bench b = new Bench(config))
        {
            Assert.Equal("Gas", Name(b, 0));
            Assert.Equal("", Name(b, 3));
            Assert.Equal("Alert 18", Name(b, 17));
            Assert.True(Cell(b, 2, 3));
            Assert.False(Cell(b, 4, 3));
            // Row 4 was loaded with flag 0, yet its check column is set.
            Assert.True(Cell(b, 4, 0));
            Assert.Equal("12", b.Do(() => b.Get<TextBox>("net_address").Text));
            // The address box also fills the byte field bsu_adr.
            Assert.Equal((byte)12, b["bsu_adr"]);
            SerialPort port = b.Get<SerialPort>("serialPort1");
            Assert.Equal("/tmp/ttyX", port.PortName);
            Assert.Equal(9600, port.BaudRate);
            Assert.Equal(7, port.DataBits);
            Assert.Equal(StopBits.Two, port.StopBits);
            Assert.Equal(Parity.Even, port.Parity);
            Assert.Equal(Handshake.XOnXOff, port.Handshake);
            Assert.Equal("20", b.Do(() => b.Get<TextBox>("ig_time").Text));
            Assert.Equal((byte)1, b["sys_adr"]);
            Assert.Equal("fw.hex", b["hex_file_name"]);
            Assert.Equal((byte)5, b["ee_net_adr_uc"]);
            Assert.Equal((byte)6, b["ee_sys_adr_uc"]);
            Assert.Equal("33", b["filtr_s"]);
        }
    }

    [Fact]
    public void ClosingSavesWhatTheFormHoldsAndClosesThePort()
    {
        // line: true puts the port at Dir + "/tty", as the saved port name shows.
        using (Bench b = new Bench(line: true))
        {
            b.Connect();
            b.Do(() =>
            {
                b.Get<DataGridView>("alert_tab").Rows[5].Cells[2].Value = "Fire";
                b.Get<DataGridView>("alert_tab").Rows[5].Cells[3].Value = true;
                b.Get<TextBox>("gsm_address").Text = "77";
            });
            // Closing must write the edited grid and boxes to the config file and close the open
            // port.
            b.Close();
            Assert.False(b.Get<SerialPort>("serialPort1").IsOpen);
            string[] lines = ConfigLines();
            Assert.Equal("Fire|1", lines[5]);
            Assert.Equal(b.Dir + "/tty", lines[19]);
            Assert.Equal("77", lines[25]);
            Assert.Equal(" ", lines[26]);
        }
    }

    [Fact]
    public void ResetCheckButtonsAndNameLength()
    {
        using (Bench b = new Bench())
        {
            b.Do(() => b.Get<DataGridView>("alert_tab").Rows[0].Cells[2].Value = "Changed");
            b.Do(() => b.Get<Button>("rst_alert_btn").PerformClick());
            Assert.Equal("Emergency 1", Name(b, 0));
            // After reset, row 1's flag cell is read-only.
            Assert.True(b.Do(() => b.Get<DataGridView>("alert_tab").Rows[1].Cells[3].ReadOnly));
            b.Do(() => b.Get<Button>("unchk_btn").PerformClick());
            Assert.DoesNotContain(Enumerable.Range(0, 18), r => Cell(b, r, 0));
            b.Do(() => b.Get<Button>("chk_btn").PerformClick());
            Assert.All(Enumerable.Range(0, 18), r => Assert.True(Cell(b, r, 0)));
            // Index 4 limits names to 5 characters, so "Emergency 10" shows as "Emerg".
            b.Do(() => b.Get<ComboBox>("max_chars").SelectedIndex = 4);
            Assert.Equal("Emerg", Name(b, 9));
            // Entry 3 is expected to be 3 times the 5-character limit plus 0x20, which is 47.
            Assert.Equal(3 * 5 + 0x20, b.Get<int[]>("data_adr_s")[3]);
        }
    }

    [Fact]
    public void BoxesKeepDigitsWithinTheirRange()
    {
        using (Bench b = new Bench())
        {
            // Sets a box's text and returns what the box then holds, both within one Do call.
            Func<string, string, string> typed = (box, text) => b.Do(() => { b.Get<TextBox>(box).Text = text; return b.Get<TextBox>(box).Text; });
            // Non-digits are dropped, so "2a7" becomes "27". Values out of range are clamped: 300
            // becomes 255, 0 becomes 1 and 99 becomes 50, while "x" leaves the box empty.
            Assert.Equal("27", typed("net_address", "2a7"));
            Assert.Equal("255", typed("gsm_address", "300"));
            Assert.Equal("1", typed("f_div", "0"));
            Assert.Equal("50", typed("ig_time", "99"));
            Assert.Equal("", typed("pd_address", "x"));
            Assert.Equal("9", typed("sys_address", "9"));
            // Typing into sys_address also updates the byte sys_adr.
            Assert.Equal((byte)9, b["sys_adr"]);
        }
    }
}
