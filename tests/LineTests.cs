using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

/// <summary>Jobs 3 and 4: port settings, connect and disconnect; the receive path.</summary>
public class LineTests
{
    [Fact]
    public void PortDialogAppliesSettingsAndSavesThem()
    {
        using (Bench b = new Bench(line: true))
        {
            // The settings dialog must refuse to open while the port is open, so the test connects
            // first, expects the warning, and then disconnects with the same button.
            b.Connect();
            b.Click("set_com_btn");
            Assert.Contains("разъедините", b.MessageText());
            b.Click("connect_btn");
            Assert.True(b.WaitFor(() => !b.Get<SerialPort>("serialPort1").IsOpen));

            b.Click("set_com_btn");
            // Dialog waits for a visible form with this caption and gives null on timeout.
            Form dialog = b.Dialog("Настройки порта");
            Assert.NotNull(dialog);
            b.Do(() =>
            {
                // The dialog's combo boxes are private fields, so they are reached by reflection.
                Func<string, ComboBox> box = name => (ComboBox)dialog.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(dialog);
                // The dialog starts from the port's current settings, here the pty path that Bench
                // set.
                Assert.Equal(b.Dir + "/tty", box("port_name").Text);
                box("port_name").Text = "/tmp/ttyBSU";
                box("baud_rate").SelectedItem = "9600";
                box("data_bits").SelectedItem = "7";
                box("stop_bits").SelectedItem = "Two";
                box("parity").SelectedItem = "Odd";
                box("handshake").SelectedItem = "RequestToSend";
                ((Button)dialog.AcceptButton).PerformClick();
            });
            // Accepting closes the dialog; the port is then checked for the new values.
            Assert.True(b.WaitFor(() => !dialog.Visible));
            SerialPort port = b.Get<SerialPort>("serialPort1");
            Assert.Equal("/tmp/ttyBSU", port.PortName);
            Assert.Equal(9600, port.BaudRate);
            Assert.Equal(Handshake.RequestToSend, port.Handshake);
            // config.cit is ASCII with CRLF line ends. The six entries after its first 19 lines
            // hold port name, baud rate, data bits, stop bits, parity and handshake, in that
            // order.
            string[] lines = File.ReadAllText(Bench.Config, Encoding.ASCII).Split(new[] { "\r\n" }, StringSplitOptions.None);
            Assert.Equal(new[] { "/tmp/ttyBSU", "9600", "7", "Two", "Odd", "RequestToSend" }, lines.Skip(19).Take(6));
        }
    }

    [Fact]
    public void ConnectAndDisconnect()
    {
        using (Bench b = new Bench(device: true))
        {
            b.Connect();
            // After connecting, the button offers to disconnect.
            Assert.Equal("Разъединить", b.Do(() => b.Get<Button>("connect_btn").Text));
            b.Click("connect_btn");
            Assert.True(b.WaitFor(() => b.Get<Button>("connect_btn").Text == "Соединить" && !b.Get<SerialPort>("serialPort1").IsOpen));

            // A path with no device behind it makes the open fail, which must leave the button on
            // Соединить.
            b.Do(() => b.Get<SerialPort>("serialPort1").PortName = b.Dir + "/none");
            b.Click("connect_btn");
            Assert.Equal("Проверьте состояние СОМ-порта!", b.MessageText());
            Assert.Equal("Соединить", b.Do(() => b.Get<Button>("connect_btn").Text));
        }
    }

    [Fact]
    public void ReceiverSkipsNoiseDropsBadFramesAndJoinsSplitOnes()
    {
        using (Bench b = new Bench(line: true))
        {
            b.Connect();
            // Setting tele_start_b by hand marks a telemetry start as awaited, and the test
            // watches for a valid reply to clear it.
            b["tele_start_b"] = true;
            using (FileStream far = new FileStream(b.Dir + "/tty.dev", FileMode.Open, FileAccess.Write))
            {
                // Each chunk is flushed and followed by 300 ms, so the form's receiver has handled
                // it before the flag is checked.
                Action<byte[]> send = bytes => { far.Write(bytes, 0, bytes.Length); far.Flush(); Thread.Sleep(300); };
                // Noise, then the telemetry start reply AA 55 04 80 00 with a bad X.
                send(new byte[] { 0x11, 0xAA, 0x22, 0xAA, 0x55, 0x04, 0x80, 0x00, 0x00 });
                // The leading 0x11, and a lone 0xAA followed by 0x22, are noise. The complete
                // frame with a wrong last byte is dropped, so the flag stays set.
                Assert.True((bool)b["tele_start_b"]);
                // Only the first half of a frame arrives, after more noise, so nothing is complete
                // yet.
                send(new byte[] { 0x33, 0xAA, 0x55, 0x04 });
                Assert.True((bool)b["tele_start_b"]);
                // The rest arrives with 0x84 as the last byte. Joined with the earlier half, it
                // forms a valid reply and clears the flag.
                send(new byte[] { 0x80, 0x00, 0x84 });
                Assert.False((bool)b["tele_start_b"]);
            }
        }
    }
}
