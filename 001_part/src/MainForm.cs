/*
 * Shows one selected monitor item in a borderless window: a header with state details, a
 * three-button toolbar that switches among three overlapping content panels, and a rolling
 * two-series traffic graph. Listener callbacks registered on the selected NetworkMonitor move
 * themselves onto the UI thread and ignore any item other than the one in itemSelector. They then
 * update labels, statistics or the sample history. PushSample keeps the newest samples at the
 * front of two lists, trims them to a width-derived capacity, tracks the peak and redraws through
 * RenderLineGraphs, while DrawBarChart repaints the static axes and legend as the panel background
 * on every resize. The constructor order matters: fonts, optional DPI scaling, then capacity from
 * the scaled panel width, then panel selection and translation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

public sealed class MainForm : Form
{
	/// <summary>
	/// History capacity derived from the graph panel width: one slot per 10 pixels between the
	/// 15-pixel side margins, plus two. For a width of 372 that is (357 - 15) / 10 = 34.2, plus 2 =
	/// 36.2. It stays a double, so PushSample compares against the fractional value.
	/// </summary>
	private double maxSamples;
	/// <summary>
	/// Running count that PushSample compares with maxSamples to decide how many oldest samples to
	/// drop; the constructor starts it at maxSamples to match its zero prefill, and ResetHistory
	/// sets it to 0.
	/// </summary>
	private double sampleCount;
	/// <summary>
	/// DPI factor applied by ScaleSize and ScalePoint; it stays 1 unless ScaleForDpi replaces it.
	/// </summary>
	private double scale = 1D;
	/// <summary>
	/// Secondary series, newest value at index 0; drawn in gray and matched to the second legend
	/// square.
	/// </summary>
	private List<long> secondarySamples;
	/// <summary>
	/// Primary series, newest value at index 0; drawn in blue and matched to the first legend
	/// square.
	/// </summary>
	private List<long> primarySamples;
	/// <summary>
	/// Scratch vertex buffers filled and cleared within each RenderLineGraphs call.
	/// </summary>
	private List<PointF> primaryPoints;
	private List<PointF> secondaryPoints;
	/// <summary>
	/// Largest value in either series after the latest PushSample, raised to at least 1024 before
	/// drawing; it sets the vertical scale so this value reaches the top of the plot.
	/// </summary>
	private long peakValue;

	public MainForm()
	{
		this.InitializeComponent();
		this.ApplyFonts();
		
		if (AppEnvironment.IsHighDpi())
		{
			this.ScaleForDpi();
		}
		
		this.primarySamples = new List<long>();
		this.secondarySamples = new List<long>();
		this.primaryPoints = new List<PointF>();
		this.secondaryPoints = new List<PointF>();
		
		// Capacity is computed here, after any DPI scaling, so the slot count follows the scaled
		// panel width.
		var size = this.barGraphPanel.Size;
		var width = size.Width;
		var num = width - 15;
		var num2 = 15;
		
		this.maxSamples = (num - num2) / 10D;
		this.maxSamples += 2D;
		this.sampleCount = this.maxSamples;
		
		// Prefills whole slots with zeros so the first graph spans the full width; with a capacity
		// of 36.2 the loop runs for i = 1 to 36.
		for (int i = 1; i <= maxSamples; i++)
		{
			this.primarySamples.Add(0L);
			this.secondarySamples.Add(0L);
		}
		
		// Selects the graph panel at startup; the handler never reads its arguments, so nulls are
		// acceptable.
		this.OnGraphButtonClick(null, null);
		// Runs last so that every control's text already holds the value that serves as its
		// translation key.
		this.ApplyTranslation();
	}
	
	/// <summary>
	/// Owns comboContextMenu, so disposing this container also releases the menu.
	/// </summary>
	private IContainer components;
	
	/// <summary>
	/// Builds the control tree. The notes, info and graph panels share the same location and size,
	/// so the toolbar handlers show one at a time. itemSelector has a one-pixel drop-down height,
	/// and its Click handler opens comboContextMenu in place of the list. Layout is suspended while
	/// properties are set and resumed at the end.
	/// </summary>
	private void InitializeComponent()
	{
		this.components = new Container();
		this.comboContextMenu = new ContextMenuStrip(this.components);
		this.thirdInfoLabel = new Label();
		this.secondInfoLabel = new Label();
		this.firstInfoLabel = new Label();
		this.titleLabel = new Label();
		this.thirdCaptionLabel = new Label();
		this.secondCaptionLabel = new Label();
		this.firstCaptionLabel = new Label();
		this.titleCaptionLabel = new Label();
		this.headerPanel = new Panel();
		this.itemSelector = new ComboBox();
		this.logoPicture = new PictureBox();
		this.toolbarPanel = new Panel();
		this.notesButton = new PictureBox();
		this.infoButton = new PictureBox();
		this.graphButton = new PictureBox();
		this.itemIcon = new PictureBox();
		this.firstStatusIcon = new PictureBox();
		this.secondStatusIcon = new PictureBox();
		this.thirdStatusIcon = new PictureBox();
		this.notesPanel = new Panel();
		this.clearNotesButton = new Button();
		this.notesBox = new RichTextBox();
		this.infoPanel = new Panel();
		this.secondValueRight = new Label();
		this.secondCaptionRight = new Label();
		this.firstValueRight = new Label();
		this.firstCaptionRight = new Label();
		this.secondValueLeft = new Label();
		this.secondCaptionLeft = new Label();
		this.firstValueLeft = new Label();
		this.firstCaptionLeft = new Label();
		this.heading = new Label();
		this.barGraphPanel = new Panel();
		this.secondLegendValue = new Label();
		this.secondLegendCaption = new Label();
		this.firstLegendValue = new Label();
		this.firstLegendCaption = new Label();
		this.lineGraphPicture = new PictureBox();
		this.headerPanel.SuspendLayout();
		((ISupportInitialize)this.logoPicture).BeginInit();
		this.toolbarPanel.SuspendLayout();
		((ISupportInitialize)this.notesButton).BeginInit();
		((ISupportInitialize)this.infoButton).BeginInit();
		((ISupportInitialize)this.graphButton).BeginInit();
		((ISupportInitialize)this.itemIcon).BeginInit();
		((ISupportInitialize)this.firstStatusIcon).BeginInit();
		((ISupportInitialize)this.secondStatusIcon).BeginInit();
		((ISupportInitialize)this.thirdStatusIcon).BeginInit();
		this.notesPanel.SuspendLayout();
		this.infoPanel.SuspendLayout();
		this.barGraphPanel.SuspendLayout();
		((ISupportInitialize)this.lineGraphPicture).BeginInit();
		base.SuspendLayout();
		this.comboContextMenu.MinimumSize = new Size(169, 21);
		this.comboContextMenu.Name = StringResolver.DecodeString(-814993116);
		this.comboContextMenu.RenderMode = ToolStripRenderMode.System;
		this.comboContextMenu.Size = new Size(169, 21);
		this.thirdInfoLabel.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
		this.thirdInfoLabel.ForeColor = SystemColors.ButtonHighlight;
		this.thirdInfoLabel.Location = new Point(145, 136);
		this.thirdInfoLabel.Name = StringResolver.DecodeString(-814993109);
		this.thirdInfoLabel.RightToLeft = RightToLeft.No;
		this.thirdInfoLabel.Size = new Size(210, 23);
		this.thirdInfoLabel.TabIndex = 15;
		this.thirdInfoLabel.Text = StringResolver.DecodeString(-814993084);
		this.thirdInfoLabel.TextAlign = ContentAlignment.TopRight;
		this.secondInfoLabel.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
		this.secondInfoLabel.ForeColor = SystemColors.ButtonHighlight;
		this.secondInfoLabel.Location = new Point(145, 111);
		this.secondInfoLabel.Name = StringResolver.DecodeString(-814993072);
		this.secondInfoLabel.RightToLeft = RightToLeft.No;
		this.secondInfoLabel.Size = new Size(210, 23);
		this.secondInfoLabel.TabIndex = 14;
		this.secondInfoLabel.Text = StringResolver.DecodeString(-814993055);
		this.secondInfoLabel.TextAlign = ContentAlignment.TopRight;
		this.firstInfoLabel.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
		this.firstInfoLabel.ForeColor = SystemColors.ButtonHighlight;
		this.firstInfoLabel.Location = new Point(145, 86);
		this.firstInfoLabel.Name = StringResolver.DecodeString(-814993040);
		this.firstInfoLabel.RightToLeft = RightToLeft.No;
		this.firstInfoLabel.Size = new Size(210, 23);
		this.firstInfoLabel.TabIndex = 13;
		this.firstInfoLabel.Text = StringResolver.DecodeString(-814991730);
		this.firstInfoLabel.TextAlign = ContentAlignment.TopRight;
		this.titleLabel.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
		this.titleLabel.ForeColor = SystemColors.ButtonHighlight;
		this.titleLabel.Location = new Point(145, 61);
		this.titleLabel.Name = StringResolver.DecodeString(-814991710);
		this.titleLabel.RightToLeft = RightToLeft.No;
		this.titleLabel.Size = new Size(210, 23);
		this.titleLabel.TabIndex = 12;
		this.titleLabel.Text = StringResolver.DecodeString(-814991695);
		this.titleLabel.TextAlign = ContentAlignment.TopRight;
		this.thirdCaptionLabel.ForeColor = SystemColors.ButtonHighlight;
		this.thirdCaptionLabel.Location = new Point(41, 136);
		this.thirdCaptionLabel.Name = StringResolver.DecodeString(-814999595);
		this.thirdCaptionLabel.Size = new Size(167, 23);
		this.thirdCaptionLabel.TabIndex = 11;
		this.thirdCaptionLabel.Text = StringResolver.DecodeString(-814991679);
		this.secondCaptionLabel.ForeColor = SystemColors.ButtonHighlight;
		this.secondCaptionLabel.Location = new Point(41, 111);
		this.secondCaptionLabel.Name = StringResolver.DecodeString(-815004675);
		this.secondCaptionLabel.Size = new Size(250, 23);
		this.secondCaptionLabel.TabIndex = 10;
		this.secondCaptionLabel.Text = StringResolver.DecodeString(-814991662);
		this.firstCaptionLabel.ForeColor = SystemColors.ButtonHighlight;
		this.firstCaptionLabel.Location = new Point(41, 86);
		this.firstCaptionLabel.Name = StringResolver.DecodeString(-815005341);
		this.firstCaptionLabel.Size = new Size(170, 23);
		this.firstCaptionLabel.TabIndex = 9;
		this.firstCaptionLabel.Text = StringResolver.DecodeString(-814991645);
		this.titleCaptionLabel.ForeColor = SystemColors.ButtonHighlight;
		this.titleCaptionLabel.Location = new Point(41, 61);
		this.titleCaptionLabel.Name = StringResolver.DecodeString(-815005496);
		this.titleCaptionLabel.Size = new Size(170, 23);
		this.titleCaptionLabel.TabIndex = 8;
		this.titleCaptionLabel.Text = StringResolver.DecodeString(-814991623);
		this.headerPanel.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
		this.headerPanel.BackColor = Color.FromArgb(25, 25, 25);
		this.headerPanel.BackgroundImage = LocalizedResources.GetBitmap42();
		this.headerPanel.BackgroundImageLayout = ImageLayout.Stretch;
		this.headerPanel.Controls.Add(this.itemSelector);
		this.headerPanel.Controls.Add(this.logoPicture);
		this.headerPanel.Location = new Point(0, 0);
		this.headerPanel.Name = StringResolver.DecodeString(-814995192);
		this.headerPanel.Size = new Size(372, 50);
		this.headerPanel.TabIndex = 16;
		this.itemSelector.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
		this.itemSelector.BackColor = Color.FromArgb(25, 25, 25);
		this.itemSelector.DropDownHeight = 1;
		this.itemSelector.DropDownStyle = ComboBoxStyle.DropDownList;
		this.itemSelector.FlatStyle = FlatStyle.Popup;
		this.itemSelector.ForeColor = SystemColors.ButtonHighlight;
		this.itemSelector.FormattingEnabled = true;
		this.itemSelector.IntegralHeight = false;
		this.itemSelector.Location = new Point(61, 13);
		this.itemSelector.Name = StringResolver.DecodeString(-814991857);
		this.itemSelector.Size = new Size(169, 21);
		this.itemSelector.TabIndex = 1;
		this.itemSelector.SelectedIndexChanged += this.OnItemSelectionChanged;
		this.itemSelector.Click += this.OnItemSelectorClick;
		this.logoPicture.BackColor = Color.Transparent;
		this.logoPicture.Image = LocalizedResources.GetBitmap10();
		this.logoPicture.Location = new Point(16, 10);
		this.logoPicture.Name = StringResolver.DecodeString(-814991841);
		this.logoPicture.Size = new Size(32, 32);
		this.logoPicture.TabIndex = 0;
		this.logoPicture.TabStop = false;
		this.toolbarPanel.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
		this.toolbarPanel.BackColor = Color.FromArgb(25, 25, 25);
		this.toolbarPanel.BackgroundImage = LocalizedResources.GetBitmap42();
		this.toolbarPanel.BackgroundImageLayout = ImageLayout.Stretch;
		this.toolbarPanel.Controls.Add(this.notesButton);
		this.toolbarPanel.Controls.Add(this.infoButton);
		this.toolbarPanel.Controls.Add(this.graphButton);
		this.toolbarPanel.Location = new Point(0, 162);
		this.toolbarPanel.Name = StringResolver.DecodeString(-814995171);
		this.toolbarPanel.Size = new Size(372, 23);
		this.toolbarPanel.TabIndex = 17;
		this.notesButton.Anchor = AnchorStyles.Top;
		this.notesButton.BackColor = Color.Transparent;
		this.notesButton.Image = LocalizedResources.GetBitmap27();
		this.notesButton.Location = new Point(219, -1);
		this.notesButton.Name = StringResolver.DecodeString(-814991831);
		this.notesButton.Size = new Size(54, 28);
		this.notesButton.TabIndex = 2;
		this.notesButton.TabStop = false;
		this.notesButton.Click += this.OnNotesButtonClick;
		this.infoButton.Anchor = AnchorStyles.Top;
		this.infoButton.BackColor = Color.Transparent;
		this.infoButton.Image = LocalizedResources.GetBitmap51();
		this.infoButton.Location = new Point(159, -1);
		this.infoButton.Name = StringResolver.DecodeString(-814991811);
		this.infoButton.Size = new Size(54, 28);
		this.infoButton.TabIndex = 1;
		this.infoButton.TabStop = false;
		this.infoButton.Click += this.OnInfoButtonClick;
		this.graphButton.Anchor = AnchorStyles.Top;
		this.graphButton.BackColor = Color.Transparent;
		this.graphButton.Image = LocalizedResources.GetBitmap23();
		this.graphButton.Location = new Point(99, -1);
		this.graphButton.Name = StringResolver.DecodeString(-814991805);
		this.graphButton.Size = new Size(54, 28);
		this.graphButton.TabIndex = 0;
		this.graphButton.TabStop = false;
		this.graphButton.Click += this.OnGraphButtonClick;
		this.itemIcon.Image = LocalizedResources.GetBitmap15();
		this.itemIcon.Location = new Point(16, 61);
		this.itemIcon.Name = StringResolver.DecodeString(-815005359);
		this.itemIcon.Size = new Size(14, 14);
		this.itemIcon.TabIndex = 18;
		this.itemIcon.TabStop = false;
		this.firstStatusIcon.Image = LocalizedResources.GetBitmap15();
		this.firstStatusIcon.Location = new Point(16, 86);
		this.firstStatusIcon.Name = StringResolver.DecodeString(-814991791);
		this.firstStatusIcon.Size = new Size(13, 13);
		this.firstStatusIcon.SizeMode = PictureBoxSizeMode.CenterImage;
		this.firstStatusIcon.TabIndex = 19;
		this.firstStatusIcon.TabStop = false;
		this.secondStatusIcon.Image = LocalizedResources.GetBitmap12();
		this.secondStatusIcon.Location = new Point(16, 111);
		this.secondStatusIcon.Name = StringResolver.DecodeString(-814991773);
		this.secondStatusIcon.Size = new Size(13, 13);
		this.secondStatusIcon.SizeMode = PictureBoxSizeMode.CenterImage;
		this.secondStatusIcon.TabIndex = 20;
		this.secondStatusIcon.TabStop = false;
		this.thirdStatusIcon.Image = LocalizedResources.GetBitmap50();
		this.thirdStatusIcon.Location = new Point(16, 136);
		this.thirdStatusIcon.Name = StringResolver.DecodeString(-814991747);
		this.thirdStatusIcon.Size = new Size(13, 13);
		this.thirdStatusIcon.SizeMode = PictureBoxSizeMode.CenterImage;
		this.thirdStatusIcon.TabIndex = 21;
		this.thirdStatusIcon.TabStop = false;
		this.notesPanel.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
		this.notesPanel.BackColor = Color.FromArgb(3, 3, 3);
		this.notesPanel.Controls.Add(this.clearNotesButton);
		this.notesPanel.Controls.Add(this.notesBox);
		this.notesPanel.Location = new Point(0, 185);
		this.notesPanel.Name = StringResolver.DecodeString(-814991473);
		this.notesPanel.Size = new Size(372, 140);
		this.notesPanel.TabIndex = 22;
		this.clearNotesButton.Anchor = AnchorStyles.Bottom;
		this.clearNotesButton.AutoSize = true;
		this.clearNotesButton.BackColor = Color.FromArgb(25, 25, 25);
		this.clearNotesButton.ForeColor = SystemColors.ButtonHighlight;
		this.clearNotesButton.Location = new Point(147, 108);
		this.clearNotesButton.Name = StringResolver.DecodeString(-814991458);
		this.clearNotesButton.Size = new Size(78, 24);
		this.clearNotesButton.TabIndex = 23;
		this.clearNotesButton.Text = StringResolver.DecodeString(-814991443);
		this.clearNotesButton.UseVisualStyleBackColor = false;
		this.clearNotesButton.Click += this.OnClearNotesClick;
		this.notesBox.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
		this.notesBox.HideSelection = false;
		this.notesBox.Location = new Point(11, 3);
		this.notesBox.Name = StringResolver.DecodeString(-814991427);
		this.notesBox.ReadOnly = true;
		this.notesBox.Size = new Size(350, 100);
		this.notesBox.TabIndex = 22;
		this.notesBox.Text = string.Empty;
		this.infoPanel.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
		this.infoPanel.BackColor = Color.FromArgb(3, 3, 3);
		this.infoPanel.Controls.Add(this.secondValueRight);
		this.infoPanel.Controls.Add(this.secondCaptionRight);
		this.infoPanel.Controls.Add(this.firstValueRight);
		this.infoPanel.Controls.Add(this.firstCaptionRight);
		this.infoPanel.Controls.Add(this.secondValueLeft);
		this.infoPanel.Controls.Add(this.secondCaptionLeft);
		this.infoPanel.Controls.Add(this.firstValueLeft);
		this.infoPanel.Controls.Add(this.firstCaptionLeft);
		this.infoPanel.Controls.Add(this.heading);
		this.infoPanel.ForeColor = SystemColors.ButtonHighlight;
		this.infoPanel.Location = new Point(0, 185);
		this.infoPanel.Name = StringResolver.DecodeString(-814991422);
		this.infoPanel.Size = new Size(372, 140);
		this.infoPanel.TabIndex = 24;
		this.secondValueRight.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
		this.secondValueRight.Location = new Point(283, 90);
		this.secondValueRight.Name = StringResolver.DecodeString(-814991405);
		this.secondValueRight.Size = new Size(85, 23);
		this.secondValueRight.TabIndex = 8;
		this.secondValueRight.Text = StringResolver.DecodeString(-814992992);
		this.secondValueRight.TextAlign = ContentAlignment.MiddleLeft;
		this.secondCaptionRight.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
		this.secondCaptionRight.Location = new Point(172, 90);
		this.secondCaptionRight.Name = StringResolver.DecodeString(-814999778);
		this.secondCaptionRight.Size = new Size(100, 23);
		this.secondCaptionRight.TabIndex = 7;
		this.secondCaptionRight.Text = StringResolver.DecodeString(-814991391);
		this.secondCaptionRight.TextAlign = ContentAlignment.MiddleRight;
		this.firstValueRight.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
		this.firstValueRight.Location = new Point(283, 60);
		this.firstValueRight.Name = StringResolver.DecodeString(-814991364);
		this.firstValueRight.Size = new Size(85, 23);
		this.firstValueRight.TabIndex = 6;
		this.firstValueRight.Text = StringResolver.DecodeString(-814992992);
		this.firstValueRight.TextAlign = ContentAlignment.MiddleLeft;
		this.firstCaptionRight.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
		this.firstCaptionRight.Location = new Point(188, 60);
		this.firstCaptionRight.Name = StringResolver.DecodeString(-814999910);
		this.firstCaptionRight.Size = new Size(84, 23);
		this.firstCaptionRight.TabIndex = 5;
		this.firstCaptionRight.Text = StringResolver.DecodeString(-814991615);
		this.firstCaptionRight.TextAlign = ContentAlignment.MiddleRight;
		this.secondValueLeft.Location = new Point(109, 90);
		this.secondValueLeft.Name = StringResolver.DecodeString(-814991597);
		this.secondValueLeft.Size = new Size(100, 23);
		this.secondValueLeft.TabIndex = 4;
		this.secondValueLeft.Text = StringResolver.DecodeString(-814992992);
		this.secondValueLeft.TextAlign = ContentAlignment.MiddleLeft;
		this.secondCaptionLeft.Location = new Point(3, 90);
		this.secondCaptionLeft.Name = StringResolver.DecodeString(-815001228);
		this.secondCaptionLeft.Size = new Size(100, 23);
		this.secondCaptionLeft.TabIndex = 3;
		this.secondCaptionLeft.Text = StringResolver.DecodeString(-814991583);
		this.secondCaptionLeft.TextAlign = ContentAlignment.MiddleRight;
		this.firstValueLeft.Location = new Point(109, 60);
		this.firstValueLeft.Name = StringResolver.DecodeString(-814991556);
		this.firstValueLeft.Size = new Size(100, 23);
		this.firstValueLeft.TabIndex = 2;
		this.firstValueLeft.Text = StringResolver.DecodeString(-814992992);
		this.firstValueLeft.TextAlign = ContentAlignment.MiddleLeft;
		this.firstCaptionLeft.Location = new Point(3, 60);
		this.firstCaptionLeft.Name = StringResolver.DecodeString(-815004857);
		this.firstCaptionLeft.Size = new Size(100, 23);
		this.firstCaptionLeft.TabIndex = 1;
		this.firstCaptionLeft.Text = StringResolver.DecodeString(-814991551);
		this.firstCaptionLeft.TextAlign = ContentAlignment.MiddleRight;
		this.heading.Anchor = AnchorStyles.Top;
		this.heading.ForeColor = SystemColors.ButtonHighlight;
		this.heading.Location = new Point(86, 25);
		this.heading.Name = StringResolver.DecodeString(-815004893);
		this.heading.Size = new Size(200, 21);
		this.heading.TabIndex = 0;
		this.heading.Text = StringResolver.DecodeString(-814991533);
		this.heading.TextAlign = ContentAlignment.MiddleCenter;
		this.barGraphPanel.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
		this.barGraphPanel.BackColor = Color.FromArgb(3, 3, 3);
		this.barGraphPanel.Controls.Add(this.secondLegendValue);
		this.barGraphPanel.Controls.Add(this.secondLegendCaption);
		this.barGraphPanel.Controls.Add(this.firstLegendValue);
		this.barGraphPanel.Controls.Add(this.firstLegendCaption);
		this.barGraphPanel.Controls.Add(this.lineGraphPicture);
		this.barGraphPanel.ForeColor = SystemColors.ButtonHighlight;
		this.barGraphPanel.Location = new Point(0, 185);
		this.barGraphPanel.Name = StringResolver.DecodeString(-814991492);
		this.barGraphPanel.Size = new Size(372, 140);
		this.barGraphPanel.TabIndex = 25;
		this.secondLegendValue.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);
		this.secondLegendValue.Location = new Point(237, 177);
		this.secondLegendValue.Name = StringResolver.DecodeString(-814992243);
		this.secondLegendValue.Size = new Size(68, 23);
		this.secondLegendValue.TabIndex = 3;
		this.secondLegendValue.Text = StringResolver.DecodeString(-814993146);
		this.secondLegendCaption.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);
		this.secondLegendCaption.Location = new Point(197, 177);
		this.secondLegendCaption.Name = StringResolver.DecodeString(-815001553);
		this.secondLegendCaption.Size = new Size(34, 18);
		this.secondLegendCaption.TabIndex = 2;
		this.secondLegendCaption.Text = StringResolver.DecodeString(-814992239);
		this.firstLegendValue.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);
		this.firstLegendValue.Location = new Point(80, 177);
		this.firstLegendValue.Name = StringResolver.DecodeString(-814992220);
		this.firstLegendValue.Size = new Size(68, 23);
		this.firstLegendValue.TabIndex = 1;
		this.firstLegendValue.Text = StringResolver.DecodeString(-814993146);
		this.firstLegendCaption.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);
		this.firstLegendCaption.Location = new Point(52, 177);
		this.firstLegendCaption.Name = StringResolver.DecodeString(-815004807);
		this.firstLegendCaption.Size = new Size(22, 18);
		this.firstLegendCaption.TabIndex = 0;
		this.firstLegendCaption.Text = StringResolver.DecodeString(-814992209);
		this.lineGraphPicture.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
		this.lineGraphPicture.BackColor = Color.Transparent;
		this.lineGraphPicture.Location = new Point(0, 0);
		this.lineGraphPicture.Name = StringResolver.DecodeString(-814992207);
		this.lineGraphPicture.Size = new Size(492, 204);
		this.lineGraphPicture.TabIndex = 4;
		this.lineGraphPicture.TabStop = false;
		this.BackColor = Color.FromArgb(3, 3, 3);
		base.ClientSize = new Size(372, 325);
		base.Controls.Add(this.thirdStatusIcon);
		base.Controls.Add(this.secondStatusIcon);
		base.Controls.Add(this.firstStatusIcon);
		base.Controls.Add(this.itemIcon);
		base.Controls.Add(this.toolbarPanel);
		base.Controls.Add(this.headerPanel);
		base.Controls.Add(this.thirdInfoLabel);
		base.Controls.Add(this.secondInfoLabel);
		base.Controls.Add(this.firstInfoLabel);
		base.Controls.Add(this.titleLabel);
		base.Controls.Add(this.thirdCaptionLabel);
		base.Controls.Add(this.secondCaptionLabel);
		base.Controls.Add(this.firstCaptionLabel);
		base.Controls.Add(this.titleCaptionLabel);
		base.Controls.Add(this.barGraphPanel);
		base.Controls.Add(this.notesPanel);
		base.Controls.Add(this.infoPanel);
		base.FormBorderStyle = FormBorderStyle.None;
		this.MinimumSize = new Size(372, 325);
		base.Name = StringResolver.DecodeString(-814992186);
		this.Text = StringResolver.DecodeString(-814992170);
		base.Resize += this.OnFormResize;
		this.headerPanel.ResumeLayout(false);
		((ISupportInitialize)this.logoPicture).EndInit();
		this.toolbarPanel.ResumeLayout(false);
		((ISupportInitialize)this.notesButton).EndInit();
		((ISupportInitialize)this.infoButton).EndInit();
		((ISupportInitialize)this.graphButton).EndInit();
		((ISupportInitialize)this.itemIcon).EndInit();
		((ISupportInitialize)this.firstStatusIcon).EndInit();
		((ISupportInitialize)this.secondStatusIcon).EndInit();
		((ISupportInitialize)this.thirdStatusIcon).EndInit();
		this.notesPanel.ResumeLayout(false);
		this.notesPanel.PerformLayout();
		this.infoPanel.ResumeLayout(false);
		this.barGraphPanel.ResumeLayout(false);
		((ISupportInitialize)this.lineGraphPicture).EndInit();
		base.ResumeLayout(false);
	}
	
	/// <summary>
	/// Releases the component container before the base form disposes its controls.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (disposing && this.components != null)
		{
			this.components.Dispose();
		}
		base.Dispose(disposing);
	}
	
	/// <summary>
	/// OnItemSelectorClick shows this menu beneath itemSelector, and OnContextMenuItemClick expects
	/// its items to be ToolStripMenuItem instances whose Tag is a key into ProfileManager.Items.
	/// </summary>
	public ContextMenuStrip comboContextMenu;
	public Label thirdInfoLabel;
	public Label secondInfoLabel;
	public Label firstInfoLabel;
	public Label titleLabel;
	public Label thirdCaptionLabel;
	public Label secondCaptionLabel;
	public Label firstCaptionLabel;
	public Label titleCaptionLabel;
	public Panel headerPanel;
	public Panel toolbarPanel;
	public PictureBox graphButton;
	public PictureBox infoButton;
	public PictureBox notesButton;
	public PictureBox itemIcon;
	public PictureBox firstStatusIcon;
	public PictureBox secondStatusIcon;
	public PictureBox thirdStatusIcon;
	public PictureBox logoPicture;
	public ComboBox itemSelector;
	public Panel notesPanel;
	public RichTextBox notesBox;
	public Button clearNotesButton;
	public Panel infoPanel;
	public Label heading;
	public Label firstCaptionLeft;
	public Label firstValueLeft;
	public Label secondValueLeft;
	public Label secondCaptionLeft;
	public Label secondValueRight;
	public Label secondCaptionRight;
	public Label firstValueRight;
	public Label firstCaptionRight;
	public Panel barGraphPanel;
	public Label firstLegendCaption;
	public Label firstLegendValue;
	public Label secondLegendValue;
	public Label secondLegendCaption;
	public PictureBox lineGraphPicture;

	/// <summary>
	/// Every control is first anchored Top|Left so that enlarging ClientSize does not stretch or
	/// move it. ScaleControls then multiplies each size and location, and the designer anchors are
	/// restored afterwards. With a scale of 1.5, the 372x325 client area becomes 558x488, because
	/// Convert.ToInt32 rounds 487.5 to the even value 488.
	/// </summary>
	private void ScaleForDpi()
	{
		this.scale = AppEnvironment.GetDpiScale();
		
		this.thirdInfoLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left;
		this.secondInfoLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left;
		this.firstInfoLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left;
		this.titleLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left;
		this.headerPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left;
		this.itemSelector.Anchor = AnchorStyles.Top | AnchorStyles.Left;
		this.toolbarPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left;
		this.notesButton.Anchor = AnchorStyles.Top | AnchorStyles.Left;
		this.infoButton.Anchor = AnchorStyles.Top | AnchorStyles.Left;
		this.graphButton.Anchor = AnchorStyles.Top | AnchorStyles.Left;
		this.notesPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left;
		this.clearNotesButton.Anchor = AnchorStyles.Top | AnchorStyles.Left;
		this.notesBox.Anchor = AnchorStyles.Top | AnchorStyles.Left;
		this.infoPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left;
		this.secondValueRight.Anchor = AnchorStyles.Top | AnchorStyles.Left;
		this.secondCaptionRight.Anchor = AnchorStyles.Top | AnchorStyles.Left;
		this.firstValueRight.Anchor = AnchorStyles.Top | AnchorStyles.Left;
		this.firstCaptionRight.Anchor = AnchorStyles.Top | AnchorStyles.Left;
		this.heading.Anchor = AnchorStyles.Top | AnchorStyles.Left;
		this.barGraphPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left;
		this.secondLegendValue.Anchor = AnchorStyles.Top | AnchorStyles.Left;
		this.secondLegendCaption.Anchor = AnchorStyles.Top | AnchorStyles.Left;
		this.firstLegendValue.Anchor = AnchorStyles.Top | AnchorStyles.Left;
		this.firstLegendValue.Anchor = AnchorStyles.Top | AnchorStyles.Left;
		this.firstLegendCaption.Anchor = AnchorStyles.Top | AnchorStyles.Left;
		this.lineGraphPicture.Anchor = AnchorStyles.Top | AnchorStyles.Left;
		// Drops the old minimum first so it cannot clamp the new client size; the scaled outer
		// size then becomes the new minimum.
		this.MinimumSize = new Size(1, 1);
		ClientSize = new Size(Convert.ToInt32(ClientSize.Width * this.scale), Convert.ToInt32(ClientSize.Height * this.scale));
		this.MinimumSize = Size;
		// Zoom lets the images fill the enlarged picture boxes instead of staying at their native
		// size.
		this.itemIcon.SizeMode = PictureBoxSizeMode.Zoom;
		this.firstStatusIcon.SizeMode = PictureBoxSizeMode.Zoom;
		this.secondStatusIcon.SizeMode = PictureBoxSizeMode.Zoom;
		this.thirdStatusIcon.SizeMode = PictureBoxSizeMode.Zoom;
		this.logoPicture.SizeMode = PictureBoxSizeMode.Zoom;
		this.graphButton.SizeMode = PictureBoxSizeMode.Zoom;
		this.notesButton.SizeMode = PictureBoxSizeMode.Zoom;
		this.infoButton.SizeMode = PictureBoxSizeMode.Zoom;
		this.ScaleControls(this, this.scale);
		this.thirdInfoLabel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
		this.secondInfoLabel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
		this.firstInfoLabel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
		this.titleLabel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
		this.headerPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
		this.itemSelector.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
		this.toolbarPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
		this.notesButton.Anchor = AnchorStyles.Top;
		this.infoButton.Anchor = AnchorStyles.Top;
		this.graphButton.Anchor = AnchorStyles.Top;
		this.notesPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
		this.clearNotesButton.Anchor = AnchorStyles.Bottom;
		this.notesBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
		this.infoPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
		this.secondValueRight.Anchor = AnchorStyles.Top | AnchorStyles.Right;
		this.secondCaptionRight.Anchor = AnchorStyles.Top | AnchorStyles.Right;
		this.firstValueRight.Anchor = AnchorStyles.Top | AnchorStyles.Right;
		this.firstCaptionRight.Anchor = AnchorStyles.Top | AnchorStyles.Right;
		this.heading.Anchor = AnchorStyles.Top;
		this.barGraphPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
		this.secondLegendValue.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
		this.secondLegendCaption.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
		this.firstLegendValue.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
		this.firstLegendValue.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
		this.firstLegendCaption.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
		this.lineGraphPicture.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
	}

	/// <summary>
	/// Walks the tree depth-first. Child locations are relative to their parent, so scaling each
	/// level gives a consistent result. The num argument is only passed down; the scaling itself
	/// uses the scale field. A control whose size or location cannot be set is skipped, but its
	/// children are still visited.
	/// </summary>
	private void ScaleControls(Control control, double num)
	{
		foreach (Control control2 in control.Controls)
		{
			try
			{
				control2.Size = this.ScaleSize(control2.Size.Width, control2.Size.Height);
				control2.Location = this.ScalePoint(control2.Location.X, control2.Location.Y);
			}
			catch
			{
			}
			if (control2.Controls.Count > 0)
			{
				this.ScaleControls(control2, num);
			}
		}
	}

	/// <summary>
	/// Rounds to the nearest integer with ties to even: at a scale of 1.5, 13 becomes 19.5 and then
	/// 20, and at 1.25, 61 becomes 76.25 and then 76.
	/// </summary>
	private Point ScalePoint(int x, int y)
	{
		return new Point(Convert.ToInt32(x * this.scale), Convert.ToInt32(y * this.scale));
	}

	private Size ScaleSize(int width, int height)
	{
		return new Size(Convert.ToInt32(width * this.scale), Convert.ToInt32(height * this.scale));
	}

	/// <summary>
	/// The bold heading font is set before the form font; AutoSize makes the legend captions' Width
	/// follow their text, which DrawBarChart uses to place the value labels next to them.
	/// </summary>
	private void ApplyFonts()
	{
		this.heading.Font = FontHelper.CreateFont(StringResolver.DecodeString(-815004455), 9.75f, FontStyle.Bold, GraphicsUnit.Point, 0);
		Font = FontHelper.CreateFont(StringResolver.DecodeString(-815004455), 8f, FontStyle.Regular, GraphicsUnit.Point, 0);
		this.firstLegendCaption.AutoSize = true;
		this.secondLegendCaption.AutoSize = true;
	}

	private void ApplyTranslation()
	{
		// Translation is skipped only when the current culture name equals one fixed value.
		if (Localizer.GetCultureName() != StringResolver.DecodeString(-815004935))
		{
			this.Text = Localizer.Translate(StringResolver.DecodeString(-815005169), string.Empty);
			this.TranslateControls(this);
		}
	}

	/// <summary>
	/// Each control's current Text is passed as the lookup key, recursively through nested panels;
	/// a control whose translation fails keeps its text, and its children are still processed.
	/// </summary>
	private void TranslateControls(Control control)
	{
		foreach (Control control2 in control.Controls)
		{
			try
			{
				control2.Text = Localizer.Translate(control2.Text, string.Empty);
			}
			catch
			{
			}
			if (control2.Controls.Count > 0)
			{
				this.TranslateControls(control2);
			}
		}
	}

	/// <summary>
	/// Paints the static layer into a bitmap the size of the panel. The baseline sits at height -
	/// 40, the plot runs from x = 15 to width - 15, and the top is y = 10. Four equal columns are
	/// marked with five vertical lines: for a width of 372, q = (372 - 30) / 4 = 85 with integer
	/// division, giving lines at 15, 100, 185, 270 and 357.
	/// </summary>
	public void DrawBarChart()
	{
		var size = this.barGraphPanel.Size;
		var height = size.Height;
		var width = size.Width;
		var num = height - 40;
		var num2 = width - 15;
		var num3 = 10;
		var num4 = 15;
		var num5 = width - 30;
		num5 /= 4;
		// Recomputing capacity here lets a resize change how many samples PushSample keeps; after
		// the window narrows, the next push drops the surplus oldest samples.
		this.maxSamples = (num2 - num4) / 10D;
		this.maxSamples += 2D;
		var pen = new Pen(Brushes.Gray, 2f);
		var pen2 = new Pen(Brushes.CornflowerBlue, 2f);
		var solidBrush = new SolidBrush(Color.FromArgb(150, 128, 128, 128));
		var solidBrush2 = new SolidBrush(Color.FromArgb(150, 100, 149, 237));
		var solidBrush3 = new SolidBrush(Color.FromArgb(255, 128, 128, 128));
		var bitmap = new Bitmap(width, height);
		var graphics = Graphics.FromImage(bitmap);
		
		graphics.DrawLine(pen, num4, num, num2, num);
		graphics.DrawLine(pen, num4, num3, num4, num);
		graphics.DrawLine(pen, num4 + num5, num3, num4 + num5, num);
		graphics.DrawLine(pen, num4 + num5 * 2, num3, num4 + num5 * 2, num);
		graphics.DrawLine(pen, num4 + num5 * 3, num3, num4 + num5 * 3, num);
		graphics.DrawLine(pen, num2, num3, num2, num);
		var font = FontHelper.CreateFont(StringResolver.DecodeString(-815004455), 8f, FontStyle.Bold, GraphicsUnit.Point, 0);
		graphics.DrawString(StringResolver.DecodeString(-815004463), font, solidBrush3, num4, num - 14);
		graphics.FillRectangle(solidBrush2, num4, num + 15, 10, 10);
		graphics.DrawRectangle(pen2, num4, num + 15, 10, 10);
		
		// The value label is placed after the caption's auto-sized width, and num4 is then reused
		// as the x of the second legend square, 10 pixels past the end of the first value label.
		this.firstLegendCaption.Location = new Point(num4 + 20, num + 15);
		this.firstLegendValue.Location = new Point(num4 + 20 + this.firstLegendCaption.Width, num + 15);
		num4 = this.firstLegendValue.Location.X + this.firstLegendValue.Width + 10;
		
		graphics.FillRectangle(solidBrush, num4, num + 15, 10, 10);
		graphics.DrawRectangle(pen, num4, num + 15, 10, 10);
		this.secondLegendCaption.Location = new Point(num4 + 20, num + 15);
		this.secondLegendValue.Location = new Point(num4 + 20 + this.secondLegendCaption.Width, num + 15);
		// The replaced image is always a bitmap drawn here, never a shared resource.
		var oldImage = this.barGraphPanel.BackgroundImage;
		this.barGraphPanel.BackgroundImage = bitmap;
		this.barGraphPanel.BackgroundImageLayout = ImageLayout.None;
		oldImage?.Dispose();
		graphics.Dispose();
		font.Dispose();
		pen.Dispose();
		pen2.Dispose();
		solidBrush.Dispose();
		solidBrush2.Dispose();
		solidBrush3.Dispose();
	}

	/// <summary>
	/// Builds each series as a closed polygon. It starts at the bottom-right (width - 15,
	/// baseline), adds one vertex per sample stepping 10 pixels left with the newest on the right,
	/// clamps x at the left margin, and ends back on the baseline under the last x. A sample's
	/// height is its value times (baseline - 10) / peakValue: with height 140 the baseline is 100,
	/// so a 1024 sample against a 2048 peak lands at y = 100 - 45 = 55.
	/// </summary>
	public void RenderLineGraphs()
	{
		var size = this.barGraphPanel.Size;
		var num = size.Height;
		var num2 = size.Width;
		var num3 = num - 40;
		var num4 = num2 - 15;
		var num5 = 10;
		var num6 = 15;
		var num7 = 10;
		// After ResetHistory, peakValue is 0 and this factor is infinite, but the emptied lists
		// add no vertices; each point list then holds only its two baseline points, and the Count
		// > 2 checks below skip drawing.
		var num8 = (num3 - 10) / (float)this.peakValue;
		this.primaryPoints.Add(new PointF(num4, num3));
		this.secondaryPoints.Add(new PointF(num4, num3));
		
		var num9 = 0;
		float num10 = 0f;
		
		foreach (var item in this.primarySamples)
		{
			var num11 = (int)item;
			num10 = num4 - num7 * num9;
			
			if (num10 < num6)
			{
				num10 = num6;
			}
			var num12 = num3 - num11 * num8;
			
			if (num12 > num3)
			{
				num12 = num3;
			}
			this.primaryPoints.Add(new PointF(num10, num12));
			
			num9++;
		}
		this.primaryPoints.Add(new PointF(num10, num3));
		num9 = 0;
		
		foreach (var item2 in this.secondarySamples)
		{
			var num13 = (int)item2;
			num10 = num4 - num7 * num9;
			
			if (num10 < num6)
			{
				num10 = num6;
			}
			var num12 = num3 - num13 * num8;
			
			if (num12 > num3)
			{
				num12 = num3;
			}
			this.secondaryPoints.Add(new PointF(num10, num12));
			
			num9++;
		}
		this.secondaryPoints.Add(new PointF(num10, num3));
		GraphicsPath graphicsPath = new GraphicsPath();
		var graphicsPath2 = new GraphicsPath();
		graphicsPath.AddLines(this.primaryPoints.ToArray());
		graphicsPath2.AddLines(this.secondaryPoints.ToArray());
		var pen = new Pen(Brushes.Gray, 2f);
		var pen2 = new Pen(Brushes.CornflowerBlue, 2f);
		var solidBrush = new SolidBrush(Color.FromArgb(150, 128, 128, 128));
		var solidBrush2 = new SolidBrush(Color.FromArgb(150, 100, 149, 237));
		var solidBrush3 = new SolidBrush(Color.FromArgb(255, 128, 128, 128));
		var bitmap = new Bitmap(num2, num);
		var graphics = Graphics.FromImage(bitmap);
		
		graphics.SmoothingMode = SmoothingMode.AntiAlias;
		// Clips the drawing to the plot area, starting at (15, 10), so vertices clamped to the
		// margin do not spill onto the axes.
		graphics.Clip = new Region(new Rectangle(num6, num5, num4 - 10, num3 - 10));
		
		// The gray series is drawn first so that the blue primary series paints over it where they
		// overlap.
		if (this.secondaryPoints.Count > 2)
		{
			graphics.DrawLines(pen, this.secondaryPoints.ToArray());
			graphics.FillPath(solidBrush, graphicsPath2);
		}
		
		if (this.primaryPoints.Count > 2)
		{
			graphics.DrawLines(pen2, this.primaryPoints.ToArray());
			graphics.FillPath(solidBrush2, graphicsPath);
		}
		graphics.SmoothingMode = SmoothingMode.None;
		var font = FontHelper.CreateFont(StringResolver.DecodeString(-815004455), 8f, FontStyle.Bold, GraphicsUnit.Point, 0);
		// The peak value is printed at the top-left of the plot because that is the height the
		// scale factor maps it to.
		graphics.DrawString(this.FormatBytes(this.peakValue, 2), font, solidBrush3, num6, num5);
		// The replaced image is always a bitmap drawn here, never a shared resource.
		var oldImage = this.lineGraphPicture.BackgroundImage;
		this.lineGraphPicture.BackgroundImage = bitmap;
		this.lineGraphPicture.BackgroundImageLayout = ImageLayout.None;
		oldImage?.Dispose();
		graphics.Dispose();
		font.Dispose();
		pen.Dispose();
		pen2.Dispose();
		solidBrush.Dispose();
		solidBrush2.Dispose();
		solidBrush3.Dispose();
		graphicsPath.Dispose();
		graphicsPath2.Dispose();
		// Clearing here keeps the fields empty between calls, so each redraw starts from fresh
		// vertices.
		this.primaryPoints.Clear();
		this.secondaryPoints.Clear();
	}
	
	/// <summary>
	/// Picks a unit index of floor(log n / log 1024), capped at the last of the five suffixes, and
	/// divides n by 1024 to that power. For 1536 the ratio is about 1.06, so the index is 1 and the
	/// value is 1.5; 1023 stays at index 0. Zero and negative input use index 0 unchanged. Index 0
	/// uses one fixed format, and higher units use a format built from a fixed prefix followed by
	/// num2.
	/// </summary>
	private string FormatBytes(long num, int num2)
	{
		List<string> list = new List<string>();
		list.Add(StringResolver.DecodeString(-814993309));
		list.Add(StringResolver.DecodeString(-814993301));
		list.Add(StringResolver.DecodeString(-814993284));
		list.Add(StringResolver.DecodeString(-814993019));
		list.Add(StringResolver.DecodeString(-814993010));
		var list2 = list;
		var num3 = Math.Floor((num > 0L ? Math.Log(num) : 0D) / Math.Log(1024D));
		num3 = Math.Min(num3, list2.Count - 1);
		var num4 = num / Math.Pow(1024D, num3);
		return num4.ToString((num3 == 0D) ? StringResolver.DecodeString(-814992993) : (StringResolver.DecodeString(-814993001) + num2)) + StringResolver.DecodeString(-814998583) + list2[(int)num3];
	}

	/// <summary>
	/// For the Primary message index, all four value labels are filled only when the counters hold
	/// exactly four entries; any other count shows the placeholder in all four. For other indexes,
	/// the right column always shows the placeholder, and the left pair is filled when there are at
	/// least two entries.
	/// </summary>
	private void UpdateStatistics()
	{
		var monitor = (NetworkMonitor)this.itemSelector.SelectedItem;
		
		if (monitor == null)
		{
			return;
		}
		var dictionary = monitor.GetTrafficCounters();
		
		if (monitor.GetMessageIndex() == NetworkMonitor.Primary)
		{
			if (dictionary.Count != 4)
			{
				this.firstValueLeft.Text = StringResolver.DecodeString(-814992992);
				this.secondValueLeft.Text = StringResolver.DecodeString(-814992992);
				this.firstValueRight.Text = StringResolver.DecodeString(-814992992);
				this.secondValueRight.Text = StringResolver.DecodeString(-814992992);
			}
			else
			{
				this.firstValueLeft.Text = this.FormatBytes(dictionary[StringResolver.DecodeString(-814992970)], 2);
				this.secondValueLeft.Text = this.FormatBytes(dictionary[StringResolver.DecodeString(-814992953)], 2);
				this.firstValueRight.Text = this.FormatBytes(dictionary[StringResolver.DecodeString(-814992943)], 2);
				this.secondValueRight.Text = this.FormatBytes(dictionary[StringResolver.DecodeString(-814992926)], 2);
			}
		}
		else
		{
			this.firstValueRight.Text = StringResolver.DecodeString(-814992992);
			this.secondValueRight.Text = StringResolver.DecodeString(-814992992);
			
			if (dictionary.Count < 2)
			{
				this.firstValueLeft.Text = StringResolver.DecodeString(-814992992);
				this.secondValueLeft.Text = StringResolver.DecodeString(-814992992);
			}
			else
			{
				this.firstValueLeft.Text = this.FormatBytes(dictionary[StringResolver.DecodeString(-814992970)], 2);
				this.secondValueLeft.Text = this.FormatBytes(dictionary[StringResolver.DecodeString(-814992953)], 2);
			}
		}
	}
	
	/// <summary>
	/// Negative samples are stored as 0, so neither series goes below the baseline. The peak is
	/// rescanned over both whole lists on each push, so it drops once a large sample ages out.
	/// </summary>
	public void PushSample(long num, long num2)
	{
		if (num < 0L)
		{
			this.primarySamples.Insert(0, 0L);
		}
		else
		{
			this.primarySamples.Insert(0, num);
		}
		
		if (num2 < 0L)
		{
			this.secondarySamples.Insert(0, 0L);
		}
		else
		{
			this.secondarySamples.Insert(0, num2);
		}
		this.peakValue = this.secondarySamples.Max();
		
		if (this.primarySamples.Max() > this.peakValue)
		{
			this.peakValue = this.primarySamples.Max();
		}
		// Trims the oldest samples from the end until the count fits. After the constructor
		// prefill the count is 36.2 against a capacity of 36.2, so a push raises it to 37.2 and
		// removes exactly one sample from each list.
		this.sampleCount += 1D;
		
		while (this.sampleCount > this.maxSamples)
		{
			this.sampleCount -= 1D;
			
			if (this.primarySamples.Count - 1 >= 0)
			{
				this.primarySamples.RemoveAt(this.primarySamples.Count - 1);
			}
			
			if (this.secondarySamples.Count - 1 >= 0)
			{
				this.secondarySamples.RemoveAt(this.secondarySamples.Count - 1);
			}
		}
		
		// Redraws only when some sample is positive, so an all-zero history leaves the previous
		// image in place. The 1024 floor applies only to this draw, because the next push rescans
		// the peak from the lists.
		if (this.peakValue > 0L)
		{
			if (this.peakValue < 1024L)
			{
				this.peakValue = 1024L;
			}
			this.RenderLineGraphs();
		}
	}

	/// <summary>
	/// Only the static layer and the capacity are refreshed here; the line graph is redrawn on the
	/// next sample.
	/// </summary>
	private void OnFormResize(object sender, EventArgs e)
	{
		this.DrawBarChart();
	}

	/// <summary>
	/// This handler and the two below follow one pattern: they show the highlighted image on their
	/// own button and the plain images on the other two, and they make their own panel the only
	/// visible one of the three overlapping panels.
	/// </summary>
	private void OnGraphButtonClick(object sender, EventArgs e)
	{
		this.graphButton.Image = LocalizedResources.GetBitmap24();
		this.notesButton.Image = LocalizedResources.GetBitmap27();
		this.infoButton.Image = LocalizedResources.GetBitmap51();
		this.barGraphPanel.Visible = true;
		this.notesPanel.Visible = false;
		this.infoPanel.Visible = false;
	}

	private void OnInfoButtonClick(object sender, EventArgs e)
	{
		this.infoButton.Image = LocalizedResources.GetBitmap52();
		this.graphButton.Image = LocalizedResources.GetBitmap23();
		this.notesButton.Image = LocalizedResources.GetBitmap27();
		this.infoPanel.Visible = true;
		this.notesPanel.Visible = false;
		this.barGraphPanel.Visible = false;
	}

	private void OnNotesButtonClick(object sender, EventArgs e)
	{
		this.notesButton.Image = LocalizedResources.GetBitmap28();
		this.graphButton.Image = LocalizedResources.GetBitmap23();
		this.infoButton.Image = LocalizedResources.GetBitmap51();
		this.notesPanel.Visible = true;
		this.infoPanel.Visible = false;
		this.barGraphPanel.Visible = false;
	}

	/// <summary>
	/// Because the combo's own drop-down is one pixel high, this menu, opened just below the combo,
	/// acts as its item list.
	/// </summary>
	private void OnItemSelectorClick(object sender, EventArgs e)
	{
		this.comboContextMenu.Show(this.itemSelector, new Point(0, this.itemSelector.Height));
		this.comboContextMenu.Focus();
	}

	/// <summary>
	/// Clears both the visible notes and the selected monitor's stored log, so the next call to
	/// JoinMessageLog does not bring the old text back.
	/// </summary>
	private void OnClearNotesClick(object sender, EventArgs e)
	{
		this.notesBox.Text = string.Empty;
		((NetworkMonitor)this.itemSelector.SelectedItem).ClearMessageLog();
	}

	/// <summary>
	/// Registers the five form callbacks on the selected monitor and does nothing when no item is
	/// selected; UnsubscribeItemEvents passes the same methods to the matching Remove calls.
	/// </summary>
	public void SubscribeItemEvents()
	{
		if (this.itemSelector.SelectedItem == null)
		{
			return;
		}
		var monitor = (NetworkMonitor)this.itemSelector.SelectedItem;
		monitor.AddTrafficListener(new NetworkMonitor.TrafficHandler(OnSampleReceived));
		monitor.AddStatusListener(new NetworkMonitor.StatusHandler(OnStatusChanged));
		monitor.AddMessageListener(new NetworkMonitor.TextHandler(OnNameChanged));
		monitor.AddPairListener(new NetworkMonitor.PairHandler(OnDetailsChanged));
		monitor.AddLinesListener(new NetworkMonitor.LinesHandler(OnLogLinesReceived));
	}

	public void UnsubscribeItemEvents()
	{
		if (this.itemSelector.SelectedItem == null)
		{
			return;
		}
		var monitor = (NetworkMonitor)this.itemSelector.SelectedItem;
		monitor.RemoveTrafficListener(new NetworkMonitor.TrafficHandler(OnSampleReceived));
		monitor.RemoveStatusListener(new NetworkMonitor.StatusHandler(OnStatusChanged));
		monitor.RemoveMessageListener(new NetworkMonitor.TextHandler(OnNameChanged));
		monitor.RemovePairListener(new NetworkMonitor.PairHandler(OnDetailsChanged));
		monitor.RemoveLinesListener(new NetworkMonitor.LinesHandler(OnLogLinesReceived));
	}

	public void OnContextMenuItemClick(object sender, EventArgs e)
	{
		var current = (NetworkMonitor)this.itemSelector.SelectedItem;
		// The menu item's Tag is the key into ProfileManager.Items; the reference comparison below
		// makes picking the current item a no-op.
		var selected = ProfileManager.Items[((ToolStripMenuItem)sender).Tag.ToString()];
		
		if ((object)selected == (object)current)
		{
			return;
		}
		current.RemoveTrafficListener(new NetworkMonitor.TrafficHandler(OnSampleReceived));
		current.RemoveStatusListener(new NetworkMonitor.StatusHandler(OnStatusChanged));
		current.RemoveMessageListener(new NetworkMonitor.TextHandler(OnNameChanged));
		current.RemovePairListener(new NetworkMonitor.PairHandler(OnDetailsChanged));
		current.RemoveLinesListener(new NetworkMonitor.LinesHandler(OnLogLinesReceived));
		// The combo only ever holds the current item. Setting SelectedIndex to 0 raises
		// SelectedIndexChanged, so OnItemSelectionChanged loads the new log and resets the history
		// before the callbacks are moved to the new monitor.
		this.itemSelector.Items.Clear();
		this.itemSelector.Items.Add(selected);
		this.itemSelector.SelectedIndex = 0;
		selected.AddTrafficListener(new NetworkMonitor.TrafficHandler(OnSampleReceived));
		selected.AddStatusListener(new NetworkMonitor.StatusHandler(OnStatusChanged));
		selected.AddMessageListener(new NetworkMonitor.TextHandler(OnNameChanged));
		selected.AddPairListener(new NetworkMonitor.PairHandler(OnDetailsChanged));
		selected.AddLinesListener(new NetworkMonitor.LinesHandler(OnLogLinesReceived));
	}

	/// <summary>
	/// Replaces the notes with the monitor's joined log, then refreshes the labels and statistics,
	/// then clears the graph history.
	/// </summary>
	private void OnItemSelectionChanged(object sender, EventArgs e)
	{
		var monitor = (NetworkMonitor)this.itemSelector.SelectedItem;
		
		if (monitor == null)
		{
			return;
		}
		this.notesBox.Text = monitor.JoinMessageLog();
		this.RefreshDetails();
		this.ResetHistory();
	}

	/// <summary>
	/// Each of the three info labels falls back to the same placeholder text when the monitor
	/// returns an empty string.
	/// </summary>
	private void RefreshDetails()
	{
		var monitor = (NetworkMonitor)this.itemSelector.SelectedItem;
		
		if (monitor == null)
		{
			return;
		}
		this.titleLabel.Text = Localizer.Translate(monitor.GetStateName(), string.Empty);
		this.itemIcon.Image = monitor.GetStatusImage();
		this.firstInfoLabel.Text = (monitor.FormatElapsed() != string.Empty) ? monitor.FormatElapsed() : StringResolver.DecodeString(-814992900);
		this.secondInfoLabel.Text = (monitor.GetNameLabel() != string.Empty) ? monitor.GetNameLabel() : StringResolver.DecodeString(-814992900);
		this.thirdInfoLabel.Text = (monitor.GetPingAddress() != string.Empty) ? monitor.GetPingAddress() : StringResolver.DecodeString(-814992900);
		this.UpdateStatistics();
	}
	
	/// <summary>
	/// Unlike the constructor, this does not prefill zeros, so the graph grows in from the right as
	/// samples arrive. The final render draws only the peak label into a fresh bitmap, which clears
	/// the old curves.
	/// </summary>
	public void ResetHistory()
	{
		this.primarySamples.Clear();
		this.secondarySamples.Clear();
		this.peakValue = 0L;
		this.sampleCount = 0.0;
		this.firstLegendValue.Text = StringResolver.DecodeString(-814993146);
		this.secondLegendValue.Text = StringResolver.DecodeString(-814993146);
		this.RenderLineGraphs();
	}

	/// <summary>
	/// Invoke runs the call synchronously on the UI thread, so the caller waits until the redraw
	/// finishes. Samples from any item other than the selected one are dropped.
	/// </summary>
	public void OnSampleReceived(object item, long num, long num2)
	{
		if (base.InvokeRequired)
		{
			Action action = delegate
			{
				this.OnSampleReceived(item, num, num2);
			};
			base.Invoke(action, null);
			return;
		}
		if (item != (NetworkMonitor)this.itemSelector.SelectedItem)
		{
			return;
		}
		// The callback's second value feeds the primary (blue) series and first legend, and its
		// first value feeds the secondary (gray) series and second legend.
		var num3 = num2;
		var num4 = num;
		this.PushSample(num3, num4);
		this.firstLegendValue.Text = this.FormatBytes(num3, 2) + StringResolver.DecodeString(-814993142);
		this.secondLegendValue.Text = this.FormatBytes(num4, 2) + StringResolver.DecodeString(-814993142);
		this.UpdateStatistics();
	}

	/// <summary>
	/// A disconnect clears the info labels, refreshes the statistics and resets the history. A
	/// failure clears the info labels but keeps the graph. Any other state updates only the icon
	/// and title.
	/// </summary>
	public void OnStatusChanged(object obj, int num)
	{
		if (base.InvokeRequired)
		{
			Action action = delegate
			{
				this.OnStatusChanged(obj, num);
			};
			base.Invoke(action, null);
			return;
		}
		var monitor = (NetworkMonitor)obj;
		
		if (monitor != (NetworkMonitor)this.itemSelector.SelectedItem)
		{
			return;
		}
		this.itemIcon.Image = monitor.GetStatusImage();
		this.titleLabel.Text = Localizer.Translate(monitor.GetStateName(), string.Empty);
		
		if (num == NetworkMonitor.StateDisconnected)
		{
			this.secondInfoLabel.Text = StringResolver.DecodeString(-814992900);
			this.firstInfoLabel.Text = StringResolver.DecodeString(-814992900);
			this.thirdInfoLabel.Text = StringResolver.DecodeString(-814992900);
			this.UpdateStatistics();
			this.ResetHistory();
			return;
		}
		
		if (num == NetworkMonitor.StateFailed)
		{
			this.secondInfoLabel.Text = StringResolver.DecodeString(-814992900);
			this.firstInfoLabel.Text = StringResolver.DecodeString(-814992900);
			this.thirdInfoLabel.Text = StringResolver.DecodeString(-814992900);
		}
	}

	/// <summary>
	/// Overwrites the first info label, the same label RefreshDetails fills from FormatElapsed.
	/// </summary>
	public void OnNameChanged(object obj, string text)
	{
		if (base.InvokeRequired)
		{
			Action action = delegate
			{
				this.OnNameChanged(obj, text);
			};
			base.Invoke(action, null);
			return;
		}
		
		if (obj != (NetworkMonitor)this.itemSelector.SelectedItem)
		{
			return;
		}
		this.firstInfoLabel.Text = text;
	}

	/// <summary>
	/// Uses the same placeholder fallback for empty strings as RefreshDetails uses for these two
	/// labels.
	/// </summary>
	public void OnDetailsChanged(object obj, string str, string text)
	{
		if (base.InvokeRequired)
		{
			Action action = delegate
			{
				this.OnDetailsChanged(obj, str, text);
			};
			base.Invoke(action, null);
			return;
		}
		if (obj != (NetworkMonitor)this.itemSelector.SelectedItem)
		{
			return;
		}
		this.secondInfoLabel.Text = ((str != string.Empty) ? str : StringResolver.DecodeString(-814992900));
		this.thirdInfoLabel.Text = ((text != string.Empty) ? text : StringResolver.DecodeString(-814992900));
	}

	/// <summary>
	/// Joins the batch with a fixed separator after each line, then removes every occurrence of the
	/// text already in the box. If the box shows lines a and b and the batch holds a, b and c, the
	/// joined text starts with the box contents, so only c and its separator are appended.
	/// </summary>
	public void OnLogLinesReceived(object obj, List<string> list)
	{
		if (this.notesBox.InvokeRequired || base.InvokeRequired)
		{
			Action action = delegate
			{
				this.OnLogLinesReceived(obj, list);
			};
			base.Invoke(action, null);
			return;
		}
		if (obj != (NetworkMonitor)this.itemSelector.SelectedItem)
		{
			return;
		}
		var text = string.Empty;
		foreach (var line in list)
		{
			text = text + line + StringResolver.DecodeString(-814993133);
		}
		if (this.notesBox.Text != string.Empty)
		{
			text = text.Replace(this.notesBox.Text, string.Empty);
		}
		this.notesBox.AppendText(text);
	}
}
