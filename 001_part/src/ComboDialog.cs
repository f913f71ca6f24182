/*
 * Shows a fixed-size, top-most form with an image, a message, a drop-down list and two buttons,
 * and the list's text is the chosen value. The constructor builds the controls and sets fonts. On
 * high-DPI systems it then rescales everything by one factor. Last, it translates the texts unless
 * the culture name matches a fixed one. Callers fill the list with SetItems, and the click
 * handlers set DialogResult.
 */
using System;
using System.Drawing;
using System.Windows.Forms;


public sealed class SelectionDialog : Form
{
    /// <summary>
    /// Stays 1.0 unless ScaleForDpi runs, so on normal-DPI systems ScalePoint and ScaleSize return
    /// their inputs unchanged.
    /// </summary>
    private double scale = 1.0;

    private System.ComponentModel.IContainer components;
    public PictureBox IconPicture;
    public Label MessageLabel;
    public ComboBox ChoiceComboBox;
    public Button OkButton;
    public Button CloseButton;

    /// <summary>
    /// The choice box; its text is the chosen value.
    /// </summary>
    public ComboBox SelectedValueBox
    {
        get { return ChoiceComboBox; }
    }

    public SelectionDialog()
    {
        InitializeComponent();
        ApplyFonts();

        if (AppEnvironment.IsHighDpi())
        {
            ScaleForDpi();
        }

        ApplyTranslation();
    }

    private void ScaleForDpi()
    {
        scale = AppEnvironment.GetDpiScale();
        // The anchors are switched to Top|Left while the form grows, so the resize does not move
        // the buttons before ScaleControls scales them; Bottom|Right is restored afterwards.
        OkButton.Anchor = AnchorStyles.Top | AnchorStyles.Left;
        CloseButton.Anchor = AnchorStyles.Top | AnchorStyles.Left;

        ResizeRedraw = true;
        // The limits are opened wide first so the new ClientSize is not clamped by earlier ones;
        // at scale 1.5, 496x155 becomes 744x232, because Convert.ToInt32 rounds 232.5 to even.
        MinimumSize = new Size(1, 1);
        MaximumSize = new Size(10000, 10000);
        ClientSize = new Size(Convert.ToInt32(ClientSize.Width * scale), Convert.ToInt32(ClientSize.Height * scale));
        // The scaled size becomes the minimum, and the maximum keeps this width while letting the
        // height grow to 10000.
        MinimumSize = Size;
        MaximumSize = new Size(Size.Width, 10000);
        ScaleControls(this, scale);

        OkButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        CloseButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
    }

    /// <summary>
    /// Multiplies each child's size and location by the scale field, then handles that child's own
    /// children recursively; an exception from one control is caught so the rest still scale.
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
        MessageLabel.Font = FontHelper.CreateFont(StringResolver.DecodeString(-815004953), 9, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
        ChoiceComboBox.Font = FontHelper.CreateFont(StringResolver.DecodeString(-815004953), 8.25F, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
    }

    private void ApplyTranslation()
    {
        if (Localizer.GetCultureName() != StringResolver.DecodeString(-815004935))
        {
            // The form's title is not a child control, so TranslateControls never reaches it; it
            // is translated here from the same string InitializeComponent assigned.
            Text = Localizer.Translate(StringResolver.DecodeString(-814993877), string.Empty);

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

    /// <summary>
    /// Fills the choice box with the given items and selects the first one.
    /// </summary>
    public void SetItems(string[] items)
    {
        ChoiceComboBox.Items.Clear();
        ChoiceComboBox.Items.AddRange(items);
        if (ChoiceComboBox.Items.Count > 0)
        {
            // Preselecting index 0 gives the DropDownList a non-empty text whenever there are
            // items; an empty array leaves no selection.
            ChoiceComboBox.SelectedIndex = 0;
        }
    }

    private void OnOkClick(object sender, EventArgs e)
    {
        // OkButton has no designer DialogResult, and as AcceptButton it is also clicked by Enter,
        // so this assignment is what reports OK.
        DialogResult = DialogResult.OK;
    }

    private void OnCloseClick(object sender, EventArgs e)
    {
        DialogResult = DialogResult.Cancel;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        IconPicture = new PictureBox();
        MessageLabel = new Label();
        ChoiceComboBox = new ComboBox();
        OkButton = new Button();
        CloseButton = new Button();

        ((System.ComponentModel.ISupportInitialize)(IconPicture)).BeginInit();
        SuspendLayout();

        IconPicture.BackgroundImage = LocalizedResources.GetBitmap09();

        IconPicture.BackgroundImageLayout = ImageLayout.Zoom;

        IconPicture.Location = new Point(12, 12);
        IconPicture.Name = StringResolver.DecodeString(-815005359);

        IconPicture.Size = new Size(0x56, 0x4c);

        IconPicture.TabIndex = 0;
        IconPicture.TabStop = false;

        MessageLabel.FlatStyle = FlatStyle.System;
        MessageLabel.Location = new Point(0x7d, 12);
        MessageLabel.Name = StringResolver.DecodeString(-815005496);
        MessageLabel.Size = new Size(350, 40);
        MessageLabel.TabIndex = 1;
        MessageLabel.Text = StringResolver.DecodeString(-814993844);

        ChoiceComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
        ChoiceComboBox.FlatStyle = FlatStyle.System;
        ChoiceComboBox.FormattingEnabled = true;
        ChoiceComboBox.Location = new Point(0x7d, 0x41);
        ChoiceComboBox.Name = StringResolver.DecodeString(-814993510);
        ChoiceComboBox.Size = new Size(350, 0x17);
        ChoiceComboBox.TabIndex = 2;

        OkButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
        OkButton.FlatStyle = FlatStyle.System;
        OkButton.Location = new Point(0x199, 120);
        OkButton.Name = StringResolver.DecodeString(-814993483);
        OkButton.Size = new Size(0x4b, 0x17);
        OkButton.TabIndex = 3;
        OkButton.Text = StringResolver.DecodeString(-814993467);
        OkButton.UseVisualStyleBackColor = true;
        OkButton.Click += new EventHandler(OnOkClick);

        CloseButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
        CloseButton.DialogResult = DialogResult.Cancel;
        CloseButton.Location = new Point(0x148, 120);
        CloseButton.Name = StringResolver.DecodeString(-815005540);
        CloseButton.Size = new Size(0x4b, 0x17);
        CloseButton.TabIndex = 4;
        CloseButton.Text = StringResolver.DecodeString(-815005524);
        CloseButton.UseVisualStyleBackColor = true;
        CloseButton.Click += new EventHandler(OnCloseClick);

        AcceptButton = OkButton;

        BackColor = SystemColors.Control;
        CancelButton = CloseButton;
        ClientSize = new Size(0x1f0, 0x9b);

        Controls.Add(CloseButton);
        Controls.Add(OkButton);
        Controls.Add(ChoiceComboBox);
        Controls.Add(MessageLabel);
        Controls.Add(IconPicture);
        FormBorderStyle = FormBorderStyle.FixedSingle;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = StringResolver.DecodeString(-814993462);
        ShowIcon = false;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;

        Text = StringResolver.DecodeString(-814993877);
        TopMost = true;

        ((System.ComponentModel.ISupportInitialize)(IconPicture)).EndInit();
        ResumeLayout(false);
    }
}
