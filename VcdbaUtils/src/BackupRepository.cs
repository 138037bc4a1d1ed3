using System;
using System.Runtime.InteropServices;
using System.Xml;
using System.Runtime.CompilerServices;

#pragma warning disable 618, 612

public class BackupRepository
{
    private XmlDocument xmldoc = null;
    private string strRepPath;
    public BackupRepository()
    {
        xmldoc = new XmlDocument();
    }
    public BackupRepository(string szRepPath) : this()
    {
        strRepPath = szRepPath;
        xmldoc.Load(szRepPath);
    }

    //list backup repository
    public unsafe void listBackup()
    {
        // The absolute XPath starts at the document root, so it needs the repository file given
        // to the constructor; otherwise DocumentElement is null and this throws.
        XmlNodeList backupList = xmldoc.DocumentElement.SelectNodes("/Servers/Server/StorageGroup/Snapshot/Backup");
        Console.WriteLine("\nSnapshot Timestamp  Backup Timestamp  Exchange Server  Storage Group  Master Server");
        Console.WriteLine("------------------  ----------------  ---------------  -------------  -------------");

        // Columns come from positions, not names: the first child of Snapshot, StorageGroup and
        // Server, the first child of Backup, and its fourth child as master server. Reordering
        // child elements in the repository shifts the columns.
        foreach (XmlNode node in backupList)
        {
            Console.WriteLine("{0,-18:c}  {1,-16:c}  {2,-15:c}  {3,-13:c}  {4,-13}",
                node.ParentNode.FirstChild.InnerText,
                node.FirstChild.InnerText,
                node.ParentNode.ParentNode.ParentNode.FirstChild.InnerText,
                node.ParentNode.ParentNode.FirstChild.InnerText,
                node.FirstChild.NextSibling.NextSibling.NextSibling.InnerText);
        }
    }

    /// <summary>
    /// Marshals a managed string
    /// to an unmanaged block of memory
    /// </summary>
    public static unsafe void MarshalString(String s, UInt16 **os)  
    {     
        IntPtr ip = System.Runtime.InteropServices.Marshal.StringToHGlobalUni(s);
        UInt16 * source = (UInt16*)ip.ToPointer();
        UInt32 size = (UInt32) s.Length;
        // Byte size of the copy, counting the terminator: 5 chars gives (5+1)<<1 = 12 bytes.
        size = (size >= int.MaxValue ? UInt32.MaxValue : (size + 1) << 1);
        UInt16 * current = source;
        UInt16 * dest = (UInt16*)System.Runtime.InteropServices.Marshal.AllocHGlobal(new IntPtr((long)size)).ToPointer();
        *os = dest;
        short buffer;

        // Copies 16-bit units up to and including the zero terminator that StringToHGlobalUni
        // appends.
        do
        {
            buffer = *(Int16 *)current;
            *(Int16 *)dest = buffer;
            current++;
            dest++;
        }while (buffer != 0);
        // Frees only the temporary source block; the copy at *os is the caller's to free.
        IntPtr ptrStr = new IntPtr(source);
        System.Runtime.InteropServices.Marshal.FreeHGlobal( ptrStr );
    }
    public static unsafe void MarshalString(String s, AnsiBuffer* os)  
    {     
        IntPtr ip = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(s);
        SByte * source = (SByte*)ip.ToPointer();
        // AnsiBuffer.Assign takes the bytes before the source block is freed below, so it must
        // copy them and not keep the pointer.
        AnsiBuffer.Assign(os, source);
        IntPtr ptrStr = new IntPtr(source);
        System.Runtime.InteropServices.Marshal.FreeHGlobal( ptrStr );
    }
    //accessor for strRepPath
    public string get_strRepPath()
    {
        return strRepPath;
    }
}
#pragma warning restore 618, 612
