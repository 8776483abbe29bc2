using System.Windows.Forms;
using Xunit;

namespace NorroVo.Tests
{
    public class WindowJobsTests
    {
        [Fact]
        public void DocumentationOpensOnceAndClosing()
        {
            Ui.Run(() =>
            {
                using (Window w = new Window(Ui.ClosedPort()))
                {
                    w.Show();
                    Ui.Click(w, "buttonDoc_Click");
                    Form doc = Program.m_documentationForm;
                    Assert.True(Program.m_doc_open);
                    Assert.True(doc.Visible);
                    Assert.Contains("-OPEN >> open or update a window", doc.Controls[0].Text);

                    Ui.Click(w, "buttonDoc_Click");
                    Assert.Same(doc, Program.m_documentationForm);

                    doc.Close();
                    Assert.False(Program.m_doc_open);
                }
            });
        }
    }
}
