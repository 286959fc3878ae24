/*
 * This test drives the progress dialog end to end: it shows the dialog, sets task 2 of 3 with a
 * message, finds the open form and checks its label and progress bar, then clicks the form's only
 * button and confirms the cancel. The confirmation window is modal, so a timer started beforehand
 * presses its Yes button while PerformClick is still waiting. After the cancel, further progress
 * updates report false, and disposing the progress object must leave no progress form open.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using LannoNex.AdminServer.Common.Cam;
using Valnenix.AdminServer.ConnectionProgress;
using Xunit;

namespace LannoNex.Tests.Cam
{
    public class ConnectionProgressTests
    {
        [Fact]
        public void DialogFromTheProgressAssemblyShowsTheTaskAndAConfirmedCancelStopsIt()
        {
            using (ConnectionProgress progress = new ConnectionProgress("Valnenix.AdminServer.ConnectionProgress", IntPtr.Zero, 3, false))
            {
                progress.Show(true);
                Assert.True(progress.Task(2));
                Assert.True(progress.UpdateTaskMessage("Connecting to the server"));

                Form form = Application.OpenForms.OfType<ConnectionProgressForm>().Single();
                ucInformation line = form.Controls.OfType<Panel>().Single().Controls.OfType<ucInformation>().Single();
                Assert.Equal("Connecting to the server", line.lblMessage.Text);
                // The bar value tracks the task number and its maximum tracks the task count given
                // to the constructor.
                Assert.Equal(new[] { 2, 3 }, new[] { line.progressBar1.Value, line.progressBar1.Maximum });

                AnswerYesToTheNextMessageBox();
                // This call returns only after the confirmation closes, which is why the timer has
                // to be running before it.
                form.Controls.OfType<Button>().Single().PerformClick();

                Assert.False(progress.UpdateConnectionProgressBar("Server", 300, 200));
            }
            Assert.Empty(Application.OpenForms.OfType<ConnectionProgressForm>());
        }

        private static void AnswerYesToTheNextMessageBox()
        {
            // A 200 ms timer keeps ticking while the modal window pumps messages and searches
            // every open form for a button labelled Yes.
            Timer timer = new Timer { Interval = 200 };
            timer.Tick += delegate
            {
                Button yes = Application.OpenForms.Cast<Form>().SelectMany(f => f.Controls.OfType<Button>()).FirstOrDefault(b => b.Text == "Yes");
                if (yes != null)
                {
                    // The timer is disposed before the click so it cannot fire again and click a
                    // later Yes button.
                    timer.Dispose();
                    yes.PerformClick();
                }
            };
            timer.Start();
        }
    }
}
