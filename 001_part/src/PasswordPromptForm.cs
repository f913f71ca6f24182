/*
 * Shows a modal, top-most dialog that asks for a password below a header, where text is painted
 * over an image. The constructor builds the controls and sets fonts. When the environment reports
 * high DPI it rescales every control, then it sets the title and translates the control texts.
 * OnLoad translates again, extends the glass frame over the header strip and focuses the password
 * box. The scale factor set by scaleByDPI is read later by the glass margin and the header paint.
 * Callers set the prompt with SetMessage and read DialogResult and passwordTextBox afterwards.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

public sealed class PasswordPromptForm : Form
{
	/// <summary>
	/// Kept as a field so the ref argument to DwmExtendFrameIntoClientArea has storage; only
	/// applyGlassFrame fills it.
	/// </summary>
	private Margins margins;

	private System.ComponentModel.IContainer components = null;

	public System.Windows.Forms.Button okButton;
	public System.Windows.Forms.Button cancelButton;
	public System.Windows.Forms.Panel buttonPanel;
	public System.Windows.Forms.Panel contentPanel;
	public System.Windows.Forms.TextBox passwordTextBox;
	public System.Windows.Forms.Label promptLabel;
	public System.Windows.Forms.PictureBox logoPictureBox;
	public System.Windows.Forms.PictureBox headerPictureBox;

	/// <summary>
	/// With PreserveSig false, a failing HRESULT from DWM is raised as an exception instead of
	/// being returned.
	/// </summary>
	[DllImport("dwmapi.dll", EntryPoint = "DwmExtendFrameIntoClientArea", PreserveSig = false)]
	public static extern void DwmExtendFrameIntoClientArea(IntPtr hWnd, ref Margins pMargins);

	[DllImport("dwmapi.dll", EntryPoint = "DwmIsCompositionEnabled", PreserveSig = false)]
	public static extern bool DwmIsCompositionEnabled();

	/// <summary>
	/// Stays 1 unless scaleByDPI replaces it. It is multiplied into control bounds, the glass top
	/// margin and the header font size.
	/// </summary>
	private double scale = 1d;

	public PasswordPromptForm()
	{
		InitializeComponent();

		setFonts();

		if (AppEnvironment.IsHighDpi())
		{
			scaleByDPI();
		}

		setTitle();

		translate();
	}

	/// <summary>
	/// The frame is extended only on OS major version 6 or later with composition on; in every
	/// other case the form gets a gray background. The top margin covers the header plus 2: at
	/// scale 1.5, 53 × 1.5 = 79.5 rounds to 80 (Convert.ToInt32 rounds half to even), giving 82.
	/// </summary>
	private void applyGlassFrame()
	{
		if (Environment.OSVersion.Version.Major >= 6)
		{
			if (DwmIsCompositionEnabled())
			{
				if (AppEnvironment.IsWindows8OrLater())
				{
					contentPanel.BackColor = Color.FromArgb(254, 226, 226, 226);
				}

				margins = default(Margins);
				margins.Left = 2;
				margins.Right = 2;
				margins.Top = Convert.ToInt32(53d * scale) + 2;
				margins.Bottom = 2;

				DwmExtendFrameIntoClientArea(Handle, ref margins);
				// Black client pixels are the ones DWM renders as glass in the extended region.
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

	/// <summary>
	/// Children are anchored top-left while ClientSize changes, so the resize does not move or
	/// stretch them before scaleFonts scales them itself; the bottom anchors are restored at the
	/// end. Minimum and maximum sizes are widened first so the new size is not clamped by older
	/// limits.
	/// </summary>
	private void scaleByDPI()
	{
		scale = AppEnvironment.GetDpiScale();

		// Allow resize
		okButton.Anchor = AnchorStyles.Top | AnchorStyles.Left;
		cancelButton.Anchor = AnchorStyles.Top | AnchorStyles.Left;
		buttonPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left;
		contentPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left;

		ResizeRedraw = true;
		MinimumSize = new Size(1, 1);
		MaximumSize = new Size(10000, 10000);

		// For example, 425 × 240 at scale 1.25 becomes 531 × 300.
		ClientSize = new Size(Convert.ToInt32((double)ClientSize.Width * scale), Convert.ToInt32((double)ClientSize.Height * scale));

		// Once scaled, the width is locked and only the height may grow, up to 10000.
		MinimumSize = this.Size;
		MaximumSize = new Size(this.Size.Width, 10000); // allow vertical resize only

		logoPictureBox.SizeMode = PictureBoxSizeMode.Zoom;

		scaleFonts((Control)this, scale);

		okButton.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
		cancelButton.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
		buttonPanel.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
		contentPanel.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
	}

	/// <summary>
	/// Despite the name, this scales each control's size and position rather than its font, depth
	/// first. A control that rejects new bounds is skipped silently, and its children are still
	/// visited.
	/// </summary>
	private void scaleFonts(Control c, double scale)
	{
		foreach (Control currentChild in c.Controls)
		{
			try
			{
				currentChild.Size = newSize(currentChild.Size.Width, currentChild.Size.Height);
				currentChild.Location = newPoint(currentChild.Location.X, currentChild.Location.Y);
			}
			catch
			{
			}

			// Recursive for all child elements
			if (currentChild.Controls.Count > 0)
				scaleFonts(currentChild, scale);
		}
	}

	/// <summary>
	/// Rounds half to even: 75 at scale 1.5 is 112.5, which becomes 112.
	/// </summary>
	private Point newPoint(int x, int y)
	{
		return new Point(Convert.ToInt32(x * scale), Convert.ToInt32(y * scale));
	}

	private Size newSize(int width, int height)
	{
		return new Size(Convert.ToInt32(width * scale), Convert.ToInt32(height * scale));
	}

	private void setFonts()
	{
		passwordTextBox.Font = FontHelper.CreateFont(StringResolver.DecodeString(-815004953), 8f, FontStyle.Regular, GraphicsUnit.Point, 0);
		promptLabel.Font = FontHelper.CreateFont(StringResolver.DecodeString(-815004953), 8f, FontStyle.Regular, GraphicsUnit.Point, 0);
	}

	/// <summary>
	/// Runs after the window handle exists, which the glass call needs. Translating here as well
	/// catches text set after construction, such as by SetMessage.
	/// </summary>
	protected override void OnLoad(EventArgs e)
	{
		base.OnLoad(e);

		translate();
		applyGlassFrame();
		passwordTextBox.Select();
	}

	private void translate()
	{
		// Translation is skipped when the culture name equals one fixed value.
		if (Localizer.GetCultureName() != StringResolver.DecodeString(-815004935))
		{
			translateControls((Control)this);
		}
	}

	/// <summary>
	/// Each control's Text is replaced by its translation, recursing into children; a failure
	/// leaves that text unchanged. The form's own title is not handled here.
	/// </summary>
	private void translateControls(Control c)
	{
		foreach (Control currentChild in c.Controls)
		{
			try
			{
				currentChild.Text = Localizer.Translate(currentChild.Text, "");
			}
			catch
			{
			}

			// Recursive for all child elements
			if (currentChild.Controls.Count > 0)
				translateControls(currentChild);
		}
	}

	private void setTitle()
	{
		Text = StringTable.GetText01();
	}

	private void cancelButton_Click(object sender, EventArgs e)
	{
		DialogResult = DialogResult.Cancel;
		Close();
	}

	private void okButton_Click(object sender, EventArgs e)
	{
		DialogResult = DialogResult.OK;
		Close();
	}

	public void SetMessage(string message)
	{
		promptLabel.Text = message;
	}

	private void headerPictureBox_Paint(object sender, PaintEventArgs e)
	{
		// The font size is scaled by hand in pixel units, the size the text is drawn at below. If
		// the font cannot be created, the form font is used instead.
		Font f = FontHelper.CreateFont(StringResolver.DecodeString(-815004953), Convert.ToInt32(15d * scale), FontStyle.Regular, GraphicsUnit.Pixel, 0);
		f = (f == null) ? Font : f;

		// The translated header text is measured with the header width as the wrap width. The
		// height is used to centre it vertically: a 53-pixel box and an 18-pixel text height give
		// locY 17.
		int height = (int)e.Graphics.MeasureString(Localizer.Translate(StringResolver.DecodeString(-814993739), ""), f, headerPictureBox.Width).Height;
		// Only a font created here is disposed, not the form's font.
		if (f != Font)
			f.Dispose();
		// The horizontal start is a fixed 89 pixels whatever the scale.
		int locX = 89;
		int locY = (headerPictureBox.Height - height) / 2;

		e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

		System.Drawing.Drawing2D.GraphicsPath drawPath = new System.Drawing.Drawing2D.GraphicsPath();
		SolidBrush textBrush = new SolidBrush(Color.White);
		// Style 0 is regular. The em size is the same pixel size the text was measured with, so
		// the path matches the computed height.
		drawPath.AddString(Localizer.Translate(StringResolver.DecodeString(-814993739), ""), FontHelper.GetFontFamily(StringResolver.DecodeString(-815004953)), 0, Convert.ToInt32(15d * scale), new Point(locX, locY), StringFormat.GenericDefault);
		e.Graphics.FillPath(textBrush, drawPath);
		drawPath.Dispose();
		textBrush.Dispose();
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && (components != null))
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Lays the controls out in unscaled pixels. The header is 53 high at the top, the same 53 used
	/// for the glass margin. Enter maps to okButton and Escape to cancelButton.
	/// </summary>
	public void InitializeComponent()
	{
		this.okButton = new System.Windows.Forms.Button();
		this.cancelButton = new System.Windows.Forms.Button();
		this.buttonPanel = new System.Windows.Forms.Panel();
		this.contentPanel = new System.Windows.Forms.Panel();
		this.passwordTextBox = new System.Windows.Forms.TextBox();
		this.promptLabel = new System.Windows.Forms.Label();
		this.logoPictureBox = new System.Windows.Forms.PictureBox();
		this.headerPictureBox = new System.Windows.Forms.PictureBox();
		this.buttonPanel.SuspendLayout();
		this.contentPanel.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)(this.logoPictureBox)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.headerPictureBox)).BeginInit();
		this.SuspendLayout();
		// 
		// okButton
		// 
		this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
		this.okButton.Location = new System.Drawing.Point(263, 10);
		this.okButton.Name = StringResolver.DecodeString(-814995044);
		this.okButton.Size = new System.Drawing.Size(75, 23);
		this.okButton.TabIndex = 3;
		this.okButton.Text = StringResolver.DecodeString(-814995216);
		this.okButton.UseVisualStyleBackColor = true;
		this.okButton.Click += new System.EventHandler(this.okButton_Click);
		// 
		// cancelButton
		// 
		this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
		this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.cancelButton.Location = new System.Drawing.Point(344, 10);
		this.cancelButton.Name = StringResolver.DecodeString(-815005540);
		this.cancelButton.Size = new System.Drawing.Size(75, 23);
		this.cancelButton.TabIndex = 4;
		this.cancelButton.Text = StringResolver.DecodeString(-815005524);
		this.cancelButton.UseVisualStyleBackColor = true;
		this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
		// 
		// buttonPanel
		// 
		this.buttonPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
		this.buttonPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
		this.buttonPanel.Controls.Add(this.okButton);
		this.buttonPanel.Controls.Add(this.cancelButton);
		this.buttonPanel.Location = new System.Drawing.Point(-3, 196);
		this.buttonPanel.Name = StringResolver.DecodeString(-814995192);
		this.buttonPanel.Size = new System.Drawing.Size(457, 49);
		this.buttonPanel.TabIndex = 0;
		// 
		// contentPanel
		// 
		this.contentPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
		this.contentPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(226)))), ((int)(((byte)(226)))), ((int)(((byte)(226)))));
		this.contentPanel.Controls.Add(this.passwordTextBox);
		this.contentPanel.Controls.Add(this.promptLabel);
		this.contentPanel.Controls.Add(this.logoPictureBox);
		this.contentPanel.Location = new System.Drawing.Point(-3, 53);
		this.contentPanel.Name = StringResolver.DecodeString(-814995171);
		this.contentPanel.Size = new System.Drawing.Size(457, 166);
		this.contentPanel.TabIndex = 0;
		// 
		// passwordTextBox
		// 
		this.passwordTextBox.Location = new System.Drawing.Point(97, 65);
		this.passwordTextBox.Name = StringResolver.DecodeString(-814993905);
		this.passwordTextBox.Size = new System.Drawing.Size(270, 24);
		this.passwordTextBox.TabIndex = 1;
		this.passwordTextBox.UseSystemPasswordChar = true;
		// 
		// promptLabel
		// 
		this.promptLabel.Location = new System.Drawing.Point(94, 20);
		this.promptLabel.Name = StringResolver.DecodeString(-815005496);
		this.promptLabel.Size = new System.Drawing.Size(294, 46);
		this.promptLabel.TabIndex = 0;
		this.promptLabel.Text = StringResolver.DecodeString(-814994999);
		// 
		// logoPictureBox
		// 
		this.logoPictureBox.BackgroundImage = LocalizedResources.GetBitmap26();
		this.logoPictureBox.Location = new System.Drawing.Point(18, 1);
		this.logoPictureBox.Name = StringResolver.DecodeString(-814995166);
		this.logoPictureBox.Size = new System.Drawing.Size(70, 24);
		this.logoPictureBox.TabIndex = 0;
		this.logoPictureBox.TabStop = false;
		// 
		// headerPictureBox
		// 
		this.headerPictureBox.BackColor = System.Drawing.Color.Transparent;
		this.headerPictureBox.BackgroundImage = LocalizedResources.GetBitmap54();
		this.headerPictureBox.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
		this.headerPictureBox.Location = new System.Drawing.Point(0, 1);
		this.headerPictureBox.Name = StringResolver.DecodeString(-815005359);
		this.headerPictureBox.Size = new System.Drawing.Size(425, 53);
		this.headerPictureBox.TabIndex = 100;
		this.headerPictureBox.TabStop = false;
		this.headerPictureBox.Paint += new System.Windows.Forms.PaintEventHandler(this.headerPictureBox_Paint);
		// 
		// PasswordPromptForm
		// 
		this.AcceptButton = this.okButton;
		this.BackColor = System.Drawing.SystemColors.ControlLightLight;
		this.CancelButton = this.cancelButton;
		this.ClientSize = new System.Drawing.Size(425, 240);
		this.Controls.Add(this.headerPictureBox);
		this.Controls.Add(this.buttonPanel);
		this.Controls.Add(this.contentPanel);
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.Name = StringResolver.DecodeString(-814992155);
		this.ShowIcon = false;
		this.ShowInTaskbar = false;
		this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
		this.TopMost = true;
		this.buttonPanel.ResumeLayout(false);
		this.contentPanel.ResumeLayout(false);
		this.contentPanel.PerformLayout();
		((System.ComponentModel.ISupportInitialize)(this.logoPictureBox)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.headerPictureBox)).EndInit();
		this.ResumeLayout(false);
	}

	/// <summary>
	/// Field order Left, Right, Top, Bottom is the layout DWM expects for its margins structure and
	/// must not be reordered.
	/// </summary>
	public struct Margins
	{
		public int Left;
		public int Right;
		public int Top;
		public int Bottom;
	}
}
