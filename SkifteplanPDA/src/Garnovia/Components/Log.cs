/*
 * Appends leveled log lines to a text file under one static mutex and passes each call on to
 * events: OnCriticalError for level 1, OnWarning for level 2 and OnLog for every level.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;

namespace Garnovia.Components
{
	public class Log
	{
		/// <summary>
		/// Nivåer for Component.Log: 1 kritisk feil, 2 feil/advarsel, 3-10 informasjon
		/// </summary>
		public class Level
		{
			public const int Error=2;
			public const int Warning=2;
			public const int Finer=9;
		}

		public int logLevel=1;
		string logFilePath="";

		/// <summary>
		/// Static: after one failed write, file output stops for every Log instance.
		/// </summary>
		protected static bool suspendWriteToLogFile=false;
		protected static Mutex logFileMutex=new Mutex();

		public Log(string logFilePath, int logLevel)
		{
			string directory=Path.GetDirectoryName(logFilePath);

			// Make sure path exists
			if (directory!="" && ! Directory.Exists(directory))
			{
				Directory.CreateDirectory(directory);
			}
			this.logFilePath=logFilePath;

			this.logLevel=logLevel;
		}

		public bool WriteLine(int logLevel, string moduleName, string message)
		{
			logFileMutex.WaitOne();
			// Stays true unless a handler returns otherwise; the last handler called decides.
			bool show=true;

			if (logLevel<=this.logLevel && !suspendWriteToLogFile)
			{
				try
				{
					// Line layout: timestamp, then the level, the module name left-aligned in 30
					// characters, then the message.
					string messageFileString=String.Format("{0} {2} {1,-30} {3}", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"),moduleName, logLevel, message);

					using (FileStream fileStream=new FileStream(logFilePath,FileMode.Append,FileAccess.Write))
					using (StreamWriter fileWriter=new StreamWriter(fileStream,Encoding.Default))
					{
						fileWriter.WriteLine(messageFileString);
					}
				}
				catch (Exception e)
				{
					if (OnCriticalError!=null)
					{
						show=OnCriticalError(moduleName,"Unable to write to log file:" + e.Message);
					}
					// On a failed write only OnCriticalError runs; the level events and OnLog are
					// skipped, so the mutex must be released here before the early return.
					suspendWriteToLogFile=true;
					logFileMutex.ReleaseMutex();
					return show;
				}
			}
			if (logLevel==1 && OnCriticalError!=null)
				show=OnCriticalError(moduleName,message);

			if (logLevel==2 && OnWarning!=null)
				show=OnWarning(moduleName,message);

			if (OnLog!=null)
				OnLog(DateTime.Now,logLevel,moduleName,message);

			logFileMutex.ReleaseMutex();
			return show;
		}
		
		#region events
		public event LogEventHandler OnLog;
		public event ErrorEventHandler OnCriticalError;
		public event ErrorEventHandler OnWarning;
		#endregion

		public void Clear()
		{
			try
			{
				File.Delete(logFilePath);
			}
			catch(Exception)
			{
			}
		}
	}
}
