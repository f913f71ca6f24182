/*
 * Takes a server address, user name and password, then requests a document from that server on a
 * worker thread. A successful response is handed to FRecordHarvester.FetchPRRefresh through a
 * temporary file. loginButton_Click validates and normalises the address, builds the request URL
 * and starts FetchProviderRecords. The worker reads the response, reports failures in option
 * dialogs and returns UI changes through Invoke-based helpers. The cancel flag is shared by both
 * threads and checked between steps. hostname is read by ValidateServerCertificate when a server
 * certificate has policy errors.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Threading;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

public sealed class RemoteFetchForm : Form
{
	/// <summary>
	/// Set by the Cancel button and cleared on each login. The worker checks it before the request,
	/// after the response and before handing over the file, so cancelling does not stop a request
	/// already in progress.
	/// </summary>
	private Boolean cancel;

	/// <summary>
	/// Host part of the last address entered, shown in the certificate dialog.
	/// </summary>
	private String hostname;

	private System.ComponentModel.IContainer components = null;
	private System.Windows.Forms.Label providerHeaderLabel;
	private System.Windows.Forms.Label accountHeaderLabel;
	private System.Windows.Forms.Label usernameLabel;
	private System.Windows.Forms.Label providerNameLabel;
	private System.Windows.Forms.Label passwordLabel;
	private System.Windows.Forms.Label titleLabel;
	private System.Windows.Forms.TextBox providerNameTextBox;
	private System.Windows.Forms.TextBox usernameTextBox;
	private System.Windows.Forms.TextBox passwordTextBox;
	private System.Windows.Forms.Button loginButton;
	private System.Windows.Forms.Button cancelButton;
	private System.Windows.Forms.ProgressBar progressBar;

	private double scale = 1d;

	public RemoteFetchForm()
	{
		InitializeComponent();

		setFonts();

		if (AppEnvironment.IsHighDpi())
		{
			scaleByDPI();
		}

		translate();

		cancel = false;
	}

	/// <summary>
	/// Same procedure as in the password prompt: the buttons are anchored top-left while the form
	/// is resized, then anchored bottom-right again.
	/// </summary>
	private void scaleByDPI()
	{
		scale = AppEnvironment.GetDpiScale();

		// Allow resize
		loginButton.Anchor = AnchorStyles.Top | AnchorStyles.Left;
		cancelButton.Anchor = AnchorStyles.Top | AnchorStyles.Left;

		ResizeRedraw = true;
		MinimumSize = new Size(1, 1);
		MaximumSize = new Size(10000, 10000);

		// For example, 484 × 238 at scale 1.5 becomes 726 × 357.
		ClientSize = new Size(Convert.ToInt32((double)ClientSize.Width * scale), Convert.ToInt32((double)ClientSize.Height * scale));

		MinimumSize = this.Size;
		MaximumSize = new Size(this.Size.Width, 10000); // allow vertical resize only

		scaleFonts((Control)this, scale);

		loginButton.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
		cancelButton.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
	}

	/// <summary>
	/// Scales the size and position of each child, depth first; a control that rejects new bounds
	/// is skipped, but its children are still visited.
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
		providerHeaderLabel.Font = FontHelper.CreateFont(StringResolver.DecodeString(-815004953), 9.75f, FontStyle.Bold, GraphicsUnit.Point, 0);
		accountHeaderLabel.Font = FontHelper.CreateFont(StringResolver.DecodeString(-815004953), 9.75f, FontStyle.Bold, GraphicsUnit.Point, 0);
		usernameLabel.Font = FontHelper.CreateFont(StringResolver.DecodeString(-815004953), 9.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
		providerNameLabel.Font = FontHelper.CreateFont(StringResolver.DecodeString(-815004953), 9.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
		passwordLabel.Font = FontHelper.CreateFont(StringResolver.DecodeString(-815004953), 9.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
		// Controls without a font of their own inherit this 9-point form font.
		Font = FontHelper.CreateFont(StringResolver.DecodeString(-815004953), 9f, FontStyle.Regular, GraphicsUnit.Point, 0);
	}

	private void translate()
	{
		if (Localizer.GetCultureName() != StringResolver.DecodeString(-815004935))
		{
			// The title is translated separately because translateControls only visits child
			// controls.
			Text = Localizer.Translate(StringResolver.DecodeString(-814994220), "");

			translateControls((Control)this);
		}
	}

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

	private void RemoteFetchForm_Load(object sender, EventArgs e)
	{
		providerNameTextBox.Select();
		BringToFront();
	}

	/// <summary>
	/// Setting DialogResult closes a modal form. The flag makes a running worker stop at its next
	/// check.
	/// </summary>
	private void cancelButton_Click(object sender, EventArgs e)
	{
		DialogResult = DialogResult.Cancel;
		cancel = true;
	}

	/// <summary>
	/// From another thread, the method re-invokes itself on the UI thread through the synchronous
	/// Invoke and returns, so the body only ever runs on the UI thread. EnableOkButton and
	/// CloseWithSuccess follow the same pattern.
	/// </summary>
	public void HideProgress()
	{
		MethodInvoker del = null;

		if (InvokeRequired)
		{
			if (del == null)
			{
				del = new MethodInvoker(HideProgress);
			}

			Invoke(del);
			return;
		}

		progressBar.Visible = false;
	}

	public void EnableOkButton()
	{
		MethodInvoker del = null;

		if (InvokeRequired)
		{
			if (del == null)
			{
				del = new MethodInvoker(EnableOkButton);
			}

			Invoke(del);
			return;
		}

		loginButton.Enabled = true;
	}

	public void CloseWithSuccess()
	{
		MethodInvoker del = null;

		if (InvokeRequired)
		{
			if (del == null)
			{
				del = new MethodInvoker(CloseWithSuccess);
			}

			Invoke(del);
			return;
		}

		DialogResult = DialogResult.OK;
		Close();
	}

	private void loginButton_Click(object sender, EventArgs e)
	{
		cancel = false;
		string ns = providerNameTextBox.Text;
		string user = usernameTextBox.Text;
		string pass = passwordTextBox.Text;

		// The address is trimmed before any check, so input made only of spaces counts as empty.
		ns = ns.Trim();

		if (ns == "")
		{
			AppEnvironment.ShowOptionsDialog(Localizer.Translate(StringResolver.DecodeString(-814994195), StringResolver.DecodeString(-814994426)), Localizer.Translate(StringResolver.DecodeString(-814994398), StringResolver.DecodeString(-814994361)), false, null, null, true, false, false, false, false, false);
			return;
		}

		string schema;
		int port;

		// The length checks keep Substring from throwing on short input. An address starting with
		// the first prefix loses it and gets port 443, and one starting with the second gets port
		// 80. Any other address keeps its text and defaults to the first scheme and port 443.
		if (ns.Length > 7 && ns.Substring(0, 8) == StringResolver.DecodeString(-814994041))
		{
			schema = StringResolver.DecodeString(-814994041);
			ns = ns.Substring(8);
			port = 443;
		}
		else if (ns.Length > 6 && ns.Substring(0, 7) == StringResolver.DecodeString(-814994026))
		{
			schema = StringResolver.DecodeString(-814994026);
			ns = ns.Substring(7);
			port = 80;
		}
		else
		{
			schema = StringResolver.DecodeString(-814994041);
			port = 443;
		}

		// "host:8443" gives host "host" and port 8443. "host:abc" keeps the default port because
		// the failed conversion is ignored. Only the first two parts count, so "a:1:2" gives host
		// "a" and port 1.
		if (ns.Contains(":"))
		{
			string[] ns_tmp = ns.Split(':');

			hostname = ns_tmp[0];

			try
			{
				port = Convert.ToInt32(ns_tmp[1]);
			}
			catch
			{
			}
		}
		else
			hostname = ns;

		// Reached, for example, by ":8080", which leaves an empty host.
		if (hostname.Length <= 0)
		{
			AppEnvironment.ShowOptionsDialog(Localizer.Translate(StringResolver.DecodeString(-814994195), StringResolver.DecodeString(-814994426)), Localizer.Translate(StringResolver.DecodeString(-814994398), StringResolver.DecodeString(-814994361)), false, null, null, true, false, false, false, false, false);
			return;
		}

		// Only the user name is required; an empty password is sent as is.
		if (user == "")
		{
			AppEnvironment.ShowOptionsDialog(Localizer.Translate(StringResolver.DecodeString(-814994012), StringResolver.DecodeString(-814993986)), Localizer.Translate(StringResolver.DecodeString(-814993963), StringResolver.DecodeString(-814993941)), false, null, null, true, false, false, false, false, false);
			return;
		}

		// Escaping keeps characters such as ':' or '@' in the credentials from changing how the
		// URL is split.
		string escapedUsername = Uri.EscapeDataString(user);
		string escapedPassword = Uri.EscapeDataString(pass);

		// The user and password go into the URL ahead of the host. The same separator value sits
		// between user and password and between host and port.
		string u = schema + escapedUsername + StringResolver.DecodeString(-814998941) + escapedPassword + StringResolver.DecodeString(-814994130) + hostname + StringResolver.DecodeString(-814998941) + port + StringResolver.DecodeString(-815002775);
		string url = u + StringResolver.DecodeString(-814994122);

		// A server the address cannot hold, e.g. one with a space, is refused here as an empty one is.
		if (!Uri.TryCreate(url, UriKind.Absolute, out _))
		{
			AppEnvironment.ShowOptionsDialog(Localizer.Translate(StringResolver.DecodeString(-814994195), StringResolver.DecodeString(-814994426)), Localizer.Translate(StringResolver.DecodeString(-814994398), StringResolver.DecodeString(-814994361)), false, null, null, true, false, false, false, false, false);
			return;
		}

		// The progress bar occupies the login button's place, and disabling the button stops a
		// second worker from starting until EnableOkButton runs.
		progressBar.Visible = true;
		loginButton.Enabled = false;
		progressBar.BringToFront();

		// ParameterizedThreadStart takes one object, so the three values travel as an array that
		// the worker unpacks in the same order.
		Thread t = new Thread(FetchProviderRecords);
		t.Start(new object[] { url, user, pass });
	}

	/// <summary>
	/// Runs on the worker thread. The credentials are registered for this URL under one
	/// authentication scheme, and the proxy is bypassed. The certificate callback is set on
	/// ServicePointManager, which applies process-wide.
	/// </summary>
	void FetchProviderRecords(object o)
	{
		object[] param = (object[])o;

		string url = (string)param[0];
		string user = (string)param[1];
		string pass = (string)param[2];

		bool closeOnSuccess = false;

		CredentialCache authcache = new CredentialCache();
		NetworkCredential networkCred = new NetworkCredential(user, pass);
		authcache.Add(new Uri(url), StringResolver.DecodeString(-814994098), networkCred);

		WebRequest req = WebRequest.Create(url);
		req.Proxy = null;
		req.Credentials = authcache;
		ServicePointManager.ServerCertificateValidationCallback = new
RemoteCertificateValidationCallback(ValidateServerCertificate);

		string xmlString = "";
		// Holds 0 when no response arrived at all. It holds the HTTP status otherwise, including
		// error statuses carried by a WebException; other exception types are not caught.
		int statusCode;

		if (cancel)
		{
			return;
		}

		try
		{
			using (HttpWebResponse response = (HttpWebResponse)req.GetResponse())
			using (StreamReader sr = new StreamReader(response.GetResponseStream()))
			{
				xmlString = sr.ReadToEnd();
				statusCode = (int)response.StatusCode;
			}
		}
		catch (WebException ex)
		{
			if (ex.Response == null)
			{
				statusCode = 0;
			}
			else
			{
				statusCode = (int)((HttpWebResponse)ex.Response).StatusCode;
				ex.Response.Close();
			}
		}

		if (cancel)
		{
			return;
		}

		if (statusCode == 200)
		{
			// A fixed file name in the temp folder. An existing file is deleted first, a failed
			// delete is ignored, and StreamWriter overwrites the file anyway.
			string tempPath = Path.Combine(Path.GetTempPath(), StringResolver.DecodeString(-814994094));

			if (File.Exists(tempPath))
			{
				try
				{
					File.Delete(tempPath);
				}
				catch
				{
				}
			}

			StreamWriter writer = new StreamWriter(tempPath);
			writer.Write(xmlString);
			writer.Close();

			if (cancel)
			{
				return;
			}

			// Invoke is synchronous, so FetchPRRefresh finishes with the file on the main window's
			// thread before it is deleted.
			AppWindow.Instance.Invoke(new Action(() => FRecordHarvester.FetchPRRefresh(tempPath)));
			File.Delete(tempPath);
		}
		else if (statusCode == 401)
		{
			// A 401 means the server refused the credentials and gets its own message; every other
			// status, including 0, gets the general one.
			AppEnvironment.ShowOptionsDialog(Localizer.Translate(StringResolver.DecodeString(-814994064), StringResolver.DecodeString(-814992767)), Localizer.Translate(StringResolver.DecodeString(-814992731), StringResolver.DecodeString(-814992718)), false, Location, Size, true, false, false, false, false, false);
		}
		else
		{
			AppEnvironment.ShowOptionsDialog(Localizer.Translate(StringResolver.DecodeString(-814992779), StringResolver.DecodeString(-814992506)), Localizer.Translate(StringResolver.DecodeString(-814992482), StringResolver.DecodeString(-814992469)), false, Location, Size, true, false, false, false, false, false);
		}

		// Runs after every outcome except the cancel returns, which leave the progress bar showing
		// and the button disabled.
		HideProgress();
		EnableOkButton();

		if (closeOnSuccess)
		{
			CloseWithSuccess();
		}
	}

	/// <summary>
	/// Called by the HTTP stack on the request thread. A certificate without policy errors is
	/// accepted at once. Otherwise CertificateForm is shown modally on the UI thread, blocking the
	/// worker until the user decides. Only OK accepts; a rejection makes GetResponse throw a
	/// WebException without a response, so the status becomes 0.
	/// </summary>
	public bool ValidateServerCertificate(
								  object sender,
								  X509Certificate certificate,
								  X509Chain chain,
								  SslPolicyErrors sslPolicyErrors)
	{
		if (sslPolicyErrors == SslPolicyErrors.None)
			return true;

		CertificateForm cert = new CertificateForm();
		cert.ha(hostname, certificate);
		cert.Location = Location;
		cert.StartPosition = FormStartPosition.Manual;
		cert.TopMost = true;

		DialogResult certificateAccepted = DialogResult.Cancel;
		// Invoke waits for the dialog to close, so the captured local is assigned before it is
		// tested.
		this.Invoke(new Action(() => certificateAccepted = cert.ShowDialog())); // sync modal

		if (certificateAccepted == DialogResult.OK)
		{
			return true;
		}

		return false;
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
	/// The progress bar shares the login button's location and size. It is added first, which puts
	/// it on top in the z-order. Enter maps to loginButton and Escape to cancelButton.
	/// </summary>
	private void InitializeComponent()
	{
		this.providerHeaderLabel = new System.Windows.Forms.Label();
		this.accountHeaderLabel = new System.Windows.Forms.Label();
		this.usernameLabel = new System.Windows.Forms.Label();
		this.providerNameLabel = new System.Windows.Forms.Label();
		this.passwordLabel = new System.Windows.Forms.Label();
		this.titleLabel = new System.Windows.Forms.Label();
		this.providerNameTextBox = new System.Windows.Forms.TextBox();
		this.usernameTextBox = new System.Windows.Forms.TextBox();
		this.passwordTextBox = new System.Windows.Forms.TextBox();
		this.loginButton = new System.Windows.Forms.Button();
		this.cancelButton = new System.Windows.Forms.Button();
		this.progressBar = new System.Windows.Forms.ProgressBar();
		this.SuspendLayout();
		// 
		// providerHeaderLabel
		// 
		this.providerHeaderLabel.Location = new System.Drawing.Point(0, 87);
		this.providerHeaderLabel.Name = StringResolver.DecodeString(-815005496);
		this.providerHeaderLabel.Size = new System.Drawing.Size(135, 23);
		this.providerHeaderLabel.TabIndex = 0;
		this.providerHeaderLabel.Text = StringResolver.DecodeString(-815000384);
		this.providerHeaderLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
		// 
		// accountHeaderLabel
		// 
		this.accountHeaderLabel.Location = new System.Drawing.Point(0, 131);
		this.accountHeaderLabel.Name = StringResolver.DecodeString(-815005341);
		this.accountHeaderLabel.Size = new System.Drawing.Size(135, 23);
		this.accountHeaderLabel.TabIndex = 1;
		this.accountHeaderLabel.Text = StringResolver.DecodeString(-814999764);
		this.accountHeaderLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
		// 
		// usernameLabel
		// 
		this.usernameLabel.Location = new System.Drawing.Point(137, 131);
		this.usernameLabel.Name = StringResolver.DecodeString(-815004675);
		this.usernameLabel.Size = new System.Drawing.Size(106, 23);
		this.usernameLabel.TabIndex = 2;
		this.usernameLabel.Text = StringResolver.DecodeString(-814992579);
		this.usernameLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
		// 
		// providerNameLabel
		// 
		this.providerNameLabel.Location = new System.Drawing.Point(137, 87);
		this.providerNameLabel.Name = StringResolver.DecodeString(-814999595);
		this.providerNameLabel.Size = new System.Drawing.Size(106, 23);
		this.providerNameLabel.TabIndex = 3;
		this.providerNameLabel.Text = StringResolver.DecodeString(-815001458);
		this.providerNameLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
		// 
		// passwordLabel
		// 
		this.passwordLabel.Location = new System.Drawing.Point(137, 163);
		this.passwordLabel.Name = StringResolver.DecodeString(-815004893);
		this.passwordLabel.Size = new System.Drawing.Size(106, 23);
		this.passwordLabel.TabIndex = 4;
		this.passwordLabel.Text = StringResolver.DecodeString(-814993715);
		this.passwordLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
		// 
		// titleLabel
		// 
		this.titleLabel.Location = new System.Drawing.Point(12, 9);
		this.titleLabel.Name = StringResolver.DecodeString(-814992563);
		this.titleLabel.Size = new System.Drawing.Size(460, 76);
		this.titleLabel.TabIndex = 5;
		this.titleLabel.Text = StringResolver.DecodeString(-814992548);
		// 
		// providerNameTextBox
		// 
		this.providerNameTextBox.Location = new System.Drawing.Point(249, 84);
		this.providerNameTextBox.Name = StringResolver.DecodeString(-815000333);
		this.providerNameTextBox.Size = new System.Drawing.Size(207, 26);
		this.providerNameTextBox.TabIndex = 6;
		// 
		// usernameTextBox
		// 
		this.usernameTextBox.Location = new System.Drawing.Point(249, 128);
		this.usernameTextBox.Name = StringResolver.DecodeString(-814993388);
		this.usernameTextBox.Size = new System.Drawing.Size(207, 26);
		this.usernameTextBox.TabIndex = 7;
		// 
		// passwordTextBox
		// 
		this.passwordTextBox.Location = new System.Drawing.Point(249, 160);
		this.passwordTextBox.Name = StringResolver.DecodeString(-814993905);
		this.passwordTextBox.Size = new System.Drawing.Size(207, 26);
		this.passwordTextBox.TabIndex = 8;
		this.passwordTextBox.UseSystemPasswordChar = true;
		// 
		// loginButton
		// 
		this.loginButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
		this.loginButton.Location = new System.Drawing.Point(316, 203);
		this.loginButton.Name = StringResolver.DecodeString(-814993371);
		this.loginButton.Size = new System.Drawing.Size(75, 23);
		this.loginButton.TabIndex = 9;
		this.loginButton.Text = StringResolver.DecodeString(-814993355);
		this.loginButton.UseVisualStyleBackColor = true;
		this.loginButton.Click += new System.EventHandler(this.loginButton_Click);
		// 
		// cancelButton
		// 
		this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
		this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.cancelButton.Location = new System.Drawing.Point(397, 203);
		this.cancelButton.Name = StringResolver.DecodeString(-815005540);
		this.cancelButton.Size = new System.Drawing.Size(75, 23);
		this.cancelButton.TabIndex = 10;
		this.cancelButton.Text = StringResolver.DecodeString(-815005524);
		this.cancelButton.UseVisualStyleBackColor = true;
		this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
		// 
		// progressBar
		// 
		this.progressBar.Location = new System.Drawing.Point(316, 203);
		this.progressBar.Name = StringResolver.DecodeString(-814993350);
		this.progressBar.Size = new System.Drawing.Size(75, 23);
		this.progressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
		this.progressBar.TabIndex = 11;
		this.progressBar.Visible = false;
		// 
		// RemoteFetchForm
		// 
		this.AcceptButton = this.loginButton;
		this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 16F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(226)))), ((int)(((byte)(226)))), ((int)(((byte)(226)))));
		this.CancelButton = this.cancelButton;
		this.ClientSize = new System.Drawing.Size(484, 238);
		this.Controls.Add(this.progressBar);
		this.Controls.Add(this.cancelButton);
		this.Controls.Add(this.loginButton);
		this.Controls.Add(this.passwordTextBox);
		this.Controls.Add(this.usernameTextBox);
		this.Controls.Add(this.providerNameTextBox);
		this.Controls.Add(this.titleLabel);
		this.Controls.Add(this.passwordLabel);
		this.Controls.Add(this.providerNameLabel);
		this.Controls.Add(this.usernameLabel);
		this.Controls.Add(this.accountHeaderLabel);
		this.Controls.Add(this.providerHeaderLabel);
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.Name = StringResolver.DecodeString(-814993324);
		this.ShowIcon = false;
		this.ShowInTaskbar = false;
		this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
		this.Text = StringResolver.DecodeString(-814994220);
		this.Load += new System.EventHandler(this.RemoteFetchForm_Load);
		this.ResumeLayout(false);
		this.PerformLayout();
	}
}
