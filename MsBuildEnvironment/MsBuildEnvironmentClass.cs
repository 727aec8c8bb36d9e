using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Build.Evaluation;

namespace MsBuildEnvironment
{
    /// <summary>
    /// Detects the driver type of a driver project through MSBuild and tells whether the
    /// installed verifier supports it.
    /// </summary>
    public static class MsBuildEnvironmentClass
    {
        /// <summary>
        /// the driver type of a project for a configuration and platform: NDIS or Storport when
        /// the linker takes ndis.lib or storport.lib, else the project's DriverType property,
        /// empty when there is none. Throws when the project can't be loaded.
        /// </summary>
        public static String GetDriverType(String projectPath, String sdvPath, String platform, String configuration)
        {
            Dictionary<String, String> globalProperties = new Dictionary<String, String>();
            globalProperties.Add("Configuration", configuration);
            globalProperties.Add("Platform", platform);
            using (ProjectCollection projectCollection = new ProjectCollection(globalProperties))
            {
                // The tools version is left to the project.
                Project project = projectCollection.LoadProject(projectPath);
                ProjectItemDefinition link;
                if (project.ItemDefinitions.TryGetValue("Link", out link))
                {
                    String dependencies = link.GetMetadataValue("AdditionalDependencies");
                    if (linksLibrary(dependencies, "ndis.lib"))
                    {
                        return "NDIS";
                    }
                    if (linksLibrary(dependencies, "storport.lib"))
                    {
                        return "Storport";
                    }
                }
                return project.GetPropertyValue("DriverType");
            }
        }

        /// <summary>
        /// whether a list of linker dependencies names a library, with or without a folder
        /// </summary>
        private static bool linksLibrary(String dependencies, String library)
        {
            foreach (String dependency in dependencies.Split(new char[] { ';' }))
            {
                String[] parts = dependency.Trim().Split(new char[] { '\\', '/' });
                if (parts[parts.Length - 1].Equals(library, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// whether the verifier has a data folder for a driver type, KMDF read as WDF; else
        /// errorNum is non-zero and errorMessage names the driver type
        /// </summary>
        public static bool IsSupportedDriverType(String driverType, String projectPath, String platform, String configuration,
            ref int errorNum, ref String errorMessage, String sdvPath)
        {
            String dataFolderName = driverType;
            if (driverType.Equals("KMDF", StringComparison.OrdinalIgnoreCase))
            {
                dataFolderName = "WDF";
            }
            if (Directory.Exists(Path.Combine(sdvPath, "data", dataFolderName)))
            {
                return true;
            }
            errorNum = 1;
            errorMessage = "Driver type " + driverType + " is not supported: the verifier has no data folder for it.";
            return false;
        }
    }
}
