/*
 * Runs the program's tray icon and its profile catalog window. The constructor loads settings,
 * credentials and profiles, builds the grid and both context menus, lets ProfileManager fill the
 * menus, then shows the tray icon and starts a background pipe listener. Worker threads call the
 * public refresh methods, which marshal themselves onto the window's thread with Invoke. The
 * catalog grid is rebuilt from ProfileManager.ActiveMenu each time it changes. Closing the window
 * only hides it, and ExitApplication is the only way out.
 */
using System;
using System.Drawing;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Windows.Forms;

/// <summary>
/// The one main window. It sets the program going, owns the tray icon and its two menus, shows the
/// profile catalog and receives the commands a second copy sends over the per-user pipe.
/// </summary>
public sealed class AppWindow : Form
{
	public static AppWindow Instance;

	public GridView CatalogGrid;

	public NotifyIcon trayIcon;
	private ContextMenuStrip topMenu;
	private ContextMenuStrip optionMenu;
	private ToolStripMenuItem disconnectItem;
	private UpdateChecker updateChecker;
	private MainForm detailsWindow;
	private bool exiting;

	public AppWindow()
	{
		// Assigned before anything else, so Instance already points at this window while the rest
		// of construction runs.
		Instance = this;
		Localizer.Initialize();
		SettingsStore.Load();
		CredentialVault.Load();
		ProfileScanner.RefreshProfiles();
		NetworkHelper.RefreshNetworkState();

		InitializeComponent();
		// Worker threads Invoke on this window from the start, so its handle is made now.
		CreateHandle();

		ProfileManager.Initialize(this);
		// Needs both menus, which InitializeComponent creates, so it must come after it.
		ProfileManager.BuildMenu(topMenu, optionMenu);

		// The tray icon is created only after the menus are filled; until then UpdateTrayIcon
		// returns without doing anything.
		trayIcon = new NotifyIcon();
		trayIcon.Icon = LocalizedResources.GetIcon();
		trayIcon.ContextMenuStrip = topMenu;
		trayIcon.DoubleClick += new EventHandler(OnShowCatalogClicked);
		trayIcon.Visible = true;
		ProfileManager.RefreshStatus(true, true, false);

		updateChecker = new UpdateChecker(SettingsStore.GetValue("UpdateUrl"));

		Thread pipeThread = new Thread(new ThreadStart(RunPipeServer));
		// A background thread, so the endless pipe loop never keeps the process alive on its own.
		pipeThread.IsBackground = true;
		pipeThread.Start();

		if (!SettingsStore.IsFlagSet(StringResolver.DecodeString(-814990445)))
		{
			new StartupForm().Show();
		}
		if (SettingsStore.IsSecondOption())
		{
			Thread connectThread = new Thread(new ThreadStart(ProfileManager.RunAllWithDelay));
			connectThread.IsBackground = true;
			connectThread.Start();
		}
	}

	private void InitializeComponent()
	{
		Text = StringTable.GetText01();
		ClientSize = new Size(520, 360);
		FormClosing += new FormClosingEventHandler(OnFormClosing);

		CatalogGrid = new GridView();
		CatalogGrid.Dock = DockStyle.Fill;
		CatalogGrid.AllowUserToAddRows = false;
		CatalogGrid.AllowUserToDeleteRows = false;
		CatalogGrid.RowHeadersVisible = false;
		CatalogGrid.MultiSelect = false;
		CatalogGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
		CatalogGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
		CatalogGrid.Columns.Add("name", "Name");
		CatalogGrid.Columns.Add("type", "Type");
		CatalogGrid.Columns.Add("state", "State");
		CatalogGrid.Columns.Add("id", "Id");
		CatalogGrid.Columns[1].ReadOnly = true;
		CatalogGrid.Columns[2].ReadOnly = true;
		CatalogGrid.Columns[3].Visible = false;
		CatalogGrid.CellEndEdit += new DataGridViewCellEventHandler(OnCatalogCellEdited);

		ToolStrip actions = new ToolStrip();
		actions.Items.Add("Connect or disconnect", null, new EventHandler(OnToggleSelectedClicked));
		actions.Items.Add("Add group", null, new EventHandler(OnAddGroupClicked));
		actions.Items.Add("Import folder", null, new EventHandler(OnImportFolderClicked));
		actions.Items.Add("Rename", null, new EventHandler(OnRenameClicked));
		actions.Items.Add("Remove", null, new EventHandler(OnRemoveClicked));

		Controls.Add(CatalogGrid);
		Controls.Add(actions);

		// BuildMenu inserts each profile's connect item into the top menu and its disconnect item
		// into the option menu, before these fixed entries.
		topMenu = new ContextMenuStrip();
		optionMenu = new ContextMenuStrip();
		disconnectItem = new ToolStripMenuItem("Disconnect");
		disconnectItem.DropDown = optionMenu;
		topMenu.Items.Add(new ToolStripSeparator());
		topMenu.Items.Add(disconnectItem);
		topMenu.Items.Add("Profiles", null, new EventHandler(OnShowCatalogClicked));
		topMenu.Items.Add("Details", null, new EventHandler(OnDetailsClicked));
		topMenu.Items.Add("Fetch profiles", null, new EventHandler(OnFetchClicked));
		topMenu.Items.Add("Check for updates", null, new EventHandler(OnCheckUpdatesClicked));
		topMenu.Items.Add("Exit", null, new EventHandler(OnExitClicked));
	}

	/// <summary>
	/// The disconnect item handler is reached as OverlayWindow.ConnectionPanel.OnDisconnectClicked;
	/// both steps are this window.
	/// </summary>
	public AppWindow OverlayWindow
	{
		get { return this; }
	}

	public AppWindow ConnectionPanel
	{
		get { return this; }
	}

	public void RefreshCatalog()
	{
		if (InvokeRequired)
		{
			Invoke(new Action(RefreshCatalog));
			return;
		}
		// Status changes can arrive before BuildMenu has made the tree.
		if (ProfileManager.ActiveMenu == null)
		{
			return;
		}
		// Remembers the selection by the hidden Id column (a node's hash code), with 0 when no row
		// is selected. After the rebuild, the row with the same id is selected again. If the node
		// is gone, the first row is selected instead.
		int selectedId = CatalogGrid.SelectedRows.Count > 0 ? (int)CatalogGrid.SelectedRows[0].Cells[3].Value : 0;
		CatalogGrid.Rows.Clear();
		AddCatalogRows(ProfileManager.ActiveMenu, 0);
		foreach (DataGridViewRow row in CatalogGrid.Rows)
		{
			row.Selected = (int)row.Cells[3].Value == selectedId;
		}
		if (CatalogGrid.SelectedRows.Count == 0 && CatalogGrid.Rows.Count > 0)
		{
			CatalogGrid.Rows[0].Selected = true;
		}
	}

	/// <summary>
	/// Walks the tree depth first and indents each name by four spaces per level, so a child of a
	/// top-level group gets four spaces and its own child gets eight.
	/// </summary>
	private void AddCatalogRows(VpnProfileNode parent, int depth)
	{
		foreach (VpnProfileNode node in parent.GetChildren())
		{
			int index;
			// Groups (their type word) have no monitor; IsConnectable is true for them too.
			if (node.GetProfileType() != StringResolver.DecodeString(-814989240))
			{
				// A profile row takes its name and state from its monitor, and its name cell is
				// made read-only. Only group names can be edited.
				NetworkMonitor conn = ProfileManager.GetItem(node.GetProfileKey());
				index = CatalogGrid.Rows.Add(new string(' ', depth * 4) + conn.GetDisplayName(), node.GetProfileType(), conn.GetStateName(), node.GetHashCode());
				CatalogGrid.Rows[index].Cells[0].ReadOnly = true;
			}
			else
			{
				index = CatalogGrid.Rows.Add(new string(' ', depth * 4) + node.GetProfileName(), node.GetProfileType(), string.Empty, node.GetHashCode());
			}
			AddCatalogRows(node, depth + 1);
		}
	}

	private VpnProfileNode GetSelectedNode()
	{
		if (CatalogGrid.SelectedRows.Count == 0)
		{
			return null;
		}
		return ProfileManager.ActiveMenu.FindById((int)CatalogGrid.SelectedRows[0].Cells[3].Value);
	}

	/// <summary>
	/// Connected takes priority over connecting. For example, (1, 3, 0) shows the connected bitmap,
	/// and (0, 2, 1) shows the connecting one. With neither, the normal icon comes back.
	/// </summary>
	public void UpdateTrayIcon(int connected, int connecting, int failed)
	{
		if (InvokeRequired)
		{
			Invoke(new Action(() => UpdateTrayIcon(connected, connecting, failed)));
			return;
		}
		if (trayIcon == null)
		{
			return;
		}
		if (connected > 0)
		{
			trayIcon.Icon = Icon.FromHandle(LocalizedResources.GetBitmap29().GetHicon());
		}
		else if (connecting > 0)
		{
			trayIcon.Icon = Icon.FromHandle(LocalizedResources.GetBitmap30().GetHicon());
		}
		else
		{
			trayIcon.Icon = LocalizedResources.GetIcon();
		}
		trayIcon.Text = string.Format("{0} connected, {1} connecting, {2} failed", connected, connecting, failed);
	}

	/// <summary>
	/// The tray's disconnect menu is usable only while some profile runs; passing true opens it
	/// regardless.
	/// </summary>
	public void SetTrayEnabled(bool enabled)
	{
		if (InvokeRequired)
		{
			Invoke(new Action(() => SetTrayEnabled(enabled)));
			return;
		}
		disconnectItem.Enabled = enabled || ProfileManager.HasRunningItem();
	}

	/// <summary>A profile's connect item: its Tag is the profile key.</summary>
	public void OnRecentEntryClicked(object sender, EventArgs e)
	{
		ProfileManager.ProcessItem(ProfileManager.GetItem(((ToolStripItem)sender).Tag.ToString()), null);
	}

	/// <summary>A profile's disconnect item: its Tag is the profile key.</summary>
	public void OnDisconnectClicked(object sender, EventArgs e)
	{
		ProfileManager.ProcessItem(ProfileManager.GetItem(((ToolStripItem)sender).Tag.ToString()), StringResolver.DecodeString(-814986217));
	}

	private void OnToggleSelectedClicked(object sender, EventArgs e)
	{
		VpnProfileNode node = GetSelectedNode();
		// The type check is needed because IsConnectable alone also lets groups through.
		if (node != null && node.GetProfileType() != StringResolver.DecodeString(-814989240) && node.IsConnectable())
		{
			ProfileManager.ProcessItem(ProfileManager.GetItem(node.GetProfileKey()), null);
		}
	}

	private void OnAddGroupClicked(object sender, EventArgs e)
	{
		ProfileManager.AddGroup();
	}

	private void OnImportFolderClicked(object sender, EventArgs e)
	{
		using (FolderBrowserDialog dialog = new FolderBrowserDialog())
		{
			if (dialog.ShowDialog(this) == DialogResult.OK)
			{
				// Rebuilds the menus and the catalog afterwards, so imported profiles appear.
				ProfileManager.ExportProfiles(dialog.SelectedPath);
				ProfileManager.RefreshStatus(true, true, false);
			}
		}
	}

	private void OnRenameClicked(object sender, EventArgs e)
	{
		// Only rows whose name cell is editable, which are groups, can be renamed.
		if (CatalogGrid.SelectedRows.Count > 0 && !CatalogGrid.SelectedRows[0].Cells[0].ReadOnly)
		{
			CatalogGrid.CurrentCell = CatalogGrid.SelectedRows[0].Cells[0];
			CatalogGrid.BeginEdit(true);
		}
	}

	private void OnCatalogCellEdited(object sender, DataGridViewCellEventArgs e)
	{
		VpnProfileNode node = ProfileManager.ActiveMenu.FindById((int)CatalogGrid.Rows[e.RowIndex].Cells[3].Value);
		// A name that is empty after trimming is ignored. The grid is still refreshed, so the old
		// name comes back.
		string name = Convert.ToString(CatalogGrid.Rows[e.RowIndex].Cells[0].Value).Trim();
		if (node != null && name.Length > 0)
		{
			node.SetProfileName(name);
			ProfileManager.ActiveMenu.SaveSnapshot();
		}
		// Deferred with BeginInvoke because clearing the rows inside the grid's own edit-end event
		// would be a reentrant change to the grid.
		BeginInvoke(new Action(RefreshCatalog));
	}

	private void OnRemoveClicked(object sender, EventArgs e)
	{
		VpnProfileNode node = GetSelectedNode();
		if (node != null)
		{
			// The snapshot is saved before the status refresh, so the rebuilt menus and catalog
			// come from the changed tree.
			node.RemoveFromParent();
			ProfileManager.ActiveMenu.SaveSnapshot();
			ProfileManager.RefreshStatus(true, true, false);
		}
	}

	private void OnShowCatalogClicked(object sender, EventArgs e)
	{
		ShowMain();
	}

	private void ShowMain()
	{
		Show();
		// Restores the window if it is minimized, not only if it is hidden.
		WindowState = FormWindowState.Normal;
		Activate();
	}

	private void OnDetailsClicked(object sender, EventArgs e)
	{
		// Only one details window exists at a time; a second click brings the open one to the
		// front.
		if (detailsWindow != null && !detailsWindow.IsDisposed)
		{
			detailsWindow.Activate();
			return;
		}
		detailsWindow = new MainForm();
		foreach (string key in ProfileManager.Items.Keys)
		{
			ToolStripMenuItem item = new ToolStripMenuItem(ProfileManager.Items[key].GetDisplayName());
			item.Tag = key;
			item.Click += new EventHandler(detailsWindow.OnContextMenuItemClick);
			detailsWindow.comboContextMenu.Items.Add(item);
		}
		// Adds and selects only the first monitor, then stops. When there are no items, the
		// selector stays empty.
		foreach (NetworkMonitor conn in ProfileManager.Items.Values)
		{
			detailsWindow.itemSelector.Items.Add(conn);
			detailsWindow.itemSelector.SelectedIndex = 0;
			break;
		}
		detailsWindow.SubscribeItemEvents();
		// Unsubscribes on close, so the disposed window stops receiving item events.
		detailsWindow.FormClosed += new FormClosedEventHandler((s, a) => ((MainForm)s).UnsubscribeItemEvents());
		detailsWindow.Show();
	}

	private void OnFetchClicked(object sender, EventArgs e)
	{
		new RemoteFetchForm().Show();
	}

	private void OnCheckUpdatesClicked(object sender, EventArgs e)
	{
		updateChecker.CheckForUpdates(true);
	}

	private void OnExitClicked(object sender, EventArgs e)
	{
		ExitApplication();
	}

	private void OnFormClosing(object sender, FormClosingEventArgs e)
	{
		// Closing the window only hides it; the program lives on in the tray until Exit.
		if (!exiting && e.CloseReason == CloseReason.UserClosing)
		{
			e.Cancel = true;
			Hide();
		}
	}

	/// <summary>
	/// Reads what a second copy writes: the title line, then the command.
	/// </summary>
	private void RunPipeServer()
	{
		while (true)
		{
			// The pipe name carries the user name, so each user's copies only reach their own
			// instance. A new server is made for each client and disposed after one message.
			using (NamedPipeServerStream server = new NamedPipeServerStream(StringTable.GetText18() + Environment.UserName, PipeDirection.In))
			{
				server.WaitForConnection();
				using (StreamReader reader = new StreamReader(server))
				{
					// The first line is the sender's title and is read only to skip it. Any
					// command other than OpenMain is ignored.
					reader.ReadLine();
					string command = reader.ReadLine();
					if (command == @"OpenMain")
					{
						// BeginInvoke returns at once, so the pipe thread can go back to waiting
						// without blocking on the window's thread.
						BeginInvoke(new Action(ShowMain));
					}
				}
			}
		}
	}

	public void ExitApplication()
	{
		if (InvokeRequired)
		{
			Invoke(new Action(ExitApplication));
			return;
		}
		// Set first so that the closing caused by Application.Exit is not cancelled and turned
		// into a hide.
		exiting = true;
		ProfileManager.StopAll(true);
		// Hidden before exiting, so no stale icon is left in the notification area.
		trayIcon.Visible = false;
		updateChecker.LaunchInstaller();
		Application.Exit();
		// Ends the process even if other threads are still running.
		Environment.Exit(0);
	}

	/// <summary>Used where the licence check ends the program.</summary>
	public void ExitWithNotice()
	{
		if (InvokeRequired)
		{
			Invoke(new Action(ExitWithNotice));
			return;
		}
		MessageBox.Show("The licence check failed. The program will now close.", StringTable.GetText01());
		ExitApplication();
	}
}
