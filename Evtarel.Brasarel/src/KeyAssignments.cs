using System;
using System.Windows.Forms;

namespace Evtarel.Brasarel
{
    /// <summary>
    /// Specifies axis keys.
    /// </summary>
    public enum AxisKeys
    {
        /// <summary>
        /// Specifies a 'Down' key.
        /// </summary>
        Down = 0,

        /// <summary>
        /// Specifies a 'Return' key.
        /// </summary>
        Return = 1,

        /// <summary>
        /// Specifies an 'Up' key.
        /// </summary>
        Up = 2,

        /// <summary>
        /// Specifies a 'Min' key.
        /// </summary>
        Min = 3,

        /// <summary>
        /// Specifies a 'Neutral' key.
        /// </summary>
        Neutral = 4,

        /// <summary>
        /// Specifies a 'Max' key.
        /// </summary>
        Max = 5,
    }

    /// <summary>
    /// Specifies simulation keys.
    /// </summary>
    public enum SimulationKeys
    {
        /// <summary>
        /// View up command.
        /// </summary>
        ViewUp = 0,

        /// <summary>
        /// View down command.
        /// </summary>
        ViewDown = 1,

        /// <summary>
        /// View left command.
        /// </summary>
        ViewLeft = 2,

        /// <summary>
        /// View right command.
        /// </summary>
        ViewRight = 3,

        /// <summary>
        /// View return command.
        /// </summary>
        ViewReturn = 4,

        /// <summary>
        /// Toggles telephoto.
        /// </summary>
        ViewTele = 5,

        /// <summary>
        /// Toggles wide-angle lens.
        /// </summary>
        ViewWide = 6,

        /// <summary>
        /// Toggles to switch between cabin and 2D panel.
        /// </summary>
        ViewSwitch = 7,

        /// <summary>
        /// Toggles timetable visualization.
        /// </summary>
        TimeTable = 8,

        /// <summary>
        /// Reloads the simulation.
        /// </summary>
        Reload = 9,

        /// <summary>
        /// Toggles the game speed.
        /// </summary>
        SpeedChange = 10,

        /// <summary>
        /// Doubles the game speed.
        /// </summary>
        FastForward = 11,

        /// <summary>
        /// Toggles the pause.
        /// </summary>
        Pause = 12,
    }

    /// <summary>
    /// Specifies switch keys.
    /// </summary>
    public enum SwitchKeys
    {
        /// <summary>
        /// Horn 0 command.
        /// </summary>
        Horn0 = 0,

        /// <summary>
        /// Horn 1 command.
        /// </summary>
        Horn1 = 1,

        /// <summary>
        /// Toggles the constant speed.
        /// </summary>
        ConstSpeed = 2,

        /// <summary>
        /// Master horn command.
        /// </summary>
        HornM = 3,
    }

    /// <summary>
    /// Represents the key assignments.
    /// </summary>
    public class KeyAssignments
    {
        /// <summary>
        /// Gets or sets assignments of 'Axis' keys.
        /// </summary>
        /// <value>
        /// An array of <see cref="Array"/> objects that each elements represent
        /// assignment of 'Axis' keys of 'AxisKeys' stated above.
        /// </value>
        public int[][] Axis { get; set; }

        /// <summary>
        /// Gets or sets assignments of 'Switch' keys.
        /// </summary>
        /// <value>
        /// An array of <see cref="Int32"/> objects that each elements represent
        /// assignment of 'Switch' keys of 'SwitchKeys' stated above.
        /// </value>
        public int[] Switch { get; set; }

        /// <summary>
        /// Gets or sets assignments of 'ATS' keys.
        /// </summary>
        /// <value>
        /// An array of <see cref="Int32"/> objects that each elements represent
        /// assignment of 'ATS' keys.
        /// </value>
        public int[] Ats { get; set; }

        /// <summary>
        /// Gets or sets assignments of 'Simulation control' keys.
        /// </summary>
        /// <value>
        /// An array of <see cref="Int32"/> objects that each elements represent
        /// assignment of 'Simulation control' keys of 'SimulationKeys' stated above.
        /// </value>
        public int[] Simulation { get; set; }

        /// <summary>
        /// Returns clone of this <see cref="KeyAssignments"/>.
        /// </summary>
        /// <returns>Clone of this <see cref="KeyAssignments"/>.</returns>
        public KeyAssignments Clone()
        {
            // Deep copy: each inner array is cloned, so edits to the copy never reach this
            // instance.
            KeyAssignments ka = new KeyAssignments();
            if (this.Axis != null)
            {
                ka.Axis = new int[this.Axis.Length][];
                for (int i = 0; i < this.Axis.Length; i++)
                {
                    // A null row is left null in the copy.
                    if (this.Axis[i] != null)
                    {
                        ka.Axis[i] = (int[])this.Axis[i].Clone();
                    }
                }
            }

            if (this.Switch != null)
            {
                ka.Switch = (int[])this.Switch.Clone();
            }

            if (this.Ats != null)
            {
                ka.Ats = (int[])this.Ats.Clone();
            }

            if (this.Simulation != null)
            {
                ka.Simulation = (int[])this.Simulation.Clone();
            }

            return ka;
        }

        /// <summary> 
        /// Gets default key assignments. 
        /// </summary>
        /// <value><see cref="KeyAssignments"/> default key assignments.</value>
        public static KeyAssignments Default
        {
            // Builds a new instance on every call, so callers may modify the result without
            // affecting later defaults.
            get
            {
                KeyAssignments ka = new KeyAssignments();
                // Four axis rows. LoadFromXml keeps only as many saved rows as exist here, so this
                // count limits what a file can set.
                ka.Axis = new int[4][];
                // Each row is indexed by AxisKeys: Down, Return, Up, Min, Neutral, Max. A 0 is
                // Keys.None, meaning no key.
                ka.Axis[0] = new int[] { (int)Keys.Down, 0, (int)Keys.Up, 0, 0, 0 };
                ka.Axis[1] = new int[] { (int)Keys.Q, (int)Keys.A, (int)Keys.Z, 0, 0, 0 };
                ka.Axis[2] = new int[] { 0, (int)Keys.Oemcomma, (int)Keys.OemPeriod, 0, 0, (int)Keys.OemQuestion };
                // Rows 1 and 3 share Q, A and Z; row 3 also binds D1 to Min.
                ka.Axis[3] = new int[] { (int)Keys.Q, (int)Keys.A, (int)Keys.Z, (int)Keys.D1, 0, 0 };

                // Ordered by SwitchKeys: Enter is Horn0, Add Horn1, Back ConstSpeed and Subtract
                // HornM.
                ka.Switch = new int[] { (int)Keys.Enter, (int)Keys.Add, (int)Keys.Back, (int)Keys.Subtract };

                // Sixteen ATS slots; saved values beyond this length are dropped on load.
                ka.Ats = new int[] {
                    (int)Keys.Space,
                    (int)Keys.Insert, 
                    (int)Keys.Delete, 
                    (int)Keys.Home, 
                    (int)Keys.End, 
                    (int)Keys.PageUp, 
                    (int)Keys.PageDown,
                    (int)Keys.D2, 
                    (int)Keys.D3, 
                    (int)Keys.D4, 
                    (int)Keys.D5, 
                    (int)Keys.D6, 
                    (int)Keys.D7, 
                    (int)Keys.D8,
                    (int)Keys.D9,
                    (int)Keys.D0
                };

                // Thirteen entries in SimulationKeys order, from ViewUp on NumPad8 to Pause on P.
                ka.Simulation = new int[] {
                    (int)Keys.NumPad8,
                    (int)Keys.NumPad2, 
                    (int)Keys.NumPad4, 
                    (int)Keys.NumPad6, 
                    (int)Keys.NumPad5,
                    (int)Keys.Decimal, 
                    (int)Keys.NumPad0, 
                    (int)Keys.V, 
                    (int)Keys.F3, 
                    (int)Keys.F5, 
                    (int)Keys.F7, 
                    (int)Keys.F8,
                    (int)Keys.P
                };

                return ka;
            }
        }
    }
}
