/*
 * Gives unmanaged COM clients the shell's storage-group, database, mount and copy-status calls
 * through an interface pinned to a fixed GUID.
 */
using System;
using System.Runtime.InteropServices;

namespace EMSAssembly
{
	/// <summary>
	/// What COM clients see of ExchangeManagementShell (its class interface is None): its public
	/// methods.
	/// </summary>
	[ComVisible(true)]
	[Guid("D6517E17-AF72-4D2C-B32F-6BF453CC3191")]
	public interface IExchangeManagementShell
	{
		/// <summary>
		/// COM binds these members by their place in the interface's vtable, so adding, removing or
		/// reordering any of them breaks clients already compiled against this GUID.
		/// </summary>
		structStorageGroup[] GetStorageGroupDetails(string bstrExchangeServer, string bstrStorageGroup);
		structStorageGroup[] GetStorageGroups(string bstrExchangeServer);
		structMailboxDatabase[] GetMailboxDatabases(string bstrExchangeServer, string bstrStorageGroup);
		structPublicFolderDatabase[] GetPublicFolderDatabases(string bstrExchangeServer, string bstrStorageGroup);
		int MountDatabase(string bstrExchangeServer, string bstrStorageGroup, string bstrMailboxStore);
		int DismountDatabase(string bstrExchangeServer, string bstrStorageGroup, string bstrMailboxStore);
		int GetItems(string bstrName);
		/// <summary>
		/// The name arrives as a pointer to a zero-terminated UTF-16 string, not as the BSTR that
		/// the other string arguments take.
		/// </summary>
		int PrintHi([MarshalAs(UnmanagedType.LPWStr)] string name);
		void InputExchangeName(string test);
		string GetStorageGroupCopyStatus(string bstrExchangeServer, string bstrStorageGroup);
		string GetStorageGroupCopyPassiveNode(string bstrExchangeServer, string bstrStorageGroup, ref string szPassiveNode);
		string GetStorageGroupCopyActiveNode(string bstrExchangeServer, ref string szActiveNode);
		string GetStorageGroupPassiveNode(string bstrExchangeServer, string bstrStorageGroup);
		string GetStorageGroupActiveNode(string bstrExchangeServer);
	}
}
