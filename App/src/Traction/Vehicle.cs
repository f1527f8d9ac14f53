/*
 * Gathers a vehicle's traction system, body, brake, dynamics model, sound mixer and telemetry
 * behind settable properties. UpdateTelemetry advances the body, brake and model, then copies
 * readings from them into the telemetry object. The axle and cab accessors read through the body,
 * and the cab accessors return null unless the body is a TwoCabBody.
 */
namespace App.Traction
{
	public class Vehicle
	{
		private TractionSystem drive = null;
		private TractionBase body = null;
		private BrakeSystem brake = null;
		private App.Dynamics.TrainDynamics model = null;
		private SoundMixer sound = null;
		private Telemetry telemetry = null;
		private float scale = 1.0f;
		private bool isPowered = true;
		private float simulationSpeed = 1.0f;
		
		public Vehicle()
		{
		}

		/// <summary>
		/// Sound and telemetry are kept. After this call, UpdateTelemetry, Advance, ResetState and
		/// the axle accessors dereference null.
		/// </summary>
		public void ClearReferences()
		{
			this.model = null;
			this.drive = null;
			this.body = null;
			this.brake = null;
		}
		
		/// <summary>
		/// The body, brake and model are stepped before any reading is copied, so the telemetry
		/// reflects the current step. All four components and the telemetry must be non-null.
		/// </summary>
		public void UpdateTelemetry()
		{
			this.body.Update();
			this.brake.buu();
			this.model.Step();
			this.telemetry.bso = this.drive.Force.ctq;
			this.telemetry.bsk = this.brake.cso;
			this.telemetry.bsj = this.body.CoastMode.cqq;
			this.telemetry.bsn = this.model.SpareAxle.cmn.cdj;
			// The two cab readings are copied only for a two-cab body. Otherwise those telemetry
			// fields keep their previous values.
			if (this.body is TwoCabBody)
			{
				this.telemetry.bsm = ((TwoCabBody)this.body).cqg.cqq;
				this.telemetry.bsl = ((TwoCabBody)this.body).cqf.cqq;
			}
		}
		
		public Axle FrontAxle
		{
			get { return this.body.TractionMode; }
		}

		public Axle RearAxle
		{
			get { return this.body.BrakeMode; }
		}

		public bool IsPowered
		{
			get { return this.isPowered; }
			set { this.isPowered = value; }
		}
		
		public TractionBase Body
		{
			get { return this.body; }
			set { this.body = value; }
		}
		
		public CabDoor PrimaryDrive
		{
			get
			{
				if (this.body is TwoCabBody)
				{
					return ((TwoCabBody)this.body).cqg;
				}
				else
				{
					return null;
				}
			}
		}
		
		public CabSwitch SecondaryDrive
		{
			get
			{
				if (this.body is TwoCabBody)
				{
					return ((TwoCabBody)this.body).cqf;
				}
				else
				{
					return null;
				}
			}
		}
		
		public BrakeSystem Brake
		{
			get { return this.brake; }
			set { this.brake = value; }
		}
		
		public TractionSystem Controller
		{
			get { return this.drive; }
			set { this.drive = value; }
		}
		
		public App.Dynamics.TrainDynamics Model
		{
			get { return this.model; }
			set { this.model = value; }
		}
		
		/// <summary>
		/// The same load value goes to both the dynamics model and the sound mixer.
		/// </summary>
		public void Advance(float load)
		{
			this.model.SetLoad(load);
			this.sound.bjp(load);
		}

		public SoundMixer Sound
		{
			get { return this.sound; }
			set { this.sound = value; }
		}
		
		public void SetAirBrake(bool enabled)
		{
		}
		
		public Telemetry Telemetry
		{
			get { return this.telemetry; }
		}

		/// <summary>
		/// Resets the traction system's drive through bwd and sets the model's speed to zero.
		/// </summary>
		public void ResetState(bool full)
		{
			this.drive.Drive.bwd();
			this.model.SetSpeed(0.0F);
		}

		public float SimulationSpeed
		{
			get { return this.simulationSpeed; }
			set { this.simulationSpeed = value; }
		}
	}
}
