using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

/// <summary>Jobs 12 to 14: the BSU address found and changed, parameters read and written by double-click.</summary>
public class NetworkTests
{
    /// <summary>
    /// Builds an image with the unit's network address at byte 0, 42 at byte 1 (which is read back
    /// into gsm_address) and 30 at byte 4; the rest is zero.
    /// </summary>
    static byte[] Image(byte address)
    {
        byte[] bsu = new byte[1024];
        bsu[0] = address;
        bsu[1] = 42;
        bsu[4] = 30;
        return bsu;
    }

    static string Text(Bench b, string box) { return b.Do(() => b.Get<TextBox>(box).Text); }

    [Fact]
    public void FindShowsTheUnitsAddress()
    {
        using (Bench b = new Bench(device: true, files: d => File.WriteAllBytes(d + "/bsu.bin", Image(37))))
        {
            b.Connect();
            // A double-click on net_address answered No searches for the unit; the question's text
            // is not checked.
            b.DoubleClick("net_address");
            Assert.NotNull(b.MessageText(DialogResult.No));
            // The search ends with bsu_adr set, the box enabled again and no telemetry start still
            // awaited.
            Assert.True(b.WaitFor(() => (byte)b["bsu_adr"] == 37 && b.Get<TextBox>("net_address").Enabled && !(bool)b["tele_start_b"]));
            Assert.Equal("37", Text(b, "net_address"));
            // The exchange timer is left at a 100 ms interval after the search.
            Assert.Equal(100, b.Do(() => b.Get<System.Windows.Forms.Timer>("TRX_tmr").Interval));
        }
    }

    [Fact]
    public void FindWithNoUnitRestoresTheOldAddress()
    {
        // The stand-in's BSU listens to system address 7 only.
        using (Bench b = new Bench(device: true, device_args: "7"))
        {
            b.Connect();
            b.Do(() => b.Get<TextBox>("net_address").Text = "5");
            // The text box and bsu_adr are set together, so the value restored after the search
            // can be checked.
            b["bsu_adr"] = (byte)5;
            b.DoubleClick("net_address");
            b.MessageText(DialogResult.No);
            // The failed search takes a long time to reach the timeout message, hence the 90 s
            // wait.
            Assert.Equal("Нет связи с БСУ!", b.MessageText(ms: 90000));
            // The address from before the search is put back.
            Assert.Equal("5", Text(b, "net_address"));
            Assert.True(b.Do(() => b.Get<TextBox>("net_address").Enabled));
        }
    }

    [Fact]
    public void ChangedAddressIsStoredAndUsedByTheNextOperations()
    {
        using (Bench b = new Bench(device: true, files: d => File.WriteAllBytes(d + "/bsu.bin", Image(0))))
        {
            b.Connect();
            b.Do(() => b.Get<TextBox>("net_address").Text = "9");
            b.DoubleClick("net_address");
            b.MessageText(DialogResult.Yes);
            Assert.True(b.WaitFor(() => (byte)b["bsu_adr"] == 9 && b.Get<TextBox>("net_address").Enabled && !(bool)b["tele_start_b"]));
            Assert.Equal(9, b.Stored("bsu.bin", 0));

            // This read and the write below must still succeed after the address change. No reads
            // gsm_address from byte 1.
            b.DoubleClick("gsm_address");
            b.MessageText(DialogResult.No);
            Assert.True(b.WaitFor(() => b.Get<TextBox>("gsm_address").Text == "42" && !(bool)b["gsm_rd_b"]));

            // Yes writes f_div, and 12 lands at byte 3. Stored gives 0 while the file is
            // rewritten, so the check polls.
            b.Do(() => b.Get<TextBox>("f_div").Text = "12");
            b.DoubleClick("f_div");
            b.MessageText(DialogResult.Yes);
            Assert.True(b.WaitFor(() => b.Stored("bsu.bin", 3) == 12 && !(bool)b["freq_div_wr_b"] && b.Get<Button>("log_read_btn").Enabled));
        }
    }

    [Fact]
    public void EmptyBoxCancelAndWrongSystemAddressSendNothingOrTimeOut()
    {
        using (Bench b = new Bench(device: true, files: d => File.WriteAllBytes(d + "/bsu.bin", Image(0))))
        {
            // Before Connect, any double-click stops at the port check.
            b.DoubleClick("pd_address");
            Assert.Equal("Проверьте состояние СОМ-порта!", b.MessageText());
            b.Connect();
            b.DoubleClick("pd_address");
            // Writing an empty box is refused before anything is sent.
            b.MessageText(DialogResult.Yes);
            Assert.Equal("Введите значение!", b.MessageText());
            b.DoubleClick("ig_time");
            // Cancel must leave every exchange flag false.
            b.MessageText(DialogResult.Cancel);
            Assert.False(b.Do(() => (bool)b["tele_off_b"] || (bool)b["ignor_time_rd_b"] || (bool)b["pd_wr_b"]));

            b.Do(() => b.Get<TextBox>("sys_address").Text = "3");
            b.DoubleClick("ig_time");
            b.MessageText(DialogResult.No);
            Assert.Equal("Нет связи с БСУ!", b.MessageText());
            Assert.Equal("", Text(b, "ig_time"));
            Assert.Equal("Соединить", b.Do(() => b.Get<Button>("connect_btn").Text));
        }
    }
}
