using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.IO;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security;
using System.Management;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Cache;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using System.Drawing;
using System.ServiceProcess;

/// <summary>
/// Summary description for Localization
/// </summary>
public static class Localizer
{
    public static Dictionary<string, string> translations = null;
    public static string SelectedLanguage = "";
    public static string CultureName = "";

    ///// <summary>
    ///// This method will load any localization files, if present, and override string defaults, if available.
    ///// </summary>
    public static void Initialize()
	{
        // Load localizations
        LoadLocalizations();

        // Apply localizations
        if (CultureName != "") ApplyLocalizations();
    }

    ///// <summary>
    ///// This method returns the name of the current string file, if any. If strings are not replaced via a localization
    ///// file, then an empty string will be returned.
    ///// </summary>
	public static string GetCultureName()
	{
        return CultureName;
	}

    ///// <summary>
    ///// This method accepts two strings, a preferred default value and an alternate default value for a string we are
    ///// localizing. If we are or are not localizing, it returns the value appropriate to the current localization settings.
    ///// </summary>
	public static string Translate(string key, string fallback)
	{
        // If we're not already localizing anything, return the default we passed.
        if (CultureName == "")
        {
            // When not localizing, the key itself is the text. It is returned only when no
            // fallback was given. Otherwise the fallback wins.
            if (!key.Equals(string.Empty) && fallback.Equals(string.Empty)) return key;
            else return fallback;
        }
        // Otherwise, check to see if this key is in our Localization dictionary.
        // Prefer the 1st argument, but accept the 2nd.
        if (translations.ContainsKey(key)) return translations[key];
        // The fallback is also tried as a lookup key, so a caller can pass two alternative keys
        // for the same text.
        if (!fallback.Equals(string.Empty) && translations.ContainsKey(fallback)) return translations[fallback];

        // Otherwise, use a default:
        if (fallback.Equals(string.Empty)) return key;
        else return fallback;
	}

    ///// <summary>
    ///// This method sees which strings files are available, load information on them, and loads any matching files.
    ///// Once a match is found, it stops looking for a match. For example, if a machine has "en" and "en-US" available, with
    ///// the latter representing the current culture information, it will preferentially load the "en" localization if found.
    ///// </summary>
	private static void LoadLocalizations()
	{
        // Dictionary of strings and replacement strings.
        translations = new Dictionary<string, string>();

        // Get a list of localization files in our strings folder:
        string twoLetterName = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName; // en (preferably)
        // The order of preference is the two-letter name, then the three-letter name, then the
        // English display name. Only the first match is used.
        string threeLetterName = CultureInfo.CurrentUICulture.ThreeLetterISOLanguageName; // eng (second preference)
        string englishName = CultureInfo.CurrentUICulture.EnglishName; // English (US) (last preference)

        // This only marks that a culture is in play. It is cleared below when no folder is found,
        // or replaced with the matched folder name.
        CultureName = CultureInfo.CurrentUICulture.EnglishName;

        string[] directories = GetLocalizationDirectories();
       
        // With no settings folder at all, CultureName is cleared, so Translate returns its
        // defaults and ApplyLocalizations is never called.
        if (directories == null)
        {
            CultureName = "";
            return;
        }

        // The folder names are compared as whole paths by exact string equality, so a folder only
        // matches when its name equals the culture name exactly.
        if (directories.Contains(System.IO.Path.Combine(AppEnvironment.GetToolsSettingsPath(), twoLetterName)))
        {
            SelectedLanguage = twoLetterName;
        }
        else if (directories.Contains(System.IO.Path.Combine(AppEnvironment.GetToolsSettingsPath(), threeLetterName)))
        {
            SelectedLanguage = threeLetterName;
        }
        else if (directories.Contains(System.IO.Path.Combine(AppEnvironment.GetToolsSettingsPath(), englishName)))
        {
            SelectedLanguage = englishName;
        }
        else
        {
            SelectedLanguage = "";
            CultureName = "";
        }

        // CultureName was set to a non-empty value at the start, so it stays non-empty only when
        // one of the three folder checks matched. It then takes the matched folder name, for
        // example "en".
        if (CultureName != "") // If not cleared, a localization was found.
        {
            CultureName = SelectedLanguage;
        }
	}

    ///// <summary>
    ///// This method returns the list of available localization folders, or null if there are none.
    ///// </summary>
    private static string[] GetLocalizationDirectories()
	{
        // This returns null when the settings folder does not exist, and an empty array when it
        // exists but has no subfolders.
        return (System.IO.Directory.Exists(AppEnvironment.GetToolsSettingsPath()) ? System.IO.Directory.GetDirectories(AppEnvironment.GetToolsSettingsPath()) : null);
	}

    ///// <summary>
    ///// This method goes one by one through each localization file to ensure the keys and values it contains are loaded
    ///// into our dictionary.
    ///// </summary>
	private static void ApplyLocalizations()
	{
        // Dictionary already initialized.
        // If the localized directory doesn't exist, there's nothing to do.
        string languageDirectory = System.IO.Path.Combine(AppEnvironment.GetToolsSettingsPath(), SelectedLanguage);

  
        if (!System.IO.Directory.Exists(languageDirectory)) return;

        // If it does, grab all the files from it, load them into memory, and close them
        string[] files = System.IO.Directory.GetFiles(languageDirectory);
        // Lines from every file in the folder are pooled into one list, so keys from all files
        // share a single dictionary.
        List<string> lines = new List<string>();

        foreach (string file in files)
        {
            // A file that cannot be read is skipped, and lines already read from earlier files are
            // kept.
            try
            {
                // Read all lines in the file.
                using (StreamReader reader = new StreamReader(file))
                {
                    while (reader.Peek() >= 0) lines.Add(reader.ReadLine());
                    reader.Close();
                }
            }
            catch { }
        }
        
        // Loop through all lines and add them to our Localization dictionary.
        foreach (string line in lines)
        {
            // Empty lines are skipped. A line whose first character is '#' is treated as a
            // comment.
            if (line.Length >= 1)
            {
                // Ignore comments
                if (!line[0].Equals('#'))
                {
                    // The markers and any '#' are removed from anywhere in the line, including
                    // inside the translated text.
                    string cleaned = line.Replace("[File]", string.Empty).Replace("#", string.Empty).Replace("[User]", string.Empty);

                    // Split on the separator, and add values from before to after, if any.
                    try
                    {
                        // A line without "::" gives a single part, so parts[1] throws and the
                        // catch skips the line. With more than one "::", only the first two parts
                        // are used and any text after the second separator is dropped.
                        string[] parts = cleaned.Split(new string[] {"::"}, StringSplitOptions.None);
                        // Dictionary.Add throws on a duplicate key, and the catch swallows it, so
                        // the first occurrence across all pooled lines wins.
                        translations.Add(parts[0], parts[1]);
                    }
                    catch { }
                }
            }
        }
	}

} // End Class Localization

public sealed class SmoothPictureBox : PictureBox
{
    protected override void OnPaint(PaintEventArgs e)
    {
        // These settings are made before base.OnPaint so the image is drawn with them.
        e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
        e.Graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
        e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
        base.OnPaint(e);
    }
} // End class 


public sealed class PasswordDialog : Form
{
        #region Form Layout and Localization
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Designer Generated
                /// <summary>
                /// Clean up any resources being used.
                /// </summary>
                protected override void Dispose(bool disposing)
        {
            if( disposing )
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }


		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
        {
			this.LogoBox = new System.Windows.Forms.PictureBox();
			this.OkButton = new System.Windows.Forms.Button();
			this.DismissButton = new System.Windows.Forms.Button();
			this.MessageLabel = new System.Windows.Forms.Label();
			this.ButtonPanel = new System.Windows.Forms.Panel();
			this.InputPanel = new System.Windows.Forms.Panel();
			this.PasswordLabel = new System.Windows.Forms.Label();
			this.UserNameLabel = new System.Windows.Forms.Label();
			this.RememberCheckBox = new System.Windows.Forms.CheckBox();
			this.PasswordBox = new System.Windows.Forms.TextBox();
			this.UserNameBox = new System.Windows.Forms.TextBox();
			this.HeaderPictureBox = new System.Windows.Forms.PictureBox();
			this.TitleLabel = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.LogoBox)).BeginInit();
			this.ButtonPanel.SuspendLayout();
			this.InputPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.HeaderPictureBox)).BeginInit();
			this.SuspendLayout();
			// 
			// pb_logo
			// 
			this.LogoBox.Image = ((System.Drawing.Image)(LocalizedResources.GetBitmap26()));
			this.LogoBox.Location = new System.Drawing.Point(18, 1);
			this.LogoBox.Name = "pb_logo";
			this.LogoBox.Size = new System.Drawing.Size(70, 24);
			this.LogoBox.TabIndex = 0;
			this.LogoBox.TabStop = false;
			// 
			// btn_login
			// 
			this.OkButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.OkButton.Location = new System.Drawing.Point(268, 10);
			this.OkButton.Name = "btn_login";
			this.OkButton.Size = new System.Drawing.Size(75, 23);
			this.OkButton.TabIndex = 2;
			this.OkButton.Text = "Login";
			this.OkButton.UseVisualStyleBackColor = true;
			this.OkButton.Click += new System.EventHandler(OkButton_Click);
			// 
			// btn_cancel
			// 
			this.DismissButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.DismissButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.DismissButton.Location = new System.Drawing.Point(345, 10);
			this.DismissButton.Name = "btn_cancel";
			this.DismissButton.Size = new System.Drawing.Size(75, 23);
			this.DismissButton.TabIndex = 3;
			this.DismissButton.Text = "Cancel";
			this.DismissButton.UseVisualStyleBackColor = true;
			this.DismissButton.Click += new System.EventHandler(this.DismissButton_Click);
			// 
			// lbl_text
			// 
			this.MessageLabel.Location = new System.Drawing.Point(94, 20);
			this.MessageLabel.Name = "lbl_text";
			this.MessageLabel.Size = new System.Drawing.Size(294, 46);
			this.MessageLabel.TabIndex = 4;
			this.MessageLabel.Text = "Please enter your username and password to login to AlnoVia";
			// 
			// panel_bottom
			// 
			this.ButtonPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
						| System.Windows.Forms.AnchorStyles.Right)));
			this.ButtonPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(254)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
			this.ButtonPanel.Controls.Add(this.OkButton);
			this.ButtonPanel.Controls.Add(this.DismissButton);
			this.ButtonPanel.Location = new System.Drawing.Point(-3, 216);
			this.ButtonPanel.Name = "panel_bottom";
			this.ButtonPanel.Size = new System.Drawing.Size(457, 49);
			this.ButtonPanel.TabIndex = 5;
			// 
			// panel_top
			// 
			this.InputPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
						| System.Windows.Forms.AnchorStyles.Right)));
			this.InputPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(226)))), ((int)(((byte)(226)))), ((int)(((byte)(226)))));
			this.InputPanel.Controls.Add(this.PasswordLabel);
			this.InputPanel.Controls.Add(this.UserNameLabel);
			this.InputPanel.Controls.Add(this.RememberCheckBox);
			this.InputPanel.Controls.Add(this.PasswordBox);
			this.InputPanel.Controls.Add(this.UserNameBox);
			this.InputPanel.Controls.Add(this.MessageLabel);
			this.InputPanel.Controls.Add(this.LogoBox);
			this.InputPanel.ForeColor = System.Drawing.Color.Black;
			this.InputPanel.Location = new System.Drawing.Point(-3, 53);
			this.InputPanel.Name = "panel_top";
			this.InputPanel.Size = new System.Drawing.Size(457, 166);
			this.InputPanel.TabIndex = 5;
			// 
			// lbl_password
			// 
			this.PasswordLabel.Location = new System.Drawing.Point(59, 97);
			this.PasswordLabel.Name = "lbl_password";
			this.PasswordLabel.Size = new System.Drawing.Size(100, 23);
			this.PasswordLabel.TabIndex = 7;
			this.PasswordLabel.Text = "Password:";
			this.PasswordLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// lbl_username
			// 
			this.UserNameLabel.Location = new System.Drawing.Point(59, 65);
			this.UserNameLabel.Name = "lbl_username";
			this.UserNameLabel.Size = new System.Drawing.Size(100, 23);
			this.UserNameLabel.TabIndex = 6;
			this.UserNameLabel.Text = "Username:";
			this.UserNameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// cb_remember_credentials
			// 
			this.RememberCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.RememberCheckBox.Location = new System.Drawing.Point(165, 124);
			this.RememberCheckBox.Name = "cb_remember_credentials";
			this.RememberCheckBox.Size = new System.Drawing.Size(248, 24);
			this.RememberCheckBox.TabIndex = 3;
			this.RememberCheckBox.Text = "Remember Account on this Device?";
			this.RememberCheckBox.UseVisualStyleBackColor = false;
			// 
			// tb_password
			// 
			this.PasswordBox.Location = new System.Drawing.Point(165, 97);
			this.PasswordBox.Name = "tb_password";
			this.PasswordBox.Size = new System.Drawing.Size(208, 20);
			this.PasswordBox.TabIndex = 1;
			this.PasswordBox.UseSystemPasswordChar = true;
			// 
			// tb_username
			// 
			this.UserNameBox.Location = new System.Drawing.Point(165, 65);
			this.UserNameBox.Name = "tb_username";
			this.UserNameBox.Size = new System.Drawing.Size(208, 20);
			this.UserNameBox.TabIndex = 0;
			// 
			// pb_right
			// 
			this.HeaderPictureBox.BackColor = System.Drawing.Color.Transparent;
			this.HeaderPictureBox.BackgroundImage = ((System.Drawing.Image)(LocalizedResources.GetBitmap54()));
			this.HeaderPictureBox.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.HeaderPictureBox.Location = new System.Drawing.Point(0, 1);
			this.HeaderPictureBox.Name = "pb_right";
			this.HeaderPictureBox.Size = new System.Drawing.Size(425, 53);
			this.HeaderPictureBox.TabIndex = 2;
			this.HeaderPictureBox.TabStop = false;
			this.HeaderPictureBox.Paint += new System.Windows.Forms.PaintEventHandler(this.HeaderPictureBox_Paint);
			// 
			// lbl_right
			// 
			this.TitleLabel.BackColor = System.Drawing.Color.Transparent;
			this.TitleLabel.ForeColor = System.Drawing.Color.White;
			this.TitleLabel.Location = new System.Drawing.Point(114, 6);
			this.TitleLabel.Name = "lbl_right";
			this.TitleLabel.Size = new System.Drawing.Size(325, 40);
			this.TitleLabel.TabIndex = 8;
			this.TitleLabel.Text = StringResolver.DecodeString(-814992089);
			this.TitleLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// frm_Login
			// 
			this.AcceptButton = this.OkButton;
			this.BackColor = System.Drawing.Color.Black;
			this.CancelButton = this.DismissButton;
			this.ClientSize = new System.Drawing.Size(425, 260);
			this.Controls.Add(this.HeaderPictureBox);
			this.Controls.Add(this.ButtonPanel);
			this.Controls.Add(this.InputPanel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frm_Login";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.TopMost = true;
			((System.ComponentModel.ISupportInitialize)(this.LogoBox)).EndInit();
			this.ButtonPanel.ResumeLayout(false);
			this.InputPanel.ResumeLayout(false);
			this.InputPanel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.HeaderPictureBox)).EndInit();
			this.ResumeLayout(false);
		}


		#endregion
        #endregion

        // Handling DPI and Scaling Issues
        private double scaleFactor = 1;
        /// <summary>
        /// With PreserveSig=false, a failing HRESULT is thrown as an exception instead of being
        /// returned.
        /// </summary>
        [DllImport("dwmapi.dll", EntryPoint = "DwmExtendFrameIntoClientArea", PreserveSig=false)]
        public static extern void ExtendFrameIntoClientArea(IntPtr p0, ref FrameMargins p1);
        [DllImport("dwmapi.dll", EntryPoint = "DwmIsCompositionEnabled", PreserveSig=false)]
        public static extern bool IsCompositionEnabled();
        public struct FrameMargins
    {
        public int Left;
        public int Right;
        public int Top;
        public int Bottom;
    }
        private FrameMargins frameMargins;
        // Form Controls:
        public PictureBox LogoBox;
        public Button OkButton;
        public Button DismissButton;
        public Label MessageLabel;
        public Panel ButtonPanel;
        public Panel InputPanel;
        public TextBox UserNameBox;
        public TextBox PasswordBox;
        public PictureBox HeaderPictureBox;
        public CheckBox RememberCheckBox;
        public Label UserNameLabel;
        public Label PasswordLabel;
        public Label TitleLabel;

        public PasswordDialog()
        {
            // Required for Designer support
            InitializeComponent();
            // Fonts are set before scaling, and they use a fixed point size.
            ApplyFonts();
            // When this is false, scaleFactor stays 1, and the glass margin and header text use
            // unscaled sizes.
            if (AppEnvironment.IsHighDpi())
            {
                ApplyDpiScaling();
            }
            // Set title:
            SetTitle();

            // These repeat the designer setting, so the dialog stays above other windows.
            TopMost = true;
            TopLevel = true;
        } // End Form Constructor

        // Perform any additional main-thread actions needed to style the window.
    private void ApplyGlass()
    {
            if (System.Environment.OSVersion.Version.Major >= 6) // Windows Vista or higher
            {
                if (PasswordDialog.IsCompositionEnabled()) // If Aero Glass is enabled.
                {
                    // Set Panel Transparency
                    if (AppEnvironment.IsWindows8OrLater()) // Windows 8 or later?
                    {
                        // Change background color of the input panel:
                        InputPanel.BackColor = Color.FromArgb(254, 226, 226, 226);
                    }

                    // Extend the glass frame over the header area, plus a thin border on each side.
                    frameMargins = new FrameMargins();
                    // This is the header height of 53 scaled, plus the 2-pixel border. At a scale
                    // of 1.25 that is 66 + 2 = 68. At 1.5, Convert.ToInt32 rounds 79.5 to the even
                    // 80, giving 82.
                    frameMargins.Top = Convert.ToInt32(53 * scaleFactor) + 2;
                    frameMargins.Left = 2;
                    frameMargins.Right = 2;
                    frameMargins.Bottom = 2;

                    // Extend the Glass Frame
                    PasswordDialog.ExtendFrameIntoClientArea(this.Handle, ref frameMargins);

                    // Black is rendered as glass in the extended frame.
                    this.BackColor = Color.Black;
                }
                else
                {
                    // If aero is not enabled, black is not highlighted from this method. 
                    // Return to a flat gray back instead of trying to turn the window black,
                    // which will look fine assuming there's not too much glare.
                    this.BackColor = Color.Gray;
                }
            }
            else
            {
                // If aero is not enabled, black is not highlighted from this method. 
                // Return to a flat gray back instead of trying to turn the window black,
                // which will look fine assuming there's not too much glare.
                this.BackColor = Color.Gray;
            }
        }

        // Handling for DPI adjustments, if necessary.
        private void ApplyDpiScaling()
        {
            // Get Resize Factor
            scaleFactor = AppEnvironment.GetDpiScale();

            // To prevent distortion, we do this in a certain order, bottom-to-top.
            // When resizing the form, the anchor points are modified.
            // When resizing controls, we operate on the current controls, from top to bottom.

            // Save Anchors:
            OkButton.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            // While the form is resized, top-left anchors keep the panels and buttons from being
            // moved or stretched by the anchor logic. Otherwise they would be scaled twice. The
            // designer anchors are restored at the end.
            DismissButton.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            ButtonPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            InputPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left;

            // Update Form Size
            ResizeRedraw = true;
            // The size limits are relaxed first so the new ClientSize is not clamped by the old
            // minimum or maximum.
            MinimumSize = new Size(1, 1);
            this.MaximumSize = new Size(10000, 10000);
            // For example, 425 x 260 at a scale of 1.5 becomes 638 x 390, because 637.5 rounds to
            // the even 638.
            ClientSize = new Size(Convert.ToInt32(ClientSize.Width * scaleFactor),
                Convert.ToInt32(ClientSize.Height * scaleFactor));
            // After scaling, the width is locked to the new size, and the height may only grow, up
            // to 10000.
            MinimumSize = this.Size;
            MaximumSize = new Size(this.Size.Width, 10000);

            // Update PictureBox Size
            LogoBox.SizeMode = PictureBoxSizeMode.Zoom;

            // Update All Other Controls
            ScaleControls(this, scaleFactor);

            // Restore Anchors:
            OkButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            DismissButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            ButtonPanel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            InputPanel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        }

        // Actual algorithm for resizing controls based on the resize factor.
    private void ScaleControls(Control parent, double factor)
    {
            // Child locations are relative to their parent, so each control is scaled exactly once
            // while walking the tree.
            foreach (Control child in parent.Controls)
            {
                // A control that rejects the new size or location keeps its old one, and its
                // children are still scaled.
                try
                {
                    // Resize Current Control:
                    child.Size = ScaleSize(child.Size.Width, child.Size.Height);
                    child.Location = this.ScalePoint(child.Location.X, child.Location.Y);
                }
                catch { }

                // Recursively Resize Children
                if (child.Controls.Count > 0)
                {
                    this.ScaleControls(child, factor);
                }
            }              
    }

        // Helper Function 1 for individual controls
        private Point ScalePoint(int x, int y)
        {
            // Convert.ToInt32 rounds halves to even, so 5 x 1.5 = 7.5 gives 8, and 3 x 1.5 = 4.5
            // gives 4.
            return new Point(Convert.ToInt32(x * scaleFactor), Convert.ToInt32(y * scaleFactor));
        }

    // Helper function 2 for individual controls
    private Size ScaleSize(int width, int height)
    {
        return new Size(Convert.ToInt32(width * scaleFactor), Convert.ToInt32(height * scaleFactor));
    }

        // This is how we do fonts when need to use functional fonts 
        // and aero fonts.  Any font that can be non-bold lives here.
        // Bold fonts can use standard font.
        private void ApplyFonts()
        {
            MessageLabel.Font = FontHelper.CreateFont(StringResolver.DecodeString(-815004953), 8f, System.Drawing.FontStyle.Regular, GraphicsUnit.Point, 0);
            PasswordLabel.Font = FontHelper.CreateFont(StringResolver.DecodeString(-815004953), 8f, System.Drawing.FontStyle.Regular, GraphicsUnit.Point, 0);
            UserNameLabel.Font = FontHelper.CreateFont(StringResolver.DecodeString(-815004953), 8f, System.Drawing.FontStyle.Regular, GraphicsUnit.Point, 0);
            RememberCheckBox.Font = FontHelper.CreateFont(StringResolver.DecodeString(-815004953), 8f, System.Drawing.FontStyle.Regular, GraphicsUnit.Point, 0);
            PasswordBox.Font = FontHelper.CreateFont(StringResolver.DecodeString(-815004953), 8f, System.Drawing.FontStyle.Regular, GraphicsUnit.Point, 0);
            UserNameBox.Font = FontHelper.CreateFont(StringResolver.DecodeString(-815004953), 8f, System.Drawing.FontStyle.Regular, GraphicsUnit.Point, 0);
            TitleLabel.Font = FontHelper.CreateFont(StringResolver.DecodeString(-815004953), 12f, System.Drawing.FontStyle.Bold, GraphicsUnit.Point, 0);
        }

        protected override void OnLoad(EventArgs e)
        {
            // ApplyGlass needs the window handle and the scaleFactor that the constructor set, so
            // it runs at load rather than in the constructor.
            base.OnLoad(e);
            // Localize form
            LocalizeForm();
            // Set window transparency bits
            ApplyGlass();
            
        }

        // Setting strings from localization file, if any.
        private void LocalizeForm()
        {
            // Without a loaded culture, the designer texts are left unchanged.
            if (Localizer.GetCultureName() != "")
            {
                LocalizeControls(this);
            }
        }

        // Recursively replace strings for controls.
        private void LocalizeControls(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                try
                {
                    // With an empty fallback, Translate returns the control's own text when there
                    // is no entry for it. Controls without a translation therefore keep their
                    // text.
                    child.Text = Localizer.Translate(child.Text, string.Empty);
                }
                catch { }

                if (child.Controls.Count > 0)
                {
                    LocalizeControls(child);
                }
            }
        }
        
        // Set form title string.
        private void SetTitle()
        {
            this.Text = StringTable.GetText01();
        }

        // Cancel our dialog
        private void DismissButton_Click(object sender, EventArgs e)
        {
            // Cancel out of setup dialog:
            DialogResult = DialogResult.Cancel;
            // DialogResult is set before Close so the caller of ShowDialog receives Cancel.
            Close();
        }

        ///// <summary>
        ///// This method sets the flow of our dialog to Login.
        ///// </summary>
        public void ShowPrompt(string value)
        {
            // Set text - localized
            MessageLabel.Text = string.Format(Localizer.Translate("Your session has expired.  Please login again to standup a connection.", string.Empty), value);

            // Disable remember if credstore isn't available:
            if (SettingsStore.IsDefaultEnabled() == true)
            {
                RememberCheckBox.Enabled = true;
            }
            else
            {
                RememberCheckBox.Enabled = false;
                // The box is also unchecked when disabled, so an earlier tick cannot carry through
                // while remembering is unavailable.
                RememberCheckBox.Checked = false;
            }

            // If credstore is available:
            if (SettingsStore.IsFlagSet("CredentialsExist"))
            {
                // Get username
                if (!String.IsNullOrEmpty(SettingsStore.GetValue("Username")))
                {
                    // With a stored username, the username is pre-filled and focus goes to the
                    // password. Otherwise focus goes to the username.
                    UserNameBox.Text = SettingsStore.GetValue("Username");
                    PasswordBox.Focus();
                    PasswordBox.Select();
                }
                else
                {
                    UserNameBox.Focus();
                    UserNameBox.Select();
                }
            }
            else
            {
                UserNameBox.Focus();
                UserNameBox.Select();
            }
        } // End change method

    ///// <summary>
    ///// This method sets the flow of our dialog to connection failed.
    ///// </summary>
    public void ShowPromptForApp()
    {
            // Set text - localized
            MessageLabel.Text = string.Format(Localizer.Translate("There was a problem connecting to {0}. Please review your login information and try again.", string.Empty), StringTable.GetText01());

            // Disable remember if credstore isn't available:
            if (SettingsStore.IsDefaultEnabled() == true)
            {
                RememberCheckBox.Enabled = true;
            }
            else
            {
                RememberCheckBox.Enabled = false;
                // The box is also unchecked when disabled, so an earlier tick cannot carry
                // through.
                RememberCheckBox.Checked = false;
            }

            // If credstore is available:
            if (SettingsStore.IsFlagSet("CredentialsExist"))
            {
                // Get username
                if (!String.IsNullOrEmpty(SettingsStore.GetValue("Username")))
                {
                    // This is the same username pre-fill and focus rule as in ShowPrompt.
                    UserNameBox.Text = SettingsStore.GetValue("Username");
                    PasswordBox.Focus();
                    PasswordBox.Select();
                }
                else
                {
                    UserNameBox.Focus();
                    UserNameBox.Select();
                }
            }
            else
            {
                UserNameBox.Focus();
                UserNameBox.Select();
            }
        } // End change method

    ///// <summary>
    ///// This method sets the flow of our dialog to Login.
    ///// </summary>
	public void ShowSimplePrompt()
	{
            // Set text - localized
            MessageLabel.Text = Localizer.Translate(StringResolver.DecodeString(-814991930), StringResolver.DecodeString(-814991919));

            // Disable remember if credstore isn't available:
            if (SettingsStore.IsDefaultEnabled() == true)
            {
                RememberCheckBox.Enabled = true;
            }
            else
            {
                RememberCheckBox.Enabled = false;
                // This prompt does not pre-fill the username or move focus. It only sets the
                // message and the remember box.
                RememberCheckBox.Checked = false;
            }
	}

        // Draw our right-side text.
private void HeaderPictureBox_Paint(object sender, PaintEventArgs e)
{
    // The font size is in pixels and scaled, for example 15 x 1.5 = 22.5, rounded to 22 pixels,
    // the same size the text is drawn at below.
    Font font = FontHelper.CreateFont(StringResolver.DecodeString(-815004953), Convert.ToInt32(15 * scaleFactor), System.Drawing.FontStyle.Regular, GraphicsUnit.Pixel, 0);

    SizeF textSize = e.Graphics.MeasureString(Localizer.Translate(StringResolver.DecodeString(-814992089), string.Empty), font, HeaderPictureBox.Width);
    int textHeight = (int)e.Graphics.MeasureString(Localizer.Translate(StringResolver.DecodeString(-814992089), string.Empty), font, HeaderPictureBox.Width).Height;
    font.Dispose();

    // The text starts one pixel to the right of the logo's right edge.
    int x = LogoBox.Location.X + LogoBox.Width + 1;
    // This centres the measured text height inside the header image. The text is drawn with the
    // same font family at size 15 x scale, for example 22.5 rounded to 22 at 1.5.
    int y = (HeaderPictureBox.Height - textHeight) / 2;

    e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
    System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath();
    SolidBrush brush = new SolidBrush(Color.White);
    // The text is drawn as a filled path rather than with DrawString, and the path and brush are
    // disposed after the fill.
    path.AddString(Localizer.Translate(StringResolver.DecodeString(-814992089), string.Empty), FontHelper.GetFontFamily(StringResolver.DecodeString(-815004953)), 0,
        Convert.ToInt32(15 * scaleFactor), new Point(x, y),
        StringFormat.GenericDefault);

    e.Graphics.FillPath(brush, path);
    path.Dispose();
    brush.Dispose();
}
        
        // Handle Login Button
    private void OkButton_Click(object sender, EventArgs e)
    {
            // Perform simple validation here locally:
            if (UserNameBox.Text == string.Empty)
            {
                // Only an exactly empty username is rejected. A username of spaces passes, and the
                // password is not checked here.
                AppEnvironment.ShowOptionsDialog(Localizer.Translate("You can't leave the username blank.  Please review your code and try again.", StringResolver.DecodeString(-814992040)), Localizer.Translate("Username Required", StringResolver.DecodeString(-814990712)), false, null, null, true, false, false, false, false, false);
                // Returning leaves the dialog open with DialogResult unset.
                return;
            }

            // Close this dialog
            DialogResult = DialogResult.OK;
            // DialogResult is set before Close, so the caller of ShowDialog receives OK.
            Close();
        }
} // End PasswordDialog class
