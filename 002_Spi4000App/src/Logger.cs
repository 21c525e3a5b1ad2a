/*
 * Puts a library logger behind static methods and adds a scoped timer. Log prefixes each message
 * with the seconds since g.StartTime and drops messages until InitializeLogger has created the
 * logger, which is also handed to PelneRix.mg. Profiler is meant for a using block: it logs a
 * timestamp, a start line and g.Version when created, and the elapsed milliseconds when disposed.
 */
using PelneRix.ManagerOfUSB;
using System;

namespace Spi4000App
{
	public class Profiler : IDisposable
	{
		private int m_StartTime;

		private string m_Name = "";

		public Profiler(string Name)
		{
			Logger.Log(DateTime.Now.ToString("MM/dd/yyyy h:mm tt"));
			m_Name = Name;
			Logger.Log(Name + ":Start");
			m_StartTime = Environment.TickCount;
			Logger.Log("GUI: " + g.Version);
		}

		public void Dispose()
		{
			Logger.Log(m_Name + ":End  ms=" + (Environment.TickCount - m_StartTime));
		}
	}
	public class Logger
	{
		private static PelneRix.Logging.Logger logger;

		public static void Log(string msg)
		{
			if (logger != null)
			{
				TimeSpan ts = DateTime.Now - g.StartTime;
				logger.Log(string.Format("{0:F3}: {1}", ts.TotalSeconds, msg));
			}
		}

		public static void Log(string msg, Exception ex)
		{
			Log($"{msg} Exception= {ex}");
		}

		public static void InitializeLogger(USB_Manager uSB_Manager, bool isMeggerHardware, string AppDataFolder)
		{
			logger = new PelneRix.Logging.Logger(uSB_Manager, isMeggerHardware, AppDataFolder, "Logs", "spilog.txt", 1000000, 20);
			PelneRix.mg.Logger = logger;
		}

		public static void SaveLog(USB_Manager uSB_Manager)
		{
			// Unlike Log, this and LoggingInUsb use the logger directly, so InitializeLogger must
			// run first.
			logger.SaveLog(uSB_Manager);
		}

		public static bool LoggingInUsb()
		{
			return logger.LoggingSetToUSB;
		}
	}
}
