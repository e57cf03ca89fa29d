using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace AllPrograms
{
    public class LoadActivity
    {
        // Windows' CSIDL values, the same as Environment.SpecialFolder.StartMenu and CommonStartMenu.
        public const int CSIDL_STARTMENU = 0x000B;
        public const int CSIDL_COMMON_STARTMENU = 0x0016;

        private TreeView appTreeView;
        private Label loadingLabel;

        public LoadActivity(TreeView appTreeView, Label loadingLabel)
        {
            this.appTreeView = appTreeView;
            this.loadingLabel = loadingLabel;
        }

        public static string getProgramsDir(int csidl)
        {
            return Path.Combine(Environment.GetFolderPath((Environment.SpecialFolder)csidl), "Programs");
        }

        /// <summary>
        /// Reads the all-users and the current user's Programs folders into one tree, then hands
        /// the top-level nodes to the tree view on its UI thread.
        /// </summary>
        public void load()
        {
            AppNode root = new AppNode("Programs", null, true);
            addFolder(root, getProgramsDir(CSIDL_COMMON_STARTMENU));
            addFolder(root, getProgramsDir(CSIDL_STARTMENU));
            // merge the two menus, drop duplicates and sort
            root.clean();

            TreeNode[] nodes = new TreeNode[root.Nodes.Count];
            root.Nodes.CopyTo(nodes, 0);
            root.Nodes.Clear();

            // Form1 starts this before the form is shown; Invoke needs the tree's handle.
            while (!appTreeView.IsHandleCreated)
            {
                Thread.Sleep(50);
            }
            appTreeView.Invoke((MethodInvoker)delegate {
                appTreeView.Nodes.Clear();
                appTreeView.Nodes.AddRange(nodes);
                loadingLabel.Visible = false;
            });
        }

        private void addFolder(AppNode parent, string dir)
        {
            foreach (string d in Directory.GetDirectories(dir))
            {
                AppNode folder = new AppNode(Path.GetFileName(d), d, true);
                addFolder(folder, d);
                parent.Nodes.Add(folder);
            }
            foreach (string f in Directory.GetFiles(dir))
            {
                // hidden files such as desktop.ini are no programs
                if ((File.GetAttributes(f) & FileAttributes.Hidden) != 0) continue;
                AppNode node = new AppNode(Path.GetFileNameWithoutExtension(f), f, false);
                if (!node.omit)
                {
                    parent.Nodes.Add(node);
                }
            }
        }
    }
}
