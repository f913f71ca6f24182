using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Tar;
using Xunit;

[Collection("client window")]
public class DialogTests
{
    public DialogTests() => ClientStart.Once();

    static string D(int n) => StringResolver.DecodeString(n);

    // Runs the action once the modal dialog is on screen, as a user's click would. Every form runs on
    // the main window's thread: Mono's X11 driver does not bear two threads with forms at once.
    static DialogResult ShowAndDo(Form dialog, Action action)
    {
        dialog.Shown += (s, e) => dialog.BeginInvoke(action);
        return (DialogResult)AppWindow.Instance.Invoke((Func<DialogResult>)(() => dialog.ShowDialog()));
    }

    // A message of the helper, handled on the main window's thread (its dialogs open there).
    static void Dispatch(ConnectionClient client, string message)
    {
        AppWindow.Instance.Invoke((Action)(() => client.DispatchMessage(message)));
    }

    static bool WaitFor(Func<bool> condition)
    {
        DateTime until = DateTime.Now.AddSeconds(30);
        while (!condition() && DateTime.Now < until) Thread.Sleep(50);
        return condition();
    }

    // Answers, as a user would, each dialog of type T that the code opens on its own, and counts them.
    sealed class Answerer<T> : IDisposable where T : Form
    {
        public int Count;
        readonly HashSet<Form> seen = new HashSet<Form>();
        readonly System.Threading.Timer timer;

        public Answerer(Action<T> answer) => timer = new System.Threading.Timer(_ =>
        {
            try
            {
                foreach (T form in Application.OpenForms.OfType<T>().ToList())
                    if (form.IsHandleCreated && form.Visible && seen.Add(form)) { form.BeginInvoke((Action)(() => answer(form))); Interlocked.Increment(ref Count); }
            }
            catch (InvalidOperationException) { }
        }, null, 100, 100);

        public void Dispose() => timer.Dispose();
    }

    // A profile of the first kind in a folder of its own, with the given profile file.
    static ConnectionClient NewClient(string profileText)
    {
        string folder = Path.Combine(AppEnvironment.GetPrimaryStorePath(), new Random().Next(100000, 999999).ToString());
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, D(-815004364)), profileText);
        return new ConnectionClient(Path.GetFileName(folder));
    }

    // The management link as RunSession opens it (the client's TcpClient connected, its writer on the
    // stream), since a session here stops before reading it; the reader returned is the helper's side.
    static StreamReader OpenManagement(ConnectionClient client, TcpListener helper)
    {
        BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
        TcpClient tcp = (TcpClient)typeof(ConnectionClient).GetField("tcpClient", flags).GetValue(client);
        tcp.Connect(IPAddress.Loopback, ((IPEndPoint)helper.LocalEndpoint).Port);
        typeof(ConnectionClient).GetField("writer", flags).SetValue(client, new StreamWriter(tcp.GetStream()));
        return new StreamReader(helper.AcceptTcpClient().GetStream());
    }

    static void WithManagement(ConnectionClient client, Action<StreamReader> body)
    {
        TcpListener helper = new TcpListener(IPAddress.Loopback, 0);
        helper.Start();
        try { body(OpenManagement(client, helper)); }
        finally { helper.Stop(); Directory.Delete(Path.Combine(AppEnvironment.GetPrimaryStorePath(), client.GetProfile().GetFileNameOnly()), true); }
    }

    // Job 1. The helper's selection request lists the profile's provider through the helper program
    // (none here: the list is empty), shows the selection dialog and sends the choice on the link.
    [Fact]
    public void SelectionRequestShowsTheProvidersEntriesAndSendsTheChoice()
    {
        ConnectionClient client = NewClient(D(-814998643) + " provider.so\n");
        WithManagement(client, helper =>
        {
            string[] items = null;
            string chosen = null;
            using (var user = new Answerer<SelectionDialog>(dialog => { items = dialog.SelectedValueBox.Items.Cast<string>().ToArray(); chosen = dialog.SelectedValueBox.Text; dialog.OkButton.PerformClick(); }))
            {
                Dispatch(client, ">" + D(-814976243) + ":" + D(-814976228));
                Assert.Equal(1, user.Count);
            }
            Assert.Equal(AppEnvironment.ListToolEntries("provider.so"), items);
            Assert.Equal(string.Format(D(-814976579), chosen), helper.ReadLine());
        });

        // Two providers apart by a run of whitespace: a dialog each, and no empty entry.
        ConnectionClient twoProviders = NewClient(D(-814998643) + " provider.so\t\tother.so\n");
        WithManagement(twoProviders, helper =>
        {
            using (var user = new Answerer<SelectionDialog>(dialog => dialog.OkButton.PerformClick()))
            {
                Dispatch(twoProviders, ">" + D(-814976243) + ":" + D(-814976228));
                Assert.Equal(2, user.Count);
            }
        });
    }

    // Job 2. A password-only request prompts; with remember the password goes to the vault, and while
    // saving is on the next request is answered from it without a prompt.
    [Fact]
    public void PasswordRequestPromptsRemembersAndThenAnswersFromTheVault()
    {
        ConnectionClient client = NewClient("# a profile\n");
        string key = client.GetProfile().GetFileNameOnly(), type = "k" + key, request = ">" + D(-814977175) + ":'" + type + "'";
        SettingsStore.SetBoolFlag(D(-814976037), true);
        try
        {
            WithManagement(client, helper =>
            {
                using (var user = new Answerer<PasswordDialog2>(dialog => { dialog.PasswordBox.Text = "secret"; dialog.OptionCheckBox.Checked = true; dialog.OkButton.PerformClick(); }))
                {
                    Dispatch(client, request);
                    Assert.Equal("secret", CredentialVault.GetPassword(type, key));
                    Dispatch(client, request);
                    Assert.Equal(1, user.Count);
                }
                Assert.Equal(string.Format(D(-814976614), type, "secret"), helper.ReadLine());
                Assert.Equal(string.Format(D(-814976614), type, "secret"), helper.ReadLine());
            });
        }
        finally
        {
            SettingsStore.SetBoolFlag(D(-814976037), false);
            CredentialVault.RemoveByKey(type, key);
        }
    }

    // Job 3. The provider fetch, opened from the tray menu, refuses an empty provider and an empty user
    // with their messages. (With both given, its URL is built from hidden parts and is no URL here.)
    [Fact]
    public void ProviderFetchChecksProviderAndUserBeforeFetching()
    {
        Func<Func<object>, object> onWindow = action => AppWindow.Instance.Invoke(action);
        RemoteFetchForm form = (RemoteFetchForm)onWindow(() =>
        {
            AppWindow.Instance.trayIcon.ContextMenuStrip.Items.Cast<ToolStripItem>().First(item => item.Text == "Fetch profiles").PerformClick();
            return Application.OpenForms.OfType<RemoteFetchForm>().Last();
        });
        Func<int, Control> field = name => form.Controls.Find(D(name), true)[0];
        List<string> messages = new List<string>();
        using (var user = new Answerer<MessageDialog>(dialog => { messages.Add(dialog.GetMessageText() + "|" + dialog.MessageLabel.Text); dialog.DismissButton.PerformClick(); }))
        {
            AppWindow.Instance.BeginInvoke((Action)(() => ((Button)field(-814993371)).PerformClick()));
            Assert.True(WaitFor(() => user.Count == 1 && messages.Count == 1));
            AppWindow.Instance.BeginInvoke((Action)(() => { field(-815000333).Text = "127.0.0.1:8080"; ((Button)field(-814993371)).PerformClick(); }));
            Assert.True(WaitFor(() => user.Count == 2 && messages.Count == 2));
            // A server with a space makes no address (here no address is made: its scheme is a hidden string).
            AppWindow.Instance.BeginInvoke((Action)(() => { field(-815000333).Text = "vpn example.com"; field(-814993388).Text = "user"; ((Button)field(-814993371)).PerformClick(); }));
            Assert.True(WaitFor(() => user.Count == 3 && messages.Count == 3));
        }
        onWindow(() => { form.Close(); return null; });
        Assert.Equal(messages[0], messages[2]);
        Assert.Equal(Localizer.Translate(D(-814994195), D(-814994426)) + "|" + Localizer.Translate(D(-814994398), D(-814994361)), messages[0]);
        Assert.Equal(Localizer.Translate(D(-814994012), D(-814993986)) + "|" + Localizer.Translate(D(-814993963), D(-814993941)), messages[1]);
    }

    // Job 4, from the unpacking on (the update's address check stops a 127.0.0.1 URL): the bundle's
    // tar is extracted in the current folder and imported; an empty folder becomes a group at the top
    // of the profile tree, a folder with files adds its profiles without one.
    [Fact]
    public void UnpackedBundleIsImportedIntoTheProfileTree()
    {
        string temp = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        string group = "G" + Path.GetFileNameWithoutExtension(temp), files = "P" + Path.GetFileNameWithoutExtension(temp);
        string tarPath = Path.Combine(temp, "bundle.tar");
        using (TarOutputStream tar = new TarOutputStream(File.Create(tarPath), Encoding.UTF8))
        {
            foreach (string folder in new[] { "bundle/", "bundle/" + group + "/" })
            {
                TarEntry entry = TarEntry.CreateTarEntry(folder);
                entry.TarHeader.TypeFlag = TarHeader.LF_DIR;
                tar.PutNextEntry(entry);
                tar.CloseEntry();
            }
            byte[] data = Encoding.UTF8.GetBytes("remote 127.0.0.1 1194");
            TarEntry file = TarEntry.CreateTarEntry("bundle/" + files + "/one.conf");
            file.Size = data.Length;
            tar.PutNextEntry(file);
            tar.Write(data, 0, data.Length);
            tar.CloseEntry();
        }
        string previous = Directory.GetCurrentDirectory(), bundle;
        Directory.SetCurrentDirectory(temp);
        try
        {
            bundle = Path.Combine(temp, dq.blc(tarPath)[0].bnk().Split('/')[0]);
            AppEnvironment.DeleteMatchingFiles(bundle, new[] { D(-814965996) });
        }
        finally
        {
            Directory.SetCurrentDirectory(previous);
        }
        try
        {
            Assert.Equal("remote 127.0.0.1 1194", File.ReadAllText(Path.Combine(bundle, files, "one.conf")));
            ProfileManager.ExportProfiles(bundle);
            VpnProfileNode top = ProfileManager.ActiveMenu.GetChildren()[0];
            Assert.Equal(group, top.GetProfileName());
            Assert.Equal(D(-814989240), top.GetProfileType());
            Assert.Null(ProfileManager.ActiveMenu.FindByKey(files));
            Assert.Contains(SettingsStore.GetEntries(), entry => entry.profileName == group);
        }
        finally
        {
            AppWindow.Instance.Invoke((Action)(() => { ProfileManager.ActiveMenu.FindByKey(group)?.RemoveFromParent(); ProfileManager.ActiveMenu.SaveSnapshot(); }));
            Directory.Delete(temp, true);
        }
    }

    [Fact]
    public void SelectionDialogReturnsTheChosenItem()
    {
        using (SelectionDialog dialog = (SelectionDialog)AppWindow.Instance.Invoke((Func<SelectionDialog>)(() => new SelectionDialog())))
        {
            dialog.SetItems(new string[] { "first", "second" });
            Assert.Equal("first", dialog.SelectedValueBox.Text);

            DialogResult result = ShowAndDo(dialog, () => { dialog.SelectedValueBox.SelectedIndex = 1; dialog.OkButton.PerformClick(); });

            Assert.Equal(DialogResult.OK, result);
            Assert.Equal("second", dialog.SelectedValueBox.Text);
        }
    }

    [Fact]
    public void CertificateCancelRefuses()
    {
        using (CertificateForm dialog = (CertificateForm)AppWindow.Instance.Invoke((Func<CertificateForm>)(() => new CertificateForm())))
        {
            dialog.ha("127.0.0.1", null);
            Assert.Contains("127.0.0.1", dialog.MessageLabel.Text);
            Assert.Equal(DialogResult.Cancel, ShowAndDo(dialog, () => dialog.CloseButton.PerformClick()));
        }
    }
}
