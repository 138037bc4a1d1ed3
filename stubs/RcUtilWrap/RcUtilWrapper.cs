// Stand-in for RcUtilWrap.RcUtilWrapper, the storage array's remote-copy utility. It answers from
// InServ.xml beside this assembly, which describes one array and this machine's drives. Remote copy
// is not licensed on it: CheckRCLicense always refuses, and nothing here passes that check.
using System;
using System.Collections;
using System.IO;
using System.Xml;

namespace RcUtilWrap
{
	public class RcUtilWrapper
	{
		private XmlDocument xmlInServ;

		public RcUtilWrapper(int nMode, string szServerName, string szUserName)
		{
			xmlInServ = new XmlDocument();
			try
			{
				xmlInServ.Load(Path.Combine(Path.GetDirectoryName(typeof(RcUtilWrapper).Assembly.Location), "InServ.xml"));
			}
			catch (Exception)
			{
				xmlInServ = null;
			}
		}

		public void SetRetryTimeOut(int nSeconds)
		{
		}

		// The array has no remote-copy licence.
		public int CheckRCLicense()
		{
			return 1;
		}

		public void ReloadRCGroupInformation()
		{
		}

		// Without a licence the array has no remote-copy groups to search or query.
		public bool SearchRCGroupNameByVVMember(string sVvName, int nOption, ref string sRCGroupName)
		{
			return false;
		}

		public bool QueryTargetVvListByRCGroup(string sRCGroupName, ref ArrayList arrTargetVvList)
		{
			return false;
		}

		public bool ValidateVvBasedVolByRCGroup(string sRCGroupName, ArrayList aVvNameList)
		{
			return false;
		}

		public bool QueryRCGroupStatus2(string sRCGroupName, int nOption, ref string sRCGroupState)
		{
			return false;
		}

		// The array's volume names of the drives, false when a drive is not one of its volumes.
		public bool GetVvNameListByDriveList(ArrayList aDrvList, ref ArrayList aVvNameList)
		{
			foreach (object oDrive in aDrvList)
			{
				XmlElement xmlDrive = FindDrive(oDrive.ToString());
				if (xmlDrive == null || xmlDrive.GetAttribute("Volume").Length == 0)
					return false;
				aVvNameList.Add(xmlDrive.GetAttribute("Volume"));
			}
			return true;
		}

		// The array's serial when every drive is one of its base volumes; -1 when the drives cannot
		// be enumerated, -8 for a local drive that is not a base volume, -2 for a drive that is not local.
		public int IsDriveBaseVolume(ArrayList aDrvList)
		{
			if (xmlInServ == null || aDrvList == null || aDrvList.Count == 0)
				return -1;
			foreach (object oDrive in aDrvList)
			{
				XmlElement xmlDrive = FindDrive(oDrive.ToString());
				if (xmlDrive == null)
					return -2;
				if (xmlDrive.GetAttribute("Volume").Length == 0)
					return -8;
			}
			return Convert.ToInt32(xmlInServ.DocumentElement.GetAttribute("Serial"));
		}

		private XmlElement FindDrive(string szDrive)
		{
			if (xmlInServ == null || szDrive.Length < 2)
				return null;
			string szLetter = szDrive.Substring(0, 2).ToUpper();
			foreach (XmlElement xmlDrive in xmlInServ.DocumentElement.SelectNodes("Drive"))
			{
				if (xmlDrive.GetAttribute("Letter").ToUpper() == szLetter)
					return xmlDrive;
			}
			return null;
		}
	}
}
