// Stand-in for the PowerShell hosting API (System.Management.Automation), with only the types and
// members EMSAssembly calls: a runspace configured with a snap-in, a pipeline of commands with
// parameters, its results as PSObjects with properties, and its error reader. The one snap-in here
// is Exchange's (ExchangeSnapIn.cs); it has no script language and runs no other cmdlet.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace System.Management.Automation
{
	public class PSPropertyInfo
	{
		public string Name;
		public object Value;
	}

	public class PSMemberInfoCollection<T> where T : PSPropertyInfo
	{
		internal List<T> aMembers = new List<T>();

		// A name the object lacks gives null, as in the shell.
		public T this[string szName]
		{
			get { return aMembers.Find(m => string.Compare(m.Name, szName, true) == 0); }
		}
	}

	public class PSObject
	{
		public readonly PSMemberInfoCollection<PSPropertyInfo> Properties = new PSMemberInfoCollection<PSPropertyInfo>();
	}

	public struct SwitchParameter
	{
		public bool IsPresent;

		public SwitchParameter(bool bIsPresent)
		{
			IsPresent = bIsPresent;
		}
	}

	// A cmdlet's non-terminating error, as it reaches the pipeline's error reader.
	public class ErrorRecord
	{
		public readonly Exception Exception;
		public readonly string FullyQualifiedErrorId;

		public ErrorRecord(Exception exception, string szErrorId)
		{
			Exception = exception;
			FullyQualifiedErrorId = szErrorId;
		}

		public override string ToString()
		{
			return Exception.Message;
		}
	}

	public class CommandNotFoundException : Exception
	{
		public CommandNotFoundException(string szMessage) : base(szMessage)
		{
		}
	}
}

namespace System.Management.Automation.Runspaces
{
	public class PSSnapInException : Exception
	{
	}

	public class RunspaceConfiguration
	{
		internal List<string> aSnapIns = new List<string>();

		public static RunspaceConfiguration Create()
		{
			return new RunspaceConfiguration();
		}

		public void AddPSSnapIn(string szName, out PSSnapInException warning)
		{
			warning = null;
			aSnapIns.Add(szName);
		}
	}

	public static class RunspaceFactory
	{
		public static Runspace CreateRunspace(RunspaceConfiguration runspaceConfiguration)
		{
			return new Runspace(runspaceConfiguration);
		}
	}

	public class Runspace : IDisposable
	{
		internal RunspaceConfiguration rsConfig;

		internal Runspace(RunspaceConfiguration rsConfig)
		{
			this.rsConfig = rsConfig;
		}

		public void Open()
		{
		}

		public Pipeline CreatePipeline()
		{
			return new Pipeline(this);
		}

		public void Dispose()
		{
		}
	}

	public class CommandParameter
	{
		public readonly string Name;
		public readonly object Value;

		public CommandParameter(string szName) : this(szName, null)
		{
		}

		public CommandParameter(string szName, object oValue)
		{
			Name = szName;
			Value = oValue;
		}
	}

	public class Command
	{
		public readonly string CommandText;
		public readonly Collection<CommandParameter> Parameters = new Collection<CommandParameter>();

		public Command(string szCommand)
		{
			CommandText = szCommand;
		}

		// The value of a parameter given with or without its dash, in any case; null when absent.
		internal string Parameter(string szName)
		{
			foreach (CommandParameter p in Parameters)
				if (string.Compare(p.Name.TrimStart('-'), szName, true) == 0)
					return Convert.ToString(p.Value);
			return null;
		}
	}

	// Reading takes the objects out: Count is what is still there to read.
	public class PipelineReader<T>
	{
		internal Queue<T> qItems = new Queue<T>();

		public int Count
		{
			get { return qItems.Count; }
		}

		public Collection<T> ReadToEnd()
		{
			Collection<T> aItems = new Collection<T>();
			while (qItems.Count > 0)
				aItems.Add(qItems.Dequeue());
			return aItems;
		}
	}

	public class Pipeline
	{
		private Runspace runspace;
		public readonly Collection<Command> Commands = new Collection<Command>();
		public readonly PipelineReader<object> Error = new PipelineReader<object>();

		internal Pipeline(Runspace runspace)
		{
			this.runspace = runspace;
		}

		// Runs the commands one after the other; the results are the last one's output. A command
		// that no added snap-in holds ends the run with CommandNotFoundException.
		public Collection<PSObject> Invoke()
		{
			Collection<PSObject> aResults = new Collection<PSObject>();
			foreach (Command cmd in Commands)
			{
				if (!runspace.rsConfig.aSnapIns.Contains(ExchangeSnapIn.szName) || !ExchangeSnapIn.Holds(cmd.CommandText))
					throw new CommandNotFoundException("The term '" + cmd.CommandText + "' is not recognized as a cmdlet.");
				aResults = ExchangeSnapIn.Invoke(cmd, Error.qItems);
			}
			return aResults;
		}
	}
}
