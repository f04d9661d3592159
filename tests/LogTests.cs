using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

/// <summary>Jobs 8 to 11: the event log read from the BSU, saved, opened and printed.</summary>
public class LogTests
{
    /// <summary>
    /// Every cell goes through Convert.ToString, so an empty cell becomes an empty string and each
    /// row becomes an array of four texts.
    /// </summary>
    static string[][] Rows(Bench b)
    {
        return b.Do(() => b.Get<DataGridView>("log_tab").Rows.Cast<DataGridViewRow>()
                            .Select(r => r.Cells.Cast<DataGridViewCell>().Select(c => Convert.ToString(c.Value)).ToArray()).ToArray());
    }

    [Fact]
    public void ReadShowsTheRecords()
    {
        using (Bench b = new Bench(device: true, files: d => File.WriteAllText(d + "/log.txt", "05.03.24 14:07 17 2\n31.12.99 23:59 40 255\n01.01.00 00:00 0 1\n")))
        {
            b.Connect();
            b.Click("log_read_btn");
            Assert.Equal("Записи журнала прочитаны!", b.MessageText());
            string[][] rows = Rows(b);
            // The record number comes from the record's position, and a two-digit year goes into
            // the 2000s (99 gives 2099, 00 gives 2000). The first number picks the event text (17
            // gives Пожар, 40 gives SMS №40, 0 gives Порог 1 СО), and the second is shown as is.
            Assert.Equal(new[] { "1", "05.03.2024 14:07", "Пожар", "2" }, rows[0]);
            Assert.Equal(new[] { "2", "31.12.2099 23:59", "SMS №40", "255" }, rows[1]);
            Assert.Equal(new[] { "3", "01.01.2000 00:00", "Порог 1 СО", "1" }, rows[2]);
            // The button state is polled rather than read once, so it may become enabled after the
            // message appears.
            Assert.True(b.WaitFor(() => b.Get<Button>("log_read_btn").Enabled));
        }
    }

    [Fact]
    public void EmptyLogIsReported()
    {
        using (Bench b = new Bench(device: true))
        {
            b.Connect();
            b.Click("log_read_btn");
            // With no log.txt there are no records. The read must still end with the button
            // enabled and start_log_rd_b cleared.
            Assert.Equal("Записей в журнале нет!", b.MessageText());
            Assert.True(b.WaitFor(() => b.Get<Button>("log_read_btn").Enabled && !(bool)b["start_log_rd_b"]));
        }
    }

    [Fact]
    public void SavedLogOpensAgainAsHtmlAndXls()
    {
        using (Bench b = new Bench())
        {
            // Two rows of four columns, the same shape a read from the unit produces.
            string[][] rows = { new[] { "1", "05.03.2024 14:07", "Пожар", "2" }, new[] { "2", "06.03.2024 08:00", "Нет сети", "17" } };
            b.Do(() =>
            {
                foreach (string[] row in rows) b.Get<DataGridView>("log_tab").Rows.Add(row);
                b.Get<SaveFileDialog>("saveFileDialog1").FileName = b.Dir + "/jurnal.html";
            });
            // Bench.Call runs the save handler on the form's thread, and the handler writes the
            // table as HTML.
            b.Call("fileSaveDialog_OK", null, new CancelEventArgs());
            Assert.Contains("<th>Дата/Время</th>", File.ReadAllText(b.Dir + "/jurnal.html"));
            // The .xls copy holds the same HTML, so opening by that extension must parse it the
            // same way.
            File.Copy(b.Dir + "/jurnal.html", b.Dir + "/jurnal.xls");
            foreach (string file in new[] { "/jurnal.html", "/jurnal.xls" })
            {
                // Clearing the table first means the compared rows can only have come from the
                // file.
                b.Do(() => b.Get<DataGridView>("log_tab").Rows.Clear());
                b.Do(() => b.Get<OpenFileDialog>("openFileDialog1").FileName = b.Dir + file);
                b.Call("fileOpenDialog_OK", null, new CancelEventArgs());
                Assert.Equal(rows, Rows(b));
            }

            // A table with only a header row counts as having no records.
            File.WriteAllText(b.Dir + "/empty.html", "<html><body><table><tr><th>№</th></tr></table></body></html>");
            b.Do(() => b.Get<OpenFileDialog>("openFileDialog1").FileName = b.Dir + "/empty.html");
            // Posted, because the handler opens a modal message box that would block a waiting Do.
            b.Post(() => b.Call("fileOpenDialog_OK", null, new CancelEventArgs()));
            Assert.Equal("Записи журнала отсутствуют!", b.MessageText());
        }
    }

    [Fact]
    public void PrintPreviewAndPrintShowEveryRowOnTwoPages()
    {
        using (Bench b = new Bench())
        {
            // Holds one entry per print run, counting its pages: BeginPrint starts a run at 0 and
            // each PrintPage adds to the last one.
            List<int> runs = new List<int>();
            b.Do(() =>
            {
                // Adds 80 rows, which every run is expected to lay out on two pages.
                for (int i = 1; i <= 80; i++) b.Get<DataGridView>("log_tab").Rows.Add(i.ToString(), "05.03.2024 14:07", "Пожар", "2");
                PrintDocument doc = b.Get<PrintDocument>("printDocument1");
                doc.BeginPrint += (s, e) => runs.Add(0);
                doc.PrintPage += (s, e) => runs[runs.Count - 1]++;
            });
            b.Click("log_print_btn");
            Assert.True(b.WaitFor(() => runs.Count >= 1 && b.Get<PrintPreviewDialog>("printPreviewDialog1").Visible));
            // Closing the preview leads to the print dialog, found as the visible modal form that
            // is not the preview.
            b.Do(() => b.Get<PrintPreviewDialog>("printPreviewDialog1").DialogResult = DialogResult.Cancel);
            Form print = null;
            Assert.True(b.WaitFor(() => (print = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.Modal && !(f is PrintPreviewDialog))) != null));
            // Mono's preview may lay its pages out more than once; the print is the run after those.
            int preview_runs = b.Do(() => runs.Count);
            // Accepting must add exactly one run beyond the preview's runs and leave the print
            // button enabled.
            b.Do(() => print.DialogResult = DialogResult.OK);
            Assert.True(b.WaitFor(() => runs.Count == preview_runs + 1 && b.Get<Button>("log_print_btn").Enabled && !print.Visible));
            // Every run, preview or print, lays the 80 rows out on two pages.
            Assert.All(runs, pages => Assert.Equal(2, pages));
        }
    }
}
