/*
 * Carries one public string field; Dispose only suppresses finalization, releasing nothing.
 */
using System;

public class CVcdbaSnapshotIdData
{
    public String SnapshotSetID;

    public CVcdbaSnapshotIdData()
    {
    }
    public void Dispose()
    {
        System.GC.SuppressFinalize(this);
    }
}
