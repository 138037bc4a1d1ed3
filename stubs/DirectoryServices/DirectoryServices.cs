// Stand-in for System.DirectoryServices (ADSI), in an assembly of its own name: only the types and
// members that RmExchReg (003) and RmExch (005) call. On Windows the serverless paths they bind
// ("LDAP://RootDSE", "LDAP://<DN>") go to the domain controller; here they go through Mono's
// Novell.Directory.Ldap to the server the program's .config names: appSettings "LdapHost" and
// "LdapPort" (the environment variable RME_LDAP_PORT overrides the port; the tests set it). Binds
// are anonymous, and values come back as the server gives them: strings.
using System.Collections;
using System.Collections.Specialized;
using System.Configuration;
using Novell.Directory.Ldap;

namespace System.DirectoryServices
{
	public enum SearchScope { Base, OneLevel, Subtree }

	public class DirectoryEntry
	{
		internal string szDN;
		private PropertyCollection properties;

		public DirectoryEntry(string szPath)
		{
			// The root DSE is the entry with the empty DN.
			szDN = szPath.Substring("LDAP://".Length);
			if (szDN == "RootDSE") szDN = "";
		}

		/// <summary>Read from the server at first use, as ADSI binds at first use.</summary>
		public PropertyCollection Properties
		{
			get
			{
				if (properties == null)
					properties = new PropertyCollection((LdapEntry)Search(szDN, SearchScope.Base, "(objectClass=*)", null)[0]);
				return properties;
			}
		}

		public void Close()
		{
		}

		internal static ArrayList Search(string szBase, SearchScope scope, string szFilter, string[] aszAttrs)
		{
			LdapConnection conn = new LdapConnection();
			conn.Connect(ConfigurationManager.AppSettings["LdapHost"],
				int.Parse(Environment.GetEnvironmentVariable("RME_LDAP_PORT") ?? ConfigurationManager.AppSettings["LdapPort"]));
			try
			{
				ArrayList aryEntries = new ArrayList();
				LdapSearchResults results = conn.Search(szBase, (int)scope, szFilter, aszAttrs, false);
				while (results.hasMore())
					aryEntries.Add(results.next());
				return aryEntries;
			}
			finally
			{
				conn.Disconnect();
			}
		}

		internal static string[] Values(LdapEntry entry, string szName)
		{
			LdapAttribute attr = entry.getAttribute(szName);
			return attr == null ? new string[0] : attr.StringValueArray;
		}
	}

	public class PropertyCollection
	{
		private LdapEntry entry;
		internal PropertyCollection(LdapEntry e) { entry = e; }
		public PropertyValueCollection this[string szName] { get { return new PropertyValueCollection(DirectoryEntry.Values(entry, szName)); } }
	}

	public class PropertyValueCollection
	{
		private string[] aszValues;
		internal PropertyValueCollection(string[] a) { aszValues = a; }

		/// <summary>As ADSI gives it: null without a value, the value alone, or an array of several.</summary>
		public object Value { get { return aszValues.Length == 0 ? null : aszValues.Length == 1 ? aszValues[0] : (object)aszValues; } }
	}

	public class DirectorySearcher
	{
		private DirectoryEntry searchRoot;
		public string Filter { get; set; } = "(objectClass=*)";
		public SearchScope SearchScope { get; set; } = SearchScope.Subtree;
		public StringCollection PropertiesToLoad { get; } = new StringCollection();

		public DirectorySearcher(DirectoryEntry root) { searchRoot = root; }

		public SearchResultCollection FindAll()
		{
			string[] aszAttrs = null;
			if (PropertiesToLoad.Count > 0)
			{
				aszAttrs = new string[PropertiesToLoad.Count];
				PropertiesToLoad.CopyTo(aszAttrs, 0);
			}
			return new SearchResultCollection(DirectoryEntry.Search(searchRoot.szDN, SearchScope, Filter, aszAttrs));
		}

		public SearchResult FindOne()
		{
			SearchResultCollection results = FindAll();
			return results.Count == 0 ? null : results[0];
		}
	}

	public class SearchResultCollection : ReadOnlyCollectionBase
	{
		internal SearchResultCollection(ArrayList aryEntries)
		{
			foreach (LdapEntry e in aryEntries)
				InnerList.Add(new SearchResult(e));
		}
		public SearchResult this[int i] { get { return (SearchResult)InnerList[i]; } }
	}

	public class SearchResult
	{
		private LdapEntry entry;
		internal SearchResult(LdapEntry e) { entry = e; }
		public ResultPropertyCollection Properties { get { return new ResultPropertyCollection(entry); } }
		public DirectoryEntry GetDirectoryEntry() { return new DirectoryEntry("LDAP://" + entry.DN); }
	}

	public class ResultPropertyCollection
	{
		private LdapEntry entry;
		internal ResultPropertyCollection(LdapEntry e) { entry = e; }
		public ResultPropertyValueCollection this[string szName] { get { return new ResultPropertyValueCollection(DirectoryEntry.Values(entry, szName)); } }
	}

	public class ResultPropertyValueCollection
	{
		private string[] aszValues;
		internal ResultPropertyValueCollection(string[] a) { aszValues = a; }
		public object this[int i] { get { return aszValues[i]; } }
	}
}
