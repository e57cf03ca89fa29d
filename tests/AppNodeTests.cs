/*
 * Checks AppNode against the shortcuts in the Data folder, whose targets point into TestData.Dir.
 * The tests cover how a shortcut resolves to source file, arguments, working folder and icon, and
 * which targets get no source file, open as folders or are omitted. They also cover how clean
 * merges and orders nodes. xUnit builds a new instance for each test, so the constructor resets
 * Dir before every test.
 */
using System.Linq;
using Xunit;

namespace AllPrograms.Tests
{
    public class AppNodeTests
    {
        public AppNodeTests()
        {
            TestData.Setup();
        }

        private static AppNode shortcut(string name)
        {
            // The last argument false makes a file node, as LoadActivity.addFolder does for each
            // file it finds.
            return new AppNode(name, TestData.Lnk(name), false);
        }

        [Fact]
        public void ShortcutResolvesToTargetArgumentsWorkingFolderAndIcon()
        {
            AppNode node = shortcut("launch");

            Assert.Equal(TestData.Dir + "/launch.exe", node.sourceFile);
            Assert.Equal("one two", node.arguments);
            Assert.Equal(TestData.Dir, node.workingDir);
            // the icon location "launch.exe,3" loses its index
            Assert.Equal(TestData.Dir + "/launch.exe", node.iconFile);
            Assert.False(node.omit || node.openFolder);
        }

        [Fact]
        public void TargetThatIsNoExeOrIsMissingLeavesNoSourceFile()
        {
            Assert.Null(shortcut("text").sourceFile);
            Assert.Null(shortcut("missing").sourceFile);
        }

        [Fact]
        public void FolderTargetOpensAsFolderAndCameraTargetIsOmitted()
        {
            AppNode folder = shortcut("folder");
            Assert.True(folder.openFolder);
            Assert.Null(folder.sourceFile);
            Assert.True(shortcut("camera").omit);
        }

        [Fact]
        public void CleanMergesFoldersOfOneNameAndKeepsAFileBesideAFolderOfItsName()
        {
            AppNode root = new AppNode("Programs", null, true);
            AppNode first = new AppNode("Tools", null, true);
            first.Nodes.Add(new AppNode("a", null, false));
            first.Nodes.Add(new AppNode("b", null, false));
            AppNode second = new AppNode("Tools", null, true);
            second.Nodes.Add(new AppNode("b", null, false));
            second.Nodes.Add(new AppNode("c", null, false));
            second.Nodes.Add(new AppNode("d", null, false));
            // A plain file named Tools sits between two folders of that name; the expected result
            // keeps the file first, then one merged folder holding a to d, with b kept once.
            root.Nodes.AddRange(new AppNode[] { first, new AppNode("Tools", null, false), second });

            root.clean();

            Assert.Equal(new[] { "Tools", "Tools" }, root.Nodes.Cast<AppNode>().Select(n => n.name));
            Assert.False(((AppNode)root.Nodes[0]).folder);
            Assert.Equal(new[] { "a", "b", "c", "d" }, root.Nodes[1].Nodes.Cast<AppNode>().Select(n => n.name));
        }
    }
}
