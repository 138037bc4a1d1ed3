/*
 * Two field-only data holders: three strings with a flag, and two strings.
 */
#region Using directives

using System;

#endregion

public class CVcdbaNBUConfigData
{
    public String MasterSrvrName;
    public string NBUPolicy;
    public string NBUFullSchedule;
    public bool bRemoveVC;

    public CVcdbaNBUConfigData()
    {
    }
    /// <summary>
    /// Frees nothing; it only suppresses finalization, and neither class declares a finalizer.
    /// </summary>
    public void Dispose()
    {
        System.GC.SuppressFinalize(this);
    }
}

public class CVcdbaClusterData
{
    public String ExchangeServer;
    public String ComputerName;

    public CVcdbaClusterData()
    {
    }
    public void Dispose()
    {
        System.GC.SuppressFinalize(this);
    }
}
