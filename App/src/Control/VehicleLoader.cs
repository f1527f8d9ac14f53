/*
 * Reads a vehicle definition file and checks its header. It maps each keyword to a path in the
 * file's directory, then builds the vehicle, motion source, power train, panel, driving aids and
 * sound objects from the mapped files. Until Load has run, the component properties return null.
 * Load returns false after logging most problems, but a repeated keyword throws. Unload clears the
 * vehicle's references and releases the panel. Dispose, which the finalizer also calls, releases
 * the sound system and any remaining panel.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Microsoft.DirectX.Direct3D;

#pragma warning disable 1591

namespace App.Control
{
	public class VehicleLoader : System.IDisposable
	{
		Microsoft.DirectX.Direct3D.Device d3dDevice;
		Microsoft.DirectX.DirectSound.Device soundDevice;
		App.Catalog.FrameTimer timer;
		App.Catalog.SceneContext scene;
		MasterController controls;
		h.LoaderConfig config;
		App.Catalog.PanelLayout layout;
		App.Dynamics.MotionSource parameters;
		App.Traction.Vehicle vehicle;
		Sprites.PanelRenderer panel;
		PowerTrain powerTrain;
		i.SoundSystem sound;
		App.Catalog.DrivingAids drivingAids;

		public VehicleLoader(Microsoft.DirectX.Direct3D.Device d3dDevice, Microsoft.DirectX.DirectSound.Device soundDevice, App.Catalog.FrameTimer timer, App.Catalog.SceneContext scene, App.Catalog.PanelLayout layout, h.LoaderConfig config)
		{
			this.d3dDevice = d3dDevice;
			this.soundDevice = soundDevice;
			this.timer = timer;
			this.scene = scene;
			this.layout = layout;
			this.config = config;
		}

		~VehicleLoader()
		{
			this.Dispose();
		}
		
		public App.Traction.Vehicle Vehicle
		{
			get { return this.vehicle; }
		}

		public App.Dynamics.MotionSource Parameters
		{
			get { return this.parameters; }
		}

		public Sprites.PanelRenderer Panel
		{
			get { return this.panel; }
		}
		
		public App.Catalog.DrivingAids DrivingAids
		{
			get { return this.drivingAids; }
		}
		
		/// <summary>
		/// Returns false when the file cannot be opened, has the wrong header, holds an unknown
		/// keyword or names no PerformanceCurve or Parameters; each case is logged first.
		/// </summary>
		public bool Load(App.Catalog.ErrorLog log, string path)
		{
			// If the reader cannot be constructed, the exception's message is logged and nothing
			// else is attempted.
			App.Catalog.VehicleFileReader reader;
			try
			{
				reader = new App.Catalog.VehicleFileReader(path);
			}
			catch (Exception ex)
			{
				log.abu(ex.Message);
				log.abw();
				return false;
			}
			// The header is compared case-insensitively against one accepted format string. The
			// reader is closed before the early return.
			if (reader.kp().ToLower() != "brasarel vehicle 0.03")
			{
				reader.kx();
				log.abu("Unsupported file format - " + path);
				log.abw();
				return false;
			}
			string directory = System.IO.Path.GetDirectoryName(path);
			// Keys are lowercased keywords. "Panel" and "panel" therefore collide, and Add throws
			// ArgumentException on the second. Each value is joined to the vehicle file's
			// directory, so an entry "panel.cfg" resolves next to the vehicle file.
			SortedList<string, string> files = new SortedList<string, string>();
			while (reader.kq())
			{
				switch (reader.cdt.ToLower())
				{
					// Title, author, image, ats and comment are accepted and stored, but nothing
					// below reads them.
					case "title":
					case "author":
					case "image":
					case "ats":
					case "comment":
					case "performancecurve":
					case "parameters":
					case "sound":
					case "motornoise":
					case "panel":
						try
						{
							files.Add(reader.cdt.ToLower(), System.IO.Path.Combine(directory, reader.ku()));
						}
						catch (ArgumentException)
						{
							// The reader is closed before a repeated keyword's exception goes on.
							reader.kx();
							throw;
						}
						break;
					// An unrecognised keyword aborts the whole load after logging it with the file
					// path.
					default:
						log.abu(string.Format("Invalid syntax '{0}' - {1}", reader.cdt, path));
						log.abw();
						reader.kx();
						return false;
				}
			}
			reader.kx();
			App.Parameters.PerformanceCurve performanceCurve = null;
			if (files.ContainsKey("performancecurve"))
			{
				performanceCurve = new App.Parameters.PerformanceCurve();
				performanceCurve.bmz(log, files["performancecurve"]);
				// The method stops here if the log's cih flag is set after the curve file is read.
				if (log.cih) return false;
			}
			else
			{
				log.abu("'PerformanceCurve' is not defined - " + path);
				log.abw();
				return false;
			}
			// The controller is created before the parameters are parsed so that ey.bsh can
			// receive it.
			this.controls = new MasterController(new DriveSettings());
			i.MotorNoisePlayer motorNoise;
			if (files.ContainsKey("parameters"))
			{
				this.vehicle = new App.Traction.Vehicle();
				ey.bsh(log, files["parameters"], this.vehicle, this.timer, this.scene, this.controls, this.config.cgq);
				// This call assumes the parse above left Controller non-null.
				this.vehicle.Controller.SetGearSet(performanceCurve);
				this.parameters = new App.Dynamics.MotionSource(this.timer, this.scene, this.config.cgq, this.vehicle.Model);
				ey.bsg(log, files["parameters"], this.parameters);
				this.powerTrain = new PowerTrain(this.timer);
				ey.bsi(log, files["parameters"], this.powerTrain);
				// The front and rear car counts are summed and then cast to int. For example, 3
				// front and 2 rear cars give 5.
				int carCount = (int)(this.vehicle.Model.FrontCarCount + this.vehicle.Model.RearCarCount);
				this.powerTrain.bpw(carCount);
			}
			else
			{
				log.abu("'Parameters' is not defined - " + path);
				log.abw();
				return false;
			}
			// The panel renderer is always created, but it is loaded only when a panel file was
			// named.
			this.panel = new Sprites.PanelRenderer(this.scene, this.layout, this.config.cgt);
			if (files.ContainsKey("panel"))
			{
				this.panel.aij(log, files["panel"], this.d3dDevice);
			}
			// Driving aids depend on the power train, which exists by this point because a missing
			// Parameters entry already returned false.
			this.drivingAids = new App.Catalog.DrivingAids(this.timer, this.scene, this.config.cgu, this.powerTrain, this.config.cgx);
			// Motor noise uses the sound system's csf, so it is read only when a sound file is
			// also present. The player is kept only in a local variable.
			if (files.ContainsKey("sound"))
			{
				this.sound = new i.SoundSystem(this.soundDevice, this.timer, this.scene, this, this.config);
				this.sound.bqr(log, files["sound"]);
				if (files.ContainsKey("motornoise"))
				{
					motorNoise = new i.MotorNoisePlayer(this.timer, this.sound.csf, this.vehicle);
					motorNoise.bsf(log, files["motornoise"]);
				}
			}
			return true;
		}
		
		public PowerTrain PowerTrain
		{
			get { return this.powerTrain; }
		}

		public MasterController Controls
		{
			get { return this.controls; }
		}
		
		public void Unload()
		{
			// Assumes a successful Load, since vehicle is null otherwise. Nulling the panel
			// afterwards keeps Dispose from disposing it a second time.
			this.vehicle.ClearReferences();
			if (this.panel != null) this.panel.Dispose();
			this.panel = null;
		}

		/// <summary>
		/// Only the sound system and the panel are released here. A panel already cleared by Unload
		/// is skipped.
		/// </summary>
		public void Dispose()
		{
			if (this.sound != null) this.sound.Dispose();
			if (this.panel != null) this.panel.Dispose();
		}
	}
}

#pragma warning restore 1591
