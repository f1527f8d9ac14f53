/*
 * Circular int buffer that delays values by a number of slots, counted at 60 slots per second of
 * the requested milliseconds. Push writes at the index and advances it. Output reads the slot at
 * the index, which is the oldest value once the buffer is full.
 */
using System;

namespace App.Dynamics
{
	public class DelayBuffer
	{
		#region Constructeurs

		public DelayBuffer(int milliseconds)
		{
			SetDelay(milliseconds);
		}
		#endregion
		#region Méthodes publiques

		public void Allocate()
		{
			// Resizing drops all stored values, which become 0 until refilled, and starts the index
			// at 0.
			buffer = new int[size];
			index = 0;
		}
		public void Push(int value, int count)
		{
			// Pushing count copies advances the buffer by count slots. A count of 0 leaves Output
			// unchanged.
			for (int i = 0; i < count; i++)
			{
				buffer[index] = value;
				index = (index + 1) % size;
			}
		}
		public void Fill(int value)
		{
			for (int i = 0; i < size; i++)
			{
				buffer[i] = value;
			}
			index = 0;
		}
		public void SetDelay(int milliseconds)
		{
			// 200 ms gives 60*200/1000 = 12 slots. Anything under 17 ms rounds down to 0 and is
			// raised to 1.
			size = System.Math.Max(60 * milliseconds / 1000, 1);
			Allocate();
		}
		#endregion
		#region Propriétés publiques

		public int Output
		{ get {
				return buffer[index];
			} }
		#endregion
		#region Variables privées

		private int size;
		private int[] buffer;
		private int index = 0;
		#endregion
	}
}
