using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

/// <summary>Jobs 15 to 18: the hidden button, resume polling, the detector's thresholds and firmware, help.</summary>
public class ServiceTests
{
    /// <summary>
    /// The service dialog's caption, used to find it among the open forms.
    /// </summary>
    const string Caption = "Прошивка сигнализаторов";

    /// <summary>
    /// Sends each key as a WM_KEYDOWN (0x100) message through the box's ProcessKeyMessage on the
    /// form's thread, as if it were typed there.
    /// </summary>
    static void Press(Bench b, params Keys[] keys)
    {
        b.Do(() =>
        {
            Control box = b.Get<TextBox>("net_address");
            foreach (Keys key in keys)
                typeof(Control).GetMethod("ProcessKeyMessage", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(box, new object[] { Message.Create(box.Handle, 0x100, (IntPtr)key, IntPtr.Zero) });
        });
    }

    /// <summary>
    /// Insert followed by Q, W, E, R toggles download_btn between hidden and shown.
    /// </summary>
    static void Unhide(Bench b) { Press(b, Keys.Insert, Keys.Q, Keys.W, Keys.E, Keys.R); }

    /// <summary>Shows the service dialog for the detector at system address 1, network address 1.</summary>
    static Form OpenDialog(Bench b)
    {
        Unhide(b);
        // com_group is clicked before download_btn. In ResumePollingSendsOneTelemetryStart, where
        // it is not clicked, the same button starts telemetry instead.
        b.Do(() => typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(b.Get<GroupBox>("com_group"), new object[] { EventArgs.Empty }));
        b.Click("download_btn");
        Form dialog = b.Dialog(Caption);
        // These boxes are fields of Form1 although they show in the dialog.
        b.Do(() => { b.Get<TextBox>("ee_sys_box").Text = "1"; b.Get<TextBox>("ee_net_box").Text = "1"; });
        return dialog;
    }

    static void Press(Bench b, Form dialog, string button, int tag = 0)
    {
        // Several buttons share a text and Tag tells them apart; a button with no Tag matches any
        // tag.
        b.Post(() => dialog.Controls.OfType<Button>().First(x => x.Text == button && (x.Tag == null || (int)x.Tag == tag)).PerformClick());
    }

    [Fact]
    public void KeySequenceShowsAndHidesTheServiceButton()
    {
        using (Bench b = new Bench())
        {
            Unhide(b);
            Assert.True(b.Do(() => b.Get<Button>("download_btn").Visible));
            // An X inside the sequence breaks it, so the button stays visible.
            Press(b, Keys.Insert, Keys.Q, Keys.X, Keys.W, Keys.E, Keys.R);
            Assert.True(b.Do(() => b.Get<Button>("download_btn").Visible));
            Unhide(b);
            Assert.False(b.Do(() => b.Get<Button>("download_btn").Visible));
        }
    }

    [Fact]
    public void ResumePollingSendsOneTelemetryStart()
    {
        using (Bench b = new Bench(device: true))
        {
            Unhide(b);
            b.Click("download_btn");
            Assert.Equal("Проверьте состояние СОМ-порта!", b.MessageText());
            b.Connect();
            // The click happens inside Do, so the flag is read right after it and before any reply
            // can clear it.
            Assert.True(b.Do(() => { b.Get<Button>("download_btn").PerformClick(); return (bool)b["tele_start_b"]; }));
            // The reply clears tele_start_b, and the port stays open afterwards.
            Assert.True(b.WaitFor(() => !(bool)b["tele_start_b"]));
            Assert.True(b.Get<System.IO.Ports.SerialPort>("serialPort1").IsOpen);
        }
    }

    [Fact]
    public void HexFileLoadsAtItsAddressesAndReachesTheDetector()
    {
        // An Intel HEX file with three bytes at 0x0000, two bytes at 0x0020, then the end-of-file
        // record.
        using (Bench b = new Bench(device: true, files: d => File.WriteAllText(d + "/fw.hex", ":0300000011223397\n:02002000AABB79\n:00000001FF\n")))
        {
            b["hex_file_dir"] = b.Dir;
            b["hex_file_name"] = "fw.hex";
            Form dialog = OpenDialog(b);
            // hex_tab shows one row per data record: its address, then its bytes, with a blank
            // cell where the record is shorter.
            Assert.Equal(new[] { "0000|11|22|33", "0020|AA|BB|" }, b.Do(() => b.Get<DataGridView>("hex_tab").Rows.Cast<DataGridViewRow>()
                .Select(r => string.Join("|", r.Cells.Cast<DataGridViewCell>().Select(c => Convert.ToString(c.Value)).Take(4))).ToArray()));
            Press(b, dialog, "Прошить сигнализатор");
            Assert.Equal("Прошивка сигнализатора завершена успешно!", b.MessageText());
            byte[] det = File.ReadAllBytes(b.Dir + "/det.bin");
            Assert.Equal(new byte[] { 0x11, 0x22, 0x33, 0x00 }, det.Take(4));
            // Bytes between and after the records stay zero in det.bin.
            Assert.Equal(new byte[] { 0xAA, 0xBB, 0x00 }, det.Skip(0x20).Take(3));
            // Flashing leaves the dialog open; Cancel closes it and enables the button again.
            Assert.True(dialog.Visible);
            b.Do(() => dialog.DialogResult = DialogResult.Cancel);
            Assert.True(b.WaitFor(() => b.Get<Button>("download_btn").Enabled));
        }
    }

    [Fact]
    public void ThresholdsAndFilterAreWrittenAndRead()
    {
        // A 256-byte detector image whose bytes 0, 1 and 2 back porog1, porog2 and filtr, reached
        // through tags 0, 1 and 2.
        using (Bench b = new Bench(device: true, files: d => File.WriteAllBytes(d + "/det.bin", new byte[] { 0, 44, 5 }.Concat(new byte[253]).ToArray())))
        {
            Form dialog = OpenDialog(b);
            b.Do(() => b.Get<TextBox>("porog1_box").Text = "17");
            Press(b, dialog, "Записать", 0);
            Assert.True(b.WaitFor(() => b.Stored("det.bin", 0) == 17 && dialog.Visible));
            Press(b, dialog, "Читать", 1);
            Assert.True(b.WaitFor(() => b.Get<TextBox>("porog2_box").Text == "44" && dialog.Visible && !(bool)b["porog2_rd_b"]));
            Press(b, dialog, "Читать", 2);
            Assert.True(b.WaitFor(() => b.Get<TextBox>("filtr_box").Text == "5" && dialog.Visible && !(bool)b["filtr_rd_b"]));
            // filtr_s keeps the value that was read, as text.
            Assert.Equal("5", b["filtr_s"]);
        }
    }

    [Fact]
    public void MissingInputWarnsAndSilentDetectorTimesOut()
    {
        using (Bench b = new Bench(device: true))
        {
            Form dialog = OpenDialog(b);
            Press(b, dialog, "Прошить сигнализатор");
            // With no hex file loaded, flashing is refused.
            Assert.Equal("Файл прошивки не загружен!", b.MessageText());
            Press(b, dialog, "Записать", 1);
            Assert.Equal("Введите значение!", b.MessageText());
            Assert.True(dialog.Visible);

            // No detector answers at network address 9, so the read times out while the dialog
            // stays open.
            b.Do(() => b.Get<TextBox>("ee_net_box").Text = "9");
            b.Do(() => b.Get<TextBox>("porog1_box").Text = "8");
            Press(b, dialog, "Читать", 0);
            Assert.Equal("Нет связи с устройством!", b.MessageText());
            Assert.NotNull(b.Dialog(Caption));
            // The failed read leaves porog1_s empty whatever the box held, and bsu_on_b stays
            // true.
            Assert.Equal("", b["porog1_s"]);
            Assert.True((bool)b["bsu_on_b"]);
        }
    }

    [Fact]
    public void HelpShowsItsText()
    {
        using (Bench b = new Bench())
        {
            b.Click("btn_help");
            string help = b.MessageText();
            Assert.Contains("ЖУРНАЛ СОБЫТИЙ", help);
            // The help text must not mention the Insert key of the hidden sequence.
            Assert.DoesNotContain("Insert", help);
        }
    }
}
