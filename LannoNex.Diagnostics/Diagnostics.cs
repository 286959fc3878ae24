/*
 * Defining TRACE here keeps this file's Trace calls compiled in whatever the build settings.
 * Logger's static helpers filter messages by a trace switch and pass them to Trace, which reaches
 * ValnenixLogTraceListener when it is among the registered listeners. The listener wraps each call
 * in a QueueObject carrying the caller's thread id and queues it under the queue's SyncRoot. Its
 * background worker drains the queue in order and hands each entry to Logfile, which appends a
 * tab-separated ASCII line to a per-day text file. Errors while naming, creating or writing the
 * file go to the Windows Application event log instead of being thrown, and closing the listener
 * lets the worker drain before the file is disposed.
 */
#define TRACE

using System;
using System.IO;
using System.Threading;
using System.Text;
using System.Collections;
using System.Diagnostics;
using System.Configuration;
using System.Security.Permissions;
using log4net;

namespace LannoNex.Diagnostics
{
	/// <summary>
	/// Built on the calling thread, so the worker logs the caller's thread id rather than its own.
	/// </summary>
	internal class QueueObject
	{
		private string msg;
		private string detail;
		private int callingThreadId;
		private TraceMethod method;
		
		/// <summary>
		/// Detail starts empty here, but the worker passes null as the detail for every method
		/// except FailWithDetail anyway.
		/// </summary>
		public QueueObject(int callingThreadId,string message, TraceMethod method)
		{
			this.callingThreadId = callingThreadId;
			this.msg = message;
			this.method = method;
			this.detail = String.Empty;
		}

		public QueueObject(int callingThreadId,string message, string detail, TraceMethod method)
		{
			this.callingThreadId = callingThreadId;
			this.msg = message;
			this.method = method;
			this.detail = detail;
		}

		public string Message
		{
			get{ return this.msg; }
		}

		public string DetailMessage
		{
			get{ return this.detail; }
		}

		public int CallingThreadId
		{
			get{ return this.callingThreadId; }
		}

		public TraceMethod TraceMethod
		{
			get{ return this.method; }
		}
	}

	internal class Logfile : IDisposable 
	{ 
		/// <summary>
		/// Event log source that WriteToEventLog registers under the Application log if it is
		/// missing.
		/// </summary>
		private const string SOURCE = "ValnenixLogTraceListener";
		private const string LOG = "Application";

		
		private object fileLock	= new object();
		private object directoryLock = new object();
		private string applicationName;
		private string logfileName;
		private FileStream logFile;
		private bool disposed;
				
		
		/// <summary>
		/// If naming or opening fails, logFile stays null; each later WriteMessage then throws
		/// inside its own catch and is reported to the event log.
		/// </summary>
		public Logfile(string applicationName)
		{
			this.applicationName = applicationName;
			
			try
			{
				logfileName = CreateLogFileName(); 
				// Append mode creates the file if absent and keeps lines already written there.
				logFile = new FileStream(logfileName,FileMode.Append,FileAccess.Write);
			}
			catch(Exception e)
			{
				WriteToEventLog(e);
			}
		}
		/// <summary>
		/// Runs only when Dispose was never called; with disposing false it only marks the instance
		/// disposed.
		/// </summary>
		~Logfile() 
		{
			Dispose(false);
		}
		
		/// <summary>
		/// Flushed after every entry, so nothing stays in the stream buffer between calls.
		/// </summary>
		public void WriteMessage(int callingThreadId, string msg, string detail, bool failure)
		{
			byte[] buf;
			lock(fileLock)
			{
				try
				{
					buf = MessageToBytes(callingThreadId,msg,detail, failure);
					logFile.Write(buf,0,buf.Length);
					logFile.Flush();					
				}
				catch(Exception e)
				{
					WriteToEventLog(e);
				}
			}
		}
		
		/// <summary>
		/// Returns null when the configured directory can't be created or any step throws. Example:
		/// directory "D:\Logs" and application "Svc" give "D:\Logs\Svc_" plus an eight-digit
		/// yyyyMMdd date and ".txt".
		/// </summary>
		private string CreateLogFileName()
		{
			string directory = null;
			string logFileName = null;
			
			try
			{
				try
				{
					// The override directory wins; otherwise the sub path is placed under the
					// common application data folder; with neither, the program's folder is used.
					directory = ConfigurationManager.AppSettings["LogfileOverrideDirectory"];
					if(directory == null)
					{
						string subPath = ConfigurationManager.AppSettings["LogfileSubPath"];
						if(subPath != null)
						{
							directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),subPath);
						}
					}
				}
				catch(ConfigurationErrorsException)
				{
					//do nothing
				}
				catch
				{
					// Only configuration errors are swallowed; anything else reaches the outer
					// catch, which logs it and returns null.
					throw;
				}
				if(directory == null)
				{
					// The entry assembly's folder is used as is, with no existence check or
					// creation.
					directory = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);

				}
				else if(!Directory.Exists(directory))
				{
					if(!CreateDirectory(directory))
					{
						return null;
					}
				}
				// The trailing backslash lets the file name be built by plain concatenation.
				if(!directory.EndsWith(@"\"))
				{
					directory = directory + @"\";
				}
				// The date is read once, when the file is opened, so a run spanning midnight keeps
				// writing to the first day's file.
				DateTime dt = DateTime.Now;
				logFileName = String.Format("{0}{1}_{2}.txt",directory,applicationName,dt.ToString("yyyyMMdd"));
			}
			catch(Exception e)
			{
				WriteToEventLog(e);
			}

			return logFileName;
		}

		
		// This method creates the directories that are needed to hold the logging files
		private bool CreateDirectory(string directory)
		{
			lock(directoryLock)
			{
				try
				{
					Directory.CreateDirectory(directory);
					return true;
				}
				catch(Exception exception)
				{
					WriteToEventLog(exception);
					return false;
				}
			}
		}
	
	
		private void WriteToEventLog(System.Exception exception)
		{
			// The source is registered under the Application log on first use. This runs inside
			// catch blocks, also on the worker thread, so a failure here is dropped.
			try
			{
				if(!EventLog.SourceExists(SOURCE))
				{
					EventLog.CreateEventSource(SOURCE,LOG);
				}
				
				// Only the exception message is recorded, not its type or stack trace.
				string msg = "An error occurred writing to the log.  Error: " + exception.Message;
				EventLog.WriteEntry(SOURCE,msg,EventLogEntryType.Error);
			}
			catch(Exception)
			{
			}
		}
		
		/// <summary>
		/// Example: thread 255, failure true, message "x", no detail gives day name, "MMM dd,yyyy"
		/// and time, each tab-ended, then "0xFF", a tab, "FAILURE::x" and CRLF. ASCII encoding
		/// turns non-ASCII characters into '?'.
		/// </summary>
		private byte[] MessageToBytes(int callingThreadId,string message, string detail, bool failure)
		{
			StringBuilder buf = new StringBuilder();
			buf.Append(DateTime.Now.ToString("ddd\t"));
			buf.Append(DateTime.Now.ToString("MMM dd,yyyy\t"));
			buf.Append(DateTime.Now.ToString("HH:mm:ss\t"));		
			
			buf.Append("0x" + callingThreadId.ToString("X"));
			buf.Append("\t");

			if(failure == true)
			{
				buf.Append("FAILURE::");
			}

			buf.Append(message);				

			// Any non-null detail is appended, so an empty detail still yields " Detail: " with
			// nothing after it.
			if(detail != null)
			{
				buf.Append(" Detail: " + detail);
			}
			buf.Append("\r\n");
			
			return System.Text.Encoding.ASCII.GetBytes(buf.ToString());
		}
		/// <summary>
		/// disposed makes repeated calls do nothing; only the managed path closes the stream.
		/// </summary>
		private void Dispose(bool disposing) 
		{
			if(!disposed)
			{
				if(disposing)
				{
					if(logFile != null)
					{
						logFile.Dispose();
					}    
				}
				disposed = true;         
			}
		}
		public void Dispose() 
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);   
		}
		 
	}
	
	/// <summary>
	/// Enqueues on the calling thread and leaves all file work to its own worker thread.
	/// </summary>
	public class ValnenixLogTraceListener : System.Diagnostics.TraceListener
	{
		private Logfile log = null;
		private Queue queueMsg = null;
		private static int startThreadDataValue = 0;
		private static int dataExists = startThreadDataValue;
		private Thread thread = null;
		private ManualResetEvent eventCloseThread = null;
		/// <summary>
		/// Set whenever an entry is queued; the worker blocks on it while the queue is empty.
		/// </summary>
		private ManualResetEvent dataWaiting = new ManualResetEvent(false);
		
		/// <summary>
		/// Each pass writes at most one entry; the loop exits only once closing is signaled and the
		/// queue is empty.
		/// </summary>
		public void QueueManager(object state)
		{			
			while(true)
			{
				dataWaiting.WaitOne();
				if(eventCloseThread.WaitOne(0,false) == true)
				{
					if(queueMsg.Count == 0)
					{
						break;
					}
				}
				QueueObject obj = null;
				lock(queueMsg.SyncRoot)
				{
					// The queue is not empty here: while not closing, the wake event is set only
					// with an entry queued and reset under the same lock once it empties.
					obj = (QueueObject)queueMsg.Dequeue();
				}
				
				if(obj != null)
				{
					// Write and WriteLine are logged alike, each as its own line.
					switch(obj.TraceMethod)
					{
						case TraceMethod.Write:
						case TraceMethod.WriteLine:
							log.WriteMessage(obj.CallingThreadId,obj.Message, null, false);
							break;
						case TraceMethod.Fail:
							log.WriteMessage(obj.CallingThreadId,obj.Message, null, true);
							break;
						case TraceMethod.FailWithDetail:
							log.WriteMessage(obj.CallingThreadId, obj.Message, obj.DetailMessage, true);
							break;
					}
				}

				// The wake event is reset only while not closing; after Close it stays set, so the
				// loop keeps draining without blocking. The check and the reset hold the lock that
				// Close and the writers set the event under, so a wake given between them is kept.
				lock(queueMsg.SyncRoot)
				{
					if(queueMsg.Count == 0)
					{
						if(eventCloseThread.WaitOne(0,false) == false)
						{
							dataWaiting.Reset();
						}
					}
				}
			}//while(true)
		}

		private object threadState = new Object();
		public ValnenixLogTraceListener(string applicationName)
		{
			// Each listener has its own queue, file, close event and worker. The worker is a
			// background thread, so a program that never closes the listener can still exit.
			queueMsg = new Queue();
			log = new Logfile(applicationName);
 
			eventCloseThread = new ManualResetEvent(false);
			thread = new Thread(new ParameterizedThreadStart(QueueManager));
			thread.IsBackground = true;
			thread.Start(threadState);
		}
		
		public override void Close()
		{
			// Set first, so writers calling from now on are dropped and the worker knows to exit
			// once drained.
			eventCloseThread.Set();
			lock(queueMsg.SyncRoot)
			{
				// Wakes a worker blocked on an empty queue so it sees the close flag and leaves
				// the loop.
				dataWaiting.Set();
			}
			
			if(thread.IsAlive == true)
			{
				// Waits until every queued entry is written; disposing the file before that would
				// leave the worker writing to a closed stream.
				thread.Join();
			}
			log.Dispose();
			base.Close();
		}
		
		/// <summary>
		/// Calls after Close are dropped silently. No line break is added here because Logfile ends
		/// every entry with CRLF.
		/// </summary>
		public override void WriteLine(string msg)
		{
			if(eventCloseThread.WaitOne(0,false) == true)
			{
				return;
			}
			

			int threadId = Thread.CurrentThread.ManagedThreadId;

			QueueObject obj = new QueueObject(threadId,msg,TraceMethod.WriteLine);
			lock(queueMsg.SyncRoot)
			{
				queueMsg.Enqueue(obj);
				dataWaiting.Set();
			}
		}
		
		/// <summary>
		/// Even without a newline, each Write becomes a separate line, so partial writes are never
		/// joined.
		/// </summary>
		public override void Write(string message)
		{
			if(eventCloseThread.WaitOne(0,false) == true)
			{
				return;
			}

			int threadId = Thread.CurrentThread.ManagedThreadId;

			QueueObject obj = new QueueObject(threadId,message,TraceMethod.Write);
			lock(queueMsg.SyncRoot)
			{
				queueMsg.Enqueue(obj);
				dataWaiting.Set();
			}
		}

		public override void Fail(string message)
		{
			if(eventCloseThread.WaitOne(0,false) == true)
			{
				return;
			}

			int threadId = Thread.CurrentThread.ManagedThreadId;

			QueueObject obj = new QueueObject(threadId,message,TraceMethod.Fail);
			lock(queueMsg.SyncRoot)
			{
				queueMsg.Enqueue(obj);
				dataWaiting.Set();
			}
		}

		/// <summary>
		/// The detail is written after the message on the same FAILURE line.
		/// </summary>
		public override void Fail(string message, string detail)
		{
			if(eventCloseThread.WaitOne(0,false) == true)
			{
				return;
			}

			int threadId = Thread.CurrentThread.ManagedThreadId;

			QueueObject obj = new QueueObject(threadId,message, detail, TraceMethod.FailWithDetail);
			lock(queueMsg.SyncRoot)
			{
				queueMsg.Enqueue(obj);
				dataWaiting.Set();
			}
		}
				
	}
	
	/// <summary>
	/// Tells the worker how to format a queued entry; Fail and FailWithDetail are marked FAILURE.
	/// </summary>
	enum TraceMethod
	{
		Write,
		WriteLine,
		Fail,
		FailWithDetail
	}
	
	public class Logger 
	{
		static readonly string SWITCHNAME = "LannoNex.Diagnostics.TraceLevel";
		/// <summary>
		/// The level comes from the application configuration under this name; with none configured
		/// TraceSwitch is Off, so only Fail gets through.
		/// </summary>
		static private TraceSwitch traceSwitch = new TraceSwitch(SWITCHNAME,null);

		static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Used to support Log4Net logging
		/// </summary>
		public static ILog Log4Net
		{
			get
			{
				return log;
			}
		}

		/// <summary>
		/// Info logs the method name; Verbose also logs each argument, numbered from 1. Example:
		/// MethodStart("Load", 5, null) at Verbose writes "Begin method: 'Load'", "Argument 1:
		/// Type='System.Int32' - Value='5'" and "Argument 2: Type='null' - Value='null'".
		/// </summary>
		static public void MethodStart(string methodName, params object[] arguments)
		{
			if(methodName == null) { methodName = "NULL"; }
			if(traceSwitch.Level >= TraceLevel.Info)
			{
				Write(String.Format("Begin method: '{0}'",methodName),TraceLevel.Info);
				if(traceSwitch.Level >= TraceLevel.Verbose)
				{
					int count = 0;
					if(arguments != null)
					{
						foreach(object o in arguments)
						{
							Write(String.Format("Argument {0}: Type='{1}' - Value='{2}'",(++count).ToString(),GetArgumentType(o),GetArgumentValue(o)));
						}
					}					
				}
			}
		}

		static public void MethodEnd(string methodName, object returnArgument)
		{
			if(methodName == null) { methodName = "NULL"; }
			if(traceSwitch.Level >= TraceLevel.Info)
			{
				// Goes straight to Trace because the Info check is already made.
				Trace.WriteLine(String.Format("End method: '{0}' returned: {1}",methodName,GetArgumentValue(returnArgument)));
			}
		}

		static public void MethodEnd(string methodName)
		{
			if(methodName == null) { methodName = "NULL"; }
			if(traceSwitch.Level >= TraceLevel.Info)
			{
				Trace.WriteLine(String.Format("End method: '{0}'",methodName));
			}
		}

		static public void Write(string message)
		{
			if(message == null) { message = "NULL"; }
			Write(message,TraceLevel.Verbose);
		}

		static public void Write(string message, TraceLevel traceLevel)
		{
			if(message == null) { message = "NULL"; }
			// The message passes when the switch is at or above traceLevel, so TraceLevel.Off
			// passes at every switch setting.
			Trace.WriteLineIf(traceSwitch.Level >= traceLevel,message);
		}

		/// <summary>
		/// Not filtered by the switch. With a stack trace the listener receives Fail with detail
		/// and writes the trace after the message.
		/// </summary>
		static public void Fail(string message,bool includeStackTrace)
		{
			if(message == null) { message = "NULL"; }
			if(includeStackTrace)
			{
				Trace.Fail(message,System.Environment.StackTrace);
			}
			else
			{
				Trace.Fail(message);
			}
		}

		static public void Close()
		{
			// Closes every registered trace listener; for ValnenixLogTraceListener this blocks
			// until its queue is written.
			Trace.Close();
		}

		/// <summary>
		/// Only at Verbose are collections expanded item by item; at other levels the object's own
		/// ToString is used.
		/// </summary>
		static private string GetArgumentValue(object argument)
		{
			if(argument == null) { return "null"; }

			string val = null;
			switch(traceSwitch.Level)
			{
				case TraceLevel.Verbose:
					val = ConvertArgumentToString(argument);
					break;
				default:
					val = argument.ToString();
					break;
			}
			return val;
		}

		/// <summary>
		/// Arrays are tested before IList, which they also implement. Nested items recurse through
		/// GetArgumentValue. Example: int[] {4,7} gives "Array[0]='4'; Array[1]='7'; ". Any
		/// exception from an indexer or ToString makes the whole result "Error!".
		/// </summary>
		static private string ConvertArgumentToString(object argument)
		{
			string str = String.Empty;
			try
			{
				if(argument is System.Array)
				{
					Array ary = (Array)argument;
					for(int i = 0;i < ary.Length;i++)
					{
						str += String.Format("Array[{0}]='{1}'; ",i.ToString(),GetArgumentValue(ary.GetValue(i)));
					}
				}
				else if(argument is IList)
				{ 
					IList collection = (IList)argument;
					for(int i = 0;i < collection.Count;i++)
					{
						str += String.Format("Collection[{0}]='{1}'; ",i.ToString(),GetArgumentValue(collection[i]));
					}
				}			
				else if(argument is IDictionary)
				{ 
					IDictionary col = (IDictionary)argument;
					// Each pair ends with CRLF, so a dictionary argument spans several lines in
					// the log.
					foreach(object obj in col.Keys)
					{
						string name = GetArgumentValue(obj);
						string value = GetArgumentValue(col[obj]);
						str += String.Format("Dictionary:  Name: {0}\tValue: {1}\r\n",name,value);
					}
				}		
				else
				{
					str = argument.ToString();
				}			
			}
			catch(Exception)
			{
				str = "Error!";
			}
			return str;
		}

		static private string GetArgumentType(object argument)
		{
			// Full type name, such as System.String.
			if(argument == null) { return "null"; }
			return argument.GetType().ToString();
		}
	}
}
