/*
 * Builds a tree of folder and shortcut entries, each with a cleaned-up display name, resolved
 * paths, launch settings and an icon. The constructor fixes the name first, then calls
 * setLinkItems to read a .lnk through the Windows Script Host shortcut object, then setIcon, which
 * depends on the iconFile that setLinkItems just set. When a 32-bit process runs on a 64-bit OS,
 * system32 paths are rewritten to sysnative, and missing "program files (x86)" paths fall back to
 * "program files". clean works recursively on a folder: it merges folders with the same name,
 * drops duplicate files and sorts the children with CompareTo.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace AllPrograms
{
    public class AppNode : TreeNode, IComparable
    {
        /// <summary>
        /// name is the display name without padding, and file is the node's own path. iconFile and
        /// sourceFile are lowercased, resolved paths that setLinkItems sets only when they exist on
        /// disk; otherwise they are null.
        /// </summary>
        public string name, file, iconFile, sourceFile;
        /// <summary>
        /// omit is set for a few shortcut targets in setLinkItems. openFolder is set when the
        /// shortcut's target turns out to be a directory.
        /// </summary>
        public bool omit, folder, openFolder;
        public Icon icon;
        public string arguments, workingDir;
        /// <summary>
        /// Raw TargetPath of the shortcut, kept unexpanded and with its original case.
        /// </summary>
        public string target;

        /// <summary>
        /// Appended to Text only; comparisons and merging use name, which never carries the
        /// padding.
        /// </summary>
        public static string SPACE = "    ";

        /// <summary>
        /// Flat list of pairs: each even index is an exact, case-sensitive name to match and the
        /// next index is its replacement, e.g. "services" becomes "Services". The length must stay
        /// even, or the i + 1 lookup runs past the end.
        /// </summary>
        public static string[] Alternates = { "dfrgui", "Disk Defragmenter", "computer", "Computer",
            "services", "Services", "displayswitch", "Connect to a Projector",
            "Immersive Control Panel", "Control Panel" };

        public AppNode(string name, string file, bool folder)
        {
            // The spaces at the end make the name more readable.
            Text = name + SPACE;

            this.name = name;
            // The match ignores case but applies only to folders, so "STARTUP" and "startup"
            // folders both display as "Startup" and can later merge in clean.
            if (folder && name.ToLower().Equals("startup"))
            {
                this.name = "Startup";
                Text = this.name + SPACE;
            }

            // Some programs have better names than the ones listed in the folders.
            for (int i = 0; i < Alternates.Length; i += 2)
            {
                // The match tests the original argument, not this.name, and the loop does not stop
                // at the first hit, so a later matching pair would win.
                if (name.Equals(Alternates[i]))
                {
                    this.name = Alternates[i + 1];
                    Text = this.name + SPACE;
                }
            }

            this.file = file;
            this.folder = folder;
            openFolder = false;
            omit = false;

            // Must run before setIcon, because setIcon reads the iconFile that this call fills in.
            setLinkItems();
            setIcon();
        }

        /// <summary>
        /// Every child must be an AppNode, or the casts throw. A folder's children are cleared and
        /// rebuilt from the collected list, so the original order is lost.
        /// </summary>
        public void clean()
        {
            // Eliminate duplicates and sort contents of all folders.

            if (!folder) return;

            // Copy the child nodes.
            ArrayList children = new ArrayList();
            for (int i = 0; i < Nodes.Count; i++)
            {
                children.Add(Nodes[i]);
            }

            // Rebuild children array for this folder - eliminate duplicates.
            Nodes.Clear();
            ArrayList unique = new ArrayList();
            for (int i = 0; i < children.Count; i++)
            {
                AppNode an1 = (AppNode)children[i];
                int j = 0;
                bool found = false;
                while (j < unique.Count && !found)
                {
                    // Two entries count as duplicates only when the name matches exactly
                    // (case-sensitive) and both are folders or both are files. A duplicate
                    // folder's children move into the first folder, and the duplicate node itself
                    // is dropped.
                    AppNode an2 = (AppNode)unique[j];
                    // folders can be equal. If folders are equal, merge them.
                    // If files are equal, drop the duplicate.
                    if (an2.name.Equals(an1.name) && an2.folder == an1.folder)
                    {
                        if (an1.folder)
                        {
                            for (int k = 0; k < an1.Nodes.Count; k++)
                            {
                                an2.Nodes.Add(an1.Nodes[k]);
                            }
                        }
                        found = true;
                    }
                    j++;
                }
                if (!found)
                {
                    unique.Add(an1);
                }
            }

            // sort the children
            unique.Sort();

            // The recursion runs after the merge, so merged contents are cleaned too: two "Tools"
            // folders that each hold a file "A" end up as one "Tools" folder with a single "A".
            for (int i = 0; i < unique.Count; i++)
            {
                AppNode an = (AppNode)unique[i];
                // clean the children
                an.clean();
                Nodes.Add(an);
            }
        }

        /// <summary>
        /// Files sort before folders. Within each group the order is by lowercased name, so a file
        /// "b" comes before a folder "A", and "apple" comes before "Banana".
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            AppNode tn = (AppNode)obj;
            if (folder && !tn.folder)
                return 1;
            if (!folder && tn.folder)
                return -1;
            return name.ToLower().CompareTo(tn.name.ToLower());
        }

        /// <summary>
        /// A null or empty aString yields "", not null. The search is case-sensitive, so callers
        /// lowercase paths before passing lowercase patterns. For example,
        /// "c:\\windows\\system32\\x.exe" with "\\system32\\" becomes
        /// "c:\\windows\\sysnative\\x.exe".
        /// </summary>
        public string replaceFirst(string aString, string oldValue, string newValue)
        {
            // replaces the first occurrence of oldValue in aString by newValue
            if (string.IsNullOrEmpty(aString))
                return string.Empty;
            if (string.IsNullOrEmpty(oldValue))
                return aString;
            if (string.IsNullOrEmpty(newValue))
                newValue = string.Empty;
            int idx = aString.IndexOf(oldValue);
            if (idx < 0)
                return aString; // there is no occurrence of oldValue in aString
            return aString.Remove(idx, oldValue.Length).Insert(idx, newValue);
        }

        public void setLinkItems()
        {
            // Get the link items as I need them.
            this.iconFile = null;
            this.sourceFile = null;
            this.arguments = null;

            if (folder) return;
            // Only non-folder .lnk entries get past these checks. workingDir and target are not
            // reset on these early returns.
            if (file == null) return;

            // Nothing to do if this is not a lnk file.
            if (!Path.GetExtension(file).ToLower().Equals(".lnk"))
            {
                return;
            }

            // getTarget returns null only for non-.lnk paths, which the check above has already
            // excluded.
            IWshRuntimeLibrary.IWshShortcut lnk = getTarget(file);

            this.iconFile = lnk.IconLocation;
            if (this.iconFile != null)
            {
                // IconLocation has the form "path,index". The comma is searched for only after the
                // first dot, so "%SystemRoot%\\system32\\shell32.dll,21" becomes
                // "%SystemRoot%\\system32\\shell32.dll". A value with no dot, or one that starts
                // with a dot such as ",0", is dropped.
                int p = this.iconFile.IndexOf('.');
                if (p > 0)
                {
                    // remove the second,n numbering scheme
                    int index = this.iconFile.IndexOf(',', p);
                    if (index > 0)
                    {
                        this.iconFile = this.iconFile.Substring(0, index);
                    }
                }
                else
                {
                    this.iconFile = null;
                }
            }
            if (this.iconFile == null)
            {
                this.iconFile = lnk.TargetPath;
            }
            if (this.iconFile != null)
            {
                this.iconFile = Environment.ExpandEnvironmentVariables(this.iconFile).ToLower();
                // A 32-bit process on 64-bit Windows is redirected from system32 to the 32-bit
                // folder, and the sysnative alias reaches the real system32.
                if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
                {
                    this.iconFile = replaceFirst(this.iconFile, "\\system32\\", "\\sysnative\\");
                    this.iconFile = replaceFirst(this.iconFile, "/system32/", "/sysnative/");
                }
                // If the path is not found, the 64-bit program files location is tried once; if
                // neither exists, the icon path is discarded.
                if (!File.Exists(this.iconFile))
                {
                    this.iconFile = replaceFirst(this.iconFile, "\\program files (x86)\\", "\\program files\\");
                    this.iconFile = replaceFirst(this.iconFile, "/program files (x86)/", "/program files/");
                    if (!File.Exists(this.iconFile))
                    {
                        this.iconFile = null;
                    }
                }
            }

            this.sourceFile = lnk.TargetPath;
            if (this.sourceFile != null)
            {
                // there are lnk files with null for a target and an encoded source file in the icon
                if (sourceFile.Equals(""))
                {
                    string iconLocation = lnk.IconLocation;
                    int exeIndex = iconLocation.ToLower().LastIndexOf(".exe");
                    if (exeIndex < 0)
                    {
                        sourceFile = null;
                    }
                    else
                    {
                        sourceFile = iconLocation.Substring(0, exeIndex + 4);
                    }
                }
                if (this.sourceFile != null)
                {
                    this.sourceFile = Environment.ExpandEnvironmentVariables(this.sourceFile).ToLower();
                    if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
                    {
                        this.sourceFile = replaceFirst(this.sourceFile, "\\system32\\", "\\sysnative\\");
                        this.sourceFile = replaceFirst(this.sourceFile, "/system32/", "/sysnative/");
                    }
                    // A directory target is not a runnable file, so it only sets openFolder and
                    // clears sourceFile; the same test repeats after the program files fallback.
                    if (Directory.Exists(this.sourceFile))
                    {
                        openFolder = true;
                        this.sourceFile = null;
                    }
                    if (this.sourceFile != null && !File.Exists(this.sourceFile))
                    {
                        this.sourceFile = replaceFirst(this.sourceFile, "\\program files (x86)\\", "\\program files\\");
                        this.sourceFile = replaceFirst(this.sourceFile, "/program files (x86)/", "/program files/");
                        if (Directory.Exists(this.sourceFile))
                        {
                            openFolder = true;
                            this.sourceFile = null;
                        }
                        else if (!File.Exists(this.sourceFile))
                        {
                            this.sourceFile = null;
                        }
                    }
                }
            }
            // The path is already lowercased, so these suffix checks keep only .exe and .msc
            // sources, whatever their original case.
            if (this.sourceFile != null && !this.sourceFile.EndsWith(".exe") && !this.sourceFile.EndsWith(".msc"))
            {
                this.sourceFile = null;
            }
            if (this.sourceFile != null)
            {
                // Paths inside an installer folder whose next component starts with "{" are
                // discarded.
                if (this.sourceFile.Contains("\\installer\\{") || this.sourceFile.Contains("/installer/{"))
                {
                    this.sourceFile = null;
                }
            }

            if (lnk.Arguments.Length > 0)
            {
                this.arguments = lnk.Arguments;
            }
            else
            {
                this.arguments = null;
            }

            // The EndsWith checks cover a working directory given without a trailing separator,
            // e.g. "c:\\windows\\system32" becomes "c:\\windows\\sysnative". The replacements that
            // follow cover system32 in the middle of a path. If neither the path nor its program
            // files fallback exists, workingDir becomes null.
            if (lnk.WorkingDirectory.Length > 0)
            {
                this.workingDir = lnk.WorkingDirectory;
                this.workingDir = Environment.ExpandEnvironmentVariables(this.workingDir).ToLower();
                if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
                {
                    if (this.workingDir.EndsWith(":\\windows\\system32"))
                    {
                        this.workingDir = replaceFirst(this.workingDir, ":\\windows\\system32", ":\\windows\\sysnative");
                    }
                    if (this.workingDir.EndsWith(":/windows/system32"))
                    {
                        this.workingDir = replaceFirst(this.workingDir, ":/windows/system32", ":/windows/sysnative");
                    }
                    this.workingDir = replaceFirst(this.workingDir, "\\system32\\", "\\sysnative\\");
                    this.workingDir = replaceFirst(this.workingDir, "/system32/", "/sysnative/");
                }
                if (!Directory.Exists(this.workingDir))
                {
                    this.workingDir = replaceFirst(this.workingDir, "\\program files (x86)\\", "\\program files\\");
                    this.workingDir = replaceFirst(this.workingDir, "/program files (x86)/", "/program files/");
                    if (!Directory.Exists(this.workingDir))
                    {
                        this.workingDir = null;
                    }
                }
            }
            else
            {
                this.workingDir = null;
            }

            this.target = lnk.TargetPath;
            // The tests are case-insensitive. A null target leaves omit as it was (false from the
            // constructor).
            if (this.target != null)
            {
                bool fileManager = this.target.ToLower().Contains(":\\windows\\filemanager\\") || this.target.ToLower().Contains(":/windows/filemanager/");
                bool camera = this.target.ToLower().Contains(":\\windows\\camera\\") || this.target.ToLower().Contains(":/windows/camera/");
                bool helpPane = this.target.ToLower().EndsWith(":\\windows\\helppane.exe") || this.target.ToLower().EndsWith(":/windows/helppane.exe");

                omit = fileManager || camera || helpPane;
            }
        }

        /// <summary>
        /// The icon comes from iconFile when that file exists; if extraction from it throws, the
        /// entry's own file is used. Any failure on that path falls through to the outer catch and
        /// the bundled question icon.
        /// </summary>
        public void setIcon()
        {
            if (!folder)
            {
                try
                {
                    if (this.iconFile != null && File.Exists(this.iconFile))
                    {
                        // Note that icons are available in
                        // sysnative for system32 on 64 bit
                        try
                        {
                            this.icon = Icon.ExtractAssociatedIcon(this.iconFile);
                        }
                        catch (Exception)
                        {
                            // getting an error linking to an ico file
                            // just use the file itself
                            this.icon = Icon.ExtractAssociatedIcon(this.file);
                        }
                    }
                    else
                    {
                        this.icon = Icon.ExtractAssociatedIcon(this.file);
                    }
                }
                catch (Exception)
                {
                    // Use the default icon
                    this.icon = Properties.Resources.question_icon;
                }
            }
            else
            {
                // don't care about icons for folders
                icon = null;
            }
        }

        /// <summary>
        /// Returns null for any path that is not a .lnk. The "as" cast also yields null if the
        /// object returned is not an IWshShortcut.
        /// </summary>
        public static IWshRuntimeLibrary.IWshShortcut getTarget(string fi)
        {
            if (Path.GetExtension(fi).ToLower().Equals(".lnk"))
            {
                // CreateShortcut on an existing .lnk path reads that shortcut.
                IWshRuntimeLibrary.IWshShell sh = new IWshRuntimeLibrary.WshShell();
                IWshRuntimeLibrary.IWshShortcut lnk = sh.CreateShortcut(fi) as IWshRuntimeLibrary.IWshShortcut;
                return lnk;
            }
            return null;
        }
    }
}
