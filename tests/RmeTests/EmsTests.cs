/*
 * Checks ExchangeManagementShell against the organisation data in Exchange.xml. The constructor
 * deletes the working copy under Rme.Install; xUnit builds a new instance for each test, so no
 * test sees another's edits. Tests that need odd data write an edited copy of Rme.Bin's
 * Exchange.xml there before they query. Most results are joined with '|' into one string, so one
 * Equal shows every field. A group or database that does not exist gives an empty array, and a
 * property that cannot be read gives null.
 */
using System;
using System.IO;
using EMSAssembly;
using Xunit;

namespace RmeTests
{
	public class EmsTests
	{
		ExchangeManagementShell ems;

		public EmsTests()
		{
			File.Delete(Rme.Install + "Exchange.xml");	// a fresh copy of the organisation's data
			ems = new ExchangeManagementShell();
		}

		[Fact]
		public void StorageGroupsHaveTheirFoldersAndCopyFoldersOnlyWhenLocal()
		{
			structStorageGroup[] sgs = ems.GetStorageGroups(Rme.Host);
			Assert.Equal(new[] { "First Storage Group", "Second Storage Group" }, Array.ConvertAll(sgs, s => s.name));
			// First Storage Group has no local copy, so its copy log folder is empty, not null.
			Assert.Equal("", sgs[0].rep_logfileinfo);
			Assert.Equal(@"K:\LCR\Second Storage Group", sgs[1].rep_systemfileinfo);
			Assert.Equal(@"H:\Exchsrvr\Second Storage Group|E01|Local", sgs[1].logfileinfo + "|" + sgs[1].logfileprefix + "|" + sgs[1].replicated);
			structStorageGroup sg = ems.GetStorageGroupDetails("EXCMS1", "CCR Storage Group")[0];
			Assert.Equal(@"J:\Exchsrvr\CCR Storage Group|E02|Clustered", sg.systemfileinfo + "|" + sg.logfileprefix + "|" + sg.replicated);
			// The CCR group belongs to EXCMS1, so asking this host for it finds nothing.
			Assert.Empty(ems.GetStorageGroupDetails(Rme.Host, "CCR Storage Group"));
		}

		[Fact]
		public void StorageGroupsAreNullWhenAPropertyCannotBeRead()
		{
			// This first read uses the unedited data, which has two groups on this host.
			Assert.Equal(2, ems.GetStorageGroups(Rme.Host).Length);
			// Only the CCR group has the prefix E02, so removing that attribute breaks only
			// EXCMS1's groups.
			File.WriteAllText(Rme.Install + "Exchange.xml", File.ReadAllText(Rme.Bin + "Exchange.xml").Replace(" LogFilePrefix=\"E02\"", ""));
			Assert.Null(ems.GetStorageGroupDetails("EXCMS1", "CCR Storage Group"));
			// One unreadable group makes the whole list for that server null, not just that entry.
			Assert.Null(ems.GetStorageGroups("EXCMS1"));
		}

		[Fact]
		public void DatabasesHaveTheirFilesStateAndLocalCopy()
		{
			structMailboxDatabase db = ems.GetMailboxDatabases(Rme.Host, "Second Storage Group")[0];
			// The third and fourth fields are status (mounted) and haslocalcopy; the last is the
			// database's path in the local copy folder.
			Assert.Equal(@"Second Mailbox Database|G:\Exchsrvr\Second Storage Group\Second Mailbox Database.edb|true|true|K:\LCR\Second Storage Group\Second Mailbox Database.edb",
				string.Join("|", db.name, db.databasefilepath, db.status, db.haslocalcopy, db.rep_databasefilepath));
			structPublicFolderDatabase pf = ems.GetPublicFolderDatabases(Rme.Host, "First Storage Group")[0];
			Assert.Equal(@"Public Folder Database|E:\Exchsrvr\First Storage Group\Public Folder Database.edb|true|false|",
				string.Join("|", pf.name, pf.databasefilepath, pf.status, pf.haslocalcopy, pf.rep_databasefilepath));
			// A group without a public folder database gives an empty array.
			Assert.Empty(ems.GetPublicFolderDatabases(Rme.Host, "Second Storage Group"));
		}

		[Fact]
		public void DismountAndMountChangeTheStateAndAnUnknownDatabaseCountsAsOneError()
		{
			Assert.Equal(0, ems.DismountDatabase("EXCMS1", "CCR Storage Group", "CCR Mailbox Database"));
			Assert.Equal("false", ems.GetMailboxDatabases("EXCMS1", "CCR Storage Group")[0].status);
			Assert.Equal(0, ems.MountDatabase("EXCMS1", "CCR Storage Group", "CCR Mailbox Database"));
			Assert.Equal("true", ems.GetMailboxDatabases("EXCMS1", "CCR Storage Group")[0].status);
			// An unknown database counts as one error, for mount as well as dismount.
			Assert.Equal(1, ems.MountDatabase(Rme.Host, "First Storage Group", "No Such Database"));
			Assert.Equal(1, ems.DismountDatabase(Rme.Host, "First Storage Group", "No Such Database"));
			// The message is looked for across all EMS_*.log files in the log folder.
			string szLog = string.Join("\n", Array.ConvertAll(Directory.GetFiles(Rme.Install + "log", "EMS_*.log"), File.ReadAllText));
			Assert.Contains("Could not mount database " + Rme.Host + " due to error The database \"" + Rme.Host + @"\First Storage Group\No Such Database"" was not found.", szLog);
		}

		[Fact]
		public void MountTakesTheDatabaseOfItsServerAndGroupWhenAnotherHasItsName()
		{
			// After the replace, the CCR database has the same name as another database, "Mailbox
			// Database".
			File.WriteAllText(Rme.Install + "Exchange.xml", File.ReadAllText(Rme.Bin + "Exchange.xml").Replace("CCR Mailbox Database", "Mailbox Database"));
			Assert.Equal(0, ems.DismountDatabase("EXCMS1", "CCR Storage Group", "Mailbox Database"));
			Assert.Equal(0, ems.MountDatabase("EXCMS1", "CCR Storage Group", "Mailbox Database"));
			// The status read back from the CCR group shows that mount acted on the database of
			// the given server and group.
			Assert.Equal("true", ems.GetMailboxDatabases("EXCMS1", "CCR Storage Group")[0].status);
		}

		[Fact]
		public void CopyStatusAndPassiveNodeComeFromTheCopyStatusOrNull()
		{
			// Starting from "none" shows that the call writes the passive node into the ref
			// argument.
			string szPassive = "none";
			Assert.Equal("Healthy", ems.GetStorageGroupCopyPassiveNode("EXCMS1", "CCR Storage Group", ref szPassive));
			Assert.Equal(Rme.Host, szPassive);
			Assert.Equal(Rme.Host, ems.GetStorageGroupPassiveNode("EXCMS1", "CCR Storage Group"));
			Assert.Equal("Healthy", ems.GetStorageGroupCopyStatus(Rme.Host, "Second Storage Group"));
			Assert.Null(ems.GetStorageGroupCopyStatus(Rme.Host, "First Storage Group"));
			szPassive = "none";
			// For a group with no copy, the call returns null and leaves the ref argument as it
			// was.
			Assert.Null(ems.GetStorageGroupCopyPassiveNode(Rme.Host, "First Storage Group", ref szPassive));
			Assert.Equal("none", szPassive);
			Assert.Null(ems.GetStorageGroupPassiveNode(Rme.Host, "No Such Group"));
		}

		[Fact]
		public void ActiveNodeIsTheClusterOwnerOrNullWhenNotClustered()
		{
			Assert.Equal(Rme.Host, ems.GetStorageGroupActiveNode("EXCMS1"));
			Assert.Null(ems.GetStorageGroupActiveNode(Rme.Host));
			string szActive = "none";
			Assert.Equal("Healthy", ems.GetStorageGroupCopyActiveNode(Rme.Host, ref szActive));
			// For a server that is not clustered, the call still returns a status but sets the
			// active node to null.
			Assert.Null(szActive);
		}
	}
}
