/*
 * Holds the scenario form's window size, list column widths, sort column and order, list view mode
 * and an address array, each with its starting default.
 */
using System.Windows.Forms;
using System.Drawing;

namespace Evtarel.Brasarel
{
    public class ScenarioFormState
    {
        public Size Size = new Size(800, 600);

        public int[] ColumnWidth = new int[]
        {
            120, 120, 120, 120, 120, 120
        };

        public int SortColumn = 1;

        public SortOrder SortOrder = SortOrder.Ascending;

        public View View = View.Tile;

        public string[] Address = new string[0];
    }
}
