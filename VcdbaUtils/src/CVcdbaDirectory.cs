using System;
using System.Collections;
using System.IO;

public class CVcdbaDirectory
{
    private string m_sDirPath;
    private DirectoryInfo m_di;

    public CVcdbaDirectory(string sDirPath)
    {
        m_sDirPath = sDirPath;
        m_di = new DirectoryInfo(sDirPath);
    }

    /// <summary>
    /// Bubble sort by LastAccessTime, oldest first; every item must be a FileInfo or the cast
    /// throws. An empty list returns at once.
    /// </summary>
    public void Sort(ArrayList foundFiles)
    {
        int iLen = foundFiles.Count;
        if (iLen == 0)
            return;

        // Each pass moves the newest file left in the range to position iLenCounter, so the inner
        // loop can stop one place earlier each pass.
        for (int iLenCounter = (iLen - 1); iLenCounter > 0; iLenCounter--)
        {
            for (int iIndex = 0; iIndex < (iLenCounter); iIndex++)
            {
                FileInfo fileInfoCurr = (FileInfo)foundFiles[iIndex];

                FileInfo fileInfoNext = (FileInfo)foundFiles[iIndex + 1];

                DateTime dateCurrMax = fileInfoNext.LastAccessTime;

                // Compare the files, if out of order, swap them
                if (fileInfoCurr.LastAccessTime > dateCurrMax)
                {
                    foundFiles[iIndex] = fileInfoNext;
                    foundFiles[iIndex + 1] = fileInfoCurr;
                }
            }
        }
    }

    /// <summary>
    /// Delete the directories passed in - families
    /// passed in IF they contain no children
    /// </summary>
    public bool DeleteFamilyIfOnlyChild()
    {

        // Deletes the parent when this directory is its only child and it holds no files;
        // otherwise deletes only this directory. Always returns true, and IO errors from Delete
        // pass to the caller.
        DirectoryInfo dirInfoParent = m_di.Parent;
        if (dirInfoParent != null)
        {
            bool bChildDirExists = false;
            bool bChildFileExists = false;
            DirectoryInfo[] childDirs = dirInfoParent.GetDirectories();
            FileInfo[] childFiles = dirInfoParent.GetFiles();
            // Greater than one, because this directory itself is always counted among the parent's
            // children.
            if (childDirs.Length > 1)
            {
                bChildDirExists = true;
            }
            if (childFiles.Length > 0)
            {
                bChildFileExists = true;
            }

            // NOTE: The folder that is being deleted along with
            //       the mount point will be the only child here,
            //       therefore we have to confirm it is the only
            //       child by counting > 1. Logfiles are never
            //       present in this folder so we do no checking
            //       for them.

            if (bChildDirExists == false && bChildFileExists == false)
            {
                // Only when the root file and dir do not match delete the parent
                if (string.Compare(dirInfoParent.Name, dirInfoParent.Root.Name) != 0)
                    dirInfoParent.Delete(true);
            }
            else
            {
                // Only when the root file and dir do not match delete the dir
                if (string.Compare(m_di.Name, m_di.Root.Name) != 0)
                    m_di.Delete(true);
            }
        }
        else
        {
            // Only when the root file and dir do not match delete the dir
            if (string.Compare(m_di.Name, m_di.Root.Name) != 0)
                m_di.Delete(true);
        }
        return true;
    }
    public void Dispose()
    {
        System.GC.SuppressFinalize(this);
    }
};
