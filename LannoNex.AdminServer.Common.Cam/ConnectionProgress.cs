using System;
using System.Reflection;
using System.Windows.Forms;
using LannoNex.Diagnostics;
using LannoNex.AdminServer.Common.Tokeniser;

namespace LannoNex.AdminServer.Common.Cam
{
    /// <summary>
    /// Shows how far a connection has got: the current task of ClientAccessModule.Connect, the
    /// countdown of a connection attempt and the servers tried so far. The window is the first
    /// IConnectionProgress class in the assembly whose name the caller passes, created once and
    /// driven line by line. In console mode the task messages are written to the console instead;
    /// with no assembly name nothing is shown. The bool returns are false once the user has
    /// confirmed a cancel in the window.
    /// </summary>
    public class ConnectionProgress : IDisposable
    {
        private const int NoLine = -1;

        private IConnectionProgress myProgressForm;
        private Control myParentControl;
        private ushort myTaskCount;
        private bool myConsoleMode;
        private int myTaskLine = NoLine;
        private int myCountdownLine = NoLine;
        private int myServerLine = NoLine;

        public ConnectionProgress(string progressAssemblyName, IntPtr parentControl, ushort taskCount, bool consoleMode)
        {
            const string METHOD = "ConnectionProgress::ConnectionProgress";
            Logger.MethodStart(METHOD, progressAssemblyName, parentControl, taskCount, consoleMode);
            myTaskCount = taskCount;
            myConsoleMode = consoleMode;
            if (!consoleMode && !string.IsNullOrEmpty(progressAssemblyName))
            {
                // A native parent window is not a managed control, and FromHandle gives null then.
                myParentControl = Control.FromHandle(parentControl);
                myProgressForm = LoadProgressForm(progressAssemblyName);
            }
            Logger.MethodEnd(METHOD, myProgressForm != null);
        }

        /// <summary>
        /// A missing assembly or class only costs the window: the connection goes ahead without it.
        /// </summary>
        private static IConnectionProgress LoadProgressForm(string progressAssemblyName)
        {
            Type formType = null;
            try
            {
                formType = Array.Find(Assembly.Load(progressAssemblyName).GetExportedTypes(), delegate(Type type)
                {
                    return type.IsClass && !type.IsAbstract && typeof(IConnectionProgress).IsAssignableFrom(type);
                });
            }
            catch (Exception e)
            {
                Logger.Write(string.Format("Connection progress assembly '{0}' not loaded: {1}", progressAssemblyName, e.Message));
            }
            if (formType == null)
            {
                Logger.Write(string.Format("No connection progress window in '{0}'.", progressAssemblyName));
                return null;
            }

            IConnectionProgress progressForm = (IConnectionProgress)Activator.CreateInstance(formType);
            if (!progressForm.CreateForm())
            {
                progressForm.UnderlyingForm.Dispose();
                return null;
            }
            progressForm.UnderlyingForm.Text = Expander.ExpandTokenisedString(TokenisedStrings.MSG_CONNECTION_PROGRESS);
            return progressForm;
        }

        public bool ConsoleMode
        {
            get { return myConsoleMode; }
        }

        /// <summary>
        /// Showing clears an earlier cancel: Connect shows the window again before each server it
        /// tries, so a cancel given while probing one server moves on to the next.
        /// </summary>
        public void Show(bool show)
        {
            if (myProgressForm == null)
                return;
            if (show)
            {
                myProgressForm.ClearCancel();
                myProgressForm.PrepareToShowForm();
            }
            else
            {
                myProgressForm.PrepareToHideForm();
            }
            myProgressForm.Show(myParentControl, show);
        }

        /// <summary>
        /// Moves the task bar to the given task, counted from 1 up to the task count.
        /// </summary>
        public bool Task(ushort oneBasedTask)
        {
            if (myProgressForm == null)
                return true;
            return myProgressForm.UpdateProgressBar(Line(ref myTaskLine, ""), myTaskCount, oneBasedTask);
        }

        public bool UpdateTaskMessage(string message)
        {
            if (myConsoleMode)
            {
                Console.WriteLine(message);
                return true;
            }
            if (myProgressForm == null)
                return true;
            return myProgressForm.UpdateMessage(Line(ref myTaskLine, ""), message);
        }

        /// <summary>
        /// The bar fills as the time left runs down; the caption shows the whole seconds left.
        /// </summary>
        public bool UpdateConnectionProgressBar(string caption, UInt64 totalTicks, UInt64 remainingTicks)
        {
            if (myProgressForm == null)
                return true;
            int line = Line(ref myCountdownLine, caption);
            ulong elapsedTicks = totalTicks - Math.Min(totalTicks, remainingTicks);
            ushort percentage = (ushort)(totalTicks == 0 ? 100 : elapsedTicks * 100 / totalTicks);
            myProgressForm.UpdateMessage(line, string.Format("{0} ({1} s)", caption, remainingTicks / TimeSpan.TicksPerSecond));
            return myProgressForm.UpdateProgressBar(line, percentage);
        }

        /// <summary>
        /// Index is the server about to be tried, from 0; index equal to count marks the end.
        /// </summary>
        public void TryServer(ushort count, ushort index)
        {
            if (myProgressForm == null)
                return;
            int line = Line(ref myServerLine, "");
            myProgressForm.UpdateMessage(line, string.Format("{0} / {1}", Math.Min(index + 1, count), count));
            myProgressForm.UpdateProgressBar(line, count, index);
        }

        /// <summary>
        /// Lines are added on first use, so the window holds only the lines a connection needs.
        /// </summary>
        private int Line(ref int line, string caption)
        {
            if (line == NoLine)
                line = myProgressForm.AddProgressInformation(caption, true);
            return line;
        }

        public void Dispose()
        {
            if (myProgressForm != null)
            {
                // Hiding first gives the parent back its input before the window goes.
                Show(false);
                myProgressForm.DestroyForm();
                myProgressForm.UnderlyingForm.Dispose();
                myProgressForm = null;
            }
        }
    }
}
