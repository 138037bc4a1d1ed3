/*
 * Exposes Exchange Management Shell cmdlets to COM clients. Most public methods open a fresh
 * PowerShell runspace with the Exchange admin snap-in and run one cmdlet, with an identity built
 * by joining the given names with backslashes, such as server\group or server\group\store. They
 * turn the returned objects into arrays of structs, a status string, a node name or an error
 * count. The struct arrays are also kept in instance fields that every call replaces. The
 * constructor must run first, because it creates the static logger that every method writes
 * through; the active-node methods skip PowerShell and ask a vcdbaPSlib helper for the cluster
 * owner instead.
 */
using System;
using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Runtime.InteropServices;

namespace EMSAssembly
{
    using System;

    /// <summary>
    /// With ClassInterfaceType.None no class interface is generated, so COM clients reach these
    /// methods only through IExchangeManagementShell; the Guid attribute fixes the CLSID so
    /// registrations stay stable across builds.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    [System.Runtime.InteropServices.GuidAttribute("C6659361-1625-4746-931C-36014B146679")]
    public class ExchangeManagementShell : IExchangeManagementShell
    {
        /// <summary>
        /// Holds the array last built by GetStorageGroupDetails or GetStorageGroups; the same
        /// reference is returned to the caller, and the next call of either method replaces it.
        /// </summary>
        private structStorageGroup[] stStorageGroups;
        /// <summary>
        /// Holds the array last built by GetMailboxDatabases; it is reallocated on every call,
        /// sized to that call's result count.
        /// </summary>
        private structMailboxDatabase[] stMailboxDatabases;
        /// <summary>
        /// Holds the array last built by GetPublicFolderDatabases, replaced wholesale on every call
        /// in the same way.
        /// </summary>
        private structPublicFolderDatabase[] stPublicFolderDatabases;
        /// <summary>
        /// Static, so all instances share one logger and each constructor call replaces the one
        /// created before it.
        /// </summary>
        private static vcdbaPSlib.Logger Log;

        /// <summary>
        /// LinkDemand checks only the immediate caller for the unmanaged-code permission, at link
        /// time rather than on every call.
        /// </summary>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode = true)]
        public ExchangeManagementShell()
        {
            // The logger is built before any method can run, because every method writes to Log
            // from its first line.
            Log = new vcdbaPSlib.Logger("EMS", null, false, 10485760);

            // A failed Init does not stop construction; the object is still usable and the methods
            // keep calling Log.Write.
            if (!Log.Init())
            {
                System.Console.WriteLine("Could not initialize log... logging disabled.");
            }
        }

        //method for retrieving storage group information for a particular 
        // exchange server and storage group
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode = true)]
        public structStorageGroup[] GetStorageGroupDetails(
            [In, MarshalAs(UnmanagedType.BStr)] string bstrExchangeServer, 
            [In, MarshalAs(UnmanagedType.BStr)] string bstrStorageGroup)
        {
            // Across the class, errors are written at level 1, entry and exit at level 2, and
            // per-item detail at level 5 or 2.
            Log.Write(2, "EMS::Enter GetStorageGroupDetails"); 
            
            // Everything, including runspace creation and the cmdlet call, sits inside this try,
            // so any failure makes the method return null rather than throw to the COM caller.
            try
            {

            	// Every method builds and opens its own runspace with the Exchange admin snap-in,
            	// disposed when the method leaves its block. A snap-in load error comes back in
            	// snapInException, which is never checked, so a missing snap-in only shows up when
            	// the cmdlet fails to resolve.
            	RunspaceConfiguration rsconfig = RunspaceConfiguration.Create();
            	PSSnapInException snapInException = null;
            	rsconfig.AddPSSnapIn("Microsoft.Exchange.Management.PowerShell.Admin", out snapInException);
            	using Runspace runspace = RunspaceFactory.CreateRunspace(rsconfig);
            	runspace.Open();
            	Pipeline pipeline = runspace.CreatePipeline();

            	Command getStorageGroup = new Command("get-storagegroup");
            	// The identity is server and group joined by a backslash; for example, server EX1
            	// and group SG1 give "EX1\SG1", so at most the one matching group is expected
            	// back.
            	CommandParameter identityParam = new CommandParameter("identity", bstrExchangeServer + @"\" + bstrStorageGroup);

				Log.Write(5, "EMS::get-storage group -identity " + bstrExchangeServer + @"\" + bstrStorageGroup);
            	getStorageGroup.Parameters.Add(identityParam);
            	pipeline.Commands.Add(getStorageGroup);
            	// Invoke runs synchronously and returns the output objects; non-terminating errors
            	// go to pipeline.Error, which this method does not read, so they show up only as
            	// fewer results.
            	Collection<PSObject> results = pipeline.Invoke();
            	// The array is sized from the result count and filled by position, so its order
            	// follows the cmdlet output. If an exception is thrown, null is returned.
            	stStorageGroups = new structStorageGroup[results.Count];

				// A count of 0 gives an empty array, not null, which lets callers tell "nothing
				// found" apart from a failure.
				Log.Write(5, "EMS::count is " + results.Count);

			// The index advances once per result, so slot i always matches the i-th output object.
			int i=0;
            	foreach(PSObject obj in results)
            	{
					
					// A missing property makes the Properties indexer return null, and a null
					// Value throws on ToString; either one lands in the catch below and discards
					// the whole array.
					stStorageGroups[i].name    			= obj.Properties["Name"].Value.ToString();
					stStorageGroups[i].logfileinfo    	= obj.Properties["LogFolderPath"].Value.ToString();
					stStorageGroups[i].systemfileinfo  	= obj.Properties["SystemFolderPath"].Value.ToString();
					// Replicated is kept as text; the replica path fields are not filled here and
					// stay null, unlike in GetStorageGroups.
					stStorageGroups[i].replicated  		= obj.Properties["Replicated"].Value.ToString();
					stStorageGroups[i].logfileprefix	= obj.Properties["LogFilePrefix"].Value.ToString();
					i++;
					Log.Write(5, "EMS::Iterate one storage group (Name: " + obj.Properties["Name"].Value.ToString() );
 
            	}
			}
			catch( Exception e ) {
				Log.Write(1, "EMS::Error in GetStorageGroupDetails: " + e.ToString());
				// Null is the only failure signal this method gives; the exception text goes to
				// the log only.
				stStorageGroups = null;
			}

			Log.Write(2, "EMS::Exit GetStorageGroupDetails");
            return stStorageGroups;
        }
 
        //method to retrieve all storage group information for a particular exchange server
 		[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode = true)]
        public structStorageGroup[] GetStorageGroups(
            [In, MarshalAs(UnmanagedType.BStr)] string bstrExchangeServer)
        {
			Log.Write(2, "EMS::Enter GetStorageGroups");
			// As in GetStorageGroupDetails, the try covers runspace setup and invocation, so every
			// failure becomes a null return.
			try {
            
            RunspaceConfiguration rsconfig = RunspaceConfiguration.Create();
            PSSnapInException snapInException = null;
            rsconfig.AddPSSnapIn("Microsoft.Exchange.Management.PowerShell.Admin", out snapInException);
            using Runspace runspace = RunspaceFactory.CreateRunspace(rsconfig);
            runspace.Open();
            Pipeline pipeline = runspace.CreatePipeline();

            Command getStorageGroups = new Command("get-storagegroup");
            // Filtering by server alone returns every storage group on that server, in the order
            // the cmdlet writes them.
            CommandParameter serverParam = new CommandParameter("server", bstrExchangeServer);
            getStorageGroups.Parameters.Add(serverParam);
            pipeline.Commands.Add(getStorageGroups);
            Collection<PSObject> results = pipeline.Invoke();
            // Same contract as GetStorageGroupDetails: on any exception null is returned.
            stStorageGroups = new structStorageGroup[results.Count];

			int i=0;
            foreach(PSObject obj in results)
            {
				stStorageGroups[i].name    			= obj.Properties["Name"].Value.ToString();
				stStorageGroups[i].logfileinfo    	= obj.Properties["LogFolderPath"].Value.ToString();
				stStorageGroups[i].systemfileinfo  	= obj.Properties["SystemFolderPath"].Value.ToString();
				stStorageGroups[i].replicated  		= obj.Properties["Replicated"].Value.ToString();
				stStorageGroups[i].logfileprefix	= obj.Properties["LogFilePrefix"].Value.ToString();

				Log.Write(2, "EMS::GetStorageGroups - logfileprefix: " + stStorageGroups[i].logfileprefix );

				// The comparison ignores case, so "Local" and "LOCAL" both select the copy paths;
				// any other value, such as "None", takes the else branch.
				if (string.Compare(stStorageGroups[i].replicated, "local", true) == 0 )
				{	
					// The copy paths are read only in the "local" case, so groups of other kinds
					// never fail on a missing copy property.
					stStorageGroups[i].rep_logfileinfo = obj.Properties["CopyLogFolderPath"].Value.ToString();
					stStorageGroups[i].rep_systemfileinfo = obj.Properties["CopySystemFolderPath"].Value.ToString();
				}
				else 
				{
					// Empty strings rather than null keep both replica fields defined for every
					// element the caller receives.
					stStorageGroups[i].rep_logfileinfo = "";
					stStorageGroups[i].rep_systemfileinfo = "";
				}
				i++;
			
            }
			}
			catch( Exception e) 
			{
				Log.Write(1, "EMS::Error in GetStorageGroups - " + e.ToString());
				stStorageGroups = null;
			}
			Log.Write(2, "EMS::Exit GetStorageGroups");
            return stStorageGroups;
        }

        //method to retrieve mailbox database information for a particular exchange server and storage group
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode = true)]
        public structMailboxDatabase[] GetMailboxDatabases(
            [In, MarshalAs(UnmanagedType.BStr)] string bstrExchangeServer, 
            [In, MarshalAs(UnmanagedType.BStr)] string bstrStorageGroup)
        {
			// Unlike the storage-group methods, there is no outer try here: a failure to open the
			// runspace or to run the cmdlet propagates to the caller instead of producing null.
			Log.Write(2, "EMS::Enter GetMailboxDatabases");

            RunspaceConfiguration rsconfig = RunspaceConfiguration.Create();
            PSSnapInException snapInException = null;
            rsconfig.AddPSSnapIn("Microsoft.Exchange.Management.PowerShell.Admin", out snapInException);
            using Runspace runspace = RunspaceFactory.CreateRunspace(rsconfig);
            runspace.Open();
            Pipeline pipeline = runspace.CreatePipeline();

			Log.Write(2, "input string: " + bstrStorageGroup );
			Log.Write(2, "input string: " + bstrExchangeServer );

            Command getStorageGroupMailboxDatabases = new Command("get-mailboxdatabase");
            // The storage group is named as server\group, the same form that get-storagegroup
            // takes as its identity.
            CommandParameter storageGroupParam = new CommandParameter("StorageGroup", bstrExchangeServer + @"\" + bstrStorageGroup );
            getStorageGroupMailboxDatabases.Parameters.Add(storageGroupParam);
            // A CommandParameter with a name and no value is passed as a switch that is present.
            CommandParameter statusParam = new CommandParameter("status");
            getStorageGroupMailboxDatabases.Parameters.Add(statusParam);

            pipeline.Commands.Add(getStorageGroupMailboxDatabases);
            Collection<PSObject> results = pipeline.Invoke();
            // The array is sized before any element is read, so its length always equals the
            // result count even when single items fail below.
            stMailboxDatabases = new structMailboxDatabase[results.Count];

			int i=0;
            foreach(PSObject obj in results)
            {
				// The try wraps one object at a time, so a bad database is logged and skipped
				// while the loop carries on with the rest.
				try 
				{
					// When an item throws partway through, its slot keeps the fields set before
					// the failure and the rest stay null; for example, a missing EdbFilePath
					// leaves only name filled.
					stMailboxDatabases[i].name  	        	= obj.Properties["Name"].Value.ToString();
					Log.Write(5, "Name: " + stMailboxDatabases[i].name );
					stMailboxDatabases[i].databasefilepath  	= obj.Properties["EdbFilePath"].Value.ToString();
					Log.Write(5, "Name: " + stMailboxDatabases[i].databasefilepath );
					// The value is lowercased for the caller, so a Boolean True arrives as "true";
					// the case-insensitive test below then matches it.
					stMailboxDatabases[i].haslocalcopy      	= obj.Properties["HasLocalCopy"].Value.ToString().ToLower();
					Log.Write(5, "Name: " + stMailboxDatabases[i].haslocalcopy );

					if ( string.Compare(stMailboxDatabases[i].haslocalcopy, "true", true) == 0)
					{
						// CopyEdbFilePath is read only when a local copy exists; otherwise the
						// field is set to an empty string so that it is never null.
						stMailboxDatabases[i].rep_databasefilepath  = obj.Properties["CopyEdbFilePath"].Value.ToString();
						Log.Write(5, "Name: " + stMailboxDatabases[i].rep_databasefilepath );
					}
					else
					{
						stMailboxDatabases[i].rep_databasefilepath  = "";
					}
					// Mounted is also lowercased, so status holds "true" or "false" when the value
					// is a Boolean.
					stMailboxDatabases[i].status                	= obj.Properties["Mounted"].Value.ToString().ToLower();
					Log.Write(5, "Name: " + stMailboxDatabases[i].status );
					
				}
				catch( Exception e) 
				{
					Log.Write(2, "(" + i.ToString() + ")EMS::Exception on server <" + bstrExchangeServer + ">, group <" + bstrStorageGroup + "> :" + e.ToString());
				}

				// The increment sits outside the try, so a failed item still uses up its slot and
				// later items stay aligned with their positions.
				i++;
            }

			Log.Write(2, "EMS::Exit GetMailboxDatabases");
            return stMailboxDatabases;
        }

        //method to retrieve public folder database information for a particular exchange server and storage group
		[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode = true)]
        public structPublicFolderDatabase[] GetPublicFolderDatabases(
			[In, MarshalAs(UnmanagedType.BStr)] string bstrExchangeServer,
			[In, MarshalAs(UnmanagedType.BStr)] string bstrStorageGroup)
        {
			Log.Write(2, "EMS::Enter GetPublicFolderDatabases");

            RunspaceConfiguration rsconfig = RunspaceConfiguration.Create();
            PSSnapInException snapInException = null;
            rsconfig.AddPSSnapIn("Microsoft.Exchange.Management.PowerShell.Admin", out snapInException);
            using Runspace runspace = RunspaceFactory.CreateRunspace(rsconfig);
            runspace.Open();
            Pipeline pipeline = runspace.CreatePipeline();

			// Like GetMailboxDatabases, this method has no outer try, so setup and invocation
			// failures reach the caller while per-item failures are only logged.
			Log.Write(2, "input string: " + bstrStorageGroup );

            Command getStorageGroupPFDBs = new Command("get-publicfolderdatabase");
            // The identity form server\group matches the one used for mailbox databases.
            CommandParameter storageGroupParam = new CommandParameter("StorageGroup", bstrExchangeServer + @"\" + bstrStorageGroup);
            getStorageGroupPFDBs.Parameters.Add(storageGroupParam);
            CommandParameter statusParam = new CommandParameter("status");
            getStorageGroupPFDBs.Parameters.Add(statusParam);
            pipeline.Commands.Add(getStorageGroupPFDBs);
            Collection<PSObject> results = pipeline.Invoke();
            stPublicFolderDatabases = new structPublicFolderDatabase[results.Count];

			int i=0;
            foreach(PSObject obj in results)
            {
				// Per-item handling mirrors GetMailboxDatabases: a failure leaves the slot partly
				// filled and the loop moves on to the next database.
				try 
				{
					stPublicFolderDatabases[i].name  	        = obj.Properties["Name"].Value.ToString(                );
					Log.Write(2, "Name = " + stPublicFolderDatabases[i].name);
					stPublicFolderDatabases[i].databasefilepath = obj.Properties["EdbFilePath"].Value.ToString(         );
					Log.Write(2, "EdbFilePath = " + stPublicFolderDatabases[i].databasefilepath);

					Log.Write(2, "Mounted = " + stPublicFolderDatabases[i].status);
					stPublicFolderDatabases[i].status = obj.Properties["Mounted"].Value.ToString( ).ToLower();

					stPublicFolderDatabases[i].haslocalcopy     = obj.Properties["HasLocalCopy"].Value.ToString( ).ToLower();
					Log.Write(2,"haslocalcopy = " + stPublicFolderDatabases[i].haslocalcopy	);

					// haslocalcopy is already lowercased, so the case-insensitive match succeeds
					// for "true" whatever case the cmdlet produced.
					if ( string.Compare(stPublicFolderDatabases[i].haslocalcopy, "true", true) == 0 )
					{
						stPublicFolderDatabases[i].rep_databasefilepath = obj.Properties["CopyEdbFilePath"].Value.ToString();
						Log.Write(2, "CopyEdbFilePath = " + stPublicFolderDatabases[i].rep_databasefilepath );
					}	
					else
					{
						// Without a local copy, the replica path is set to an empty string so that
						// the caller never receives null for it.
						stPublicFolderDatabases[i].rep_databasefilepath = "";
					}
				}
				catch( Exception e) 
				{
					Log.Write(2, "(" + i.ToString() + ")EMS::Exception on server <" + bstrExchangeServer + ">, group <" + bstrStorageGroup + "> :" + e.ToString());
				}
				i++;
            }

			Log.Write(2, "EMS::Exit GetPublicFolderDatabases");
            return stPublicFolderDatabases;
        }

		//method to mount a mailbox store/database
		[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode = true)]
        public int MountDatabase(
			[In, MarshalAs(UnmanagedType.BStr)] string bstrExchangeServer, 
			[In, MarshalAs(UnmanagedType.BStr)] string bstrStorageGroup, 
			[In, MarshalAs(UnmanagedType.BStr)] string bstrMailboxStore)
        {
			// No try surrounds this method; an exception from opening the runspace or invoking the
			// cmdlet propagates to the caller instead of being counted.
			Log.Write(2, "EMS::Enter MountMailboxStore");
			RunspaceConfiguration rsconfig = RunspaceConfiguration.Create();
            PSSnapInException snapInException = null;
            rsconfig.AddPSSnapIn("Microsoft.Exchange.Management.PowerShell.Admin", out snapInException);
            using Runspace runspace = RunspaceFactory.CreateRunspace(rsconfig);
            runspace.Open();
            Pipeline pipeline = runspace.CreatePipeline();

            Command mountDB = new Command("mount-database");
            // The identity is server\group\store, as in DismountDatabase.
            CommandParameter identityParam = new CommandParameter( "-identity", bstrExchangeServer + @"\" + bstrStorageGroup + @"\" + bstrMailboxStore );
			mountDB.Parameters.Add(identityParam);
            
            pipeline.Commands.Add(mountDB);
            // The output of mount-database is discarded; success is judged only from the error
            // stream read next.
            pipeline.Invoke();
            
			// The error reader is read after Invoke has returned, so it holds every error the
			// cmdlet wrote during the call.
			PipelineReader<Object> errorReader = pipeline.Error;
			// The count is taken before ReadToEnd drains the reader, so it still reflects every
			// error when it is returned below.
			int nErrors = errorReader.Count;

            if ( nErrors > 0 ) 
			{
                foreach(Object error in errorReader.ReadToEnd()) 
				{
                    // Each error gets its own log line at level 1, identified by server name only.
                    Log.Write(1, "Could not mount database " + bstrExchangeServer + " due to error " + error.ToString());
                }
            }
	
			Log.Write(2, "EMS::Exit MountMailboxStore" );
            // Zero means no errors were written; any other value is the number of errors, not a
            // specific code.
            return nErrors;
        }

        //method to dismount a mailbox store/database

		[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode = true)]
        public int DismountDatabase(
			[In, MarshalAs(UnmanagedType.BStr)] string bstrExchangeServer, 
			[In, MarshalAs(UnmanagedType.BStr)] string bstrStorageGroup, 
			[In, MarshalAs(UnmanagedType.BStr)] string bstrMailboxStore)
        {
			Log.Write(2, "EMS::Enter DismountMailboxStore");
            RunspaceConfiguration rsconfig = RunspaceConfiguration.Create();
            PSSnapInException snapInException = null;
            rsconfig.AddPSSnapIn("Microsoft.Exchange.Management.PowerShell.Admin", out snapInException);
            using Runspace runspace = RunspaceFactory.CreateRunspace(rsconfig);
            runspace.Open();
            Pipeline pipeline = runspace.CreatePipeline();

            Command dismountDB = new Command("dismount-database");
            CommandParameter identityParam = new CommandParameter( "-identity",  bstrExchangeServer + @"\" + bstrStorageGroup + @"\" + bstrMailboxStore );
			dismountDB.Parameters.Add(identityParam);
			// A SwitchParameter built from false passes -Confirm:$false, which suppresses the
			// cmdlet's confirmation prompt before dismounting.
			SwitchParameter confirmSwitch = new SwitchParameter(false);
			CommandParameter confirmParam = new CommandParameter( "confirm", confirmSwitch );
			dismountDB.Parameters.Add(confirmParam);
            
            pipeline.Commands.Add(dismountDB);
            pipeline.Invoke();

			PipelineReader<Object> errorReader = pipeline.Error;
			int nErrors = errorReader.Count;

            // There is no count check here; ReadToEnd over an empty reader simply yields nothing.
            foreach(Object error in errorReader.ReadToEnd()) 
			{
                Log.Write(1, "Could not dismount database " + bstrExchangeServer + " due to error " + error.ToString());
            }
	
			Log.Write(2, "EMS::Exit GetMailboxDatabases" );
            // As in MountDatabase: zero, or the number of errors written to the error stream.
            return nErrors;

        }	

		public int GetItems(
            [In, MarshalAs(UnmanagedType.BStr)] string bstrName)
        {
			return 33;
		}


		public int PrintHi(
                   [MarshalAs(UnmanagedType.LPWStr)]
                   string name)
        {
			System.Console.WriteLine("Length {0}", name.Length);
			for(int i=0; i<name.Length; i++)
			{
				System.Console.WriteLine("character: {0}", name.Substring(i,1));
			} 
            return 33;
        }

        public void InputExchangeName( string test )
        {
            System.Console.WriteLine("Writing test '{0}'",test);
        }

		//method to get storage group copy status
		[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode = true)]
        public string GetStorageGroupCopyStatus(
            [In, MarshalAs(UnmanagedType.BStr)] string bstrExchangeServer, 
            [In, MarshalAs(UnmanagedType.BStr)] string bstrStorageGroup)
        {
			Log.Write(2, "EMS::Enter GetStorageGroupCopyStatus");

            RunspaceConfiguration rsconfig = RunspaceConfiguration.Create();
            PSSnapInException snapInException = null;
            rsconfig.AddPSSnapIn("Microsoft.Exchange.Management.PowerShell.Admin", out snapInException);
            using Runspace runspace = RunspaceFactory.CreateRunspace(rsconfig);
            runspace.Open();
            Pipeline pipeline = runspace.CreatePipeline();

            Command getStorageGroupCopyStatus = new Command("get-storagegroupcopystatus");
            CommandParameter identityParam = new CommandParameter("-identity", bstrExchangeServer + @"\" + bstrStorageGroup);
            getStorageGroupCopyStatus.Parameters.Add(identityParam);

			Log.Write(2, "EMS::Command parameters - " + bstrExchangeServer + @"\" + bstrStorageGroup );

            pipeline.Commands.Add(getStorageGroupCopyStatus);
            // Non-terminating errors are not read here, so a group that cannot be found simply
            // gives no results and a null return.
            Collection<PSObject> results = pipeline.Invoke();
            // Only the first result is used: the return inside the loop ends the method there, and
            // the using block still disposes the runspace.
            foreach(PSObject obj in results)
            {
				Log.Write(2,"EMS::Exit GetStorageGroupCopyStatus with status - " + obj.Properties["SummaryCopyStatus"].Value.ToString() );
                // SummaryCopyStatus is returned as its string form, which is logged on the line
                // before.
                return obj.Properties["SummaryCopyStatus"].Value.ToString();
            }
			Log.Write(2,"EMS::Exit GetStorageGroupCopyStatus with no status" );
            // Null, not an empty string, signals that the cmdlet returned no objects.
            return null;
        } 

		[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode = true)]
        public string GetStorageGroupCopyPassiveNode(
            [In, MarshalAs(UnmanagedType.BStr)] string bstrExchangeServer,
            [In, MarshalAs(UnmanagedType.BStr)] string bstrStorageGroup,
			ref string szPassiveNode )
        {
			Log.Write(2, "EMS::Enter GetStorageGroupCopyPassiveNode");

            RunspaceConfiguration rsconfig = RunspaceConfiguration.Create();
            PSSnapInException snapInException = null;
            rsconfig.AddPSSnapIn("Microsoft.Exchange.Management.PowerShell.Admin", out snapInException);
            using Runspace runspace = RunspaceFactory.CreateRunspace(rsconfig);
            runspace.Open();
            Pipeline pipeline = runspace.CreatePipeline();

            // The same cmdlet and identity as GetStorageGroupCopyStatus, so both methods see the
            // same first result for a given group.
            Command getStorageGroupCopyStatus = new Command("get-storagegroupcopystatus");
            CommandParameter identityParam = new CommandParameter("-identity", bstrExchangeServer + @"\" + bstrStorageGroup);
            getStorageGroupCopyStatus.Parameters.Add(identityParam);

			Log.Write(2, "EMS::Command parameters - " + bstrExchangeServer + @"\" + bstrStorageGroup );

            pipeline.Commands.Add(getStorageGroupCopyStatus);
            Collection<PSObject> results = pipeline.Invoke();
            foreach(PSObject obj in results)
            {
				Log.Write(2, "EMS::Exit GetStorageGroupCopyPassiveNode with status - " + obj.Properties["SummaryCopyStatus"].Value.ToString() );
				
				// szPassiveNode is written only when a result exists; with no results the caller's
				// string comes back unchanged and the method returns null.
				szPassiveNode = obj.Properties["CCRTargetNode"].Value.ToString();

                // The return value is the copy status, while the target node name comes back
                // through the ref parameter set just before.
                return obj.Properties["SummaryCopyStatus"].Value.ToString();
            }
			Log.Write(2, "EMS::Exit GetStorageGroupCopyStatus with no status" );
            return null;
        }

		[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode = true)]
		public string GetStorageGroupCopyActiveNode( 
            [In, MarshalAs(UnmanagedType.BStr)] string bstrExchangeServer,
			ref string szActiveNode )
		{
			Log.Write(2, "EMS::Enter GetStorageGroupCopyActivNode");

			// Log is passed by reference, so the helper can read or replace the shared static
			// logger; the node name comes back through szActiveNode.
			vcdbaPSlib.Utilities.getClusterNodeOwnerName( bstrExchangeServer, ref szActiveNode, ref Log );

			Log.Write(2,"EMS::Exit GetStorageGroupCopyActivNode with no status " );
            // The constant "Healthy" is returned whatever the helper finds; callers get the node
            // only through szActiveNode.
            return "Healthy";
        }

		[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode = true)]
		[return:MarshalAs(UnmanagedType.BStr)] 
        public string GetStorageGroupPassiveNode(
            [In, MarshalAs(UnmanagedType.BStr)] string bstrExchangeServer,
            [In, MarshalAs(UnmanagedType.BStr)] string bstrStorageGroup)
        {
			Log.Write(2, "EMS::Enter GetStorageGroupPassiveNode");

            RunspaceConfiguration rsconfig = RunspaceConfiguration.Create();
            PSSnapInException snapInException = null;
            rsconfig.AddPSSnapIn("Microsoft.Exchange.Management.PowerShell.Admin", out snapInException);
            using Runspace runspace = RunspaceFactory.CreateRunspace(rsconfig);
            runspace.Open();
            Pipeline pipeline = runspace.CreatePipeline();

            // This is the same lookup as GetStorageGroupCopyPassiveNode, but it returns the node
            // name directly, marshalled as a BSTR, instead of through a ref parameter.
            Command getStorageGroupCopyStatus = new Command("get-storagegroupcopystatus");
            CommandParameter identityParam = new CommandParameter("-identity", bstrExchangeServer + @"\" + bstrStorageGroup);
            getStorageGroupCopyStatus.Parameters.Add(identityParam);

			Log.Write(2, "EMS::Command parameters - " + bstrExchangeServer + @"\" + bstrStorageGroup );

            pipeline.Commands.Add(getStorageGroupCopyStatus);
            Collection<PSObject> results = pipeline.Invoke();
			char[] ch=new char[256];
			string szActiveNode=new string(ch);
            foreach(PSObject obj in results)
            {
				Log.Write(2, "EMS::Exit GetStorageGroupPassiveNode with status - " + obj.Properties["SummaryCopyStatus"].Value.ToString() );

                // CCRTargetNode of the first result is returned; a missing property throws, and
                // with no outer try the exception reaches the caller.
                return obj.Properties["CCRTargetNode"].Value.ToString();
            }
			Log.Write(2, "EMS::Exit GetStorageGroupStatus with no status" );
            return null;
        }

		[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode = true)]
		[return:MarshalAs(UnmanagedType.BStr)] 
		public string GetStorageGroupActiveNode( 
            [In, MarshalAs(UnmanagedType.BStr)] string bstrExchangeServer )
		{
			Log.Write(2, "EMS::Enter GetStorageGroupActivNode");
			// The string starts as 256 '\0' characters; if the helper leaves it unchanged, that
			// string is what the caller receives.
			char[] ch = new char[256]; string szActiveNode=new string(ch);

			// The helper fills szActiveNode through the ref parameter and may also replace the
			// shared static Log.
			vcdbaPSlib.Utilities.getClusterNodeOwnerName( bstrExchangeServer, ref szActiveNode, ref Log );

			Log.Write(2, "EMS::Exit GetStorageGroupActivNode with no status " );
            // The result is marshalled as a BSTR, per the return attribute, and may be whatever
            // the helper wrote or the initial string.
            return szActiveNode;
        }

	}
}
