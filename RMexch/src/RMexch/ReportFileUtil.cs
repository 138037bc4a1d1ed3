using System;
using System.IO;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Lifetime;
using System.Security.Cryptography;
using vcdbaPSlib;

namespace RMexch
{
	/// <summary>
	/// This class is responsible for reading and writing api data streams. 
	/// </summary>
	class ReportFileUtil
    {
        FileStream fs = null;
        BinaryReader binReader = null;
        BinaryWriter binWriter = null;

        /// <summary>
        /// Open data file for read
        /// </summary>
        /// <param name="sPath">file path and name</param>
        /// <param name="lFileSize">receives the file size</param>
        /// <returns></returns>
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
                // The caller uses this length to bound ReadDataStream.
                lFileSize = fs.Length;  // avoiding reading too much !
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Open data file for write
        /// </summary>
        /// <param name="sPath">file path and name</param>
        /// <returns></returns>
        public bool OpenWriteDataFile(string sPath)
        {
            try
            {
                if (File.Exists(sPath))
                {
                    // An existing file is never overwritten. CreateNew also fails, and false is
                    // returned, if the file appears between the check and the open.
                    return false;    // do not allow write override
                }

                fs = new FileStream(sPath, FileMode.CreateNew);
                binWriter = new BinaryWriter(fs);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Read data stream from data report file.
        /// </summary>
        /// <param name="lDataSize">Data size of the data to be read.</param>
        public byte[] ReadDataStream(long lDataSize)
        {
            // The cast to int limits one read to int.MaxValue bytes. Fewer bytes come back when
            // the end of the file is reached first.
            return (binReader.ReadBytes((int)lDataSize));
        }

        /// <summary>
        /// Write data stream to data report file.
        /// </summary>
        /// <param name="pData">Data to be written.</param>
        public void WriteDataStream(byte[] pData)
        {
            binWriter.Write(pData);
        }

        /// <summary>
        /// Close file after usage.
        /// </summary>
        public void CloseReadDataFile()
        {
            binReader.Close();
            fs.Close();
        }

        /// <summary>
        /// Close file after usage.
        /// </summary>
        public void CloseWriteDataFile()
        {
            binWriter.Close();
            fs.Close();
        }
    }
}
