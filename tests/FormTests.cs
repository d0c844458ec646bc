using System.Linq;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class FormTests
{
    [Fact]
    public void MenusOpenTheDialogAndExitClosesTheWindow()
    {
        GestureForm form = new GestureForm();
        form.Show();
        ToolStripMenuItem[] menus = form.MainMenuStrip.Items.Cast<ToolStripMenuItem>().ToArray();
        Assert.Equal(new[] { "File", "Tools" }, menus.Select(m => m.Text));
        ToolStripItem[] file = menus[0].DropDownItems.Cast<ToolStripItem>().ToArray();
        Assert.Equal(new[] { "New...", "Exit" }, file.Select(m => m.Text));
        ToolStripItem histogram = menus[1].DropDownItems.Cast<ToolStripItem>().Single();
        Assert.Equal("Histogram", histogram.Text);

        int dialogs = Application.OpenForms.OfType<AboutDialog>().Count();
        file[0].PerformClick();
        histogram.PerformClick();
        Assert.Equal(dialogs + 2, Application.OpenForms.OfType<AboutDialog>().Count());

        file[1].PerformClick();
        Assert.True(form.IsDisposed);
    }
}
