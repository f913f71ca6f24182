/*
 * Presents a top-most message form with three parts: a banner strip that draws the message text in
 * white, a content panel with a label, an image and an optional check box, and a button panel with
 * up to three buttons. The constructor builds and scales the controls, sets the title, translates
 * the texts and extends the glass frame over the banner. It leaves the option off and the message
 * empty. Callers pick one Show* layout and set the message text. Each banner paint shrinks that
 * text to fit and sizes the form to the label.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Windows.Forms;

public sealed class MessageDialog : Form
{
    /// <summary>
    /// With PreserveSig false, a failing HRESULT is thrown as an exception instead of being
    /// returned.
    /// </summary>
    [DllImport("dwmapi.dll", PreserveSig = false)]
    public static extern void DwmExtendFrameIntoClientArea(IntPtr hwnd, ref GlassMargins pMarInset);

    [DllImport("dwmapi.dll", PreserveSig = false)]
    public static extern bool DwmIsCompositionEnabled();

    /// <summary>
    /// Passed by reference to DwmExtendFrameIntoClientArea with the default sequential layout, so
    /// the field order left, right, top, bottom must stay as it is.
    /// </summary>
    public struct GlassMargins
    {

        public int LeftWidth;

        public int RightWidth;

        public int TopHeight;

        public int BottomHeight;

    }

    private GlassMargins glassMargins;

    /// <summary>
    /// Stays 1.0 unless ScaleForDpi runs; the glass margin, the banner paint and every Show* layout
    /// read it later, so their fixed positions follow the DPI.
    /// </summary>
    private double scale = 1.0;

    private System.ComponentModel.IContainer components;

    public Button DismissButton;

    public Button ConfirmButton;

    public Button NoButton;

    public Label MessageLabel;

    public Panel ButtonPanel;

    public Panel ContentPanel;

    public PictureBox BannerPicture;

    public PictureBox IconPicture;

    public CheckBox OptionCheckBox;

    private bool showOption;

    /// <summary>
    /// The text drawn on the banner; it is separate from MessageLabel.Text, which callers set
    /// through the public field.
    /// </summary>
    private string messageText;

    public MessageDialog()
    {
        InitializeComponent();
        ApplyFonts();

        if (AppEnvironment.IsHighDpi())
        {
            ScaleForDpi();
        }

        SetTitle();
        ApplyTranslation();
        // Runs after ScaleForDpi because the glass top margin is computed from scale.
        ApplyGlassEffect();

        SetShowOption(false);
        SetMessageText(string.Empty);
    }

    private void ApplyGlassEffect()
    {
        // The dwmapi calls are attempted only on major version 6 or later with composition on;
        // otherwise the form gets a gray background.
        if (Environment.OSVersion.Version.Major >= 6)
        {
            if (DwmIsCompositionEnabled())
            {
                if (AppEnvironment.IsWindows8OrLater())
                {
                    ContentPanel.BackColor = Color.FromArgb(0xfe, 0xe2, 0xe2, 0xe2);
                }
                glassMargins = new GlassMargins();
                glassMargins.LeftWidth = 2;
                glassMargins.RightWidth = 2;
                // The top margin covers the 53-pixel banner strip plus 2; at scale 1.25 it is 66 +
                // 2 = 68.
                glassMargins.TopHeight = Convert.ToInt32(53.0 * scale) + 2;
                glassMargins.BottomHeight = 2;
                DwmExtendFrameIntoClientArea(Handle, ref glassMargins);
                // Inside the extended frame area, DWM renders black pixels as glass.
                BackColor = Color.Black;
            }
            else
            {
                BackColor = Color.Gray;
            }
        }
        else
        {
            BackColor = Color.Gray;
        }
    }

    private void ScaleForDpi()
    {
        scale = AppEnvironment.GetDpiScale();
        // The anchors are set to Top|Left while the client area grows, so the resize does not move
        // or stretch the buttons and panels before ScaleControls scales them; the designer anchors
        // are restored afterwards.
        ConfirmButton.Anchor = AnchorStyles.Top | AnchorStyles.Left;
        DismissButton.Anchor = AnchorStyles.Top | AnchorStyles.Left;
        NoButton.Anchor = AnchorStyles.Top | AnchorStyles.Left;
        ContentPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left;
        ButtonPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left;

        ResizeRedraw = true;
        ClientSize = new Size(Convert.ToInt32(ClientSize.Width * scale), Convert.ToInt32(ClientSize.Height * scale));

        IconPicture.SizeMode = PictureBoxSizeMode.Zoom;
        ScaleControls(this, scale);

        ConfirmButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        DismissButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        NoButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        ContentPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        ButtonPanel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
    }

    /// <summary>
    /// Multiplies each child's size and location by the scale field and recurses into containers,
    /// so the controls inside both panels scale too; an exception from one control is caught.
    /// </summary>
    private void ScaleControls(Control parent, double factor)
    {
        foreach (Control child in parent.Controls)
        {
            try
            {
                child.Size = ScaleSize(child.Size.Width, child.Size.Height);
                child.Location = ScalePoint(child.Location.X, child.Location.Y);
            }
            catch { }

            if (child.Controls.Count > 0)
            {
                ScaleControls(child, factor);
            }
        }
    }

    private Point ScalePoint(int x, int y)
    {
        return new Point(Convert.ToInt32(x * scale), Convert.ToInt32(y * scale));
    }

    private Size ScaleSize(int width, int height)
    {
        return new Size(Convert.ToInt32(width * scale), Convert.ToInt32(height * scale));
    }

    private void ApplyFonts()
    {
        MessageLabel.Font = FontHelper.CreateFont(StringResolver.DecodeString(-815004953), 8, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
        OptionCheckBox.Font = FontHelper.CreateFont(StringResolver.DecodeString(-815004953), 8, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
    }

    private void ApplyTranslation()
    {
        // Translation is skipped when the culture name equals a fixed string; the title set by
        // SetTitle is not a child control, so it is not translated here.
        if (Localizer.GetCultureName() != StringResolver.DecodeString(-815004935))
        {
            TranslateControls(this);
        }
    }

    private void TranslateControls(Control parent)
    {
        foreach (Control child in parent.Controls)
        {
            try
            {
                child.Text = Localizer.Translate(child.Text, string.Empty);
            }
            catch { }

            if (child.Controls.Count > 0)
            {
                TranslateControls(child);
            }
        }
    }

    private void SetTitle()
    {
        Text = StringTable.GetText01();
    }

    /// <summary>
    /// None of the Show* methods restores the full designer state, so an earlier call's changes can
    /// remain after a later one. Here Escape triggers ConfirmButton, which reports Cancel.
    /// </summary>
    public void ShowConfirmCancel()
    {
        ConfirmButton.Visible = true;
        ConfirmButton.Enabled = true;
        ConfirmButton.Text = Localizer.Translate(StringResolver.DecodeString(-814995311), StringResolver.DecodeString(-814995296));
        DismissButton.Text = Localizer.Translate(StringResolver.DecodeString(-814995287), StringResolver.DecodeString(-814995271));
        CancelButton = ConfirmButton;
    }

    /// <summary>
    /// Turning showOption on makes OnBannerPaint place the check box below the label and add
    /// height. Enter triggers Confirm, which reports Cancel, and Escape triggers Dismiss, which
    /// reports OK.
    /// </summary>
    public void ShowOptionWithConfirm()
    {
        SetShowOption(true);

        OptionCheckBox.Enabled = true;
        OptionCheckBox.Visible = true;
        ConfirmButton.Visible = true;
        ConfirmButton.Enabled = true;
        ConfirmButton.Text = Localizer.Translate(StringResolver.DecodeString(-814995261), string.Empty);
        // Positions go through ScalePoint because the constructor has already scaled the form; at
        // scale 1.5, (138, 10) becomes (207, 15).
        ConfirmButton.Location = ScalePoint(138, 10);
        ConfirmButton.Size = ScaleSize(200, 23);

        DismissButton.Text = Localizer.Translate(StringResolver.DecodeString(-814995231), StringResolver.DecodeString(-814995216));

        CancelButton = DismissButton;
        AcceptButton = ConfirmButton;
    }

    public void ShowThreeChoice()
    {
        NoButton.Visible = true;
        NoButton.Enabled = true;
        ConfirmButton.Enabled = true;
        ConfirmButton.Visible = true;
        ConfirmButton.Size = ScaleSize(120, 23);
        ConfirmButton.Location = ScalePoint(218, 10);
        NoButton.Location = ScalePoint(15, 10);
        NoButton.Size = ScaleSize(140, 23);
        NoButton.Text = Localizer.Translate(StringResolver.DecodeString(-814995207), string.Empty);

        ConfirmButton.Text = Localizer.Translate(StringResolver.DecodeString(-814995427), string.Empty);
        DismissButton.Text = Localizer.Translate(StringResolver.DecodeString(-814995416), StringResolver.DecodeString(-814995399));

        CancelButton = DismissButton;
    }

    public void ShowTwoChoice()
    {
        NoButton.Visible = false;
        NoButton.Enabled = false;

        ConfirmButton.Enabled = true;
        ConfirmButton.Visible = true;
        ConfirmButton.Size = ScaleSize(120, 23);
        ConfirmButton.Location = ScalePoint(218, 10);

        ConfirmButton.Text = Localizer.Translate(StringResolver.DecodeString(-814995427), string.Empty);
        DismissButton.Text = Localizer.Translate(StringResolver.DecodeString(-814995416), StringResolver.DecodeString(-814995399));

        CancelButton = DismissButton;
    }

    public void ShowPairedChoice()
    {
        ConfirmButton.Visible = true;
        ConfirmButton.Enabled = true;
        NoButton.Visible = true;
        NoButton.Enabled = true;
        // 182 equals NoButton's designer X (0xb6), scaled again here; its size is left unchanged.
        NoButton.Location = ScalePoint(182, 10);

        ConfirmButton.Text = Localizer.Translate(StringResolver.DecodeString(-814995380), StringResolver.DecodeString(-814995361));
        DismissButton.Text = Localizer.Translate(StringResolver.DecodeString(-814995348), StringResolver.DecodeString(-814995329));

        CancelButton = ConfirmButton;
    }

    public void ShowSimpleChoice()
    {
        ConfirmButton.Visible = true;
        ConfirmButton.Enabled = true;

        ConfirmButton.Text = Localizer.Translate(StringResolver.DecodeString(-815005524), string.Empty);
        DismissButton.Text = Localizer.Translate(StringResolver.DecodeString(-814995057), string.Empty);

        CancelButton = ConfirmButton;
    }

    private void OnDismissClick(object sender, EventArgs e)
    {
        // Dismiss is both the default Accept and Cancel button, so Enter and Escape arrive here
        // unless a Show* method reassigns them.
        DialogResult = DialogResult.OK;
    }

    private void OnConfirmClick(object sender, EventArgs e)
    {
        DialogResult = DialogResult.Cancel;
    }

    private void OnNoClick(object sender, EventArgs e)
    {
        DialogResult = DialogResult.No;
    }

    /// <summary>
    /// Draws the message text onto the banner and then resizes the form; it runs on every banner
    /// repaint, so the size changes happen during painting.
    /// </summary>
    private void OnBannerPaint(object sender, PaintEventArgs e)
    {
        int fontSize = Convert.ToInt32(14.0 * scale);

        Font font = FontHelper.CreateFont(StringResolver.DecodeString(-815004953), (float)fontSize, FontStyle.Regular, GraphicsUnit.Pixel, (byte)0);

        SizeF measured = e.Graphics.MeasureString(GetMessageText(), font, BannerPicture.Width);

        int textWidth = (int)measured.Width;
        // The text must fit in the banner width minus 89 pixels; at the unscaled width of 425 that
        // leaves 336, so text measured at 360 gives an overflow of 24.
        int overflow = textWidth - (BannerPicture.Width - 89);

        // Shrinks the font one pixel at a time until the text fits or the size reaches 1;
        // MeasureString wraps at the banner width.
        while (overflow > 0 && fontSize > 1)
        {
            fontSize--;

            font.Dispose();
            font = FontHelper.CreateFont(StringResolver.DecodeString(-815004953), (float)fontSize, FontStyle.Regular, GraphicsUnit.Pixel, (byte)0);
            var remeasured = e.Graphics.MeasureString(GetMessageText(), font, BannerPicture.Width);

            textWidth = (int)remeasured.Width;

            overflow = textWidth - (BannerPicture.Width - 89);
        }

        var finalSize = e.Graphics.MeasureString(GetMessageText(), font, BannerPicture.Width);
        font.Dispose();

        int textHeight = (int)finalSize.Height;

        var iconLocation = IconPicture.Location;

        int textX = iconLocation.X + IconPicture.Width + 1;

        // Centers the text vertically; a 53-pixel banner with 20-pixel text gives y = 16.
        int textY = (BannerPicture.Height - textHeight) / 2;

        e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

        System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath();

        SolidBrush brush = new SolidBrush(Color.White);

        // The em size is given in path units, which matches the pixel-unit font used for
        // measuring; style 0 is regular.
        path.AddString(GetMessageText(), FontHelper.GetFontFamily(StringResolver.DecodeString(-815004953)), 0, (float)fontSize, new Point(textX, textY), StringFormat.GenericDefault);

        e.Graphics.FillPath(brush, path);

        path.Dispose();
        brush.Dispose();

        Graphics labelGraphics = MessageLabel.CreateGraphics();

        // The label height becomes the height of its text wrapped to its width, and the form
        // height follows it; a 40-pixel label at scale 1 gives 207.
        MessageLabel.Height = (int)labelGraphics.MeasureString(MessageLabel.Text, MessageLabel.Font, MessageLabel.Width).Height;

        labelGraphics.Dispose();

        Height = MessageLabel.Height + Convert.ToInt32(167.0 * scale);

        if (GetShowOption())
        {
            OptionCheckBox.Location = new Point(Convert.ToInt32(96 * scale), MessageLabel.Height + MessageLabel.Location.Y + Convert.ToInt32(10 * scale));

            // These 25 extra pixels are not scaled.
            Height += 25;
        }
    }

    private void OnDialogShown(object sender, EventArgs e)
    {
        TopMost = true;
    }

    public bool GetShowOption()
    {
        return showOption;
    }

    public void SetShowOption(bool value)
    {
        showOption = value;
    }

    public string GetMessageText()
    {
        return messageText;
    }

    public void SetMessageText(string value)
    {
        messageText = value;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Designer layout in unscaled units: the banner fills the top 53 pixels, the content panel
    /// starts at y 53 and the button panel at y 196. Confirm, No and the check box start hidden and
    /// disabled.
    /// </summary>
    private void InitializeComponent()
    {
        DismissButton = new Button();
        ConfirmButton = new Button();
        NoButton = new Button();
        MessageLabel = new Label();
        ButtonPanel = new Panel();
        ContentPanel = new Panel();
        IconPicture = new PictureBox();
        OptionCheckBox = new CheckBox();
        BannerPicture = new PictureBox();
        ButtonPanel.SuspendLayout();
        ContentPanel.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(IconPicture)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(BannerPicture)).BeginInit();
        SuspendLayout();

        DismissButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
        DismissButton.DialogResult = DialogResult.Cancel;
        DismissButton.Location = new Point(0x158, 10);
        DismissButton.Name = StringResolver.DecodeString(-814995044);
        DismissButton.Size = new Size(0x4b, 0x17);
        DismissButton.TabIndex = 2;
        DismissButton.Text = StringResolver.DecodeString(-814995216);
        DismissButton.UseVisualStyleBackColor = true;
        DismissButton.Click += new EventHandler(OnDismissClick);

        ConfirmButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
        ConfirmButton.DialogResult = DialogResult.Cancel;
        ConfirmButton.Enabled = false;
        ConfirmButton.Location = new Point(0x107, 10);
        ConfirmButton.Name = StringResolver.DecodeString(-815005540);
        ConfirmButton.Size = new Size(0x4b, 0x17);
        ConfirmButton.TabIndex = 3;
        ConfirmButton.Text = StringResolver.DecodeString(-815005524);
        ConfirmButton.UseVisualStyleBackColor = true;
        ConfirmButton.Visible = false;
        ConfirmButton.Click += new EventHandler(OnConfirmClick);

        NoButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
        NoButton.Enabled = false;

        NoButton.Location = new Point(0xb6, 10);
        NoButton.Name = StringResolver.DecodeString(-814995040);

        NoButton.Size = new Size(0x4b, 0x17);

        NoButton.TabIndex = 0;
        NoButton.Text = StringResolver.DecodeString(-814995024);
        NoButton.UseVisualStyleBackColor = true;

        NoButton.Visible = false;

        NoButton.Click += new EventHandler(OnNoClick);

        MessageLabel.Location = new Point(0x5e, 20);
        MessageLabel.Name = StringResolver.DecodeString(-814995003);
        MessageLabel.Size = new Size(310, 200);
        MessageLabel.TabIndex = 4;
        MessageLabel.Text = StringResolver.DecodeString(-814994999);

        ButtonPanel.Anchor = ((AnchorStyles)(((AnchorStyles.Bottom | AnchorStyles.Left) | AnchorStyles.Right)));
        ButtonPanel.BackColor = Color.FromArgb(240, 240, 240);
        ButtonPanel.Controls.Add(DismissButton);
        ButtonPanel.Controls.Add(ConfirmButton);
        ButtonPanel.Controls.Add(NoButton);
        ButtonPanel.Location = new Point(-3, 196);
        ButtonPanel.Name = StringResolver.DecodeString(-814995192);
        ButtonPanel.Size = new Size(0x1c5, 0x31);
        ButtonPanel.TabIndex = 5;

        ContentPanel.Anchor = ((AnchorStyles)(((((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right))));

        ContentPanel.BackColor = Color.FromArgb(0xe2, 0xe2, 0xe2);

        ContentPanel.Controls.Add(MessageLabel);
        ContentPanel.Controls.Add(IconPicture);
        ContentPanel.Controls.Add(OptionCheckBox);
        ContentPanel.Location = new Point(-3, 53);
        ContentPanel.Name = StringResolver.DecodeString(-814995171);

        ContentPanel.Size = new Size(0x1c5, 0xa6);

        ContentPanel.TabIndex = 5;

        IconPicture.Image = LocalizedResources.GetBitmap26();
        IconPicture.Location = new Point(18, 1);
        IconPicture.Name = StringResolver.DecodeString(-814995166);
        IconPicture.Size = new Size(70, 0x18);
        IconPicture.TabIndex = 0;
        IconPicture.TabStop = false;

        OptionCheckBox.Enabled = false;
        OptionCheckBox.FlatStyle = FlatStyle.System;
        OptionCheckBox.Location = new Point(0x5e, 0x2b);
        OptionCheckBox.Name = StringResolver.DecodeString(-814995139);

        OptionCheckBox.Size = new Size(600, 0x18);

        OptionCheckBox.TabIndex = 0x17;

        OptionCheckBox.Text = StringResolver.DecodeString(-814995116);
        OptionCheckBox.UseVisualStyleBackColor = true;
        OptionCheckBox.Visible = false;

        BannerPicture.BackColor = Color.Transparent;
        BannerPicture.BackgroundImage = LocalizedResources.GetBitmap54();

        BannerPicture.BackgroundImageLayout = ImageLayout.Zoom;

        BannerPicture.Location = new Point(0, 1);
        BannerPicture.Name = StringResolver.DecodeString(-815005359);

        BannerPicture.Size = new Size(0x1a9, 0x35);

        BannerPicture.TabIndex = 2;
        BannerPicture.TabStop = false;
        BannerPicture.Paint += new PaintEventHandler(OnBannerPaint);
        AcceptButton = DismissButton;

        BackColor = SystemColors.ControlLightLight;
        CancelButton = DismissButton;
        ClientSize = new Size(0x1a9, 240);

        Controls.Add(BannerPicture);
        Controls.Add(ButtonPanel);
        Controls.Add(ContentPanel);
        FormBorderStyle = FormBorderStyle.FixedSingle;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = StringResolver.DecodeString(-814995087);
        ShowIcon = false;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterScreen;
        TopMost = true;
        Shown += new EventHandler(OnDialogShown);
        ButtonPanel.ResumeLayout(false);
        ContentPanel.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)(IconPicture)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(BannerPicture)).EndInit();
        ResumeLayout(false);
    }
}
