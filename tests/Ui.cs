using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Intuit.Spc.Esd.WinClient.Application.ConfigUX;
using Xunit;

// The forms share one X display and Application.OpenForms: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ConfigUX.Tests
{
    /// <summary>
    /// Drives the program's forms as a user would, over the stand-in data file beside the tests.
    /// </summary>
    internal static class Ui
    {
        private static readonly String DataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdateService.xml");

        /// <summary>
        /// Lays the data file as shipped, with its text changed by change, and returns that text.
        /// </summary>
        internal static String Given(Func<String, String> change = null)
        {
            String text = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ShippedUpdateService.xml"));
            text = change == null ? text : change(text);
            File.WriteAllText(DataFile, text);
            return text;
        }

        internal static String DataFileText()
        {
            return File.ReadAllText(DataFile);
        }

        /// <summary>
        /// The value at the path of element names below the data file's root, or null.
        /// </summary>
        internal static String Stored(params String[] path)
        {
            XElement element = XDocument.Load(DataFile).Root;
            foreach (String name in path)
            {
                element = element?.Element(name);
            }
            return element?.Value;
        }

        /// <summary>
        /// Opens the main window as Program does; Load runs then.
        /// </summary>
        internal static MainForm Open()
        {
            MainForm form = new MainForm();
            form.Show();
            return form;
        }

        internal static T Find<T>(Form form, String name) where T : Control
        {
            return (T)form.Controls.Find(name, true)[0];
        }

        /// <summary>
        /// Clicks the named button. Each modal window that opens meanwhile is handed to look, then
        /// closed; the result has its caption and, for a message box, its message (Mono keeps it in
        /// the field msgbox_text).
        /// </summary>
        internal static List<String> Click(Form form, String buttonName, Action<Form> look = null)
        {
            List<String> seen = new List<String>();
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                Form dialog = System.Windows.Forms.Application.OpenForms.Cast<Form>().LastOrDefault(open => open.Modal);
                if (dialog == null)
                {
                    return;
                }
                FieldInfo message = dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                seen.Add(dialog.Text + ": " + message?.GetValue(dialog));
                look?.Invoke(dialog);
                dialog.Close();
            };
            timer.Start();
            Find<Button>(form, buttonName).PerformClick();
            // Application.Exit, which OK and Cancel call, leaves a quit message in the queue that
            // would end the next test's first modal loop at once.
            System.Windows.Forms.Application.DoEvents();
            timer.Stop();
            timer.Dispose();
            return seen;
        }
    }
}
