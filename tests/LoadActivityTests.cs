/*
 * Fills a Programs folder with shortcuts, including a dot-named one, a camera target, a nested
 * folder and two folders whose names differ only in case. It then runs load on the calling thread
 * and checks the top-level order and the merged Startup folder.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace AllPrograms.Tests
{
    public class LoadActivityTests
    {
        [Fact]
        public void LoadReadsProgramsIntoOneSortedMergedTree()
        {
            string programs = TestData.Setup();
            foreach (string name in new[] { "zeta", "Alpha", "dfrgui", "camera", ".hidden", "Beta/x", "startup/a", "StartUp/b" })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(programs + "/" + name));
                File.Copy(TestData.Lnk(name == "camera" ? "camera" : "launch"), programs + "/" + name + ".lnk");
            }
            TreeView tree = new TreeView();
            Label loading = new Label();
            // This creates the tree's handle, so load's wait for IsHandleCreated ends and its
            // Invoke can run.
            tree.CreateControl();

            new LoadActivity(tree, loading).load();

            Assert.Equal(new[] { "Alpha", "Disk Defragmenter", "zeta", "Beta", "Startup" },
                tree.Nodes.Cast<AppNode>().Select(n => n.name));
            Assert.Equal(new[] { "a", "b" }, tree.Nodes[4].Nodes.Cast<AppNode>().Select(n => n.name));
        }
    }
}
