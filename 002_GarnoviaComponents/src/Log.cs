using System;
using System.IO;
using System.Text;
using System.Threading;

namespace Garnovia.Components
{
	public class Log
	{
		public int logLevel=1;
		string logFilePath="";

		protected static bool suspendWriteToLogFile=false;
		protected static Mutex logFileMutex=new Mutex();

		public Log(string logFilePath, int logLevel)
		{
			string[] path=logFilePath.Split(new Char[] { '\\' });
			string path2=String.Join("\\",path,0,path.Length-1);

			// Make sure path exists
			if (! Directory.Exists(path2))
			{
				Directory.CreateDirectory(path2);
			}
			this.logFilePath=logFilePath;

			this.logLevel=logLevel;
		}

		public bool WriteLine(int logLevel, string moduleName, string message)
		{
			logFileMutex.WaitOne();
			bool show=true;

			if (logLevel<=this.logLevel && !suspendWriteToLogFile)
			{
				try
				{
					string messageFileString=String.Format("{0} {2} {1,-30} {3}", DateTime.Now.ToString("yyyy/MM/dd hh:mm:ss"),moduleName, logLevel, message);

					FileStream fileStream=new FileStream(logFilePath,FileMode.Append,FileAccess.Write);
					StreamWriter fileWriter=new StreamWriter(fileStream,Encoding.Default);

					fileWriter.WriteLine(messageFileString);
					fileWriter.Close();
				}
				catch (Exception e)
				{
					if (OnCriticalError!=null)
					{
						show=OnCriticalError(moduleName,"Unable to write to log file:" + e.Message);
						suspendWriteToLogFile=true;
					}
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
