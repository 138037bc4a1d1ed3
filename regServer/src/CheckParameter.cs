using Microsoft.Win32;
using System;
using System.Runtime.CompilerServices;

namespace regServer
{
	/// <summary>
	/// Each check compares args.Length with the count the given switches imply. Any extra or
	/// missing token leads to the usage text.
	/// </summary>
	internal class CheckParameter
	{
		/// ============================
		/// PURPOSE: 		To check the parameter that caller input when -display exists.
		/// EXPECTED INPUT:
		/// 			 -display -s <ExchangeServerToUnregister>
		/// 				-s -> holding a space and than the server name
		/// ============================
		public static void CheckDisplayParameters(string[] args)
		{
			// The count starts at 1 for the command switch itself; "-s value" adds 2.
			int iReturnedParamNumber = 1;
			if (CheckParameter.hasCommandLineArgNonDashParam( args, "-s"))
			{
				iReturnedParamNumber = iReturnedParamNumber + 2;
			}

			if (args.Length != iReturnedParamNumber)
			{
				PrintUsage.PrintDisplayUsage();
			}
		}

		/// ============================
		/// PURPOSE: 		To check the parameter that caller input when -register exists.
		/// EXPECTED INPUT:
		/// 			 -register -s <ExchangeServer to register> 
		///						-g <Stage Group to be registered>
		/// 				-s -> holding a space and than the server name
		///					-g -> holding a space and than storage group ID that is going to be regisgered. For example, -g 1
		/// ============================
		public static void CheckRegisterParameters(string[] args)
		{
			// Exactly "-register -s x -g y" is accepted: five tokens.
			int iReturnedParamNumber = 5;

			if ((!CheckParameter.hasCommandLineArgNonDashParam( args, "-s")) ||
				(!CheckParameter.hasCommandLineArgNonDashParam( args, "-g")))
			{
				PrintUsage.PrintRegisterUsage();
			}

			if (args.Length != iReturnedParamNumber)
			{
				PrintUsage.PrintRegisterUsage();
			}
		}

		/// ============================
		/// PURPOSE: 		To check the parameter that caller input when -rescan exists.
		/// EXPECTED INPUT:
		/// 			 RmExchReg -rescan [-s <ExchangeServer>]
		///				RmExchReg -rescan [-verb [-all]]
		///							[-s ]		(optional)
		///								-s -> holding a space and than the server name
		///				RmExchReg -rescan [-verb [-all]]
		///					-all -> storage groups that are not valid in AD need to be re-scaned when -verb is set
		/// ============================
		public static void CheckRescanParameters(string[] args)
		{
			// 1 for the command, +2 for "-s value", +1 for -verb, +1 for -all. -all on its own
			// leads to the usage text.
			int iReturnedParamNumber = 1;
			if (CheckParameter.hasCommandLineArgNonDashParam( args, "-s"))
			{
				iReturnedParamNumber = iReturnedParamNumber + 2;
			}
			if (CheckParameter.hasCommandLineArg( args, "-verb"))
			{
				iReturnedParamNumber ++;
				if ( CheckParameter.hasCommandLineArg( args, "-all"))
				{
					iReturnedParamNumber ++;
				}
			}
			else if ( CheckParameter.hasCommandLineArg( args, "-all"))
			{
				PrintUsage.PrintRescanUsage();
			}

			if (args.Length != iReturnedParamNumber)
			{
				PrintUsage.PrintRescanUsage();
			}
		}

		/// ============================
		/// PURPOSE: 		To check the parameter that caller input when -unregister exists.
		/// EXPECTED INPUT:
		/// 			 -unregister -s <ExchangeServerToUnregister> [-g <Stage Group to be unregistered>] [-xml]
		/// 				-s -> holding a space and than the server name
		///					-g -> holding a space and than storage group ID that is going to be regisgered. (optional)
		///								For example, -g 1
		/// ============================
		public static void CheckUnregisterParameters(string[] args)
		{
			// Starts at 3 because "-s value" is required.
			int iReturnedParamNumber = 3;
			if (!CheckParameter.hasCommandLineArgNonDashParam( args, "-s"))
			{
				PrintUsage.PrintUnregisterUsage();
			}
			if (CheckParameter.hasCommandLineArgNonDashParam( args, "-g"))
			{
				iReturnedParamNumber = iReturnedParamNumber + 2;
			}

			if (CheckParameter.hasCommandLineArg(args, "-xml" ))
			{
				iReturnedParamNumber ++;
			}

			if (args.Length != iReturnedParamNumber)
			{
				PrintUsage.PrintUnregisterUsage();
			}
		}

		//-------------------------------------------
		//	-----	Fuctionss for the switches
		//-------------------------------------------

		/// ============================
		/// PURPOSE: 		To check whether parameter exist in the command line.
		/// ============================
		public static bool hasCommandLineArg( string[] args, string parameter )
		{
			// The comparison is ordinal and case-sensitive, so "-S" does not match "-s".
			int argsLength = args.GetLength( 0 );
			for( int j = 0; j < argsLength; j++ )
			{
				if( String.Equals( args[j], parameter ) )
				{
					return true;
				}
			}
			return false;
		}

		/// ============================
		/// PURPOSE: 		To check whether parameter specified and followed by its value in the command line.
		/// 				For example, -s <server> where "-s" is the parameter and "<server>" is 
		///					its assigned/specified value.
		/// ============================
		public static bool hasCommandLineArgNonDashParam( string[] args, string parameter )
		{
			int argsLength = args.GetLength( 0 );
			for( int j = 0; j < argsLength; j++ )
			{
				if( String.Equals( args[j], parameter ) && ((j+1) < argsLength))
				{
					if (args[j+1].StartsWith("-"))
					{
						return false;
					}

					return true;

				}
			}
			return false;
		}

		/// ============================
		/// PURPOSE: 		To get the value specified in the parameter which followed by its value in the command line.
		/// 				For example, -s <server> where "-s" is the parameter and "<server>" is 
		///					its assigned/specified value.
		/// ============================
		public static string getCommandLineArg( string[] args, string parameter )
		{
			int argsLength = args.GetLength( 0 );
			for( int j = 0; j < argsLength; j++ )
			{
				if( String.Equals( args[j], parameter ) && ((j+1) < argsLength))
				{
					return args[j+1];
				}
			}
			return null;
		}

	}  // enf of class
} // end of namespace
