/*
 * Mirrors a tree of connection profiles and groups into tray menu items, keeping each profile's
 * connect and disconnect entries in step with its status. InsertChild and AddMenuItems create two
 * menu items per child and place them in the root's context menus or in the parent's dropdowns.
 * For profiles, they also subscribe the child to status and traffic events from ProfileManager's
 * NetworkMonitor. Event callbacks re-invoke themselves on the AppWindow UI thread before touching
 * menus. ToSnapshot and RestoreFromSnapshot convert the tree to and from ProfileSnapshot lists
 * that are persisted through SettingsStore.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

public sealed class VpnProfileNode
{
	public delegate void ProfileCallback();

	private string profileName;

	private string profileType;

	private List<VpnProfileNode> children;

	private ToolStripMenuItem connectMenuItem;

	private VpnProfileNode parent;

	private ToolStripMenuItem disconnectMenuItem;

	private ContextMenuStrip connectContextMenu;

	private ContextMenuStrip disconnectContextMenu;

	private bool selected;

	/// <summary>
	/// Parameterless form: creates its own menu item and connect context menu objects, but leaves
	/// disconnectContextMenu unset until SetDisconnectContextMenu is called.
	/// </summary>
	public VpnProfileNode()
	{
		profileName = string.Empty;
		profileType = StringResolver.DecodeString(-814981524);
		children = new List<VpnProfileNode>();
		connectMenuItem = new ToolStripMenuItem();
		parent = null;
		disconnectMenuItem = new ToolStripMenuItem();
		connectContextMenu = new ContextMenuStrip();
		selected = false;
	}

	/// <summary>
	/// Nodes built here have no menu items yet. InsertChild sees the null connect item and builds
	/// them through AddMenuItems.
	/// </summary>
	public VpnProfileNode(string name, string client_type = "openvpn")
	{
		profileName = name;
		profileType = client_type;
		children = new List<VpnProfileNode>();
		connectMenuItem = null;
		parent = null;
		disconnectMenuItem = null;
		connectContextMenu = null;
		selected = false;
	}

	/// <summary>
	/// A node of the resolved container type is always connectable. Any other node must have a
	/// ProfileManager entry under its key, and it is connectable unless that entry's state is
	/// Blocked or Unknown.
	/// </summary>
	public bool IsConnectable()
	{
		return profileType == StringResolver.DecodeString(-814989240) || !(ProfileManager.Items[GetProfileKey()].GetState() == NetworkMonitor.StateBlocked || ProfileManager.Items[GetProfileKey()].GetState() == NetworkMonitor.StateUnknown);
	}

	public string GetProfileType()
	{
		return profileType;
	}

	public string GetProfileKey()
	{
		return GetProfileName();
	}

	public string GetProfileName()
	{
		return profileName;
	}

	/// <summary>
	/// Chooses the primary, secondary or tertiary store directory by type. For any other type, the
	/// base stays empty, and Path.Combine returns the name alone.
	/// </summary>
	public string GetFullPath()
	{
		string text;
		text = string.Empty;
		if (GetProfileType() == StringResolver.DecodeString(-814986718))
		{
			text = AppEnvironment.GetSecondaryStorePath();
		}
		else if (GetProfileType() == StringResolver.DecodeString(-814986699))
		{
			text = AppEnvironment.GetTertiaryStorePath();
		}
		else if (GetProfileType() == StringResolver.DecodeString(-814986724))
		{
			text = AppEnvironment.GetPrimaryStorePath();
		}

		return System.IO.Path.Combine(text, GetProfileName());
	}

	public void SetProfileName(string name)
	{
		profileName = name;
		UpdateLabel(name);
	}

	/// <summary>
	/// Does nothing before the node has menu items. For the container type, both item texts are
	/// set. For other types, only the disconnect text is set, and the profile's state is then set
	/// to -1 through ProfileManager.
	/// </summary>
	public void UpdateLabel(string name)
	{
		if (connectMenuItem == null)
		{
			return;
		}
		if (GetProfileType() == StringResolver.DecodeString(-814989240))
		{
			disconnectMenuItem.Text = name;
			connectMenuItem.Text = name;
			return;
		}
		disconnectMenuItem.Text = name;
		ProfileManager.Items[GetProfileName()].SetState(-1);
	}

	public List<VpnProfileNode> GetChildren()
	{
		return children;
	}

	public void SetParent(VpnProfileNode adapter)
	{
		parent = adapter;
	}

	public VpnProfileNode GetParent()
	{
		return parent;
	}

	public ToolStripMenuItem GetConnectMenuItem()
	{
		return connectMenuItem;
	}

	public void SetConnectMenuItem(ToolStripMenuItem menu_item)
	{
		connectMenuItem = menu_item;
	}

	public ToolStripMenuItem GetDisconnectMenuItem()
	{
		return disconnectMenuItem;
	}

	public void SetDisconnectMenuItem(ToolStripMenuItem menu_item)
	{
		disconnectMenuItem = menu_item;
	}

	public ContextMenuStrip GetConnectContextMenu()
	{
		return connectContextMenu;
	}

	public void SetConnectContextMenu(ContextMenuStrip ctx_strip)
	{
		connectContextMenu = ctx_strip;
	}

	/// <summary>
	/// The argument is ignored, and the method only returns the stored menu.
	/// </summary>
	public ContextMenuStrip GetDisconnectContextMenu(ContextMenuStrip ctx_strip)
	{
		return disconnectContextMenu;
	}

	public void SetDisconnectContextMenu(ContextMenuStrip ctx_strip)
	{
		disconnectContextMenu = ctx_strip;
	}

	public void SetSelected(bool connecting)
	{
		selected = connecting;
	}

	public bool IsSelected()
	{
		return selected;
	}

	/// <summary>
	/// Status callback registered in AddMenuItems. When called off the UI thread, it runs itself
	/// again through a synchronous Invoke on AppWindow and returns. It then re-enables the connect
	/// item and sets icons and text according to the status.
	/// </summary>
	void OnStatusChanged(object profile, int status)
	{
		if (AppWindow.Instance.InvokeRequired)
		{
			Action action;
			action = delegate()
			{
				OnStatusChanged(profile, status);
			};
			AppWindow instance = AppWindow.Instance;
			instance.Invoke(action, null);
			return;
		}
		EnableItem();
		if (status == NetworkMonitor.StateConnected)
		{
			disconnectMenuItem.Image = LocalizedResources.GetBitmap29();
			connectMenuItem.Image = LocalizedResources.GetBitmap29();
			// When the resolved settings flag is set, the connected label also gets the monitor's
			// name label, formatted with a resolved pattern.
			if (SettingsStore.IsFlagSet(StringResolver.DecodeString(-814991118)))
			{
				connectMenuItem.Text = string.Format(Localizer.Translate(StringResolver.DecodeString(-814981507), StringResolver.DecodeString(-814981234)), ((NetworkMonitor)profile).GetDisplayName() + string.Format(StringResolver.DecodeString(-814981221), ((NetworkMonitor)profile).GetNameLabel()));
				return;
			}
			connectMenuItem.Text = string.Format(Localizer.Translate(StringResolver.DecodeString(-814981507), StringResolver.DecodeString(-814981234)), ((NetworkMonitor)profile).GetDisplayName());
			return;
		}
		if (status == NetworkMonitor.StateConnecting)
		{
			disconnectMenuItem.Image = LocalizedResources.GetBitmap30();
			connectMenuItem.Image = LocalizedResources.GetBitmap30();
			connectMenuItem.Text = string.Format(Localizer.Translate(StringResolver.DecodeString(-814981507), StringResolver.DecodeString(-814981234)), ((NetworkMonitor)profile).GetDisplayName());
			return;
		}
		// Blocked or Unknown disables the item and changes only its text, so the previous icon
		// stays.
		if (status == NetworkMonitor.StateBlocked || status == NetworkMonitor.StateUnknown)
		{
			DisableItem();
			connectMenuItem.Text = string.Format(Localizer.Translate(StringResolver.DecodeString(-814981208), StringResolver.DecodeString(-814981185)), ((NetworkMonitor)profile).GetDisplayName());
			return;
		}
		if (status == NetworkMonitor.StateFailed)
		{
			DisableItem();
			disconnectMenuItem.Image = LocalizedResources.GetBitmap30();
			connectMenuItem.Image = LocalizedResources.GetBitmap30();
			connectMenuItem.Text = string.Format(Localizer.Translate(StringResolver.DecodeString(-814981174), StringResolver.DecodeString(-814981146)), ((NetworkMonitor)profile).GetDisplayName());
			return;
		}
		// Any other status value falls through to this default icon and text. The text template is
		// the same one AddMenuItems uses for a new item.
		disconnectMenuItem.Image = LocalizedResources.GetBitmap31();
		connectMenuItem.Image = LocalizedResources.GetBitmap31();
		connectMenuItem.Text = string.Format(Localizer.Translate(StringResolver.DecodeString(-814981122), StringResolver.DecodeString(-814981364)), ((NetworkMonitor)profile).GetDisplayName());
	}

	/// <summary>
	/// Traffic callback. It rewrites the connect label with the length value, but only when the
	/// settings flag is set and the monitor reports Connected. Otherwise it does nothing.
	/// </summary>
	void OnTrafficReceived(object profile, string length, string received)
	{
		if (AppWindow.Instance.InvokeRequired)
		{
			Action action;
			action = delegate()
			{
				OnTrafficReceived(profile, length, received);
			};
			AppWindow instance = AppWindow.Instance;
			instance.Invoke(action, null);
			return;
		}
		if (SettingsStore.IsFlagSet(StringResolver.DecodeString(-814991118)) && ((NetworkMonitor)profile).GetState() == NetworkMonitor.StateConnected)
		{
			connectMenuItem.Text = string.Format(Localizer.Translate(StringResolver.DecodeString(-814981507), StringResolver.DecodeString(-814981234)), ((NetworkMonitor)profile).GetDisplayName() + string.Format(StringResolver.DecodeString(-814981221), length));
		}
	}

	/// <summary>
	/// Marshals to the UI thread, then clamps the index into [0, Count]. Both a negative index and
	/// one past the end append. For example, with 3 children, both -1 and 7 become 3.
	/// </summary>
	public void InsertChild(VpnProfileNode adapter, int navigate_to)
	{
		if (AppWindow.Instance.InvokeRequired)
		{
			Action action;
			action = delegate()
			{
				InsertChild(adapter, navigate_to);
			};
			AppWindow instance = AppWindow.Instance;
			instance.Invoke(action, null);
			return;
		}
		if (navigate_to < 0)
		{
			navigate_to = children.Count;
		}
		else if (navigate_to > children.Count)
		{
			navigate_to = children.Count;
		}
		// A node without menu items gets new ones. A node that already has them, such as one
		// removed by DetachChild, has its existing items reinserted at the same index.
		if (adapter.GetConnectMenuItem() == null)
		{
			AddMenuItems(adapter, navigate_to);
		}
		else
		{
			InsertMenuItems(adapter, navigate_to);
		}
		adapter.SetParent(this);
		// The child list is updated after the menus, using the same index, so menu order matches
		// child order.
		children.Insert(navigate_to, adapter);
	}

	public void ReorderChild(VpnProfileNode adapter, int navigate_to)
	{
	}

	/// <summary>
	/// Deletes the child's stored directory recursively for the three store types, ignoring any
	/// delete errors, and removes its ProfileManager entry. A primary-type profile is disconnected
	/// first if it is operational. Descendants are then removed recursively before the child's own
	/// menu items and list entry.
	/// </summary>
	public void RemoveChild(VpnProfileNode adapter)
	{
		if (adapter.GetProfileType() == StringResolver.DecodeString(-814986724))
		{
			NetworkMonitor next_profile;
			next_profile = ProfileManager.Items[adapter.GetProfileKey()];
			if (next_profile.IsOperational())
			{
				next_profile.Disconnect();
			}
			try
			{
				System.IO.Directory.Delete(System.IO.Path.Combine(AppEnvironment.GetPrimaryStorePath(), adapter.GetProfileName()), true);
			}
			catch
			{
			}
			ProfileManager.Items.Remove(adapter.GetProfileKey());
		}
		else if (adapter.GetProfileType() == StringResolver.DecodeString(-814986718))
		{
			try
			{
				System.IO.Directory.Delete(System.IO.Path.Combine(AppEnvironment.GetSecondaryStorePath(), adapter.GetProfileName()), true);
			}
			catch
			{
			}
			ProfileManager.Items.Remove(adapter.GetProfileKey());
		}
		else if (adapter.GetProfileType() == StringResolver.DecodeString(-814986699))
		{
			try
			{
				System.IO.Directory.Delete(System.IO.Path.Combine(AppEnvironment.GetTertiaryStorePath(), adapter.GetProfileName()), true);
			}
			catch
			{
			}
			ProfileManager.Items.Remove(adapter.GetProfileKey());
		}
		// Always takes index 0, because each RemoveChild call shrinks this list. Iterating by
		// position would skip entries.
		while (adapter.children.Count > 0)
		{
			adapter.RemoveChild(adapter.children[0]);
		}
		RemoveMenuItems(adapter);
		children.Remove(adapter);
	}

	/// <summary>
	/// Requires a parent. GetParent returns null for the root and for detached nodes.
	/// </summary>
	public void RemoveFromParent()
	{
		GetParent().RemoveChild(this);
	}

	/// <summary>
	/// Unlike RemoveChild, this keeps the files, the ProfileManager entry, the listeners and the
	/// menu item objects, so the node can be reinserted through InsertChild.
	/// </summary>
	public void DetachChild(VpnProfileNode adapter)
	{
		children.Remove(adapter);
		RemoveMenuItems(adapter);
		adapter.SetParent((VpnProfileNode)null);
	}

	public void DetachFromParent()
	{
		GetParent().DetachChild(this);
	}

	/// <summary>
	/// Returns snapshots of the children only, built recursively. The node itself is not included,
	/// so the root's own name and type are not stored.
	/// </summary>
	public List<ProfileSnapshot> ToSnapshot()
	{
		List<ProfileSnapshot> result;
		result = new List<ProfileSnapshot>();
		foreach (VpnProfileNode next in children)
		{
			result.Add(new ProfileSnapshot(next.GetProfileType(), next.GetProfileName(), next.ToSnapshot()));
		}

		return result;
	}

	/// <summary>
	/// Appends a node for each entry. Nested entries are restored only for the container type, and
	/// children listed under any other type are ignored.
	/// </summary>
	public void RestoreFromSnapshot(List<ProfileSnapshot> objects)
	{
		foreach (ProfileSnapshot next in objects)
		{
			VpnProfileNode next2;
			next2 = new VpnProfileNode(next.profileName, next.profileType);
			InsertChild(next2, -1);
			if (next2.GetProfileType() == StringResolver.DecodeString(-814989240))
			{
				next2.RestoreFromSnapshot(next.children);
			}
		}
	}

	public void SaveSnapshot()
	{
		SettingsStore.SetEntries(ToSnapshot());
	}

	/// <summary>
	/// The child count is read before the new child is added to children, so a negative index
	/// places the items at the end of the current menu.
	/// </summary>
	public void AddMenuItems(VpnProfileNode adapter, int navigate_to)
	{
		int count;
		count = children.Count;
		if (adapter.GetProfileType() == StringResolver.DecodeString(-814986724) || adapter.GetProfileType() == StringResolver.DecodeString(-814986699) || adapter.GetProfileType() == StringResolver.DecodeString(-814986718))
		{
			NetworkMonitor profile;
			profile = ProfileManager.GetItem(adapter.GetProfileKey());
			ToolStripMenuItem system_tray_adapter;
			system_tray_adapter = new ToolStripMenuItem();
			system_tray_adapter.Size = new Size(103, 22);
			system_tray_adapter.Text = string.Format(Localizer.Translate(StringResolver.DecodeString(-814981122), StringResolver.DecodeString(-814981364)), profile.GetDisplayName());
			system_tray_adapter.Click += new EventHandler(AppWindow.Instance.OnRecentEntryClicked);
			system_tray_adapter.ImageScaling = ToolStripItemImageScaling.None;
			// Tag holds the profile key, and the click handler is the shared AppWindow handler.
			system_tray_adapter.Tag = adapter.GetProfileKey();
			// The node whose name equals StringTable.GetText01 is treated as the root. Its
			// connect-side item goes into disconnectContextMenu, and its disconnect-side item goes
			// into connectContextMenu. Other nodes use their own dropdowns.
			if (profileName == StringTable.GetText01())
			{
				disconnectContextMenu.Items.Insert(navigate_to < 0 ? count : navigate_to, system_tray_adapter);
			}
			else
			{
				connectMenuItem.DropDownItems.Insert(navigate_to < 0 ? count : navigate_to, system_tray_adapter);
			}
			adapter.SetConnectMenuItem(system_tray_adapter);
			system_tray_adapter = new ToolStripMenuItem();
			system_tray_adapter.Size = new Size(103, 22);
			system_tray_adapter.Text = profile.GetDisplayName();
			system_tray_adapter.ImageScaling = ToolStripItemImageScaling.None;
			system_tray_adapter.Click += new EventHandler(AppWindow.Instance.OverlayWindow.ConnectionPanel.OnDisconnectClicked);
			system_tray_adapter.Tag = adapter.GetProfileKey();
			if (profileName == StringTable.GetText01())
			{
				connectContextMenu.Items.Insert(navigate_to < 0 ? count : navigate_to, system_tray_adapter);
			}
			else
			{
				disconnectMenuItem.DropDownItems.Insert(navigate_to < 0 ? count : navigate_to, system_tray_adapter);
			}
			adapter.SetDisconnectMenuItem(system_tray_adapter);
			// Subscribes the child's own callbacks, so later status and traffic events update that
			// child's items.
			profile.AddStatusListener(new NetworkMonitor.StatusHandler(adapter.OnStatusChanged));
			profile.AddPairListener(new NetworkMonitor.PairHandler(adapter.OnTrafficReceived));
			// Applies the status value 2 once immediately, so the new items get an icon and text
			// before the first real event arrives.
			adapter.OnStatusChanged(profile, 2);
		}
		else if (adapter.GetProfileType() == StringResolver.DecodeString(-814989240))
		{
			// Container nodes get two plain items with the name, a fixed icon and no click
			// handler. Their own children are added into these items' dropdowns.
			ToolStripMenuItem group_system_tray_adapter;
			group_system_tray_adapter = new ToolStripMenuItem();
			group_system_tray_adapter.Size = new Size(103, 22);
			group_system_tray_adapter.Text = adapter.GetProfileName();
			group_system_tray_adapter.ImageScaling = ToolStripItemImageScaling.None;
			group_system_tray_adapter.Image = LocalizedResources.GetBitmap32();
			if (profileName == StringTable.GetText01())
			{
				disconnectContextMenu.Items.Insert(navigate_to < 0 ? count : navigate_to, group_system_tray_adapter);
			}
			else
			{
				connectMenuItem.DropDownItems.Insert(navigate_to < 0 ? count : navigate_to, group_system_tray_adapter);
			}
			adapter.SetConnectMenuItem(group_system_tray_adapter);
			group_system_tray_adapter = new ToolStripMenuItem();
			group_system_tray_adapter.Size = new Size(103, 22);
			group_system_tray_adapter.Text = adapter.GetProfileName();
			group_system_tray_adapter.ImageScaling = ToolStripItemImageScaling.None;
			group_system_tray_adapter.Image = LocalizedResources.GetBitmap32();
			if (profileName == StringTable.GetText01())
			{
				connectContextMenu.Items.Insert(navigate_to < 0 ? count : navigate_to, group_system_tray_adapter);
			}
			else
			{
				disconnectMenuItem.DropDownItems.Insert(navigate_to < 0 ? count : navigate_to, group_system_tray_adapter);
			}
			adapter.SetDisconnectMenuItem(group_system_tray_adapter);
		}
	}

	/// <summary>
	/// Reinserts existing items at an index that the caller has already clamped. Here the root is
	/// recognized by having no parent, whereas AddMenuItems tests the name.
	/// </summary>
	public void InsertMenuItems(VpnProfileNode adapter, int navigate_to)
	{
		if (parent == null)
		{
			disconnectContextMenu.Items.Insert(navigate_to, adapter.GetConnectMenuItem());
			connectContextMenu.Items.Insert(navigate_to, adapter.GetDisconnectMenuItem());
			return;
		}
		connectMenuItem.DropDownItems.Insert(navigate_to, adapter.GetConnectMenuItem());
		disconnectMenuItem.DropDownItems.Insert(navigate_to, adapter.GetDisconnectMenuItem());
	}

	/// <summary>
	/// Takes items out of the same menus that InsertMenuItems uses.
	/// </summary>
	public void RemoveMenuItems(VpnProfileNode adapter)
	{
		if (parent == null)
		{
			disconnectContextMenu.Items.Remove(adapter.GetConnectMenuItem());
			connectContextMenu.Items.Remove(adapter.GetDisconnectMenuItem());
			return;
		}
		connectMenuItem.DropDownItems.Remove(adapter.GetConnectMenuItem());
		disconnectMenuItem.DropDownItems.Remove(adapter.GetDisconnectMenuItem());
	}

	/// <summary>
	/// Depth-first, pre-order search by GetHashCode value. It returns the first node found, or
	/// null.
	/// </summary>
	public VpnProfileNode FindById(int id)
	{
		foreach (VpnProfileNode next in GetChildren())
		{
			if (next.GetHashCode() == id)
			{
				return next;
			}
			VpnProfileNode adapter_by_id;
			adapter_by_id = next.FindById(id);
			if (adapter_by_id != null)
			{
				return adapter_by_id;
			}
		}
		return null;
	}

	/// <summary>
	/// Searches depth-first by the connect item's current text, which changes with status and
	/// traffic updates.
	/// </summary>
	public VpnProfileNode FindByMenuText(string instance_name)
	{
		foreach (VpnProfileNode next in GetChildren())
		{
			if (next.connectMenuItem.Text == instance_name)
			{
				return next;
			}
			VpnProfileNode adapter_by_name;
			adapter_by_name = next.FindByMenuText(instance_name);
			if (adapter_by_name != null)
			{
				return adapter_by_name;
			}
		}
		return null;
	}

	/// <summary>
	/// Depth-first search by profile key, which equals the profile name. It returns the first match
	/// or null.
	/// </summary>
	public VpnProfileNode FindByKey(string name)
	{
		foreach (VpnProfileNode next in GetChildren())
		{
			if (next.GetProfileKey() == name)
			{
				return next;
			}
			VpnProfileNode adapter_by_name;
			adapter_by_name = next.FindByKey(name);
			if (adapter_by_name != null)
			{
				return adapter_by_name;
			}
		}
		return null;
	}

	/// <summary>
	/// Checks by reference anywhere below this node. The node itself does not count.
	/// </summary>
	public bool ContainsNode(VpnProfileNode adapter)
	{
		foreach (VpnProfileNode next in GetChildren())
		{
			if (next == adapter)
			{
				return true;
			}
			if (next.ContainsNode(adapter))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Changes only the connect item. The disconnect item's Enabled state is not touched.
	/// </summary>
	public void EnableItem()
	{
		connectMenuItem.Enabled = true;
	}

	public void DisableItem()
	{
		connectMenuItem.Enabled = false;
	}
}
