using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

/// <summary>Jobs 5 and 6: alert names and valve flags read from and written to the BSU.</summary>
public class AlertTests
{
    /// <summary>
    /// Builds a 1024-byte image whose 18 name slots of 20 bytes, from 0x20 up to 0x188, are all
    /// spaces, so an unwritten name reads as blank and padding has a known fill; flag bytes stay
    /// zero.
    /// </summary>
    static byte[] Image()
    {
        byte[] bsu = new byte[1024];
        for (int i = 0x20; i < 0x20 + 18 * 20; i++) bsu[i] = 0x20;
        return bsu;
    }

    /// <summary>
    /// Alert n's name starts at 0x20 + n*20; for n = 3 that is 0x5C. The bytes are copied as given,
    /// so a non-Latin name must already be in the unit's code.
    /// </summary>
    static void Name(byte[] bsu, int alert, params byte[] name) { name.CopyTo(bsu, 0x20 + alert * 20); }

    /// <summary>
    /// Sets column 0 of all 18 rows on the form's thread: listed rows true and every other false,
    /// so earlier checks never carry over; with no rows given, nothing is checked.
    /// </summary>
    static void CheckOnly(Bench b, params int[] rows)
    {
        b.Do(() =>
        {
            DataGridView tab = b.Get<DataGridView>("alert_tab");
            for (int r = 0; r < 18; r++) tab.Rows[r].Cells[0].Value = rows.Contains(r);
        });
    }

    /// <summary>
    /// Reads a cell as text through Convert.ToString on the form's thread, so a bool cell reads as
    /// "True" or "False".
    /// </summary>
    static string Cell(Bench b, int row, int col) { return b.Do(() => Convert.ToString(b.Get<DataGridView>("alert_tab").Rows[row].Cells[col].Value)); }

    [Fact]
    public void ReadFillsTheCheckedRows()
    {
        // Only rows 0, 2 and 3 are checked. Row 4 has a name and a flag in the image but must not
        // be read, so it keeps its default "Emergency 5".
        byte[] bsu = Image();
        Name(bsu, 0, (byte)'G', (byte)'a', (byte)'s');
        Name(bsu, 2, 0xC4, 0xFB, 0xEC);          // Дым in the unit's code
        Name(bsu, 3, (byte)'L', (byte)'e', (byte)'a', (byte)'k');
        Name(bsu, 4, (byte)'N', (byte)'o');
        // Flag bytes sit at 0x08 + alert, and the valve follows bit 0: 0x03 reads True and 0x02
        // reads False. Row 0 reads True with a zero byte because alert 1 always closes the valve.
        bsu[0x08 + 2] = 0x03;
        bsu[0x08 + 3] = 0x02;
        bsu[0x08 + 4] = 0x01;
        using (Bench b = new Bench(device: true, files: d => File.WriteAllBytes(d + "/bsu.bin", bsu)))
        {
            b.Connect();
            CheckOnly(b, 0, 2, 3);
            b.Click("rd_alert_btn");
            Assert.Equal("Записи названий аварий прочитаны!", b.MessageText());
            // Names come back without their trailing spaces: "Gas" fills 3 of its 20 bytes.
            Assert.Equal(new[] { "Gas", "Дым", "Leak", "Emergency 5" }, new[] { 0, 2, 3, 4 }.Select(r => Cell(b, r, 2)));
            // Row 4, which was not read, gives a lowercase "false", unlike the "True" and "False"
            // of the bool cells filled by the read.
            Assert.Equal(new[] { "True", "True", "False", "false" }, new[] { 0, 2, 3, 4 }.Select(r => Cell(b, r, 3)));
            // The read button is enabled again once the read ends.
            Assert.True(b.Do(() => b.Get<Button>("rd_alert_btn").Enabled));
        }
    }

    [Fact]
    public void WriteStoresNamesAndValveBitThenReadsThemBack()
    {
        // Starting flags are 0x04 for alert 1, 0x06 for alert 3 and 0x07 for alert 4, so the test
        // can see that writing changes bit 0 only.
        byte[] bsu = Image();
        bsu[0x08 + 0] = 0x04;
        bsu[0x08 + 2] = 0x06;
        bsu[0x08 + 3] = 0x07;
        using (Bench b = new Bench(device: true, files: d => File.WriteAllBytes(d + "/bsu.bin", bsu)))
        {
            b.Connect();
            CheckOnly(b, 0, 2, 3);
            b.Do(() =>
            {
                DataGridView tab = b.Get<DataGridView>("alert_tab");
                tab.Rows[0].Cells[2].Value = "Gas";
                tab.Rows[0].Cells[3].Value = false;     // alert 1 closes the valve all the same
                tab.Rows[2].Cells[2].Value = "Пожар ъь";
                tab.Rows[2].Cells[3].Value = true;
                tab.Rows[3].Cells[2].Value = "Leak";
                tab.Rows[3].Cells[3].Value = false;
            });
            b.Click("wr_alert_btn");
            Assert.Equal("Записи названий аварий записаны!", b.MessageText());
            byte[] saved = File.ReadAllBytes(b.Dir + "/bsu.bin");
            // 0x04 gains bit 0 and becomes 0x05 despite alert 1's false cell. 0x06 becomes 0x07,
            // 0x07 becomes 0x06, and unchecked alert 2 stays 0x00.
            Assert.Equal(new byte[] { 0x05, 0x00, 0x07, 0x06 }, saved.Skip(0x08).Take(4));
            // Alert 3's slot at 0x20 + 40 holds "Пожар ъь" in the Windows-1251 codes that
            // CodeTableFollowsWindows1251 checks, followed by space padding.
            Assert.Equal(new byte[] { 0xCF, 0xEE, 0xE6, 0xE0, 0xF0, 0x20, 0xFA, 0xFC, 0x20 }, saved.Skip(0x20 + 40).Take(9));
            // A name shorter than 20 characters is padded with spaces to fill its whole slot.
            Assert.Equal("Leak" + new string(' ', 16), new string(saved.Skip(0x20 + 60).Take(20).Select(c => (char)c).ToArray()));
            // Unchecked alert 2's slot keeps the image's space fill.
            Assert.Equal((byte)0x20, saved[0x20 + 20]);

            // Spoiling row 2 on screen before the read proves that the read takes the name back
            // from the stored image.
            b.Do(() => b.Get<DataGridView>("alert_tab").Rows[2].Cells[2].Value = "edited");
            b.Click("rd_alert_btn");
            Assert.Equal("Записи названий аварий прочитаны!", b.MessageText());
            Assert.Equal("Пожар ъь", Cell(b, 2, 2));
        }
    }

    [Fact]
    public void CodeTableFollowsWindows1251()
    {
        using (Bench b = new Bench())
        {
            // Pairs of a character and its Windows-1251 code: the end of the lowercase block and
            // capital Я, then ё, Ё and №, which lie outside the contiguous А–я range 0xC0–0xFF,
            // and one Latin letter.
            var pairs = new[] { Tuple.Create('ъ', 0xFA), Tuple.Create('ы', 0xFB), Tuple.Create('ь', 0xFC), Tuple.Create('я', 0xFF),
                                Tuple.Create('Я', 0xDF), Tuple.Create('ё', 184), Tuple.Create('Ё', 168), Tuple.Create('№', 185), Tuple.Create('A', 65) };
            foreach (var p in pairs)
            {
                // Both directions are checked for every pair, through the form's private methods
                // called by name.
                Assert.Equal((byte)p.Item2, b.Call("charToAsciiF", p.Item1));
                Assert.Equal(p.Item1.ToString(), b.Call("asciiToCharF", (byte)p.Item2));
            }
        }
    }

    [Fact]
    public void ClosedPortOrNoRowCheckedSendsNothing()
    {
        // Gives a line but no device, so the port exists but nothing answers. That is enough,
        // since neither branch should send anything.
        using (Bench b = new Bench(line: true))
        {
            // Before Connect the port is closed, so the read stops at the port check.
            b.Click("rd_alert_btn");
            Assert.Equal("Проверьте состояние СОМ-порта!", b.MessageText());
            b.Connect();
            // With every row unchecked the write has nothing to send, and tele_off_b is expected
            // to stay false.
            CheckOnly(b);
            b.Click("wr_alert_btn");
            Assert.Equal("Записей названий аварий нет!", b.MessageText());
            Assert.False((bool)b["tele_off_b"]);
        }
    }
}
