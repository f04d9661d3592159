using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using SZ_alerts;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs Form1 as Program.Main does, on its own thread, with DataFiles/config.cit as the test sets
/// it (none: the defaults). With line, a socat pty pair: the form's port is Dir/tty, its far end
/// Dir/tty.dev; with device, the stand-in from stubs/ answers there from Dir/bsu.bin, Dir/det.bin
/// and Dir/log.txt, which files() may write first.
/// </summary>
sealed class Bench : IDisposable
{
    public static readonly string Config = Path.Combine(Application.StartupPath, "DataFiles", "config.cit");
    const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
    public readonly string Dir = Path.Combine(Path.GetTempPath(), "szbench-" + Guid.NewGuid().ToString("N"));
    public Form1 Form;
    readonly List<Process> procs = new List<Process>();
    static readonly Control host = Host();

    /// <summary>
    /// All forms of the run live on this one STA thread and its message loop: Mono's Windows
    /// Forms loses messages when a loop on another thread outlives its form.
    /// </summary>
    static Control Host()
    {
        Control control = null;
        ManualResetEvent ready = new ManualResetEvent(false);
        Thread ui = new Thread(() => { control = new Control(); control.Handle.ToString(); ready.Set(); Application.Run(); });
        ui.SetApartmentState(ApartmentState.STA);
        ui.IsBackground = true;
        ui.Start();
        ready.WaitOne();
        return control;
    }

    public Bench(string config = null, bool line = false, bool device = false, Action<string> files = null, string device_args = "")
    {
        Directory.CreateDirectory(Dir);
        if (files != null) files(Dir);
        Directory.CreateDirectory(Path.GetDirectoryName(Config));
        if (config == null) File.Delete(Config);
        else File.WriteAllText(Config, config, Encoding.ASCII);
        if (line || device)
        {
            Start("socat", "pty,raw,echo=0,link=" + Dir + "/tty pty,raw,echo=0,link=" + Dir + "/tty.dev");
            for (int i = 0; i < 100 && !(File.Exists(Dir + "/tty") && File.Exists(Dir + "/tty.dev")); i++) Thread.Sleep(50);
        }
        if (device)
        {
            string root = Application.StartupPath;
            while (!Directory.Exists(Path.Combine(root, "stubs"))) root = Path.GetDirectoryName(root);
            Process p = Start("mono", "\"" + root + "/stubs/DeviceStandIn/bin/Debug/net48/DeviceStandIn.exe\" " + Dir + "/tty.dev " +
                              Dir + "/bsu.bin " + Dir + "/det.bin " + Dir + "/log.txt " + device_args);
            p.StandardOutput.ReadLine();
        }
        ManualResetEvent shown = new ManualResetEvent(false);
        host.Invoke((Action)(() => { Form = new Form1(); Form.Shown += (s, e) => shown.Set(); Form.Show(); }));
        shown.WaitOne(30000);
        if (line || device) Do(() => Get<System.IO.Ports.SerialPort>("serialPort1").PortName = Dir + "/tty");
    }

    Process Start(string file, string args)
    {
        ProcessStartInfo info = new ProcessStartInfo(file, args);
        info.UseShellExecute = false;
        info.RedirectStandardOutput = true;
        Process p = Process.Start(info);
        procs.Add(p);
        return p;
    }

    public T Do<T>(Func<T> f) { return Form.IsHandleCreated ? (T)Form.Invoke(f) : f(); }
    public void Do(Action a) { Form.Invoke(a); }
    /// <summary>For what may open a modal dialog: runs on the form's thread, not waited for.</summary>
    public void Post(Action a) { Form.BeginInvoke(a); }

    public object this[string field]
    {
        get { return Do(() => typeof(Form1).GetField(field, Any).GetValue(Form)); }
        set { Do(() => typeof(Form1).GetField(field, Any).SetValue(Form, value)); }
    }
    public T Get<T>(string field) { return (T)this[field]; }
    public object Call(string method, params object[] args)
    {
        return Do(() => typeof(Form1).GetMethod(method, Any).Invoke(Form, args));
    }
    public void Click(string button) { Post(() => Get<Button>(button).PerformClick()); }
    public void DoubleClick(string box)
    {
        Post(() => typeof(Control).GetMethod("OnDoubleClick", Any).Invoke(Get<Control>(box), new object[] { EventArgs.Empty }));
    }

    public bool WaitFor(Func<bool> condition, int ms = 20000)
    {
        for (Stopwatch w = Stopwatch.StartNew(); w.ElapsedMilliseconds < ms; Thread.Sleep(50))
            if (Do(condition)) return true;
        return false;
    }

    /// <summary>The text of the next message box, which is answered with answer; null if none comes.</summary>
    public string MessageText(DialogResult answer = DialogResult.OK, int ms = 20000)
    {
        string text = null;
        WaitFor(() =>
        {
            foreach (Form f in Application.OpenForms)
                if (f.GetType().Name == "MessageBoxForm")
                {
                    text = (string)f.GetType().GetField("msgbox_text", Any).GetValue(f);
                    f.DialogResult = answer;
                    return true;
                }
            return false;
        }, ms);
        return text;
    }

    /// <summary>The open dialog with this caption, or null.</summary>
    public Form Dialog(string caption, int ms = 20000)
    {
        Form found = null;
        WaitFor(() =>
        {
            foreach (Form f in Application.OpenForms) if (f.Visible && f.Text == caption) found = f;
            return found != null;
        }, ms);
        return found;
    }

    /// <summary>A byte of a stand-in's image file; 0 while the file is being rewritten.</summary>
    public byte Stored(string file, int address)
    {
        byte[] image = File.ReadAllBytes(Path.Combine(Dir, file));
        return image.Length > address ? image[address] : (byte)0;
    }

    /// <summary>Opens the port with "Соединить", as a user does.</summary>
    public void Connect()
    {
        Click("connect_btn");
        Assert.True(WaitFor(() => Get<System.IO.Ports.SerialPort>("serialPort1").IsOpen));
    }

    public void Close()
    {
        if (Form.IsHandleCreated)
        {
            for (int i = 0; i < 20 && Do(() => Application.OpenForms.Cast<Form>().Any(f => f.Modal && f.Visible)); i++)
            {
                Do(() => { foreach (Form f in Application.OpenForms.Cast<Form>().ToArray()) if (f.Modal && f.Visible) f.DialogResult = DialogResult.Cancel; });
                Thread.Sleep(100);
            }
            // A Close that reaches the form while a modal loop unwinds may be lost: it is sent again.
            for (int i = 0; i < 40 && !Form.IsDisposed; i++)
            {
                try { Post(() => Form.Close()); } catch (InvalidOperationException) { }
                for (int j = 0; j < 10 && !Form.IsDisposed; j++) Thread.Sleep(50);
            }
        }
    }

    public void Dispose()
    {
        Close();
        foreach (Process p in procs) if (!p.HasExited) p.Kill();
        Directory.Delete(Dir, true);
    }
}
