/*
 * Builds a dialog that shows the fields of one AppNode as labelled lines in a single read-only
 * text box that fills the client area, with the node's name as the window title.
 */
using System.Drawing;
using System.Windows.Forms;

namespace AllPrograms
{
    /// <summary>
    /// Shows every field of one AppNode, read-only, in a modal dialog titled with its name.
    /// </summary>
    public class DiagnosticForm : Form
    {
        public DiagnosticForm(AppNode node)
        {
            Text = node.name;
            ClientSize = new Size(480, 200);
            StartPosition = FormStartPosition.CenterScreen;

            TextBox details = new TextBox();
            details.Multiline = true;
            details.ReadOnly = true;
            details.ScrollBars = ScrollBars.Both;
            // With word wrap off and both scroll bars on, each field stays on one line, so a long
            // path scrolls sideways instead of breaking.
            details.WordWrap = false;
            details.Dock = DockStyle.Fill;
            // Lines are joined with \r\n, the break a Windows text box shows; a null field
            // concatenates as empty text after its label.
            details.Text = "name: " + node.name + "\r\nfile: " + node.file
                + "\r\nsourceFile: " + node.sourceFile + "\r\niconFile: " + node.iconFile
                + "\r\ntarget: " + node.target + "\r\narguments: " + node.arguments
                + "\r\nworkingDir: " + node.workingDir + "\r\nfolder: " + node.folder
                + "\r\nopenFolder: " + node.openFolder + "\r\nomit: " + node.omit;
            Controls.Add(details);
        }
    }
}
