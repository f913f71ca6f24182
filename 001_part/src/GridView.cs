/*
 * Derives from DataGridView without adding any members beyond an empty constructor.
 */
using System.Windows.Forms;

public sealed class GridView : DataGridView
{
	public GridView()
	{
	}
}
