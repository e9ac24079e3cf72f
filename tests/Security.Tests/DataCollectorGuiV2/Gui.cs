/*
 * Drives the DataCollectorGuiV2 wizard from xunit. Gui runs every test action on one shared STA
 * thread that has a WinForms synchronization context, waits for the action, and rethrows its
 * failure on the test thread. Inside an action, a test opens the form with NewForm, starts Answer
 * to close the dialogs that modal calls open, and reaches private state through Get and Raise.
 * Slapd is the collection fixture: it starts an LDAP server through slapd.sh once for all tests in
 * the collection and kills it at the end.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DataCollectorGuiV2;
using DataCollectorGuiV2.Wizard;
using Xunit;

namespace Security.Tests.DataCollectorGuiV2
{
    /// <summary>
    /// Tests marked [Collection("DataCollectorGuiV2")] share one Slapd instance, and xunit runs the
    /// tests of one collection one at a time.
    /// </summary>
    [CollectionDefinition("DataCollectorGuiV2")]
    public class GuiCollection : ICollectionFixture<Slapd> { }

    /// <summary>
    /// Runs the wizard on one UI thread for all tests, with fresh settings per form, and answers
    /// the modal dialogs it opens.
    /// </summary>
    public static class Gui
    {
        private static BlockingCollection<Action> queue;

        public static void Run(Action action)
        {
            // The lock ensures that concurrent first callers start only one UI thread.
            lock (typeof(Gui))
            {
                if (queue == null)
                {
                    queue = new BlockingCollection<Action>();
                    // The thread runs queued actions one after another; GetConsumingEnumerable
                    // blocks while the queue is empty. As a background thread it does not keep the
                    // process alive.
                    Thread t = new Thread(() => { SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext()); foreach (Action a in queue.GetConsumingEnumerable()) a(); });
                    t.IsBackground = true;
                    t.SetApartmentState(ApartmentState.STA);
                    t.Start();
                }
            }
            // The error is caught on the UI thread and rethrown here with the original as the
            // inner exception.
            Exception error = null;
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                queue.Add(() =>
                {
                    try { action(); } catch (Exception e) { error = e; }
                    // Every open form is disposed after each action, even a failed one, so the
                    // next action starts with no windows.
                    foreach (Form f in Application.OpenForms.Cast<Form>().ToList()) f.Dispose();
                    done.Set();
                });
                // If the wait times out, the action keeps running on the UI thread and later
                // actions queue behind it.
                Assert.True(done.WaitOne(TimeSpan.FromSeconds(60)), "the wizard did not return");
            }
            if (error != null) throw new Exception(error.Message, error);
        }

        /// <summary>
        /// The main form as Program.Main starts it, shown, over fresh settings.
        /// </summary>
        public static MainForm NewForm()
        {
            // Invoking the type initializer reruns WizardData's static field setup, giving the
            // form fresh settings; TypeInitializer is null if WizardData has no static
            // initializer.
            typeof(WizardData).TypeInitializer.Invoke(null, null);
            MainForm form = new MainForm();
            form.Show();
            // DoEvents handles the pending messages, so the form's load and show handlers run
            // before the test touches it.
            Application.DoEvents();
            return form;
        }

        /// <summary>
        /// While the returned timer runs, every other window that opens is passed to answer, which
        /// closes it.
        /// </summary>
        public static System.Windows.Forms.Timer Answer(Action<Form> answer)
        {
            // A WinForms timer ticks on the UI thread, and ShowDialog's own message loop keeps it
            // ticking, so dialogs opened by modal calls are still found.
            var timer = new System.Windows.Forms.Timer() { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                {
                    // The timer is stopped while answer runs, so a tick during answer's own
                    // message pumping cannot call answer again for the same window.
                    if (!(f is MainForm) && f.Visible) { timer.Stop(); answer(f); timer.Start(); }
                }
            };
            timer.Start();
            return timer;
        }

        public static T Get<T>(object o, string field)
        {
            // The field is looked up on the object's runtime type only, so a private field
            // declared in a base class is not found and the call throws NullReferenceException.
            return (T)o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(o);
        }

        /// <summary>
        /// Raises a control's event as the user's action would (OnClick, OnKeyDown, ...).
        /// </summary>
        public static void Raise(Control c, string onEvent, EventArgs e)
        {
            // The OnX method is found on Control, but Invoke dispatches virtually, so a subclass's
            // override runs.
            typeof(Control).GetMethod(onEvent, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { e });
        }

        public static string Temp()
        {
            string dir = Path.Combine(Path.GetTempPath(), "gui-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }

    /// <summary>
    /// The domain controller: slapd seeded by slapd.sh on a free port of 127.0.0.1.
    /// </summary>
    public class Slapd : IDisposable
    {
        public string dc;
        private string dir = Gui.Temp();

        public Slapd()
        {
            // Port 0 makes the OS pick a free port; the listener is released so slapd can bind it.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();

            // This walks up from the test binaries to the folder holding
            // tests/Security.Tests/DataCollectorGuiV2/slapd.sh.
            string script = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(script, "tests", "Security.Tests", "DataCollectorGuiV2", "slapd.sh"))) script = Path.GetDirectoryName(script);
            // The script gets the data folder and the port, and must return once slapd is running,
            // because WaitForExit waits for the script itself.
            Process p = Process.Start(new ProcessStartInfo("sh", "\"" + Path.Combine(script, "tests", "Security.Tests", "DataCollectorGuiV2", "slapd.sh") + "\" \"" + dir + "\" " + port) { UseShellExecute = false });
            p.WaitForExit();
            Assert.True(p.ExitCode == 0, "slapd.sh could not start and seed the domain controller");
            dc = "127.0.0.1:" + port;
        }

        public void Dispose()
        {
            // The pid comes from slapd.pid in the data folder; any failure is swallowed so Dispose
            // never throws.
            try { Process.GetProcessById(int.Parse(File.ReadAllText(Path.Combine(dir, "slapd.pid")).Trim())).Kill(); } catch { }
        }
    }
}
