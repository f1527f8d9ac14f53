/*
 * Event payload that pairs an integer index with a value of type au. Both are fixed at
 * construction and can only be read afterwards.
 */
using System;
using t;

namespace App.Events
{
	public class StateChangeArgs : System.EventArgs
	{
		#region Constructeurs

		public StateChangeArgs(int index, au value)
		{
			this.index = index;
			this.value = value;
		}
		#endregion
		#region Propriétés publiques

		public int Index
		{ get {
				return index;
			} }
		public au Value
		{ get {
				return value;
			} }
		#endregion
		#region Variables

		private int index;
		private au value;
		#endregion
	}
}
