using System;
using System.Runtime.InteropServices;

/// <summary>
/// An unmanaged ANSI string that BackupRepository.MarshalString fills; Assign copies the
/// zero-terminated bytes into a block of its own, since the caller frees the source.
/// </summary>
public unsafe struct AnsiBuffer
{
    public sbyte* pData;

    public static void Assign(AnsiBuffer* os, sbyte* source)
    {
        int iLength = 0;
        while (source[iLength] != 0)
            iLength++;
        sbyte* dest = (sbyte*)Marshal.AllocHGlobal(iLength + 1).ToPointer();
        for (int i = 0; i <= iLength; i++)
            dest[i] = source[i];
        os->pData = dest;
    }
}
