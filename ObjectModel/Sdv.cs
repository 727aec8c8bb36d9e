using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.StaticDriverVerifier.StaticDV.ObjectModel
{
    /// <summary>
    /// Summary of a verification, as the verifier writes it to check_sdv.xml, and the standalone
    /// libraries of its cache, sdv-cache.xml.
    /// </summary>
    public class Sdv
    {
        /// <summary>
        /// A message for each exit code of the verifier, indexed by the code. Entry 6 is also shown
        /// when the output reported no exit code.
        /// </summary>
        public static String[] sdvExitCodeDescriptions = new String[]
        {
            "Static Driver Verifier completed the verification.",
            "Static Driver Verifier ended with exit code 1. See the Alerts tab for its output.",
            "Static Driver Verifier ended with exit code 2. See the Alerts tab for its output.",
            "Static Driver Verifier ended with exit code 3. See the Alerts tab for its output.",
            "Static Driver Verifier ended with exit code 4. See the Alerts tab for its output.",
            "Static Driver Verifier ended with exit code 5. See the Alerts tab for its output.",
            "Static Driver Verifier did not finish the verification. See the Alerts tab for its output.",
        };

        /// <summary>
        /// Exit code of the verification, 0 for success.
        /// </summary>
        public int SDVExitCode { get; set; }

        public List<Driver> Drivers { get; set; } = new List<Driver>();

        public List<StandaloneLibrary> StandaloneLibraries { get; set; } = new List<StandaloneLibrary>();

        /// <summary>
        /// read check_sdv.xml of a folder, relative to the working folder
        /// </summary>
        public static Sdv DeserializeSdv(String folder, String workingFolder)
        {
            return (Sdv)XmlFile.Read(typeof(Sdv), Path.Combine(workingFolder, folder, "check_sdv.xml"));
        }

        /// <summary>
        /// load the standalone libraries of the cache, Microsoft\SDV\sdv-cache.xml in the local
        /// application data folder; none when there is no cache
        /// </summary>
        public void LoadCacheData(String localAppDataFolder, String currentDirectory)
        {
            String cachePath = Path.Combine(currentDirectory, localAppDataFolder, "Microsoft", "SDV", "sdv-cache.xml");
            if (File.Exists(cachePath))
            {
                StandaloneLibraries.AddRange(((Sdv)XmlFile.Read(typeof(Sdv), cachePath)).StandaloneLibraries);
            }
        }
    }

    /// <summary>
    /// A verified driver and its rules.
    /// </summary>
    public class Driver
    {
        public List<Rule> Rules { get; set; } = new List<Rule>();

        public List<Rule> PreprocessedRules { get; set; } = new List<Rule>();

        public List<Rule> PreconditionRules { get; set; } = new List<Rule>();

        public List<String> EntryPoints { get; set; } = new List<String>();

        /// <summary>
        /// Lines of code.
        /// </summary>
        public int Loc { get; set; }
    }

    /// <summary>
    /// A library processed on its own, to be verified with the driver.
    /// </summary>
    public class StandaloneLibrary
    {
        /// <summary>
        /// Folder of the library.
        /// </summary>
        public String Path { get; set; }

        /// <summary>
        /// File name of the library's project.
        /// </summary>
        public String Vcxproj { get; set; }
    }
}
