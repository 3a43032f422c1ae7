/*
 * Runs the line test wizard in CallOut.exe as a form. The test loads MainForm by reflection, moves
 * through the pages with each page's button, picks the second line, rings it, dials out and checks
 * the summary rows and their states. A timer closes every other open form every 100 ms, so message
 * boxes cannot block the test. In the finally block the timer is disposed, the plug-in in the
 * form's private dorroNoCall field is shut down and the form is disposed.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ALVORIA.PluginInterfaces.Interfaces;
using DorroNo;
using NorreVio.Tests.Plugins;
using Xunit;

namespace NorreVio.Tests.DorroNo
{
    public class LineTestWizardTests
    {
        [Fact]
        public void WizardListsLines_ActivatesOne_SeesIncomingCall_DialsOut_SummaryAllDone()
        {
            // With throwOnError true, a missing MainForm type fails the test at once.
            var form = (Form)System.Activator.CreateInstance(Assembly.LoadFile(LinePluginSetup.DllPath("CallOut.exe")).GetType("MainForm", true));
            // the wizard's message boxes are closed as the user would close them
            var closer = new Timer { Interval = 100 };
            // ToList takes a copy first, because closing a form changes OpenForms while it is
            // being enumerated.
            closer.Tick += (sender, e) => Application.OpenForms.Cast<Form>().Where(f => f != form).ToList().ForEach(f => f.Close());
            closer.Start();
            try
            {
                form.Show();
                Next(form, "wzState1");
                var lines = LinePluginSetup.Find<CheckedListBox>(form, "lvLines");
                // The checked list holds ListViewItems; Cast throws if an item is of another type.
                Assert.Equal(new[] { "DorroNo Line 1", "DorroNo Line 2" }, lines.Items.Cast<ListViewItem>().Select(i => i.Text));
                Assert.All(new[] { "wzState1_tbIntro", "wzState2_tbInfo", "wzState3_tbInfo", "wzState4_tbInfo" }, box => Assert.NotEmpty(LinePluginSetup.Find<TextBox>(form, box).Text));
                lines.SelectedIndex = 1;
                Next(form, "wzState2");

                // RingLine returns the call's id, which RemoteHangUp takes later.
                int call = KDPhoneClass.RingLine(1, "0301234");
                // on with the page's "next" (select) button
                LinePluginSetup.Find<Button>(LinePluginSetup.Find<Control>(form, "wzState3"), "setpButton").PerformClick();
                // Lets the click's work run before the far end hangs up.
                Application.DoEvents();
                KDPhoneClass.RemoteHangUp(call);
                LinePluginSetup.Find<TextBox>(form, "tbOutCallNumber").Text = "0401234";
                LinePluginSetup.Find<Button>(form, "bRstOutCallGo").PerformClick();
                // the outgoing call's states are logged on its own page
                Assert.Contains("0401234", LinePluginSetup.Find<TextBox>(form, "wzState4_tbLog").Text);
                Assert.DoesNotContain("0401234", LinePluginSetup.Find<TextBox>(form, "wzState3_tbLog").Text);
                Next(form, "wzState4");

                var summary = LinePluginSetup.Find<Panel>(form, "connWzSummary").Controls.Cast<Control>().Reverse().ToList();
                Assert.Equal(new[] { "DorroNo Line 2 - linha activada", "Chamada de entrada recebida", "Chamada de saída efectuada", "Teste concluído com sucesso" },
                    summary.Select(c => c.Text));
                // The row type is not referenced here, so GetState is called by reflection.
                Assert.All(summary, c => Assert.Equal("DONE", c.GetType().GetMethod("GetState").Invoke(c, null).ToString()));
            }
            finally
            {
                closer.Dispose();
                ((ILinePlugin)form.GetType().GetField("dorroNoCall", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form))?.ShutDown();
                form.Dispose();
            }
        }

        /// <summary>The page's forward button (the wizard's "back page" leads on).</summary>
        static void Next(Form form, string page)
        {
            // DoEvents lets the page change finish before the next control lookup.
            LinePluginSetup.Find<Button>(LinePluginSetup.Find<Control>(form, page), "setLastButton").PerformClick();
            Application.DoEvents();
        }
    }
}
