namespace vcdbaPSlib
{
	using System;
	using System.IO;
	using System.Security;
	using System.Runtime.Remoting;
	using System.Runtime.Remoting.Messaging;
	using Microsoft.Win32;

	public class Utilities
	{
		public static String getExchangeESEPath()
		{
			String eseFile = null;

			//
			// The following registry keys are the default values for 
			// this machine.  The values may differ if the user chooses
			// custom in installation.
			//
			eseFile = (String)Microsoft.Win32.Registry.GetValue(
				  "HKEY_LOCAL_MACHINE\\SOFTWARE\\MICROSOFT\\Exchange\\SETUP",
				  "ExchangeServerAdmin",
				  null);

			// ExchangeServerAdmin is tried first and MsiInstallPath second; null means neither is
			// set.
			if (eseFile == null)
			{
				eseFile = (String)Microsoft.Win32.Registry.GetValue(
					"HKEY_LOCAL_MACHINE\\SOFTWARE\\MICROSOFT\\Exchange\\SETUP",
					"MsiInstallPath",
					null);

				if (eseFile == null)
				{
					return null;
				}
				else
				{
					return eseFile + @"\bin\ese.dll";
				}
			}
			else
			{
				return eseFile + @"\bin\ese.dll";
			}
		}



		////////////////////////////////////////////////////////////
		///  This method get the NODE name of the owner of 
		///    the virtual server name given as an input.
		///  INPUT
		///    szVirtualServerName.  Virtual server to check for.
		///  OUTPUT
		///    szConnectToServerName.
		///  RETURNS
		///    0 - OK
		///    !0 - ERROR.
		////////////////////////////////////////////////////////////
		public static int getClusterNodeOwnerName(string szVirtualServerName, 
			                                  ref string szConnectToServerName, 
											  ref Logger Log)
		{
			// will be updated by this method
			szConnectToServerName = null;

			// Returns 0 with a null owner both when no matching resource exists and on success
			// paths that find none; -1 is kept for errors and a null name.
			try 
			{
				// these are for cluster administration.
				MSClusterLib.ClusterClass MyCluster = new MSClusterLib.ClusterClass();
				bool bFoundResource = false;

				//
				//  Can't do anything w/o the Virtual Server Name
				if (szVirtualServerName == null)
				{
					return -1;
				}

				//
				//  Get a handle to cluster and resource collections
				string	szExchVirtSvr = "Microsoft Exchange System Attendant";
				// Opening by the virtual name connects to the cluster that hosts it; a machine
				// that is not clustered shows up as a COMException.
				MyCluster.Open(szVirtualServerName);
				MSClusterLib.ClusResourcesClass clusResClass = (MSClusterLib.ClusResourcesClass)MyCluster.Resources;
				MSClusterLib.ClusResourceClass clusRes;

				//
				//  Iterate over all Resources,
				//  Find the one w/ the name of the VirtualSvrName
				//  Find the one w/ the NAME of the NETWORK NAME resource.
				//   use that NAME as the name of the server.
				for (int i=0; i < clusResClass.Count; i++)
				{
					// Cluster collections are 1-based, hence i+1, j+1 and k+1.
					clusRes = (MSClusterLib.ClusResourceClass)clusResClass[i+1];

					// Only System Attendant resources count; they are matched through their
					// Network Name dependency.
					if (clusRes.TypeName.CompareTo(szExchVirtSvr) == 0)
					{
						for (int j=0; j < ((MSClusterLib.ISClusResDependencies)clusRes.Dependencies).Count; j++)
						{
							if (((MSClusterLib.ISClusResource)((MSClusterLib.ISClusResDependencies)clusRes.Dependencies)[j+1]).TypeName.CompareTo("Network Name") == 0)
							{
								for (int k=0; k < ((MSClusterLib.ISClusProperties)((MSClusterLib.ISClusResource)((MSClusterLib.ISClusResDependencies)clusRes.Dependencies)[j+1]).PrivateProperties).Count; k++)
								{
									MSClusterLib.ClusPropertyClass aClusterProp = (MSClusterLib.ClusPropertyClass)((MSClusterLib.ISClusProperties)((MSClusterLib.ISClusResource)((MSClusterLib.ISClusResDependencies)clusRes.Dependencies)[j+1]).PrivateProperties)[k+1];
									if (aClusterProp.Name.CompareTo("Name")== 0)
									{
										string szTmp = (string)aClusterProp.Value;
										// Network names are compared without regard to case.
										if (szTmp.ToUpper() == szVirtualServerName.ToUpper())
										{
											Console.WriteLine("Owner is:" + ((MSClusterLib.ISClusNode) clusRes.OwnerNode).Name);
											bFoundResource = true;
											szConnectToServerName = ((MSClusterLib.ISClusNode)clusRes.OwnerNode).Name;
											return 0;
										}
									}
								}
							}
						}
					}
				}

				if (! bFoundResource)
				{
					szConnectToServerName = null;
					return 0;
				}
			}
			catch (UnauthorizedAccessException e)
			{
				// Only the log file gets these failures, not the console.
				Log.WriteLogOnly(1, "getClusterNodeOwnerName Exception occurred: " + e.ToString());
				return -1;
			}
			catch ( System.Runtime.InteropServices.COMException e )
			{
				Log.WriteLogOnly(1, "Clustered instance: not connected to a cluster.");
				Log.WriteLogOnly(1, "Exception occurred: " + e.ToString());
				return -1;
			}
			catch (Exception e)
			{
				Log.WriteLogOnly(1, "Exception occurred: " + e.ToString());
				return -1;
			}
			// we are NOT clustered
			return 0;
		}


		public static void MakeSureRepositoryExists()
		{
			// RepPath, like InstallPath, is expected to end in a backslash because "Repository" is
			// appended directly.
			String strRepositoryPath = (string) Microsoft.Win32.Registry.GetValue (
				@"HKEY_LOCAL_MACHINE\SOFTWARE\ZENTETRA\RM_Exchange", 
				"RepPath", 
				null);

			// On first use RepPath is seeded from InstallPath and stored, so later calls take the
			// else branch.
			if( strRepositoryPath == null )
			{
				// Needs to be created, and path needs to be set.
				strRepositoryPath = (string) Microsoft.Win32.Registry.GetValue (
					@"HKEY_LOCAL_MACHINE\SOFTWARE\ZENTETRA\RM_Exchange", 
					"InstallPath", 
					null);
            
				// Set the RepPath key.
				Microsoft.Win32.Registry.SetValue(
					@"HKEY_LOCAL_MACHINE\SOFTWARE\ZENTETRA\RM_Exchange", 
					"RepPath", 
					strRepositoryPath);

				// Create the directory.
				Directory.CreateDirectory( strRepositoryPath+"Repository" );
			}
			else if ( ! Directory.Exists( strRepositoryPath+"Repository" ) )
			{
				// Recreate the directory.
				Directory.CreateDirectory( strRepositoryPath+"Repository" );
			}
		}
	}
}
