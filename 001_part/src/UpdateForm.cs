/*
 * Shows an update dialog with a logo, a title and description built from two versions, a browser
 * for release notes, and buttons and a progress bar that switch between ready, downloading and
 * finished states. The constructor builds the controls, sets fonts, scales everything on high-DPI
 * displays and translates texts for non-English cultures. Outside code sets the notes address
 * before the first show, fills in the version text, and drives the state methods and the progress
 * value. A user close only hides the form, so the same instance can be shown again.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

public sealed class UpdateForm : Form {
    private string navigationUrl;
    private IContainer components;
    private SmoothPictureBox logoPictureBox;
    private Label titleLabel;
    private Label descriptionLabel;
    private Label releaseNotesLabel;
    public Button startButton;
    public Button closeButton;
    public Button abortButton;
    public Button retryButton;
    private ProgressBar progressBar;
    private WebBrowser releaseNotesBrowser;
    private Label statusLabel;
    private Panel browserBorderPanel;
    /// <summary>
    /// Stays 1.0 unless ApplyDpiScaling replaces it. ScaleSize and ScalePoint multiply by it.
    /// </summary>
    private double scaleFactor = 1.0;

    /// <summary>
    /// ApplyFonts must run first because the label fonts it installs are the ones ShowVersionInfo
    /// may later dispose and replace.
    /// </summary>
    public UpdateForm() {
        this.InitializeComponent();
        this.ApplyFonts();
        if (AppEnvironment.IsHighDpi()) {
            this.ApplyDpiScaling();
        }
        this.ApplyTranslation();
    }

    private void ApplyDpiScaling() {
        this.scaleFactor = AppEnvironment.GetDpiScale();
        // Anchors are pinned to top-left while the client area grows, so the resize does not move
        // or stretch controls before ScaleControls sets their bounds.
        this.startButton.Anchor = AnchorStyles.Top | AnchorStyles.Left;
        this.closeButton.Anchor = AnchorStyles.Top | AnchorStyles.Left;
        this.abortButton.Anchor = AnchorStyles.Top | AnchorStyles.Left;
        this.retryButton.Anchor = AnchorStyles.Top | AnchorStyles.Left;
        this.progressBar.Anchor = AnchorStyles.Top | AnchorStyles.Left;
        this.releaseNotesBrowser.Anchor = AnchorStyles.Top | AnchorStyles.Left;
        this.statusLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left;
        base.ResizeRedraw = true;
        base.MinimumSize = new System.Drawing.Size(1, 1);
        // The size limits are widened first so the new ClientSize is not clamped.
        base.MaximumSize = new System.Drawing.Size(0x2710, 0x2710);
        // At scale 1.5 the client size 638x393 becomes 957x590, because Convert.ToInt32 rounds
        // 589.5 to the even 590.
        base.ClientSize = new System.Drawing.Size(Convert.ToInt32(base.ClientSize.Width * this.scaleFactor), Convert.ToInt32(base.ClientSize.Height * this.scaleFactor));
        // After scaling, the width is fixed at the scaled size and the height may grow up to the
        // cap.
        base.MinimumSize = base.Size;
        base.MaximumSize = new System.Drawing.Size(base.Size.Width, 0x2710);
        this.logoPictureBox.SizeMode = PictureBoxSizeMode.Zoom;
        this.ScaleControls((Control) this, this.scaleFactor);
        // The real anchors are restored only after scaling. Later resizes then keep the buttons
        // and progress bar at the bottom right and stretch the browser.
        this.startButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        this.closeButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        this.abortButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        this.retryButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        this.progressBar.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        this.releaseNotesBrowser.Anchor = (((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right);
        this.statusLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
    }

    /// <summary>
    /// Walks the control tree depth-first. If setting a control's Size or Location throws, that
    /// control keeps its bounds, but its children are still scaled. Child positions are relative to
    /// their parent, so scaling every level by one factor keeps the layout proportional.
    /// </summary>
    private void ScaleControls(Control parent, double factor) {
        foreach (Control control in parent.Controls) {
            try {
                control.Size = this.ScaleSize(control.Size.Width, control.Size.Height);
                control.Location = this.ScalePoint(control.Location.X, control.Location.Y);
            } catch {
            }
            if (control.Controls.Count > 0) {
                this.ScaleControls(control, factor);
            }
        }
    }

    private System.Drawing.Point ScalePoint(int x, int y) {
        return new System.Drawing.Point(Convert.ToInt32(x * this.scaleFactor), Convert.ToInt32(y * this.scaleFactor));
    }

    /// <summary>
    /// At 1.25 a 103x23 button becomes 129x29, since 128.75 and 28.75 round to the nearest integer.
    /// </summary>
    private System.Drawing.Size ScaleSize(int width, int height) {
        return new System.Drawing.Size(Convert.ToInt32(width * this.scaleFactor), Convert.ToInt32(height * this.scaleFactor));
    }

    private void ApplyFonts() {
        this.titleLabel.Font = FontHelper.CreateFont("Microsoft Sans Serif", 12f, FontStyle.Bold, GraphicsUnit.Point, 0);
        this.descriptionLabel.Font = FontHelper.CreateFont("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
        this.releaseNotesLabel.Font = FontHelper.CreateFont("Microsoft Sans Serif", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
        this.closeButton.Font = FontHelper.CreateFont("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
        this.retryButton.Font = FontHelper.CreateFont("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
        this.statusLabel.Font = FontHelper.CreateFont("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
    }

    public void SetNavigationUrl(string url) {
        this.navigationUrl = url;
    }

    private void ApplyTranslation() {
        // English is skipped. In other cultures each control's current Text is the lookup key, so
        // it must still hold the English text from InitializeComponent when this runs.
        if (Localizer.GetCultureName() != "en") {
            this.TranslateControls((Control) this);
            this.Text = Localizer.Translate("AlnoVia Update", string.Empty);
        }
    }

    private void TranslateControls(Control parent) {
        foreach (Control control in parent.Controls) {
            try {
                // A failure on one control is ignored, so the rest of the tree is still
                // translated.
                control.Text = Localizer.Translate(control.Text, string.Empty);
            } catch {
            }
            if (control.Controls.Count > 0) {
                this.TranslateControls(control);
            }
        }
    }

    public void ShowVersionInfo(Version currentVersion, Version latestVersion) {
        // When called from another thread, this re-invokes itself on the UI thread and returns,
        // and the re-invoked call does the work.
        if (this.InvokeRequired) {
            this.Invoke(new Action(() => this.ShowVersionInfo(currentVersion, latestVersion)));
            return;
        }
        string[] parts = currentVersion.ToString().Split(new char[] { '.' });
        string currentText = string.Join(".", parts, 0, 3) + " <b>" + parts[3] + "</b>";
        parts = latestVersion.ToString().Split(new char[] { '.' });
        string latestText = string.Join(".", parts, 0, 3) + " <b>" + parts[3] + "</b>";
        this.descriptionLabel.Text = string.Format(Localizer.Translate("Desktop version {0} is available. Please update (currently using version {1}).<br />{2} uses HTML for interactive features, which can't be properly rendered currently. Please use it only for informational purposes.", string.Empty), new object[] { latestText, currentText, StringTable.GetText01() });
        this.titleLabel.Text = string.Format(Localizer.Translate("An update is available for {0}", string.Empty), new object[] { StringTable.GetText01() });
        SizeF measured;
        // This starts one point above the current size because the loop decrements first, so the
        // current size is measured before smaller ones. A 12pt title that is too tall at 12 and 11
        // but fits at 10 ends with fontSize 10.
        float fontSize = this.titleLabel.Font.Size + 1f;
        do {
            fontSize--;
            Font titleFont = FontHelper.CreateFont(this.titleLabel.Font.Name, fontSize, this.titleLabel.Font.Style, GraphicsUnit.Point, 0);
            measured = AppEnvironment.MeasureTextSize(this.titleLabel.Text, titleFont, this.titleLabel.Width);
            titleFont.Dispose();
        } while (measured.Height > this.titleLabel.Height);
        // The font is replaced only when it had to shrink. The replaced font was created by
        // ApplyFonts or an earlier call, so it is disposed.
        if (fontSize < this.titleLabel.Font.Size) {
            Font replacedFont = this.titleLabel.Font;
            this.titleLabel.Font = FontHelper.CreateFont(this.titleLabel.Font.Name, fontSize, this.titleLabel.Font.Style, GraphicsUnit.Point, 0);
            replacedFont.Dispose();
        }
        // The description is fitted the same way, against its own label height.
        fontSize = this.descriptionLabel.Font.Size + 1f;
        do {
            fontSize--;
            Font descriptionFont = FontHelper.CreateFont(this.descriptionLabel.Font.Name, fontSize, this.descriptionLabel.Font.Style, GraphicsUnit.Point, 0);
            measured = AppEnvironment.MeasureTextSize(this.descriptionLabel.Text, descriptionFont, this.descriptionLabel.Width);
            descriptionFont.Dispose();
        } while (measured.Height > this.descriptionLabel.Height);
        if (fontSize < this.descriptionLabel.Font.Size) {
            Font replacedFont = this.descriptionLabel.Font;
            this.descriptionLabel.Font = FontHelper.CreateFont(this.descriptionLabel.Font.Name, fontSize, this.descriptionLabel.Font.Style, GraphicsUnit.Point, 0);
            replacedFont.Dispose();
        }
    }

    public void SetProgress(int value) {
        // ProgressBar throws for values outside its Minimum..Maximum range, and this form keeps
        // the default range.
        this.progressBar.Value = value;
    }

    /// <summary>
    /// Leaves startButton and statusLabel unchanged. Unlike ShowVersionInfo, the state methods do
    /// not marshal, so they must be called on the UI thread.
    /// </summary>
    public void ShowDownloading() {
        this.abortButton.Visible = true;
        this.abortButton.Enabled = true;
        this.progressBar.Visible = true;
        this.progressBar.Enabled = true;
        this.retryButton.Visible = false;
        this.retryButton.Enabled = false;
        this.closeButton.Visible = false;
        this.closeButton.Enabled = false;
    }

    /// <summary>
    /// Afterwards startButton is the only one of the four buttons left visible and enabled.
    /// </summary>
    public void ShowReady() {
        this.statusLabel.Text = string.Empty;
        this.startButton.Visible = true;
        this.startButton.Enabled = true;
        this.retryButton.Visible = false;
        this.retryButton.Enabled = false;
        this.closeButton.Visible = false;
        this.closeButton.Enabled = false;
        this.abortButton.Visible = false;
        this.abortButton.Enabled = false;
        this.progressBar.Visible = false;
        this.progressBar.Enabled = false;
    }

    public void ShowFinished() {
        this.statusLabel.Text = string.Empty;
        this.abortButton.Visible = false;
        this.abortButton.Enabled = false;
        // The bar is reset to zero so the next ShowDownloading starts from an empty bar.
        this.progressBar.Value = 0;
        this.progressBar.Visible = false;
        this.progressBar.Enabled = false;
        this.retryButton.Visible = true;
        this.retryButton.Enabled = true;
        this.closeButton.Visible = true;
        this.closeButton.Enabled = true;
    }

    private void OnShown(object sender, EventArgs e) {
        // Shown fires only on the first display, and closing only hides the form, so the browser
        // navigates once per instance. A later SetNavigationUrl call does not change the page.
        this.releaseNotesBrowser.Navigate(this.navigationUrl);
    }

    private void OnCloseButtonClick(object sender, EventArgs e) {
        base.Close();
    }

    public void SetStatusText(string text) {
        this.statusLabel.Text = text;
    }

    private void OnFormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e) {
        // Any close other than a Windows shutdown or an Application.Exit call is cancelled and
        // turned into Hide. This also applies to the Close call from closeButton.
        if ((e.CloseReason != CloseReason.WindowsShutDown) && (e.CloseReason != CloseReason.ApplicationExitCall)) {
            e.Cancel = true;
            this.Hide();
        }
    }

    private void OnDocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e) {
        // Runs after every page load and replaces the body's inline style with light text on a
        // dark grey background.
        this.releaseNotesBrowser.Document.Body.Style = "color: #BBBBBB; background-color: #404040; font-family: Sans; font-size: 12px; margin: 3px; cursor: default;";
    }

    protected override void Dispose(bool disposing) {
        if (disposing && (this.components != null)) {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// startButton, abortButton and progressBar start hidden and disabled until a state method
    /// shows them. browserBorderPanel is one pixel larger than the browser on each side and is
    /// added last, which puts it lowest in z-order, so it shows as a frame behind the browser.
    /// </summary>
    private void InitializeComponent() {
        this.logoPictureBox = new SmoothPictureBox();
        this.titleLabel = new Label();
        this.descriptionLabel = new Label();
        this.releaseNotesLabel = new Label();
        this.startButton = new Button();
        this.closeButton = new Button();
        this.abortButton = new Button();
        this.retryButton = new Button();
        this.progressBar = new ProgressBar();
        this.releaseNotesBrowser = new WebBrowser();
        this.statusLabel = new Label();
        this.browserBorderPanel = new Panel();
        ((ISupportInitialize) this.logoPictureBox).BeginInit();
        base.SuspendLayout();
        this.logoPictureBox.Image = LocalizedResources.GetBitmap09();
        this.logoPictureBox.Location = new System.Drawing.Point(12, 12);
        this.logoPictureBox.Name = "logoPictureBox";
        this.logoPictureBox.Size = new System.Drawing.Size(0x40, 0x40);
        this.logoPictureBox.SizeMode = PictureBoxSizeMode.StretchImage;
        this.logoPictureBox.TabIndex = 10;
        this.logoPictureBox.TabStop = false;
        this.titleLabel.Location = new System.Drawing.Point(0x51, 12);
        this.titleLabel.MaximumSize = new System.Drawing.Size(0x221, 0x12);
        this.titleLabel.Name = "titleLabel";
        this.titleLabel.Size = new System.Drawing.Size(0x221, 0x12);
        this.titleLabel.TabIndex = 11;
        this.titleLabel.Text = "An update is available for AlnoVia";
        this.descriptionLabel.Location = new System.Drawing.Point(0x52, 0x27);
        this.descriptionLabel.Name = "descriptionLabel";
        this.descriptionLabel.Size = new System.Drawing.Size(0x220, 0x25);
        this.descriptionLabel.TabIndex = 12;
        this.descriptionLabel.Text = "Desktop version n is available. Please update (currently using version n).\r\nAlnoVia uses HTML for interactive features, which can't be properly rendered currently. Please use it only for informational purposes.";
        this.releaseNotesLabel.AutoSize = true;
        this.releaseNotesLabel.Location = new System.Drawing.Point(0x51, 0x4c);
        this.releaseNotesLabel.Name = "releaseNotesLabel";
        this.releaseNotesLabel.Size = new System.Drawing.Size(0x63, 0x10);
        this.releaseNotesLabel.TabIndex = 14;
        this.releaseNotesLabel.Text = "Release notes:";
        this.startButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        this.startButton.AutoSize = true;
        this.startButton.Enabled = false;
        this.startButton.Location = new System.Drawing.Point(0x20c, 0x166);
        this.startButton.Name = "startButton";
        this.startButton.Size = new System.Drawing.Size(0x67, 0x17);
        this.startButton.TabIndex = 15;
        this.startButton.Text = "Close";
        this.startButton.UseVisualStyleBackColor = true;
        this.startButton.Visible = false;
        this.closeButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        this.closeButton.Location = new System.Drawing.Point(0x19e, 0x164);
        this.closeButton.Name = "closeButton";
        this.closeButton.Size = new System.Drawing.Size(0x67, 0x19);
        this.closeButton.TabIndex = 0x10;
        this.closeButton.Text = "Cancel";
        this.closeButton.UseVisualStyleBackColor = true;
        this.closeButton.Click += new EventHandler(this.OnCloseButtonClick);
        this.abortButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        this.abortButton.AutoSize = true;
        this.abortButton.Enabled = false;
        this.abortButton.Location = new System.Drawing.Point(0x20b, 0x166);
        this.abortButton.Name = "abortButton";
        this.abortButton.Size = new System.Drawing.Size(0x67, 0x17);
        this.abortButton.TabIndex = 0x11;
        this.abortButton.Text = "Downloading";
        this.abortButton.UseVisualStyleBackColor = true;
        this.abortButton.Visible = false;
        this.retryButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        this.retryButton.Location = new System.Drawing.Point(0x20b, 0x164);
        this.retryButton.Name = "retryButton";
        this.retryButton.Size = new System.Drawing.Size(0x67, 0x19);
        this.retryButton.TabIndex = 0x12;
        this.retryButton.Text = "Install now";
        this.retryButton.UseVisualStyleBackColor = true;
        this.progressBar.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        this.progressBar.Enabled = false;
        this.progressBar.Location = new System.Drawing.Point(0x53, 0x166);
        this.progressBar.Name = "progressBar";
        this.progressBar.Size = new System.Drawing.Size(0x1b3, 0x17);
        this.progressBar.TabIndex = 0x13;
        this.progressBar.Visible = false;
        this.releaseNotesBrowser.Anchor = (((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right);
        this.releaseNotesBrowser.Location = new System.Drawing.Point(0x54, 0x5e);
        this.releaseNotesBrowser.MinimumSize = new System.Drawing.Size(20, 20);
        this.releaseNotesBrowser.Name = "releaseNotesBrowser";
        this.releaseNotesBrowser.Size = new System.Drawing.Size(540, 0xfc);
        this.releaseNotesBrowser.TabIndex = 20;
        this.releaseNotesBrowser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(this.OnDocumentCompleted);
        this.statusLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        this.statusLabel.Location = new System.Drawing.Point(12, 0x13f);
        this.statusLabel.Name = "statusLabel";
        this.statusLabel.Size = new System.Drawing.Size(0x45, 0x41);
        this.statusLabel.TabIndex = 0x15;
        this.statusLabel.TextAlign = System.Drawing.ContentAlignment.BottomRight;
        this.browserBorderPanel.BackColor = System.Drawing.Color.White;
        this.browserBorderPanel.BorderStyle = BorderStyle.FixedSingle;
        this.browserBorderPanel.Location = new System.Drawing.Point(0x53, 0x5d);
        this.browserBorderPanel.Name = "browserBorderPanel";
        this.browserBorderPanel.Size = new System.Drawing.Size(0x21e, 0xfe);
        this.browserBorderPanel.TabIndex = 0x16;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        base.ClientSize = new System.Drawing.Size(0x27e, 0x189);
        base.Controls.Add(this.statusLabel);
        base.Controls.Add(this.releaseNotesBrowser);
        base.Controls.Add(this.closeButton);
        base.Controls.Add(this.releaseNotesLabel);
        base.Controls.Add(this.descriptionLabel);
        base.Controls.Add(this.titleLabel);
        base.Controls.Add(this.logoPictureBox);
        base.Controls.Add(this.retryButton);
        base.Controls.Add(this.startButton);
        base.Controls.Add(this.abortButton);
        base.Controls.Add(this.progressBar);
        base.Controls.Add(this.browserBorderPanel);
        base.FormBorderStyle = FormBorderStyle.FixedSingle;
        base.Icon = LocalizedResources.GetIcon();
        base.MaximizeBox = false;
        base.MinimizeBox = false;
        base.Name = "UpdateForm";
        base.StartPosition = FormStartPosition.CenterScreen;
        this.Text = "AlnoVia Update";
        base.TopMost = true;
        base.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnFormClosing);
        base.Shown += new EventHandler(this.OnShown);
        ((ISupportInitialize) this.logoPictureBox).EndInit();
        base.ResumeLayout(false);
        base.PerformLayout();
    }
}
