/*
 * Starts the program: reads the config, opens the log, loads the plan from a data folder and runs
 * MainForm. After the window closes, the config is saved back if it changed.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Garnovia.Components;
using Lantanix.Skifteplan;

namespace SkifteplanPDA
{
	public class Program
	{
		public const string ConfigFileName = "SkifteplanPDA.config.xml";

		/// <summary>
		/// Datamappen er første argument (standard: programmets egen mappe)
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			// A relative argument is resolved against the current directory.
			string folder = Path.GetFullPath(args.Length > 0 ? args[0] : AppDomain.CurrentDomain.BaseDirectory);
			Application.Run(Start(folder));

			if (Component.Config.IsDirty)
				Component.Config.Save(Path.Combine(folder, ConfigFileName));
		}

		/// <summary>
		/// Oppretter konfigurasjon, logg og applikasjonslogikk, leser skifteplanen og lager hovedvinduet
		/// </summary>
		public static MainForm Start(string folder)
		{
			string configFile = Path.Combine(folder, ConfigFileName);
			Component.Config = new Configuration();
			if (File.Exists(configFile))
				Component.Config.Load(configFile);

			// The log starts at level 1 and takes app.LogLevel once the app exists.
			Component._log = new Log(Path.Combine(folder, "skifteplan.log"), 1);

			ApplicationLogic app = new ApplicationLogic("skifteplan", folder);
			Component._log.logLevel = app.LogLevel;
			app.ReadSchema();
			// ReadSchema always runs first; without skifteplan.xml the app starts with no plan
			// loaded.
			if (File.Exists(Path.Combine(folder, "skifteplan.xml")))
				app.Load(folder);

			return new MainForm(app, folder);
		}
	}
}
