using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;

namespace LannoNex.Tests.Controls
{
    /// <summary>Drives WinForms from a test: a form to host controls, pumping, and steps run by a timer while a modal
    /// window is open (each step is retried until it returns true). Everything runs on the test's thread.</summary>
    internal static class Ui
    {
        public static void UseWinFormsContext()
        {
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
        }

        public static Form Host(params Control[] controls)
        {
            UseWinFormsContext();
            Form form = new Form { ClientSize = new System.Drawing.Size(400, 300) };
            int top = 0;
            foreach (Control c in controls) { c.Top = top; top += c.Height + 5; form.Controls.Add(c); }
            form.Show();
            Application.DoEvents();
            return form;
        }

        public static void PumpUntil(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(20);
            while (!done())
            {
                if (DateTime.Now > end) throw new TimeoutException();
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>Runs the steps in order from a timer; after 20 s the open windows are closed at each tick, so a
        /// modal call returns, and Dispose of the result then fails the test.</summary>
        public static IDisposable Deadline(params Func<bool>[] steps) { return new Script(steps); }

        public static bool Later(Control on, Action a) { on.BeginInvoke(a); return true; }

        public static T Open<T>() where T : Form { return Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible); }

        /// <summary>Mono's own file dialog window.</summary>
        public static Form FileDialog()
        {
            return Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.GetType().Assembly == typeof(Form).Assembly
                && All(f).Any(c => c is Button && c.Text == "Save"));
        }

        public static T Find<T>(Control root, string name) where T : Control { return (T)root.Controls.Find(name, true)[0]; }

        public static IEnumerable<Control> All(Control c) { return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x))); }

        public static void Select(Control root, string list, string item)
        {
            ListBox box = Find<ListBox>(root, list);
            box.ClearSelected();
            box.SelectedIndex = box.Items.Cast<object>().Select(o => o.ToString()).ToList().IndexOf(item);
        }

        private class Script : IDisposable
        {
            private readonly Timer timer = new Timer { Interval = 50 };
            private readonly DateTime end = DateTime.Now.AddSeconds(20);
            private int next;
            private bool timedOut;

            public Script(Func<bool>[] steps)
            {
                timer.Tick += (s, e) =>
                {
                    if (next < steps.Length && steps[next]()) next++;
                    else if (DateTime.Now > end)
                    {
                        timedOut = true;
                        foreach (Form f in Application.OpenForms.Cast<Form>().Reverse().ToList())
                        {
                            if (f is LannoNex.Controls.ProgressDialog) ((LannoNex.Controls.ProgressDialog)f).CompleteAndClose();
                            else { f.DialogResult = DialogResult.Cancel; f.Close(); }
                        }
                    }
                };
                timer.Start();
            }

            public void Dispose()
            {
                timer.Dispose();
                if (timedOut) throw new TimeoutException("the window did not reach the expected state");
            }
        }
    }
}
