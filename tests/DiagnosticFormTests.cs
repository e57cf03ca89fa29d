/*
 * Builds the dialog for the node of launch.lnk without showing it, and checks the title and that
 * the text box lists the resolved target, arguments and working folder.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace AllPrograms.Tests
{
    public class DiagnosticFormTests
    {
        [Fact]
        public void ShowsTheFieldsOfTheNode()
        {
            TestData.Setup();
            AppNode node = new AppNode("launch", TestData.Lnk("launch"), false);

            using (DiagnosticForm form = new DiagnosticForm(node))
            {
                string details = form.Controls.OfType<TextBox>().Single().Text;
                Assert.Equal("launch", form.Text);
                Assert.Contains("sourceFile: " + TestData.Dir + "/launch.exe", details);
                Assert.Contains("arguments: one two", details);
                Assert.Contains("workingDir: " + TestData.Dir, details);
            }
        }
    }
}
