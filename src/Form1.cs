/*
 * Shows the programs of the common and current-user Start Menus as an owner-drawn tree in a
 * borderless tool window that starts minimized at the screen's bottom-left and minimizes itself
 * again when it loses focus. A LoadActivity fills the tree on a background thread at startup, and
 * two FileSystemWatchers restart a five-second timer on each create or delete, so a burst of
 * changes causes a single reload. Selecting a folder toggles it, and selecting a program minimizes
 * the form and launches it through the shell. Right-clicking a program builds a context menu whose
 * items carry the node in their Tag, while holding Alt+X turns a right-click into a diagnostic
 * dialog.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Drawing;

namespace AllPrograms
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Set on construction and on each focus loss; the next AfterSelect is then swallowed and
        /// only clears the selection, so the first selection after the window comes back opens
        /// nothing.
        /// </summary>
        private bool firstView;
        private Font appFont;
        private Icon folderOpenIcon;
        private Icon folderCloseIcon;

        /// <summary>
        /// WinForms timers, so both Tick handlers run on the UI thread.
        /// </summary>
        private Timer focusTimer, fileSystemTimer;

        /// <summary>
        /// True for one second after lostFocus minimizes the window, which blocks a second
        /// automatic minimize in that span; focusTimerEvent resets it.
        /// </summary>
        private bool focusMemory;
        /// <summary>
        /// Set by lostFocus just before minimizing and consumed by WndProc to drop one matching
        /// system command; it is also cleared when focusTimer ticks.
        /// </summary>
        private volatile bool minimizing;

        /// <summary>
        /// Its load method runs on a new thread both at startup and on every debounced file-system
        /// reload.
        /// </summary>
        private LoadActivity loadActivity;
        /// <summary>
        /// Kept so the previous menu can be disposed when the next right-click builds a new one.
        /// </summary>
        private ContextMenu contextMenu;

        // components for live Start Menu updates
        private FileSystemWatcher fswCommon, fswLocal;

        // controls tree diagnostic information
        private bool diagnostic;

        public Form1()
        {
            InitializeComponent();
            Text = string.Empty;
            ControlBox = false;
            FormBorderStyle = FormBorderStyle.SizableToolWindow;

            // load the common and current-user apps
            loadActivity = new LoadActivity(appTreeView, loadingLabel);
            // The load runs off the UI thread so the form appears at once; until then the label
            // reads "Loading...".
            new System.Threading.Thread(new System.Threading.ThreadStart(loadActivity.load)).Start();

            // tree view stuff
            appTreeView.DrawMode = TreeViewDrawMode.OwnerDrawAll;
            // OwnerDrawAll makes appTreeView_DrawNode paint every row, and it casts each node to
            // AppNode, as do the select and mouse handlers, so every node in the tree must be an
            // AppNode.
            appTreeView.DrawNode += new DrawTreeNodeEventHandler(appTreeView_DrawNode);
            appTreeView.AfterSelect += new TreeViewEventHandler(appTreeView_AfterSelect);
            appTreeView.MouseUp += new MouseEventHandler(appTreeView_MouseUp);
            // The two key handlers keep diagnostic mode on only while Alt+X is held.
            appTreeView.KeyDown += new KeyEventHandler(treeKeyDown);
            appTreeView.KeyUp += new KeyEventHandler(treeKeyUp);

            // other vars
            firstView = true;
            diagnostic = false;
            var fontFamily = new FontFamily("Microsoft Sans Serif");
            // Node text uses this 9-point font, not the 9.75-point font set on the tree itself.
            appFont = new Font(fontFamily, 9, FontStyle.Regular);
            folderOpenIcon = Properties.Resources.folder_opened_icon;
            folderCloseIcon = Properties.Resources.folder_closed_icon;

            // system tray
            Deactivate += lostFocus;
            focusTimer = new Timer();
            // Length of the window after an automatic minimize during which focus loss won't
            // minimize again.
            focusTimer.Interval = 1000;
            focusTimer.Tick += focusTimerEvent;
            focusMemory = false;

            // start off the screen bottom left
            int height = Screen.FromControl(this).WorkingArea.Height;
            // Places the form's bottom edge on the working area's bottom; with a 1040-pixel
            // working area and a 461-pixel form, Y is 579.
            Location = new Point(0, height - Height);

            // this minimizes the program on load
            WindowState = FormWindowState.Minimized;

            // filesystem watcher-related events
            fswCommon = new FileSystemWatcher();
            fswCommon.Path = LoadActivity.getProgramsDir(LoadActivity.CSIDL_COMMON_STARTMENU);
            fswCommon.Created += fileSystemChanged;
            fswCommon.Deleted += fileSystemChanged;
            fswCommon.IncludeSubdirectories = true;
            // An empty filter watches all files; only Created and Deleted are handled, so renames
            // and content edits trigger no reload.
            fswCommon.Filter = "";
            fswLocal = new FileSystemWatcher();
            fswLocal.Path = LoadActivity.getProgramsDir(LoadActivity.CSIDL_STARTMENU);
            fswLocal.Created += fileSystemChanged;
            fswLocal.Deleted += fileSystemChanged;
            fswLocal.IncludeSubdirectories = true;
            fswLocal.Filter = "";
            fileSystemTimer = new Timer();
            // Debounce delay: each change restarts this countdown, and the tree reloads only after
            // five quiet seconds.
            fileSystemTimer.Interval = 5000;
            fileSystemTimer.Tick += fileSystemTimerEvent;
            // Raising starts only after fileSystemTimer exists, because fileSystemChanged restarts
            // it.
            fswCommon.EnableRaisingEvents = true;
            fswLocal.EnableRaisingEvents = true;
        }
        private void focusTimerEvent(object o, EventArgs e)
        {
            // Ends the one-second guard: the next focus loss may minimize again, and an unconsumed
            // minimizing flag can't swallow a later message.
            focusMemory = false;
            minimizing = false;
            focusTimer.Stop();
        }
        private void lostFocus(object o, EventArgs e) // uses TreeView select reset process, should not get exceptions
        {
            firstView = true;
            // While diagnostic is set, as when the diagnostic dialog takes focus after an Alt+X
            // right-click, focus loss only clears the flag and leaves the window open.
            if(diagnostic)
            {
                diagnostic = false;
                return;
            }
            diagnostic = false;
            // Clearing the selection lets the same node be picked again later and raise
            // AfterSelect.
            appTreeView.SelectedNode = null;
            // minimizing is set before WindowState changes so WndProc can drop the next matching
            // system command, and the timer restart opens the one-second window in which
            // focusMemory blocks a repeat.
            if (!focusMemory && WindowState != FormWindowState.Minimized)
            {
                minimizing = true;
                focusMemory = true;
                WindowState = FormWindowState.Minimized;
                focusTimer.Stop();
                focusTimer.Start();
            }
        }
        protected override void WndProc(ref Message message)
        {
            // A system command with this WParam is dropped only while minimizing is set, so just
            // the first one after lostFocus minimized the window is lost; clearing the flag lets
            // later ones through.
            if (message.Msg == 0x0112 && (int)message.WParam == 0xF120)
            {
                if(minimizing)
                {
                    minimizing = false;
                    return;
                }
            }
            // Hit-test messages never reach the base handling.
            if(message.Msg == 0x0084) // WM_NCHITTEST
            {
                return;
            }
            
            base.WndProc(ref message);
        }
        private void fileSystemChanged(Object source, FileSystemEventArgs e)
        {
            // Watcher events arrive on a worker thread, so the timer restart is marshalled to the
            // UI thread; with changes at 0, 2 and 4 seconds, the reload starts at 9 seconds.
            this.Invoke((MethodInvoker)delegate {
                fileSystemTimer.Stop();
                fileSystemTimer.Start();
            });
        }
        private void fileSystemTimerEvent(Object o, EventArgs e)
        {
            // Stopping first makes each burst of changes fire just one reload, which runs on a new
            // thread like the startup load.
            fileSystemTimer.Stop();
            new System.Threading.Thread(new System.Threading.ThreadStart(loadActivity.load)).Start(); // load new TreeNodes
        }
        // the draw node method
        private void appTreeView_DrawNode(object sender, DrawTreeNodeEventArgs e)
        {
            var node = (AppNode)e.Node;
            // Each level indents 20 pixels; at level 2 with X 0 and row height 18, the 16x16 icon
            // sits at x 40, one pixel down, and text starts at x 58.
            int indentLevel = 20 * node.Level;
            int indent = e.Bounds.X + indentLevel;
            
            Icon drawn = node.icon;
            // Folders ignore node.icon and show the open or closed icon by expansion state;
            // nothing is drawn for selected or focused state.
            if (node.folder)
            {
                if (node.IsExpanded)
                    drawn = folderOpenIcon;
                else
                    drawn = folderCloseIcon;
            }

            var iconPoint = new Point(indent, e.Bounds.Y + 1);
            var iconBounds = new Rectangle(iconPoint, new Size((e.Bounds.Height - 2), (e.Bounds.Height - 2)));
            e.Graphics.DrawIcon(drawn, iconBounds);

            var newEntryBounds = new Rectangle(new Point((indent + e.Bounds.Height), e.Bounds.Y), new Size(e.Bounds.Width - e.Bounds.Height, e.Bounds.Height));
            TextRenderer.DrawText(e.Graphics, node.name, appFont, newEntryBounds, Color.Black, Color.Empty, TextFormatFlags.VerticalCenter);
        }
        // action when a node is selected
        private void appTreeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Swallows the first selection after construction or focus loss (see firstView).
            if (firstView)
            {
                appTreeView.SelectedNode = null;
                firstView = false;
                return;
            }
            if (e.Node == null)
            {
                return;
            }
            var node = (AppNode)e.Node;
            if (node.folder)
            {
                if (node.IsExpanded)
                    node.Collapse();
                else
                    node.Expand();
            }
            else
            {
                // The form minimizes before launching, whether or not the launch succeeds; any
                // launch exception is swallowed with no message.
                WindowState = FormWindowState.Minimized;
                // Without a source file the node's own file is shell-executed; otherwise its
                // source file is run with the node's arguments and working directory when they are
                // set.
                if (node.sourceFile == null)
                {
                    // URL file, i.e. a shortcut website for an application or an application in its own working dir
                    try
                    {
                        var process = new Process()
                        {
                            StartInfo = { FileName = node.file, UseShellExecute = true }
                        };
                        process.Start();
                    }
                    catch (Exception)
                    {
                        // file cannot be found
                    }
                }
                else
                {
                    try
                    {
                        var process = new Process();
                        process.StartInfo.FileName = node.sourceFile;
                        if (node.arguments != null)
                            process.StartInfo.Arguments = node.arguments;
                        if (node.workingDir != null)
                            process.StartInfo.WorkingDirectory = node.workingDir;
                        process.StartInfo.UseShellExecute = true;
                        process.Start();
                    }
                    catch (Exception)
                    {
                        // file cannot be found
                    }
                }
            }
            // Leaves nothing selected, so clicking the same program again raises a new selection.
            appTreeView.SelectedNode = null;
        }
        public void appTreeView_MouseUp(object sender, MouseEventArgs e)
        {
            
            if (e.Button.Equals(MouseButtons.Right))
            {
                // GetNodeAt returns null when the click misses every node.
                var node = (AppNode)appTreeView.GetNodeAt(e.Location);
                if (node == null)
                {
                    return;
                }
                // Diagnostic mode takes precedence and opens for folders too; without it folders
                // get no menu.
                if(diagnostic)
                {
                    diagnosticAction(node);
                    return;
                }
                if (node.folder)
                {
                    return;
                }
                // The previous menu is closed by now; disposing it frees its native menu handles.
                if (contextMenu != null)
                    contextMenu.Dispose();
                contextMenu = new ContextMenu();

                var toDesktop = new MenuItem("Copy to Desktop", toDesktop_Action);
                toDesktop.Tag = node;
                contextMenu.MenuItems.Add(toDesktop);

                var toTaskBar = new MenuItem("Pin to Task Bar", toTaskBar_Action);
                toTaskBar.Tag = node;
                contextMenu.MenuItems.Add(toTaskBar);

                contextMenu.MenuItems.Add(new MenuItem("-"));

                // Open file location appears only when the node has a source file, since that
                // handler selects sourceFile in Explorer.
                if(node.sourceFile != null)
                {
                    var openFileLocation = new MenuItem("Open file location", openFileLocation_Action);
                    openFileLocation.Tag = node;
                    contextMenu.MenuItems.Add(openFileLocation);
                }
                var openLinkLocation = new MenuItem("Open link location", openLinkLocation_Action);
                openLinkLocation.Tag = node;
                contextMenu.MenuItems.Add(openLinkLocation);

                contextMenu.Show(appTreeView, e.Location);
            }
        }

        // the next several methods are the context menu items
        public void toDesktop_Action(object sender, EventArgs e)
        {
            if (sender.GetType() != typeof(MenuItem))
            {
                return;
            }
            MenuItem menuItem = sender as MenuItem;
            if (menuItem == null)
            {
                return;
            }
            if (menuItem.Tag.GetType() != typeof(AppNode))
            {
                return;
            }
            var node = menuItem.Tag as AppNode;
            if (node == null)
            {
                return;
            }
            var desktopFolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            // The node's file itself is copied under its own name; if taken, "App.lnk" becomes
            // "App - Copy.lnk", then "App - Copy (2).lnk" up to "(99)", and if every name is taken
            // nothing is copied.
            var newDesktopLinkPath = Path.Combine(desktopFolder, Path.GetFileName(node.file));
            var newDesktopFile = new FileInfo(newDesktopLinkPath);
            var directory = newDesktopFile.Directory.FullName;
            var fileNameAdd = Path.GetFileNameWithoutExtension(newDesktopLinkPath);
            var fileEx = Path.GetExtension(newDesktopLinkPath);
            bool copyExists = System.IO.File.Exists(newDesktopLinkPath);
            for (int i = 1; copyExists && i < 100; i++)
            {
                var tryAddon = fileNameAdd + " - Copy" + fileEx;
                if (i > 1)
                {
                    tryAddon = fileNameAdd + " - Copy (" + i + ")" + fileEx;
                }
                newDesktopLinkPath = Path.Combine(directory, tryAddon);
                copyExists = System.IO.File.Exists(newDesktopLinkPath);
            }
            if (!copyExists)
            {
                System.IO.File.Copy(node.file, newDesktopLinkPath);
            }
        }
        private void toTaskBar_Action(object sender, EventArgs e)
        {
            if (sender.GetType() != typeof(MenuItem))
            {
                return;
            }
            MenuItem menuItem = sender as MenuItem;
            if (menuItem == null)
            {
                return;
            }
            if (menuItem.Tag.GetType() != typeof(AppNode))
            {
                return;
            }
            var node = menuItem.Tag as AppNode;
            if (node == null)
            {
                return;
            }
            // The source file is pinned when the node has one; otherwise the node's own file is.
            if (node.sourceFile == null)
            {
                PinUnpinTaskBar(node.file, true);
            }
            else
            {
                PinUnpinTaskBar(node.sourceFile, true);
            }
        }
        private void PinUnpinTaskBar(string filePath, bool pin)
        {
            // A missing file, such as a target deleted since the tree was loaded, pins nothing.
            if (!System.IO.File.Exists(filePath))
            {
                return;
            }
            // Uses the shell's COM automation object through late binding, looking the file up by
            // folder and name to list its verbs.
            dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("Shell.Application"));
            string path = System.IO.Path.GetDirectoryName(filePath);
            string fileName = System.IO.Path.GetFileName(filePath);

            dynamic directory = shell.NameSpace(path);
            dynamic link = directory.ParseName(fileName);

            dynamic verbs = link.Verbs();
            for (int i = 0; i < verbs.Count(); i++)
            {
                dynamic verb = verbs.Item(i);
                // Verb names are matched after removing "&" accelerator marks and lowercasing,
                // against these English names only; pin chooses which verb runs, and every
                // matching verb is invoked.
                string verbName = verb.Name.Replace("&", string.Empty).ToLower();
                if ((pin && verbName.Equals("pin to taskbar"))
                    || (!pin && verbName.Equals("unpin from taskbar")))
                {
                    verb.DoIt();
                }
            }
            // Only drops this method's reference to the COM object.
            shell = null;
        }
        private void openFileLocation_Action(object sender, EventArgs e)
        {
            if (sender.GetType() != typeof(MenuItem))
            {
                return;
            }
            MenuItem menuItem = sender as MenuItem;
            if (menuItem == null)
            {
                return;
            }
            if (menuItem.Tag.GetType() != typeof(AppNode))
            {
                return;
            }
            var node = menuItem.Tag as AppNode;
            if (node == null)
            {
                return;
            }

            // Opens Explorer with the source file selected, while openLinkLocation_Action selects
            // the node's own file.
            Process.Start("explorer.exe", "/select, \"" + node.sourceFile + "\"");
        }
        private void openLinkLocation_Action(object sender, EventArgs e)
        {
            if (sender.GetType() != typeof(MenuItem))
            {
                return;
            }
            MenuItem menuItem = sender as MenuItem;
            if (menuItem == null)
            {
                return;
            }
            if (menuItem.Tag.GetType() != typeof(AppNode))
            {
                return;
            }
            var node = menuItem.Tag as AppNode;
            if (node == null)
            {
                return;
            }

            Process.Start("explorer.exe", "/select, \"" + node.file + "\"");
        }
        private void diagnosticAction(AppNode node)
        {
            DiagnosticForm diagnosticForm = new DiagnosticForm(node);
            // Modal, so it blocks until closed; the focus loss it causes is ignored because
            // diagnostic is still set.
            diagnosticForm.ShowDialog();
        }

        // other key press events
        private void treeKeyDown(object sender, KeyEventArgs e)
        {
            // Each key-down recomputes the flag, so it stays true only while the latest key-down
            // is X with Alt held, and any key-up clears it; the right-click must come while both
            // keys are down.
            diagnostic = e.Modifiers.HasFlag(Keys.Alt) && e.KeyCode.Equals(Keys.X);
        }
        private void treeKeyUp(object sender, KeyEventArgs e)
        {
            diagnostic = false;
        }
    }
}
