/*
 * A fixed-size startup window that begins topmost and draws most of its text by hand: a main panel
 * with a title, a logo and two large link buttons, and a footer with a check box and a confirm
 * button. The constructor builds the controls and sets their fonts. When the display is high-DPI
 * it scales every control, then extends the window frame into the client area if desktop
 * composition is on, then sets and translates the texts. The Paint handlers draw labels as filled
 * GraphicsPath text placed through the shared dpiScale field. Some of them shrink the font until
 * the text fits its box. The confirm button saves the check box state and closes the form, and
 * each link button starts a process from a string.
 */
using System.Diagnostics;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

public sealed class StartupForm : Form
{
    /// <summary>
    /// Kept as a field because it is passed by ref to the DWM call; its bottom margin depends on
    /// the final dpiScale.
    /// </summary>
    private FrameMargins marIn;
    private System.ComponentModel.IContainer components;
    public System.Windows.Forms.Button OkButton;
    public System.Windows.Forms.Button HomeButton;
    public System.Windows.Forms.Button SupportButton;
    public System.Windows.Forms.Panel FooterPanel;
    public System.Windows.Forms.PictureBox LogoBox;
    public System.Windows.Forms.CheckBox DontShowAgainBox;
    public System.Windows.Forms.Panel MainPanel;

    /// <summary>
    /// Factor used by ScalePoint, ScaleSize and every font size in the Paint handlers; it stays 1
    /// unless ApplyDpiScaling runs. At 1.5, OkButton at (512,6) size 99x25 becomes (768,9) size
    /// 148x38, because Convert.ToInt32 rounds halves to even.
    /// </summary>
    double dpiScale = 1d;

    public StartupForm()
    {
        InitializeComponent();
        SetupFonts();
        if (AppEnvironment.IsHighDpi())
        {
            ApplyDpiScaling();
        }

        SupportButton.Image = LocalizedResources.GetBitmap62();
        
        // Must follow ApplyDpiScaling, since the glass bottom margin reads dpiScale.
        ApplyGlassFrame();

        // Sets the untranslated title; TranslateForm may overwrite it straight after.
        SetTitle();
        TranslateForm();

        MainPanel.Select();
    }

    /// <summary>
    /// Field order Left, Right, Top, Bottom matches the DWM MARGINS layout, so the struct can be
    /// passed by reference unchanged.
    /// </summary>
    public struct FrameMargins
    {
        public int Left;
        public int Right;
        public int Top;
        public int Bottom;
    }
    /// <summary>
    /// With PreserveSig false, a failing HRESULT becomes an exception, and
    /// DwmIsCompositionEnabled's out BOOL becomes the return value.
    /// </summary>
    [DllImport("dwmapi.dll", EntryPoint = "DwmExtendFrameIntoClientArea", PreserveSig = false)]
    public static extern void ExtendFrameIntoClientArea(IntPtr hwnd, ref FrameMargins pMarInset);
    [DllImport("dwmapi.dll", EntryPoint = "DwmIsCompositionEnabled", PreserveSig = false)]
    public static extern bool IsCompositionEnabled();

    #region Form functions

    /// <summary>
    /// With composition on, the glass covers 2 pixels at the top, 5 at each side and the footer
    /// height plus 2 at the bottom; at scale 1.25 that is 50 + 2 = 52. A black BackColor lets the
    /// extended frame show through. Otherwise a gray background is used.
    /// </summary>
    void ApplyGlassFrame()
    {
        if (Environment.OSVersion.Version.Major >= 6) //Vista or above
        {
            if (IsCompositionEnabled())
            {
                marIn = new FrameMargins();
                marIn.Left = 5;
                marIn.Right = 5;
                marIn.Top = 2;
                marIn.Bottom = Convert.ToInt32(40 * dpiScale) + 2;
                ExtendFrameIntoClientArea(this.Handle, ref marIn);

                this.BackColor = Color.Black;
            }
            else
                this.BackColor = Color.Gray; // Aero off
        }
        else
            this.BackColor = Color.Gray; // Not vista
    }

    /// <summary>
    /// The size limits are first widened so that the scaled ClientSize is not clamped. They are
    /// then pinned to the new width, leaving the height free up to 10000. Zoom layouts stretch
    /// background images to the enlarged controls.
    /// </summary>
    void ApplyDpiScaling()
    {
        dpiScale = AppEnvironment.GetDpiScale();
        this.ResizeRedraw = true;

        this.MinimumSize = new System.Drawing.Size(1, 1);
        this.MaximumSize = new System.Drawing.Size(10000, 10000);
        this.ClientSize = new Size(Convert.ToInt32(this.ClientSize.Width * dpiScale), Convert.ToInt32(this.ClientSize.Height * dpiScale));
        this.MinimumSize = this.Size;
        this.MaximumSize = new System.Drawing.Size(this.Size.Width, 10000);

        OkButton.BackgroundImageLayout = ImageLayout.Zoom;
        SupportButton.BackgroundImageLayout = ImageLayout.Zoom;
        HomeButton.BackgroundImageLayout = ImageLayout.Zoom;
        LogoBox.SizeMode = PictureBoxSizeMode.Zoom;
        MainPanel.BackgroundImageLayout = ImageLayout.Zoom;
        FooterPanel.BackgroundImageLayout = ImageLayout.Zoom;

        ScaleControls(this, dpiScale);
    }

    /// <summary>
    /// Child locations are relative to their parent, so multiplying every level by the same factor
    /// keeps the layout proportional. A control that throws is left as is, but its children are
    /// still visited.
    /// </summary>
    void ScaleControls(Control parent, double scale)
    {
        foreach (Control ctl in parent.Controls)
        {
            // resize ctl
            try
            {
                ctl.Size = ScaleSize(ctl.Size.Width, ctl.Size.Height);
                ctl.Location = ScalePoint(ctl.Location.X, ctl.Location.Y);
            }
            catch
            {
            }

            // call itself recursively to resize child controls
            if (ctl.Controls.Count > 0)
            {
                ScaleControls(ctl, scale);
            }
        }
    }

    /// <summary>
    /// Rounds each coordinate with Convert.ToInt32, which sends halves to the even integer.
    /// </summary>
    Point ScalePoint(int x, int y)
    {
        return new Point(Convert.ToInt32(x * dpiScale), Convert.ToInt32((y) * dpiScale));
    }

    Size ScaleSize(int width, int height)
    {
        return new Size(Convert.ToInt32(width * dpiScale), Convert.ToInt32((height) * dpiScale));
    }
    #endregion

    #region Controls Handling

    /// <summary>
    /// All four controls use one font family and sizes given in points, so ApplyDpiScaling leaves
    /// them untouched.
    /// </summary>
    void SetupFonts()
    {
        this.OkButton.Font = FontHelper.CreateFont(StringResolver.DecodeString(-815004953), 9, FontStyle.Regular, GraphicsUnit.Point, 0);
        this.HomeButton.Font = FontHelper.CreateFont(StringResolver.DecodeString(-815004953), 9, FontStyle.Regular, GraphicsUnit.Point, 0);
        this.SupportButton.Font = FontHelper.CreateFont(StringResolver.DecodeString(-815004953), 9, FontStyle.Regular, GraphicsUnit.Point, 0);
        this.DontShowAgainBox.Font = FontHelper.CreateFont(StringResolver.DecodeString(-815004953), 11, FontStyle.Regular, GraphicsUnit.Point, 0);
    }

    #endregion

    void TranslateForm()
    {
        // Translation is skipped for one culture name. For any other culture the title is rebuilt
        // from the translated format string, using the same argument as SetTitle.
        if (Localizer.GetCultureName() != StringResolver.DecodeString(-815004935))
        {
            this.Text = string.Format(Localizer.Translate(StringResolver.DecodeString(-814990807), string.Empty), StringTable.GetText01());

            TranslateControls(this); // Translate
        }
    }

    /// <summary>
    /// Replaces each control's Text with its translation, descending into children. A failure on
    /// one control does not stop the rest.
    /// </summary>
    void TranslateControls(Control parent)
    {
        foreach (Control ctl in parent.Controls)
        {
            try
            {
                ctl.Text = Localizer.Translate(ctl.Text, string.Empty);
            }
            catch
            {
            }

            // call itself recursively to translate child controls
            if (ctl.Controls.Count > 0)
            {
                TranslateControls(ctl);
            }
        }
    }

    void SetTitle()
    {
        this.Text = string.Format(StringResolver.DecodeString(-814990807), StringTable.GetText01());
    }

    #region Control Events

    private void OkButton_MouseEnter(object sender, EventArgs e)
    {
        OkButton.BackgroundImage = LocalizedResources.GetBitmap60();
    }

    private void OkButton_MouseLeave(object sender, EventArgs e)
    {
        // The check compares image references. The pressed image survives leaving the button only
        // if GetBitmap22 returns the same object that MouseDown assigned.
        if (OkButton.BackgroundImage == LocalizedResources.GetBitmap22())
            return;

        OkButton.BackgroundImage = LocalizedResources.GetBitmap21();
    }

    private void OkButton_MouseDown(object sender, MouseEventArgs e)
    {
        OkButton.BackgroundImage = LocalizedResources.GetBitmap22();
    }

    private void OkButton_MouseUp(object sender, MouseEventArgs e)
    {
        OkButton.BackgroundImage = LocalizedResources.GetBitmap21();
    }

    /// <summary>
    /// Draws the button label as white path text at (30,2), scaled. The emSize of 13 * dpiScale is
    /// in world units, which are pixels here.
    /// </summary>
    private void OkButton_Paint(object sender, PaintEventArgs e)
    {
        int x = 30;
        int y = 2;
        string text = StringResolver.DecodeString(-814990778);

        e.Graphics.SmoothingMode = SmoothingMode.HighQuality;
        GraphicsPath pth7 = new GraphicsPath();
        SolidBrush brush1 = new SolidBrush(Color.White);
        pth7.AddString(text, FontHelper.GetFontFamily(StringResolver.DecodeString(-815004953)), 0, Convert.ToInt32(13 * dpiScale), ScalePoint(x, y), StringFormat.GenericDefault);
        e.Graphics.FillPath(brush1, pth7);
        pth7.Dispose();
        brush1.Dispose();
    }

    /// <summary>
    /// The title is drawn at (60,5). The description fills a box from (60,25) to the button's
    /// bottom-right corner, both points scaled. The title is white and the description gray.
    /// </summary>
    private void HomeButton_Paint(object sender, PaintEventArgs e)
    {
        int x = 60;
        int y = 5;
        e.Graphics.SmoothingMode = SmoothingMode.HighQuality;
        GraphicsPath pth7 = new GraphicsPath();
        GraphicsPath pth11 = new GraphicsPath();
        SolidBrush brush1 = new SolidBrush(Color.Gray);
        SolidBrush brush2 = new SolidBrush(Color.White);

        string title = StringTable.GetText07();
        string description = string.Format(Localizer.Translate(StringTable.GetText08(), string.Empty), StringTable.GetText01());
        
        pth7.AddString(title, FontHelper.GetFontFamily(StringResolver.DecodeString(-815004953)), 0, Convert.ToInt32(12 * dpiScale), ScalePoint(x, y), StringFormat.GenericDefault);

        y = 25;
        Point origin = ScalePoint(x, y);
        Rectangle bounds = new Rectangle(origin, new Size(HomeButton.Width - origin.X, HomeButton.Height - origin.Y));
        int fontSize = Convert.ToInt32(11 * dpiScale);
        bool sizeFound = false;
        // The font size is decremented before the first measurement, so the largest size tried is
        // one below the start: 10 pixels at scale 1. It keeps shrinking until the wrapped height
        // at the box width is below the box height. Pixel units match the emSize given to
        // AddString.
        while (!sizeFound)
        {
            fontSize--;
            Font measureFont = FontHelper.CreateFont(StringResolver.DecodeString(-815004953), fontSize, FontStyle.Regular, GraphicsUnit.Pixel, 0);
            sizeFound = AppEnvironment.MeasureTextSize(description, measureFont, bounds.Width).Height < bounds.Height;
            measureFont.Dispose();
        }
        pth11.AddString(description, FontHelper.GetFontFamily(StringResolver.DecodeString(-815004953)), 0, fontSize, bounds, StringFormat.GenericDefault);

        e.Graphics.FillPath(brush2, pth7);
        e.Graphics.FillPath(brush1, pth11); 
        pth7.Dispose();
        brush2.Dispose();
        pth11.Dispose();
        brush1.Dispose();
    }

    private void HomeButton_MouseEnter(object sender, EventArgs e)
    {
        HomeButton.BackgroundImage = LocalizedResources.GetBitmap59();
    }

    private void HomeButton_MouseLeave(object sender, EventArgs e)
    {
        HomeButton.BackgroundImage = null;
    }

    private void HomeButton_Click(object sender, EventArgs e)
    {
        // TopMost is cleared first so the window opened by Process.Start is not kept behind this
        // form.
        this.TopMost = false;
        MainPanel.Select();
        Process.Start(StringTable.GetText09());
    }

    private void SupportButton_MouseEnter(object sender, EventArgs e)
    {
        SupportButton.BackgroundImage = LocalizedResources.GetBitmap59();
    }

    private void SupportButton_MouseLeave(object sender, EventArgs e)
    {
        SupportButton.BackgroundImage = null;
    }

    /// <summary>
    /// Same layout and fitting loop as HomeButton_Paint, but with other strings. Here the
    /// description is drawn untranslated.
    /// </summary>
    private void SupportButton_Paint(object sender, PaintEventArgs e)
    {
        int x = 60;
        int y = 5;
        e.Graphics.SmoothingMode = SmoothingMode.HighQuality;
        GraphicsPath pth7 = new GraphicsPath();
        GraphicsPath pth11 = new GraphicsPath();
        SolidBrush brush1 = new SolidBrush(Color.Gray);
        SolidBrush brush2 = new SolidBrush(Color.White);
        string title = StringTable.GetText10();
        string description = StringTable.GetText11();

        pth7.AddString(title, FontHelper.GetFontFamily(StringResolver.DecodeString(-815004953)), 0, Convert.ToInt32(12 * dpiScale), ScalePoint(x, y), StringFormat.GenericDefault);

        y = 25;
        Point origin = ScalePoint(x, y);
        Rectangle bounds = new Rectangle(origin, new Size(SupportButton.Width - origin.X, SupportButton.Height - origin.Y));
        int fontSize = Convert.ToInt32(11 * dpiScale);
        bool sizeFound = false;
        while (!sizeFound)
        {
            fontSize--;
            Font measureFont = FontHelper.CreateFont(StringResolver.DecodeString(-815004953), fontSize, FontStyle.Regular, GraphicsUnit.Pixel, 0);
            sizeFound = AppEnvironment.MeasureTextSize(description, measureFont, bounds.Width).Height < bounds.Height;
            measureFont.Dispose();
        }
        pth11.AddString(description, FontHelper.GetFontFamily(StringResolver.DecodeString(-815004953)), 0, fontSize, bounds, StringFormat.GenericDefault);

        e.Graphics.FillPath(brush2, pth7);
        e.Graphics.FillPath(brush1, pth11);
        pth7.Dispose();
        brush2.Dispose();
        pth11.Dispose();
        brush1.Dispose();
    }

    private void SupportButton_Click(object sender, EventArgs e)
    {
        this.TopMost = false;
        MainPanel.Select();
        Process.Start(StringTable.GetText12());
    }

    /// <summary>
    /// The check box caption is drawn at (15,2), scaled, at 12 * dpiScale pixels. It is formatted
    /// with the same argument as the title.
    /// </summary>
    private void DontShowAgainBox_Paint(object sender, PaintEventArgs e)
    {
        int x = 15;
        int y = 2;
        string text = string.Format(StringResolver.DecodeString(-814990774), StringTable.GetText01());

        e.Graphics.SmoothingMode = SmoothingMode.HighQuality;
        GraphicsPath pth7 = new GraphicsPath();
        SolidBrush brush1 = new SolidBrush(Color.White);
        pth7.AddString(text, FontHelper.GetFontFamily(StringResolver.DecodeString(-815004953)), 0, Convert.ToInt32(12 * dpiScale), ScalePoint(x, y), StringFormat.GenericDefault);
        e.Graphics.FillPath(brush1, pth7);
        pth7.Dispose();
        brush1.Dispose();
    }

    /// <summary>
    /// The title box starts at (34,209), scaled, and reaches half the panel width across and down
    /// to the logo's top. At scale 1 that is 286 wide (320 - 34) and 86 high (295 - 209). The first
    /// size tried is 12. The description is added to the same path at (34,355) and filled in one
    /// call.
    /// </summary>
    private void MainPanel_Paint(object sender, PaintEventArgs e)
    {
        int x = 34;
        int y = 209;
        string title = StringTable.GetFormattedText();
        string description = string.Format(StringResolver.DecodeString(-814990736), StringTable.GetText01());

        e.Graphics.SmoothingMode = SmoothingMode.HighQuality;
        GraphicsPath pth7 = new GraphicsPath();
        SolidBrush brush1 = new SolidBrush(Color.White);
        Point origin = ScalePoint(x, y);
        Rectangle bounds = new Rectangle(origin, new Size(MainPanel.Width / 2 - origin.X, LogoBox.Location.Y - origin.Y));
        int fontSize = Convert.ToInt32(13 * dpiScale);
        bool sizeFound = false;
        SizeF measured;
        while (!sizeFound)
        {
            fontSize--;
            Font measureFont = FontHelper.CreateFont(StringResolver.DecodeString(-815004953), fontSize, FontStyle.Regular, GraphicsUnit.Pixel, 0);
            measured = AppEnvironment.MeasureTextSize(title, measureFont, bounds.Width);
            sizeFound = measured.Height < bounds.Height;
            measureFont.Dispose();
        }
        pth7.AddString(title, FontHelper.GetFontFamily(StringResolver.DecodeString(-815004953)), 0, fontSize, bounds, StringFormat.GenericDefault);

        y = 355;
        pth7.AddString(description, FontHelper.GetFontFamily(StringResolver.DecodeString(-815004953)), 0, Convert.ToInt32(12 * dpiScale), ScalePoint(x, y), StringFormat.GenericDefault);
        e.Graphics.FillPath(brush1, pth7);
        pth7.Dispose();
        brush1.Dispose();
    }

    /// <summary>
    /// Saves the check box state under a settings key before closing, so the next start can read
    /// it.
    /// </summary>
    private void OkButton_Click(object sender, EventArgs e)
    {
        SettingsStore.SetBoolFlag(StringResolver.DecodeString(-814990445), DontShowAgainBox.Checked);
        this.Close();
    }

    #endregion

    /// <summary>
    /// Releases the designer component container if present, then the form's own resources.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (this.components != null))
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Lays out the form in unscaled pixels: the main panel is 640x397 and the footer starts at y
    /// 397 with height 38, giving a 435-pixel client height. ApplyDpiScaling multiplies these
    /// values afterwards.
    /// </summary>
    void InitializeComponent()
    {
        this.OkButton = new System.Windows.Forms.Button();
        this.HomeButton = new System.Windows.Forms.Button();
        this.SupportButton = new System.Windows.Forms.Button();
        this.FooterPanel = new System.Windows.Forms.Panel();
        this.DontShowAgainBox = new System.Windows.Forms.CheckBox();
        this.LogoBox = new System.Windows.Forms.PictureBox();
        this.MainPanel = new System.Windows.Forms.Panel();
        this.FooterPanel.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.LogoBox)).BeginInit();
        this.MainPanel.SuspendLayout();
        this.SuspendLayout();
        // 
        // OkButton
        // 
        this.OkButton.BackColor = System.Drawing.Color.Transparent;
        this.OkButton.BackgroundImage = LocalizedResources.GetBitmap21();
        this.OkButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
        this.OkButton.FlatAppearance.BorderSize = 0;
        this.OkButton.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
        this.OkButton.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
        this.OkButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
        this.OkButton.ForeColor = System.Drawing.Color.Transparent;
        this.OkButton.Location = new System.Drawing.Point(512, 6);
        this.OkButton.Name = StringResolver.DecodeString(-814990424);
        this.OkButton.Size = new System.Drawing.Size(99, 25);
        this.OkButton.TabIndex = 0;
        this.OkButton.UseVisualStyleBackColor = true;
        this.OkButton.Click += new System.EventHandler(this.OkButton_Click);
        this.OkButton.Paint += new System.Windows.Forms.PaintEventHandler(this.OkButton_Paint);
        this.OkButton.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OkButton_MouseDown);
        this.OkButton.MouseEnter += new System.EventHandler(this.OkButton_MouseEnter);
        this.OkButton.MouseLeave += new System.EventHandler(this.OkButton_MouseLeave);
        this.OkButton.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OkButton_MouseUp);
        // 
        // HomeButton
        // 
        this.HomeButton.BackColor = System.Drawing.Color.Transparent;
        this.HomeButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
        this.HomeButton.FlatAppearance.BorderSize = 0;
        this.HomeButton.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Black;
        this.HomeButton.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
        this.HomeButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
        this.HomeButton.Image = LocalizedResources.GetBitmap61();
        this.HomeButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
        this.HomeButton.Location = new System.Drawing.Point(392, 204);
        this.HomeButton.Name = StringResolver.DecodeString(-814990401);
        this.HomeButton.Size = new System.Drawing.Size(215, 75);
        this.HomeButton.TabIndex = 0;
        this.HomeButton.UseVisualStyleBackColor = false;
        this.HomeButton.Click += new System.EventHandler(this.HomeButton_Click);
        this.HomeButton.Paint += new System.Windows.Forms.PaintEventHandler(this.HomeButton_Paint);
        this.HomeButton.MouseEnter += new System.EventHandler(this.HomeButton_MouseEnter);
        this.HomeButton.MouseLeave += new System.EventHandler(this.HomeButton_MouseLeave);
        // 
        // SupportButton
        // 
        this.SupportButton.BackColor = System.Drawing.Color.Transparent;
        this.SupportButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
        this.SupportButton.FlatAppearance.BorderSize = 0;
        this.SupportButton.FlatAppearance.CheckedBackColor = System.Drawing.Color.Transparent;
        this.SupportButton.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Black;
        this.SupportButton.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
        this.SupportButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
        this.SupportButton.ForeColor = System.Drawing.Color.Transparent;
        this.SupportButton.Image = LocalizedResources.GetBitmap62();
        this.SupportButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
        this.SupportButton.Location = new System.Drawing.Point(392, 291);
        this.SupportButton.Name = StringResolver.DecodeString(-814990377);
        this.SupportButton.Size = new System.Drawing.Size(215, 75);
        this.SupportButton.TabIndex = 0;
        this.SupportButton.UseVisualStyleBackColor = false;
        this.SupportButton.Click += new System.EventHandler(this.SupportButton_Click);
        this.SupportButton.Paint += new System.Windows.Forms.PaintEventHandler(this.SupportButton_Paint);
        this.SupportButton.MouseEnter += new System.EventHandler(this.SupportButton_MouseEnter);
        this.SupportButton.MouseLeave += new System.EventHandler(this.SupportButton_MouseLeave);
        // 
        // FooterPanel
        // 
        this.FooterPanel.BackColor = System.Drawing.Color.Transparent;
        this.FooterPanel.BackgroundImage = LocalizedResources.GetBitmap58();
        this.FooterPanel.Controls.Add(this.DontShowAgainBox);
        this.FooterPanel.Controls.Add(this.OkButton);
        this.FooterPanel.Location = new System.Drawing.Point(0, 397);
        this.FooterPanel.Name = StringResolver.DecodeString(-814990354);
        this.FooterPanel.Size = new System.Drawing.Size(640, 38);
        this.FooterPanel.TabIndex = 1;
        // 
        // DontShowAgainBox
        // 
        this.DontShowAgainBox.BackColor = System.Drawing.Color.Transparent;
        this.DontShowAgainBox.Location = new System.Drawing.Point(34, 6);
        this.DontShowAgainBox.Name = StringResolver.DecodeString(-814990344);
        this.DontShowAgainBox.Size = new System.Drawing.Size(350, 24);
        this.DontShowAgainBox.TabIndex = 6;
        this.DontShowAgainBox.UseVisualStyleBackColor = true;
        this.DontShowAgainBox.Paint += new System.Windows.Forms.PaintEventHandler(this.DontShowAgainBox_Paint);
        // 
        // LogoBox
        // 
        this.LogoBox.BackColor = System.Drawing.Color.Transparent;
        this.LogoBox.Image = LocalizedResources.GetBitmap63();
        this.LogoBox.InitialImage = null;
        this.LogoBox.Location = new System.Drawing.Point(102, 295);
        this.LogoBox.Name = StringResolver.DecodeString(-814991791);
        this.LogoBox.Size = new System.Drawing.Size(198, 39);
        this.LogoBox.TabIndex = 4;
        this.LogoBox.TabStop = false;
        // 
        // MainPanel
        // 
        this.MainPanel.BackColor = System.Drawing.Color.FromArgb(254, 226, 226, 226);
        this.MainPanel.BackgroundImage = LocalizedResources.GetBitmap57();
        this.MainPanel.Controls.Add(this.LogoBox);
        this.MainPanel.Controls.Add(this.SupportButton);
        this.MainPanel.Controls.Add(this.HomeButton);
        this.MainPanel.Location = new System.Drawing.Point(0, 0);
        this.MainPanel.Name = StringResolver.DecodeString(-814990584);
        this.MainPanel.Size = new System.Drawing.Size(640, 397);
        this.MainPanel.TabIndex = 0;
        this.MainPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.MainPanel_Paint);
        // 
        // StartupForm
        // 
        this.ClientSize = new System.Drawing.Size(640, 435);
        this.Controls.Add(this.MainPanel);
        this.Controls.Add(this.FooterPanel);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = StringResolver.DecodeString(-814990567);
        this.ShowIcon = false;
        this.ShowInTaskbar = false;
        this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        this.TopMost = true;
        this.FooterPanel.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)(this.LogoBox)).EndInit();
        this.MainPanel.ResumeLayout(false);
        this.ResumeLayout(false);
    }

}
