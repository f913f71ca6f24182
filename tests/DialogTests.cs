using System.IO;
using System.Text;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Tar;
using Xunit;

public class DialogTests
{
    // Runs the action once the modal dialog is on screen, as a user's click would.
    static DialogResult ShowAndDo(Form dialog, System.Action action)
    {
        dialog.Shown += (s, e) => dialog.BeginInvoke(action);
        return dialog.ShowDialog();
    }

    [Fact]
    public void SelectionDialogReturnsTheChosenItem()
    {
        using (SelectionDialog dialog = new SelectionDialog())
        {
            dialog.SetItems(new string[] { "first", "second" });
            Assert.Equal("first", dialog.SelectedValueBox.Text);

            DialogResult result = ShowAndDo(dialog, () => { dialog.SelectedValueBox.SelectedIndex = 1; dialog.OkButton.PerformClick(); });

            Assert.Equal(DialogResult.OK, result);
            Assert.Equal("second", dialog.SelectedValueBox.Text);
        }
    }

    [Fact]
    public void PasswordDialogGivesPasswordAndRemember()
    {
        using (PasswordDialog2 dialog = new PasswordDialog2())
        {
            dialog.SetMessage("profile");
            DialogResult result = ShowAndDo(dialog, () => { dialog.PasswordBox.Text = "secret"; dialog.OptionCheckBox.Checked = true; dialog.OkButton.PerformClick(); });

            Assert.Equal(DialogResult.OK, result);
            Assert.Equal("profile", dialog.MessageLabel.Text);
            Assert.Equal("secret", dialog.PasswordBox.Text);
            Assert.True(dialog.OptionCheckBox.Checked);
        }
    }

    [Fact]
    public void CertificateCancelRefuses()
    {
        using (CertificateForm dialog = new CertificateForm())
        {
            dialog.ha("127.0.0.1", null);
            Assert.Contains("127.0.0.1", dialog.MessageLabel.Text);
            Assert.Equal(DialogResult.Cancel, ShowAndDo(dialog, () => dialog.CloseButton.PerformClick()));
        }
    }

    [Fact]
    public void TarEntriesAreListedAndExtractedIntoTheCurrentFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(folder);
        string tarPath = Path.Combine(folder, "bundle.tar");
        using (FileStream output = File.Create(tarPath))
        using (TarOutputStream tar = new TarOutputStream(output, Encoding.UTF8))
        {
            byte[] data = Encoding.UTF8.GetBytes("remote host 1194");
            TarEntry entry = TarEntry.CreateTarEntry("bundle/one.conf");
            entry.Size = data.Length;
            tar.PutNextEntry(entry);
            tar.Write(data, 0, data.Length);
            tar.CloseEntry();
        }
        string previous = Directory.GetCurrentDirectory();
        Directory.SetCurrentDirectory(folder);
        try
        {
            var entries = dq.blc(tarPath);
            Assert.Equal("bundle/one.conf", entries[0].bnk());
            Assert.Equal("remote host 1194", File.ReadAllText(Path.Combine(folder, "bundle", "one.conf")));
        }
        finally
        {
            Directory.SetCurrentDirectory(previous);
            Directory.Delete(folder, true);
        }
    }
}
