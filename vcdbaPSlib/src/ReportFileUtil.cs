/*
 * Wraps one FileStream at a time for reading or writing raw bytes. An Open call creates the stream
 * and its reader or writer, the Read or Write call uses it, and the matching Close releases both.
 */
using System;
using System.IO;

namespace vcdbaPSlib
{
    public class ReportFileUtil
    {
        public FileStream fs;
        private BinaryReader binReader;
        private BinaryWriter binWriter;
        
        public bool OpenReadDataFile(string sPath, ref long lFileSize)
		{
			try
			{
                if (!File.Exists(sPath))
                {
                    return false;
                }
				fs = new FileStream(sPath, FileMode.Open, FileAccess.Read);
				binReader = new BinaryReader(fs);
                lFileSize = fs.Length;
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}
		
		
		public bool OpenWriteDataFile(string sPath)
		{
			try
			{
                if (File.Exists(sPath))
                {
                    return false;
                }
				// FileMode.CreateNew never overwrites a file, and the existence check above
				// already returns false for an existing one.
				fs = new FileStream(sPath, FileMode.CreateNew);
				binWriter = new BinaryWriter(fs);
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}

		public byte[] ReadDataStream(long lDataSize)
		{
            // lDataSize is cast to int for BinaryReader.ReadBytes, so the size must fit in an int.
            return binReader.ReadBytes((int)lDataSize);
		}
        public void WriteDataStream(byte[] pData)
        {
            binWriter.Write(pData);
        }
        public void CloseReadDataFile()
        {
            binReader.Close();
            fs.Close();
        }
        public void CloseWriteDataFile()
        {
            binWriter.Close();
            fs.Close();
        }
	}
}
