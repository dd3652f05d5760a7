using System;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;

namespace AlvoZa.Crm.JavascriptAudit.Common
{
    /// <summary>
    /// Zip Steam helper to make sense of the bytearray we get from CRM exportXmlCompressed call...
    /// </summary>
    public static class ZipStreamHelper
    {
        #region :: Constants ::

        /// <summary>
        /// Zip Stream size.
        /// </summary>
        private const int STREAM_SIZE = 2048;

        #endregion :: Constants ::

        #region :: Public Methods ::

        #region .:Static:.

        #region .:Unzip:.

        /// <summary>
        /// Unzip a text file. In our case it is customization.xml
        /// </summary>
        /// <param name="sourceFile">byte array we get from CRM exportXmlCompressed call...</param>
        /// <param name="textFileName">customization.xml</param>
        /// <param name="encoding">encoding of the text</param>
        /// <returns>string value of the data retrieved</returns>
        public static string ExtractTextFile(byte[] sourceFile, string textFileName, Encoding encoding)
        {
            // Entries are scanned in order, and the first name that matches without regard to case
            // is returned.
            using (var inputStream = new MemoryStream(sourceFile))
            {
                using (var zipStrm = new ZipInputStream(inputStream))
                {
                    ZipEntry entry;
                    while ((entry = zipStrm.GetNextEntry()) != null)
                    {
                        if (entry.Name.ToLower().Equals(textFileName.ToLower()))
                        {
                            var unzipstream = new MemoryStream();
                            var data = new byte[STREAM_SIZE];

                            while (true)
                            {
                                // Read returns 0 at the end of the entry, which ends the copy; the
                                // 2048-byte buffer only limits each chunk.
                                var size = zipStrm.Read(data, 0, data.Length);

                                if (size > 0)
                                {
                                    unzipstream.Write(data, 0, size);
                                }
                                else
                                {
                                    break;
                                }
                            }
                            var bytes = unzipstream.ToArray();
                            return encoding.GetString(bytes);
                        }
                    }
                }
                // With no matching entry the result is an empty string, which the XML parser then
                // fails to load.
                return string.Empty;
            }
        }

        #endregion .:Unzip:.

        #endregion .:Static:.

        #endregion :: Public Methods ::
    }
}
