/*
 * Moves through a list of MotorParameters steps chosen from the gear set by the latch state. A
 * shift commits only after the delay of the current step. ShiftUp or ShiftDown records a direction
 * and a due time on the clock's ceh, and TryCommitShift applies it once that time is reached.
 * Selecting a step copies its Mode into the latch's HoldOffset.
 */
using System;
using App.Catalog;
using App.Parameters;
using App.Control;

namespace App.Traction
{
	public class GearShifter
	{
		#region Constructeurs

		public GearShifter(an clock, Latch latch)
		{
			this.clock = clock;
			this.latch = latch;
			// Both Engaged and Reset reload the steps, so every latch change restarts from step 0,
			// or clears the steps and any pending shift on eo.
			latch.Engaged += new System.EventHandler(OnLatchChanged);
			latch.Reset += new System.EventHandler(OnLatchChanged);
		}
		#endregion
		#region Méthodes publiques

		public bool TryCommitShift()
		{
			// ShiftUp at ceh 1000 with ShiftDelayUp 300 commits on the first call at ceh 1300 or
			// later. Before that, or with no request, the call returns false.
			if (direction == 0 || clock.ceh < shiftTime)
				return false;
			else
			{
				SelectStep(stepIndex + direction);
				return true;
			}
		}
		public void ShiftUp()
		{
			// On the last step the request is ignored. A repeated request before the commit only
			// reschedules the due time.
			if (stepIndex >= steps.cri - 1)
				return;
			shiftTime = clock.ceh + currentStep.ShiftDelayUp;
			direction = 1;
		}
		public void ShiftDown()
		{
			if (stepIndex <= 0)
				return;
			shiftTime = clock.ceh + currentStep.ShiftDelayDown;
			direction = -1;
		}
		public void Reset()
		{
			stepIndex = 0;
			// Unlike SelectStep, this leaves the latch's HoldOffset as it is.
			currentStep = steps == null ? null : steps[0];
			direction = 0;
		}
		#endregion
		#region Propriétés publiques

		public MotorParameters CurrentStep
		{ get {
				return currentStep;
			} }
		public int Direction
		{ get {
				return direction;
			} }
		public eq Steps
		{ get {
				return steps;
			} set {
				// Assigning the same list keeps the index. A new list restarts at step 0 without
				// clearing direction.
				if (value != steps)
				{
					steps = value;
					stepIndex = 0;
					currentStep = steps[0];
				}
			} }
		public ep GearSet
		{ get {
				return gearSet;
			} set {
				gearSet = value;
			} }
		#endregion
		#region Méthodes privées

		private void OnLatchChanged(object sender, System.EventArgs e)
		{
			// er.eq loads gearSet.crf and er.ew loads gearSet.crg, so GearSet must be set before
			// the latch engages.
			switch (((Latch)sender).State)
			{
			case er.eq:
				steps = gearSet.crf;
				SelectStep(0);
				break;
			case er.ew:
				steps = gearSet.crg;
				SelectStep(0);
				break;
			case er.eo:
			default:
				steps = null;
				currentStep = null;
				direction = 0;
				break;
			}
		}
		private void SelectStep(int index)
		{
			stepIndex = index;
			// Requests are accepted only when the neighbouring index exists, so stepIndex +
			// direction stays within the list.
			currentStep = steps[stepIndex];
			direction = 0;
			latch.HoldOffset = currentStep.Mode;
		}
		#endregion
		protected an clock;
		private ep gearSet;
		private Latch latch;
		protected MotorParameters currentStep;
		private eq steps;
		private int stepIndex = 0;
		private int shiftTime = 0;
		private int direction = 0;
	}
}
