/*
 * Builds a fixed-size, always-on-top layout in code; OK and Cancel close it by setting
 * DialogResult, and Enter or Escape press them through AcceptButton and CancelButton.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Password-only prompt with a box to remember the password. PasswordPromptForm has no remember box
/// and PasswordDialog also asks for a user name, so neither fits this request.
/// </summary>
public sealed class PasswordDialog2 : Form
{
    public Label MessageLabel;
    public TextBox PasswordBox;
    public CheckBox OptionCheckBox;
    public Button OkButton;
    public Button CloseButton;

    public PasswordDialog2()
    {
        // All controls are created here, so SetMessage needs a constructed dialog.
        InitializeComponent();
    }

    /// <summary>
    /// Shows the given text (the profile's name) above the password box.
    /// </summary>
    public void SetMessage(string message)
    {
        MessageLabel.Text = message;
    }

    private void InitializeComponent()
    {
        MessageLabel = new Label();
        PasswordBox = new TextBox();
        OptionCheckBox = new CheckBox();
        OkButton = new Button();
        CloseButton = new Button();
        SuspendLayout();

        MessageLabel.Location = new Point(12, 12);
        MessageLabel.Size = new Size(330, 30);

        PasswordBox.Location = new Point(12, 48);
        PasswordBox.Size = new Size(330, 24);
        PasswordBox.UseSystemPasswordChar = true;
        PasswordBox.TabIndex = 0;

        OptionCheckBox.Location = new Point(12, 80);
        OptionCheckBox.Size = new Size(330, 24);
        OptionCheckBox.Text = Localizer.Translate("Remember password", string.Empty);
        OptionCheckBox.TabIndex = 1;

        OkButton.Location = new Point(186, 116);
        OkButton.Size = new Size(75, 23);
        OkButton.Text = Localizer.Translate("OK", string.Empty);
        OkButton.DialogResult = DialogResult.OK;
        OkButton.TabIndex = 2;

        CloseButton.Location = new Point(267, 116);
        CloseButton.Size = new Size(75, 23);
        CloseButton.Text = Localizer.Translate("Cancel", string.Empty);
        CloseButton.DialogResult = DialogResult.Cancel;
        CloseButton.TabIndex = 3;

        AcceptButton = OkButton;
        CancelButton = CloseButton;
        ClientSize = new Size(354, 151);
        Controls.Add(MessageLabel);
        Controls.Add(PasswordBox);
        Controls.Add(OptionCheckBox);
        Controls.Add(OkButton);
        Controls.Add(CloseButton);
        FormBorderStyle = FormBorderStyle.FixedSingle;
        MaximizeBox = false;
        MinimizeBox = false;
        ShowIcon = false;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterScreen;
        TopMost = true;
        ResumeLayout(false);
    }
}
