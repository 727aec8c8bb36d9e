using System;
using System.IO;

namespace Microsoft.StaticDriverVerifier.StaticDV.ObjectModel
{
    /// <summary>
    /// Resource configuration of a verification, kept in sdv-default.xml: in the data folder of a
    /// driver type for the defaults, and in the driver folder for the driver's own values.
    /// </summary>
    public class SlamConfig
    {
        private const String FileName = "sdv-default.xml";

        /// <summary>
        /// Time limit in seconds.
        /// </summary>
        public int Timeout { get; set; }

        /// <summary>
        /// Memory limit in MB.
        /// </summary>
        public int Spaceout { get; set; }

        /// <summary>
        /// Threads to use; 0 for all processors.
        /// </summary>
        public int NumberOfThreads { get; set; }

        /// <summary>
        /// read sdv-default.xml of a folder, relative to the working folder; null when it is missing or unreadable
        /// </summary>
        public static SlamConfig DESerialize(String folder, String workingFolder)
        {
            return (SlamConfig)XmlFile.TryRead(typeof(SlamConfig), Path.Combine(workingFolder, folder, FileName));
        }

        /// <summary>
        /// write sdv-default.xml into a folder, relative to the working folder; true when written
        /// </summary>
        public bool Serialize(String folder, String workingFolder)
        {
            return XmlFile.Write(this, Path.Combine(workingFolder, folder, FileName));
        }
    }
}
