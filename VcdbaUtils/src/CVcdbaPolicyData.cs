/*
 * Holds an integer limit and a deletion flag as public fields.
 */
using System;

public class CVcdbaPolicyData
{
    public int iMaxVC;
    public bool bDeleteOldVC;

    public CVcdbaPolicyData()
    {
    }
    public void Dispose()
    {
        System.GC.SuppressFinalize(this);
    }
}
