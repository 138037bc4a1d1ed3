using System;
using System.Collections;
using System.ServiceProcess;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Services;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;

using vcdbaPSlib;

namespace PSListeningAgent
{
	public struct SERVICE_STATUS {
		public int serviceType; 
		public int currentState; 
		public int controlsAccepted; 
		public int win32ExitCode; 
		public int serviceSpecificExitCode; 
		public int checkPoint; 
		public int waitHint;
	} 
	public enum State {SERVICE_STOPPED = 1, 
		SERVICE_START_PENDING, 
		SERVICE_STOP_PENDING, 
		SERVICE_RUNNING, 
		SERVICE_CONTINUE_PENDING, 
		SERVICE_PAUSE_PENDING, 
		SERVICE_PAUSED}
	
	public enum PSListeningServiceCustomCommands
	{
		// Stop : 128
		StopWorker = 128,
		// Restart : 129
		RestartWorker,
		// Check : 130
		CheckWorker
	} 

	/// <summary>
	/// THis is the service object
	/// </summary>
	public class PSListeningService : System.ServiceProcess.ServiceBase
	{
		private SERVICE_STATUS myServiceStatus;
		private static ManualResetEvent pause = new ManualResetEvent(false);
		private static ManualResetEvent stop = new ManualResetEvent(false);
		private Thread workerThread;
		private TcpServerChannel channel = null;
		public static Logger Log = null;

		[DllImport("ADVAPI32.DLL", EntryPoint="SetServiceStatus")]
		public static extern bool SetServiceStatus (IntPtr hServiceStatus, 
			ref SERVICE_STATUS lpServiceStatus); 

		public PSListeningService()
		{
			this.CanPauseAndContinue = true;
			this.CanHandleSessionChangeEvent = false;
			this.ServiceName = "RMEService";
		}

		// The main entry point for the process
		[MTAThread]
		static void Main()
		{
			PSListeningService.Log = new Logger("RMService", null, false, (10*1024*1024));
			Log.Init();
			// Make sure that the repository exists
			vcdbaPSlib.Utilities.MakeSureRepositoryExists();

			Log.Write(3, "RMEService.Main - Service main method starting...");
			
			PSListeningService.Run(new PSListeningService());
			
			Log.Write(3, "RMEService.Main - Service main method exiting...");
		}

		// Initialize the component for the service process
		private void InitializeComponent()
		{
			this.CanPauseAndContinue = true;
			this.CanShutdown = true;
			this.CanHandleSessionChangeEvent = false;
			this.ServiceName = "RMEService";
		}

		// Called when the service is started
		protected override void OnStart(string[] args)
		{
			IntPtr handle = this.ServiceHandle;
			
			myServiceStatus.currentState = (int)State.SERVICE_START_PENDING;
			SetServiceStatus(handle, ref myServiceStatus); 
			
			// Start a worker thread if it's not already started
			if(this.workerThread == null || (this.workerThread.ThreadState & (ThreadState.Unstarted | ThreadState.Stopped)) != 0)
			{
				// Create the work thread now
				this.workerThread = new Thread(new ThreadStart(this.ServiceWorkerMethod));
				stop.Reset();	// a restarted worker must not see the last stop
				// start it
				this.workerThread.Start();

			}
			if (this.workerThread != null)
			{
				myServiceStatus.currentState = (int)State.SERVICE_RUNNING; 
				SetServiceStatus(handle, ref myServiceStatus);
			}
		}

		// Called when the service is stopped.
		protected override void OnStop()
		{
			try {	// mono-service has no service control manager to ask for more time
			this.RequestAdditionalTime(5000);   // 5 seconds
			} catch (NotImplementedException) {}
			if(this.workerThread != null && this.workerThread.IsAlive)
			{
				Log.Write(1, "signaling stop...");
				stop.Set();		// signal the worker thread to stop

				Thread.Sleep(1);
				// Wait for the thread to be done or 5 seconds elapsed
				int waitCount = 5;	// wait up to 5 seconds
				while(waitCount > 0 && this.workerThread.IsAlive)
				{
					Thread.Sleep(1000);
					waitCount--;
				}
				if(waitCount == 0)
				{
					Log.Write(1, "retry failed - aborting the thread");
					// Didn't stop for some reason - abort it
					this.workerThread.Abort();
				}
			}
			// Update the service state to Stopped.
			myServiceStatus.currentState = (int)State.SERVICE_STOPPED; 
			SetServiceStatus(ServiceHandle, ref myServiceStatus);
			ExitCode = 0;
		}

		// Called when the service is paused.
		protected override void OnPause()
		{
			if(this.workerThread != null && this.workerThread.IsAlive && (this.workerThread.ThreadState & (ThreadState.SuspendRequested | ThreadState.Suspended)) == 0)
			{
				pause.Reset();	// signal the worker thread to pause
				this.channel.StopListening(null);	// take no calls while paused
				myServiceStatus.currentState = (int)State.SERVICE_PAUSED;
				Thread.Sleep(5000);
			}
		}

		// Called when the service is resumed.
		protected override void OnContinue()
		{
			if(this.workerThread != null && myServiceStatus.currentState == (int)State.SERVICE_PAUSED)
			{
				this.channel.StartListening(null);	// take calls again
				myServiceStatus.currentState = (int)State.SERVICE_RUNNING;
			}
		}

		// For custom commands
		protected override void OnCustomCommand(int command)
		{
			// For custom commands, check against the enum values and do the work
			switch(command)
			{
				// Stop command
				case (int)PSListeningServiceCustomCommands.StopWorker : 
				{
					OnStop();
					break;
				}
				// Restart command
				case (int)PSListeningServiceCustomCommands.RestartWorker : 
				{
					OnStart(null);
					break;
				}
				// Check command
				case (int)PSListeningServiceCustomCommands.CheckWorker : 
				{
					break;
				}
				default:
				{
					break;
				}
			}
		}

		// Our worker thread runs in this method
		public void ServiceWorkerMethod()
		{
			channel = null;

			// Default is Errors.None. We overwrite it to Errors.off
	    		RemotingConfiguration.CustomErrorsMode = CustomErrorsModes.Off;
			
			try
            		{
				// Get the port from the registry
				int port = getPortnumber();

                		// Initialize the remoting service.
		    		// First, we need a properties member to set the port number
		    		IDictionary properties = new Hashtable();
		    		properties["port"] = port;
		    		properties["useIpAddress"] = false;
		    		// Create the channel with the properties
		    		// We don't need sinks here so leave this argument null.
		    		channel = new TcpServerChannel(properties, null);

				// Now register the channel and the host service
            			ChannelServices.RegisterChannel(channel, false);
                		TrackingServices.RegisterTrackingHandler(new vcdbaPSlib.TrackingHandler());
				RemotingConfiguration.RegisterWellKnownServiceType(typeof(vcdbaPSlib.ExchangeBackupServerObject), "ExchangeBackupServerObject", WellKnownObjectMode.Singleton);
				RemotingConfiguration.RegisterWellKnownServiceType(typeof(vcdbaPSlib.ExchangeRemoteObject), "ExchangeRemoteObject", WellKnownObjectMode.Singleton);
				RemotingConfiguration.RegisterWellKnownServiceType(typeof(vcdbaPSlib.ExchangeRCObject), "ExchangeRCObject", WellKnownObjectMode.Singleton);
				RemotingConfiguration.RegisterWellKnownServiceType(typeof(vcdbaPSlib.ExchangeNotifyObject), "ExchangeNotifyObject", WellKnownObjectMode.Singleton);
				RemotingConfiguration.RegisterWellKnownServiceType(typeof(vcdbaPSlib.ExchangeSecondaryBackupServerObject), "ExchangeSecondaryBackupServerObject", WellKnownObjectMode.Singleton);
          
                		Log.Write(3, "Exposed at port: " + port.ToString());

				// Remote object is exposed. Now listen for control requests
				// Create the array of events we are waiting on here. This needs to stay in scope as long as we are waiting
				WaitHandle[] waithandles = new WaitHandle[]{pause, stop};
				int indexOfEvent = -1;
				// We loop here until we get a request to stop or the thread is aborted
				while(true)
				{
					Log.Write(3, "RMEService.WorkerThread - heartbeat cycle.");
					// We wait here until we get a signal to continue, pause, or stop
					indexOfEvent = WaitHandle.WaitAny(waithandles);
					Log.Write(1, (indexOfEvent == 0) ? "Pause" : "Stop event signaled");

					// Check for stop
					if(indexOfEvent == 1)
						break;	// time to stop, else continue to run otherwise
					Log.Write(1, "Pause done - exiting the thread.");
				}
			}
			catch(ThreadAbortException)
			{
				System.Diagnostics.EventLog.WriteEntry("RMEService.WorkerThread", DateTime.Now.ToLongTimeString() + " - Thread abort signaled.");
				Log.Write(1, "RMEService receives thread abort signal from service control manager.");
			}
			catch(System.Net.Sockets.SocketException sockEx)
			{
				Log.Write(1, "RMEService threw an exception: " + sockEx.ToString());
				System.Diagnostics.EventLog.WriteEntry("RMEService.WorkerThread", DateTime.Now.ToLongTimeString() + " - Thread abort due to socket error. Please refer to Recovery Manager log for more information.");
			}
			catch(Exception ex)
			{
				Log.Write(1, "RMEService threw an exception: " + ex.ToString());
				System.Diagnostics.EventLog.WriteEntry("RMEService.WorkerThread", DateTime.Now.ToLongTimeString() + " - Thread abort due to exception error. Please refer to Recovery Manager log for more information.");
			}
			// Uninit the remote object here
			if (channel != null)
			{
				foreach(IChannel ch in ChannelServices.RegisteredChannels)
				{
					// Unregister channel
					ChannelServices.UnregisterChannel(ch);
				}
			}
		} // end ServiceWorkerMethod

		private static int getPortnumber()
		{
			int port = -1;
			// Get port from registry here
			string portstr  = (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\ZENTETRA\\RM_Exchange\\Port", "PortNo", null);
			if(portstr == null) 
			{
				Log.Write(1, "Connecting to default port: 9933");
				port = 9933;
			}
			else
			{
				try
				{
					port = Convert.ToInt32(portstr);
				}
				catch(Exception )
				{
					port = 9933;
				}
				Log.Write(1, "Connecting to port: " + port.ToString());
			}
			return port;
		}

		private static string getLogDir()
		{
			// Retrieve the log directory here
			string path  = (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\ZENTETRA\\RM_Exchange", "InstallPath", null);
			return path + "log";
		}
	}
}
