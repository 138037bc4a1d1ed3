// Stand-in for MSClusterLib, the COM classes of the Windows cluster service, with the members that
// Utilities.getClusterNodeOwnerName walks. Clusters come from Cluster.xml beside this assembly
// (@HOST@ there is read as this machine's name); Open of a name that is no cluster's throws a
// COMException, as on a machine that is not clustered.
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;

namespace MSClusterLib
{
	public interface ISClusNode
	{
		string Name { get; }
	}

	public interface ISClusProperties
	{
		int Count { get; }
		object this[object varIndex] { get; }
	}

	public interface ISClusResource
	{
		string TypeName { get; }
		object PrivateProperties { get; }
	}

	public interface ISClusResDependencies
	{
		int Count { get; }
		object this[object varIndex] { get; }
	}

	// The collections of the cluster service count from 1.
	public class ClusCollection : ISClusProperties, ISClusResDependencies
	{
		protected ArrayList aItems = new ArrayList();

		public int Count
		{
			get { return aItems.Count; }
		}

		public object this[object varIndex]
		{
			// Only numbers index here: in this stub a name such as a property's gives a
			// FormatException, while the cluster service's collections also take an item's name.
			get { return aItems[Convert.ToInt32(varIndex) - 1]; }
		}

		internal void Add(object oItem)
		{
			aItems.Add(oItem);
		}
	}

	public class ClusResourcesClass : ClusCollection
	{
	}

	public class ClusPropertyClass
	{
		private string szName;
		private object oValue;

		internal ClusPropertyClass(string szName, object oValue)
		{
			this.szName = szName;
			this.oValue = oValue;
		}

		public string Name
		{
			get { return szName; }
		}

		public object Value
		{
			get { return oValue; }
		}
	}

	public class ClusNodeClass : ISClusNode
	{
		private string szName;

		internal ClusNodeClass(string szName)
		{
			this.szName = szName;
		}

		public string Name
		{
			get { return szName; }
		}
	}

	public class ClusResourceClass : ISClusResource
	{
		internal XmlElement xmlResource;
		internal ClusCollection cDependencies = new ClusCollection();
		private ClusCollection cProperties = new ClusCollection();

		internal ClusResourceClass(XmlElement xmlResource)
		{
			this.xmlResource = xmlResource;
			foreach (XmlElement xmlProperty in xmlResource.SelectNodes("Property"))
				cProperties.Add(new ClusPropertyClass(xmlProperty.GetAttribute("Name"), xmlProperty.GetAttribute("Value")));
		}

		public string Name
		{
			get { return xmlResource.GetAttribute("Name"); }
		}

		public string TypeName
		{
			get { return xmlResource.GetAttribute("Type"); }
		}

		public object PrivateProperties
		{
			get { return cProperties; }
		}

		public object Dependencies
		{
			get { return cDependencies; }
		}

		public object OwnerNode
		{
			get { return new ClusNodeClass(xmlResource.GetAttribute("Owner")); }
		}
	}

	public class ClusterClass
	{
		private ClusResourcesClass cResources;

		public void Open(string bstrClusterName)
		{
			XmlDocument xmlClusters = new XmlDocument();
			xmlClusters.LoadXml(File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(ClusterClass).Assembly.Location), "Cluster.xml")).Replace("@HOST@", Environment.MachineName));
			foreach (XmlElement xmlCluster in xmlClusters.DocumentElement.SelectNodes("Cluster"))
			{
				bool bMatch = string.Compare(xmlCluster.GetAttribute("Name"), bstrClusterName, true) == 0;
				foreach (XmlElement xmlName in xmlCluster.SelectNodes("Resource[@Type='Network Name']/Property[@Name='Name']"))
					bMatch |= string.Compare(xmlName.GetAttribute("Value"), bstrClusterName, true) == 0;
				if (!bMatch)
					continue;

				cResources = new ClusResourcesClass();
				Hashtable htByName = new Hashtable();
				foreach (XmlElement xmlResource in xmlCluster.SelectNodes("Resource"))
				{
					ClusResourceClass clusRes = new ClusResourceClass(xmlResource);
					htByName[clusRes.Name] = clusRes;
					cResources.Add(clusRes);
				}
				foreach (XmlElement xmlResource in xmlCluster.SelectNodes("Resource"))
				{
					foreach (XmlElement xmlDepends in xmlResource.SelectNodes("DependsOn"))
						((ClusResourceClass)htByName[xmlResource.GetAttribute("Name")]).cDependencies.Add(htByName[xmlDepends.InnerText]);
				}
				return;
			}
			throw new COMException("The cluster could not be found: " + bstrClusterName, unchecked((int)0x800706BA));
		}

		public object Resources
		{
			get { return cResources; }
		}
	}
}
