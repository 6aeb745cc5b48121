/*
 * Keeps one URL and stores it as a single line of a code page 932 text file, which LoadFile reads
 * back; both methods report any exception as false instead of throwing.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.Serialization.Formatters.Binary;

namespace YFLSpooler
{
    [Serializable]
    public class SpoolData
    {
        public string URL;

        public SpoolData() {}

        public bool SaveFile(string fileName)
        {
            try
            {
                // Passing false overwrites any existing file of that name instead of appending.
                using (StreamWriter wr = new StreamWriter(fileName, false, Encoding.GetEncoding(932)))
                {
                    wr.WriteLine(URL);

                    wr.Flush();
                }

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public bool LoadFile(string fileName)
        {
            try
            {
                StreamReader rd = new StreamReader(fileName, Encoding.GetEncoding(932));

                // Only the first line is read; an empty file leaves URL null yet still returns
                // true.
                URL = rd.ReadLine();
                
                rd.Close();

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
    }

}
