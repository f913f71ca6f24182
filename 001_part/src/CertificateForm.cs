/*
 * Shows a modal question about one server certificate that could not be verified. The caller fills
 * it with ha, and the OK and Cancel buttons close it with their dialog results.
 */
using System;
using System.Drawing;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

/// <summary>
/// Asks whether a server certificate that failed validation is to be trusted. OK accepts it,
/// Cancel refuses it; the view button opens the certificate in CertificateViewer.
/// </summary>
public sealed class CertificateForm : Form
{
    /// <summary>
    /// Stays null until ha is called, and it is what the view button opens.
    /// </summary>
    private X509Certificate certificate;
    public Label MessageLabel;
    public Button ViewButton;
    public Button OkButton;
    public Button CloseButton;

    public CertificateForm()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Sets the host name shown in the question and the certificate the view button opens.
    /// </summary>
    public void ha(string hostname, X509Certificate cert)
    {
        certificate = cert;
        // The host name is put into the translated text, so each translation must keep the {0}
        // placeholder.
        MessageLabel.Text = string.Format(Localizer.Translate("The certificate of {0} could not be verified. Trust it?", string.Empty), hostname);
    }

    private void OnViewClick(object sender, EventArgs e)
    {
        CertificateViewer.ViewCertificate(certificate);
    }

    private void InitializeComponent()
    {
        MessageLabel = new Label();
        ViewButton = new Button();
        OkButton = new Button();
        CloseButton = new Button();
        SuspendLayout();

        MessageLabel.Location = new Point(12, 12);
        MessageLabel.Size = new Size(330, 48);

        ViewButton.Location = new Point(12, 72);
        ViewButton.Size = new Size(120, 23);
        ViewButton.Text = Localizer.Translate("View certificate", string.Empty);
        ViewButton.Click += new EventHandler(OnViewClick);

        OkButton.Location = new Point(186, 108);
        OkButton.Size = new Size(75, 23);
        OkButton.Text = Localizer.Translate("OK", string.Empty);
        OkButton.DialogResult = DialogResult.OK;

        CloseButton.Location = new Point(267, 108);
        CloseButton.Size = new Size(75, 23);
        CloseButton.Text = Localizer.Translate("Cancel", string.Empty);
        CloseButton.DialogResult = DialogResult.Cancel;

        AcceptButton = OkButton;
        CancelButton = CloseButton;
        ClientSize = new Size(354, 143);
        Controls.Add(MessageLabel);
        Controls.Add(ViewButton);
        Controls.Add(OkButton);
        Controls.Add(CloseButton);
        FormBorderStyle = FormBorderStyle.FixedSingle;
        MaximizeBox = false;
        MinimizeBox = false;
        ShowIcon = false;
        ShowInTaskbar = false;
        ResumeLayout(false);
    }
}
