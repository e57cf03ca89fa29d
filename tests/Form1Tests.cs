/*
 * Drives Form1 under a Programs folder holding Launch.lnk and a Tools folder with another copy of
 * it. The tests check how the window starts, fills its tree, acts on clicks and menu actions,
 * minimizes on losing focus and reloads. Private handlers and protected event methods are reached
 * by reflection through call. Each test builds a new form and disposes it afterwards.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace AllPrograms.Tests
{
    public class Form1Tests : IDisposable
    {
        private readonly string programs;
        private readonly Form1 form;
        private readonly TreeView tree;
        private readonly Label loading;

        public Form1Tests()
        {
            programs = TestData.Setup();
            Directory.CreateDirectory(programs + "/Tools");
            File.Copy(TestData.Lnk("launch"), programs + "/Launch.lnk");
            // The same shortcut at the top and inside Tools gives the top level one entry and one
            // folder.
            File.Copy(TestData.Lnk("launch"), programs + "/Tools/Launch.lnk");
            form = new Form1();
            tree = form.Controls.OfType<TreeView>().Single();
            loading = form.Controls.OfType<Label>().Single();
        }

        public void Dispose()
        {
            form.Dispose();
        }

        // shows the form and waits for the tree; the first click after that is cleared, not acted on
        private void show()
        {
            form.Show();
            TestData.WaitFor(() => tree.Nodes.Count > 0);
            form.WindowState = FormWindowState.Normal;
        }

        private AppNode node(string name)
        {
            return tree.Nodes.Cast<AppNode>().Single(n => n.name == name);
        }

        // raises one of the form's events, or calls one of its handlers, as the program does
        private static void call(object target, Type type, string method, params object[] args)
        {
            // The method is looked up on the type passed in, so a protected method of Control or
            // Form is named by that base type and invoked on the tree or the form.
            type.GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
        }

        [Fact]
        public void StartsMinimizedAtBottomLeftShowingLoadingUntilTheTreeIsFilled()
        {
            Assert.Equal(FormWindowState.Minimized, form.WindowState);
            // The expected place is the bottom left of the working area, for example y = 1040 -
            // 400 = 640 for a working area 1040 high and a form 400 high.
            Assert.Equal(new Point(0, Screen.FromControl(form).WorkingArea.Height - form.Height), form.Location);
            form.Show();
            Assert.True(loading.Visible);
            TestData.WaitFor(() => !loading.Visible);
            Assert.Equal(new[] { "Launch", "Tools" }, tree.Nodes.Cast<AppNode>().Select(n => n.name));
        }

        [Fact]
        public void ClickOnFolderExpandsAndCollapsesIt()
        {
            show();
            AppNode tools = node("Tools");
            tree.SelectedNode = tools;
            // The first selection after show is cleared, so only this second one counts as the
            // click that expands the folder.
            tree.SelectedNode = tools;
            Assert.True(tools.IsExpanded);
            tree.SelectedNode = tools;
            Assert.False(tools.IsExpanded);
        }

        [Fact]
        public void ClickOnEntryMinimizesAndStartsTargetWithArgumentsInWorkingFolder()
        {
            show();
            tree.SelectedNode = node("Launch");
            tree.SelectedNode = node("Launch");
            string launched = TestData.Dir + "/launched.txt";
            // launch.exe echoes its arguments into launched.txt in its working folder; waiting for
            // non-empty text avoids reading the file before the write lands.
            TestData.WaitFor(() => File.Exists(launched) && File.ReadAllText(launched).Length > 0);
            Assert.Equal("one two\n", File.ReadAllText(launched));
            Assert.Equal(FormWindowState.Minimized, form.WindowState);
        }

        [Fact]
        public void CopyToDesktopNamesACopyWhenTheNameIsTaken()
        {
            show();
            string desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            string[] copies = { "Launch.lnk", "Launch - Copy.lnk", "Launch - Copy (2).lnk" };
            Directory.CreateDirectory(desktop);
            try
            {
                for (int i = 0; i < copies.Length; i++)
                {
                    // The first copy keeps the name, and the later ones take the " - Copy" and " -
                    // Copy (2)" names listed above.
                    form.toDesktop_Action(new MenuItem { Tag = node("Launch") }, EventArgs.Empty);
                }
                Assert.All(copies, copy => Assert.True(File.Exists(Path.Combine(desktop, copy))));
            }
            finally
            {
                // The desktop is the user's real folder, not under Dir, so the copies are deleted
                // even when an assertion fails.
                Array.ForEach(copies, copy => File.Delete(Path.Combine(desktop, copy)));
            }
        }

        [Fact]
        public void OpenLinkLocationSelectsTheShortcutInExplorer()
        {
            show();
            string log = TestData.Dir + "/explorer.log";
            Environment.SetEnvironmentVariable("EXPLORER_LOG", log);
            call(form, typeof(Form1), "openLinkLocation_Action", new MenuItem { Tag = node("Launch") }, EventArgs.Empty);
            TestData.WaitFor(() => File.Exists(log));
            // The expected command line names the shortcut relative to the working folder Dir.
            Assert.Equal("explorer.exe /select, Programs/Launch.lnk\n", File.ReadAllText(log));
        }

        [Fact]
        public void PinToTaskBarOfATargetDeletedSinceTheLoadPinsNothing()
        {
            show();
            File.Delete(TestData.Dir + "/launch.exe");
            // The node still refers to the target that was deleted after the load; the test passes
            // if the action returns without throwing.
            call(form, typeof(Form1), "toTaskBar_Action", new MenuItem { Tag = node("Launch") }, EventArgs.Empty);
        }

        [Fact]
        public void LosingFocusMinimizesAtMostOnceASecondButNotWhileAltXIsHeld()
        {
            show();
            // With Alt+X held, the next deactivate leaves the form Normal and the following one
            // minimizes it. A third deactivate right after comes within a second and changes
            // nothing.
            call(tree, typeof(Control), "OnKeyDown", new KeyEventArgs(Keys.Alt | Keys.X));
            call(form, typeof(Form), "OnDeactivate", EventArgs.Empty);
            Assert.Equal(FormWindowState.Normal, form.WindowState);

            call(form, typeof(Form), "OnDeactivate", EventArgs.Empty);
            Assert.Equal(FormWindowState.Minimized, form.WindowState);
            form.WindowState = FormWindowState.Normal;
            call(form, typeof(Form), "OnDeactivate", EventArgs.Empty);
            Assert.Equal(FormWindowState.Normal, form.WindowState);
        }

        [Fact]
        public void ShortcutAddedToProgramsShowsAfterTheReload()
        {
            show();
            File.Copy(TestData.Lnk("launch"), programs + "/Added.lnk");
            // WaitFor polls up to 200 times every 50 ms, about ten seconds, which gives the reload
            // time to show the added shortcut.
            TestData.WaitFor(() => tree.Nodes.Count == 3);
            Assert.Equal(new[] { "Added", "Launch", "Tools" }, tree.Nodes.Cast<AppNode>().Select(n => n.name));
        }
    }
}
