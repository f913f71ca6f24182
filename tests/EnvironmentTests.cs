/*
 * Tests for the state the client keeps across runs: the Options file, the WindowsOptions override,
 * the credential vault, the translation folders, profile import into the stores, and the message
 * dialog. KeepingOptions and WithTranslations each change shared files, run the test body, then
 * restore what they changed in a finally block and reload it. That way a failed assertion does not
 * leave changed options or translations behind for later tests. ShowAndClick opens a dialog and
 * polls on a timer until it is visible, then clicks one of its buttons, so the dialog's return
 * value can be checked without a user.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

// These tests rewrite what the whole client shares (the Options file, the vault, the translations,
// the profile stores, the open dialogs); the test run takes one test at a time (xunit.runner.json),
// and their dialogs open on the main window's thread.
[Collection("client window")]
public class EnvironmentTests
{
    /// <summary>
    /// Name of the profile file inside each store folder; the import checks below read it from the
    /// new folder.
    /// </summary>
    static readonly string ProfileFile = StringResolver.DecodeString(-815004364);
    /// <summary>
    /// The kind that the import reports in the second slot of its result for a plain profile file.
    /// </summary>
    static readonly string PrimaryKind = StringResolver.DecodeString(-814986724);
    static string OptionsPath => Path.Combine(AppEnvironment.GetDataRootPath(), "Options");

    /// <summary>
    /// Makes sure the client's one-time start has run, so the data root and the Options file below
    /// exist.
    /// </summary>
    public EnvironmentTests() => ClientStart.Once();

    // Runs body, then puts the Options file back as it was and loads it again.
    static void KeepingOptions(Action body)
    {
        // File.ReadAllText throws if the Options file is absent, so the body only runs once the
        // client has written its options.
        string saved = File.ReadAllText(OptionsPath);
        // The finally block restores the file even when an assertion fails, and reloads it so the
        // in-memory values match the file again.
        try { body(); }
        finally { File.WriteAllText(OptionsPath, saved); SettingsStore.Load(); }
    }

    [Fact]
    public void FirstRunWritesTheDefaultsAndASetValueIsReadBack() => KeepingOptions(() =>
    {
        // Deleting the file and loading makes a first run; the assertions that follow expect Load
        // to have written the defaults back to disk.
        File.Delete(OptionsPath);
        SettingsStore.Load();
        // The file is read directly with XmlConfigFile, so this checks what is on disk, not
        // SettingsStore's memory.
        XmlConfigFile.LoadSettings(OptionsPath, out Dictionary<string, string> written, out List<ProfileSnapshot> tree);
        Assert.Equal("50", written["HighlightTruncateCoefficient"]);
        // Both sides are ordered by key, so the comparison does not depend on dictionary order.
        Assert.Equal(SettingsStore.Values.OrderBy(v => v.Key), written.OrderBy(v => v.Key));
        Assert.Empty(tree);
        string key = Path.GetRandomFileName();
        // The value holds XML-special characters, quotes and a newline; reading it back after a
        // fresh Load shows SetValue persisted it unchanged.
        SettingsStore.SetValue(key, "<\"kept\" & \n>");
        SettingsStore.Load();
        Assert.Equal("<\"kept\" & \n>", SettingsStore.GetValue(key));

        // A save that cannot write (a folder stands where the file goes) fails, and the next save still writes.
        File.Delete(OptionsPath);
        // A folder at the file's path makes the write throw.
        Directory.CreateDirectory(OptionsPath);
        Assert.ThrowsAny<Exception>(() => SettingsStore.Save());
        Directory.Delete(OptionsPath);
        // The wait bounds the second save, so a save that blocks after the failed one fails the
        // test instead of hanging the run.
        Assert.True(Task.Run(() => SettingsStore.Save()).Wait(10000));
        Assert.True(File.Exists(OptionsPath));
    });

    // The file lies beside the program; in the test process that is the test's bin folder.
    [Fact]
    public void WindowsOptionsOverrideTheSavedOptionsAndStayInThem() => KeepingOptions(() =>
    {
        string windowsOptions = Path.Combine(AppEnvironment.GetEntryAssemblyDirectory(), "WindowsOptions"), key = Path.GetRandomFileName();
        // Starting from false makes the override's "1" observable.
        SettingsStore.SetBoolFlag("MinToTray", false);
        XmlConfigFile.SaveSettings(windowsOptions, new Dictionary<string, string> { { "MinToTray", "1" }, { key, "given" } }, null);
        // WindowsOptions is deleted right after this load, so the second Load at 797 sees only the
        // saved Options; those assertions show the override was written into them.
        try { SettingsStore.Load(); }
        finally { File.Delete(windowsOptions); }
        Assert.True(SettingsStore.IsFlagSet("MinToTray"));
        SettingsStore.Load();
        Assert.True(SettingsStore.IsFlagSet("MinToTray"));
        Assert.Equal("given", SettingsStore.GetValue(key));
    });

    [Fact]
    public void RememberedCredentialsAreFoundRemovedAndClearedAcrossLoads()
    {
        string profile = Path.GetRandomFileName(), secret = Path.GetRandomFileName();
        // Arguments are profile, host, port, user and secret; the random profile name keeps these
        // records apart from any others.
        CredentialVault.AddEntry(profile, "vpn.example", "1194", "user", secret);
        // Each Load rereads the vault file, so the lookups after it see only what was persisted.
        CredentialVault.Load();
        Assert.Equal(new[] { "user", secret }, CredentialVault.FindCredentials(profile, "vpn.example", "1194"));
        // The secret must not appear as plain text in the vault file.
        Assert.DoesNotContain(secret, File.ReadAllText(Path.Combine(AppEnvironment.GetDataRootPath(), "Vault.xml")));
        // Removing one host and port pair must leave the same profile's record for another host.
        CredentialVault.RemoveEntry(profile, "vpn.example", "1194");
        CredentialVault.AddEntry(profile, "other.example", "443", "user", secret);
        CredentialVault.Load();
        Assert.Null(CredentialVault.FindCredentials(profile, "vpn.example", "1194"));
        Assert.NotNull(CredentialVault.FindCredentials(profile, "other.example", "443"));
        CredentialVault.Clear();
        CredentialVault.Load();
        Assert.Null(CredentialVault.FindCredentials(profile, "other.example", "443"));
    }

    // Profile logins, proxy logins and password-only records built from the same words.
    [Fact]
    public void TheThreeKindsOfCredentialKeepApartAndRemoveByKeyTakesOnlyItsOwn()
    {
        string name = Path.GetRandomFileName();
        CredentialVault.AddEntry(name, "user", "", "login", "one");
        CredentialVault.AddCredential(name, "user", "proxy", "two");
        // For the password-only record the password comes first, then the profile name and user.
        CredentialVault.AddKeyedEntry("three", name, "user");
        Assert.Equal(new[] { "login", "one" }, CredentialVault.FindCredentials(name, "user", ""));
        Assert.Equal(new[] { "proxy", "two" }, CredentialVault.LookupCredentials(name, "user"));
        Assert.Equal("three", CredentialVault.GetPassword(name, "user"));
        // RemoveByKey must take only the password-only record; the login and proxy records of the
        // same words survive a reload.
        CredentialVault.RemoveByKey(name, "user");
        CredentialVault.Load();
        Assert.Null(CredentialVault.GetPassword(name, "user"));
        Assert.NotNull(CredentialVault.FindCredentials(name, "user", ""));
        Assert.NotNull(CredentialVault.LookupCredentials(name, "user"));
    }

    // Writes a folder with a translation file per language (folder name -> text), starts the
    // Localizer in Icelandic, runs body, then removes what it made and starts it again as it was.
    static void WithTranslations(Dictionary<string, string> folders, Action body)
    {
        string root = AppEnvironment.GetToolsSettingsPath(), tools = AppEnvironment.GetToolsDirectory();
        // Records the outermost folder that does not exist yet, so cleanup deletes only what this
        // helper made: a missing tools folder gives tools; an existing tools folder without root
        // gives root; with both present, null and nothing extra is deleted.
        string made = !Directory.Exists(tools) ? tools : !Directory.Exists(root) ? root : null;
        CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
        try
        {
            foreach (var folder in folders)
                File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(root, folder.Key)).FullName, "strings.txt"), folder.Value);
            // Under is-IS the Localizer picks a folder named after the language: "is" when
            // present, else "isl" (see the tests below).
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("is-IS");
            // Initialize runs after the culture and files are in place, because the language
            // folder is chosen at that point.
            Localizer.Initialize();
            body();
        }
        finally
        {
            Thread.CurrentThread.CurrentUICulture = culture;
            foreach (string folder in folders.Keys) Directory.Delete(Path.Combine(root, folder), true);
            if (made != null) Directory.Delete(made, true);
            // Reinitializing after the culture is restored gives later tests the translations they
            // started with.
            Localizer.Initialize();
        }
    }

    /// <summary>
    /// Translates a key and falls back to the given fallback; both are passed as resolved strings.
    /// </summary>
    static string T(int key, int fallback) => Localizer.Translate(StringResolver.DecodeString(key), StringResolver.DecodeString(fallback));

    [Fact]
    public void TheFolderOfTheCultureTranslatesByKeyThenByFallback()
    {
        string text = StringResolver.DecodeString(-814973568) + "::Tenging\n" + StringResolver.DecodeString(-814992767) + "::Villa\n";
        WithTranslations(new Dictionary<string, string> { { "is", text }, { "isl", "" } }, () =>
        {
            Assert.Equal("is", Localizer.GetCultureName());
            // The key is in the file, so its own text comes back.
            Assert.Equal("Tenging", T(-814973568, -814992767));
            // The key is absent, but the fallback is itself a key in the file, so the fallback's
            // translation, "Villa", comes back.
            Assert.Equal("Villa", T(-814994064, -814992767));
            // Neither is in the file, so the fallback's text itself is returned.
            Assert.Equal(StringResolver.DecodeString(-814973520), T(-814973538, -814973520));
        });
    }

    [Fact]
    public void TranslationFilesAndTheFolderChoiceFollowTheirRules()
    {
        // The test expects these rules: the '#' comment line and the line without "::" are
        // skipped; "[File]" before a key and "[User]" before a text are stripped; '#' inside a
        // text is removed; a third "::" part is dropped; and the first line for a key wins over
        // the later "second".
        string key = StringResolver.DecodeString(-814973568), other = StringResolver.DecodeString(-814992767), text = "# " + key + "::comment\n" + key + "\n[File]" + key + "::Ten#ging::dropped\n" + key + "::second\n" + other + "::[User]Villa\n";
        WithTranslations(new Dictionary<string, string> { { "isl", text } }, () =>
        {
            Assert.Equal("isl", Localizer.GetCultureName());
            Assert.Equal(new[] { "Tenging", "Villa" }, new[] { Localizer.Translate(key, ""), Localizer.Translate(other, "") });
        });
        WithTranslations(new Dictionary<string, string> { { "de", text } }, () =>
        {
            // "de" matches neither name for is-IS, so no culture is chosen; Translate then returns
            // the fallback, or the key itself when the fallback is empty.
            Assert.Equal("", Localizer.GetCultureName());
            Assert.Equal(new[] { other, key }, new[] { Localizer.Translate(key, other), Localizer.Translate(key, "") });
        });
    }

    /// <summary>
    /// Fixes ExpandAndStoreItems' other flags; store decides whether a folder is written. Slot 0 of
    /// the result is success and slot 1 the kind.
    /// </summary>
    static object[] Import(string path, bool store, out int id, out string name) => AppEnvironment.ExpandAndStoreItems(path, out id, out name, true, store, false, true, null, false, null);

    // A number is in use when a store has a folder of that name, or, once ProfileManager is
    // initialized (the window of ConnectionTests does that), when a loaded profile has it.
    [Fact]
    public void APlainProfileFileIsImportedIntoTheNextFreeFolderOfThePrimaryStore()
    {
        // The dot of a random file name is removed to give a plain profile name.
        string source = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()), name = Path.GetRandomFileName().Replace(".", "");
        // A folder in the tertiary store at the next free number must make the import skip that
        // number.
        string path = Path.Combine(source, name + ".ovpn"), blocked = Directory.CreateDirectory(Path.Combine(AppEnvironment.GetTertiaryStorePath(), ProfileManager.NextFreeId().ToString())).FullName;
        File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(source, "keys")).FullName, "ca.crt"), "certificate");
        File.WriteAllText(path, "remote 127.0.0.1 1194\nca keys/ca.crt\n");
        // Taken numbers are gathered after the blocking folder exists, so it is among them.
        List<string> taken = ProfileManager.GetAllProfileNames().Concat(ProfileManager.IsInitialized() ? ProfileManager.Items.Keys : Enumerable.Empty<string>()).ToList();
        int first = 0, second = 0;
        try
        {
            Assert.Equal(new object[] { true, PrimaryKind }, Import(path, true, out first, out string firstName));
            Assert.DoesNotContain(first.ToString(), taken);
            // Every number below the chosen one is taken, so the import takes the lowest free one;
            // for example, with 1 to 4 taken (4 being the blocking folder), it takes 5.
            Assert.All(Enumerable.Range(1, first - 1), n => Assert.Contains(n.ToString(), taken));
            string folder = Path.Combine(AppEnvironment.GetPrimaryStorePath(), first.ToString());
            Assert.Equal(name, firstName);
            Assert.Equal(name, new IniFile(Path.Combine(folder, ProfileFile)).Settings[StringResolver.DecodeString(-815003635)]);
            // The certificate is copied next to the profile, and its reference loses the "keys/"
            // folder.
            Assert.Contains("ca ca.crt", File.ReadAllText(Path.Combine(folder, ProfileFile)));
            Assert.Equal("certificate", File.ReadAllText(Path.Combine(folder, "ca.crt")));
            Import(path, true, out second, out string secondName);
            Assert.NotEqual(first, second);
            // A second import under the same name gets a new number and a " 2" suffix.
            Assert.Equal(name + " 2", secondName);
        }
        finally
        {
            // Only folders that were actually created (number above zero) are deleted.
            foreach (int id in new[] { first, second }.Where(id => id > 0)) Directory.Delete(Path.Combine(AppEnvironment.GetPrimaryStorePath(), id.ToString()), true);
            Directory.Delete(blocked);
            Directory.Delete(source, true);
        }
    }

    [Fact]
    public void ImportChecksWithoutStoringAndRefusesMissingFilesAndUnknownKinds()
    {
        string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        List<string> before = ProfileManager.GetAllProfileNames();
        try
        {
            Assert.False((bool)Import(path, true, out int id, out string name)[0]);
            File.WriteAllText(path, "remote 127.0.0.1 1194\n");
            // Without storing, the check still reports success and the kind, but the number stays
            // 0.
            Assert.Equal(new object[] { true, PrimaryKind }, Import(path, false, out id, out name));
            Assert.Equal(0, id);
            File.WriteAllText(path, StringResolver.DecodeString(-814981876) + " " + StringResolver.DecodeString(-814969194) + " other\n");
            Assert.False((bool)Import(path, true, out id, out name)[0]);
            // The refused imports leave the set of profile names unchanged, so no folder is left
            // behind.
            Assert.Equal(before.OrderBy(n => n), ProfileManager.GetAllProfileNames().OrderBy(n => n));
        }
        finally { File.Delete(path); }
    }

    // Clicks a button of the dialog that ShowOptionsDialog opens (on the main window's thread when
    // that window runs, else on this one) once it is on screen.
    static object[] ShowAndClick(bool question, bool threeChoice, Func<MessageDialog, Button> button)
    {
        string text = StringResolver.DecodeString(-814969562);
        int clicked = 0;
        TimerCallback find = _ =>
        {
            MessageDialog dialog = Application.OpenForms.OfType<MessageDialog>().FirstOrDefault(d => d.Visible && d.MessageLabel.Text == text);
            // Interlocked.Exchange makes the click happen once, even if the timer fires again
            // before the dialog closes.
            if (dialog != null && Interlocked.Exchange(ref clicked, 1) == 0) dialog.BeginInvoke((Action)(() => button(dialog).PerformClick()));
        };
        // Exceptions in the callback are swallowed, because it reads the open forms from a timer
        // thread while they can change.
        using (new System.Threading.Timer(state => { try { find(state); } catch (Exception) { } }, null, 200, 200))
            return AppEnvironment.ShowOptionsDialog(StringResolver.DecodeString(-814969586), text, question, null, null, true, threeChoice, false, false, false, false);
    }

    [Fact]
    public void TheMessageDialogAnswersItsDismissButton() =>
        Assert.Equal(new object[] { true, false, DialogResult.OK }, ShowAndClick(false, false, dialog => dialog.DismissButton));

    // The banner's font shrinks until a long message fits, and stops at the smallest size.
    [Fact]
    public void TheMessageDialogsBannerTakesALongMessage()
    {
        // Paints the banner of a dialog holding 400 words; the delegate finishes only if the font
        // shrinking stops.
        Func<bool> paint = () =>
        {
            using (MessageDialog dialog = new MessageDialog())
            using (Bitmap image = new Bitmap(dialog.BannerPicture.Width, dialog.BannerPicture.Height))
            {
                dialog.SetMessageText(string.Concat(Enumerable.Repeat("word ", 400)));
                dialog.BannerPicture.DrawToBitmap(image, new Rectangle(Point.Empty, image.Size));
                return true;
            }
        };
        AppWindow window = AppWindow.Instance;
        IAsyncResult painted = window != null && window.IsHandleCreated ? window.BeginInvoke(paint) : paint.BeginInvoke(null, null);
        Assert.True(painted.AsyncWaitHandle.WaitOne(30000));
    }

    [Fact]
    public void TheOtherButtonsAnswerAsTheirLayoutSays()
    {
        // In the question layout the confirm button returns false and Cancel; in the three-choice
        // layout it returns "Cancelled", and No returns false and No.
        Assert.Equal(new object[] { false, false, DialogResult.Cancel }, ShowAndClick(true, false, dialog => dialog.ConfirmButton));
        Assert.Equal(new object[] { "Cancelled", false, DialogResult.Cancel }, ShowAndClick(false, true, dialog => dialog.ConfirmButton));
        Assert.Equal(new object[] { false, false, DialogResult.No }, ShowAndClick(false, true, dialog => dialog.NoButton));
    }
}
