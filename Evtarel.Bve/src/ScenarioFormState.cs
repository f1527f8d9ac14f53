/*
 * Public fields hold a list view form's size, column widths, sort settings and view mode, with
 * defaults.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Evtarel.Bve {
	public class ScenarioFormState {
		public string[] Address = null;
		public Size ClientSize = new Size(800, 600);
		public int[] ColumnWidth = new int[] { 160, 80, 80, 80, 80, 160 };
		public int SortColumn = 2;
		public SortOrder SortOrder = SortOrder.Ascending;
		public View View = View.Details;
	}
}
