using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.StaticDriverVerifier.StaticDV.ObjectModel
{
    /// <summary>
    /// Reads and writes rule files: the rule sets (*.sdv) in the data folder of a driver type,
    /// and a driver's own rule list, sdv-user.sdv.
    /// </summary>
    public static class RulesManager
    {
        /// <summary>
        /// Folder of the driver project that is verified.
        /// </summary>
        public static String WorkingFolder { get; set; }

        /// <summary>
        /// the data folder of a driver type, which holds its rule sets
        /// </summary>
        private static String getDataFolder(String sdvPath, String driverType)
        {
            return Path.Combine(sdvPath, "data", driverType);
        }

        /// <summary>
        /// file names of the rule sets of a driver type, sorted; empty when its data folder is missing
        /// </summary>
        public static ArrayList GetAvailableRuleSets(String sdvPath, String driverType)
        {
            ArrayList ruleSets = new ArrayList();
            String dataFolder = getDataFolder(sdvPath, driverType);
            if (Directory.Exists(dataFolder))
            {
                foreach (String file in Directory.GetFiles(dataFolder, "*.sdv"))
                {
                    ruleSets.Add(Path.GetFileName(file));
                }
            }
            ruleSets.Sort(StringComparer.OrdinalIgnoreCase);
            return ruleSets;
        }

        /// <summary>
        /// the rules a rule file lists, one a line; a line ending in ".sdv" names a rule set of the
        /// driver type's data folder and stands for that set's rules. Empty when the file is missing.
        /// </summary>
        public static ArrayList ReadFile(String path, String sdvPath, String driverType)
        {
            ArrayList rules = new ArrayList();
            if (!File.Exists(path))
            {
                return rules;
            }
            foreach (String line in File.ReadAllLines(path))
            {
                String rule = line.Trim();
                if (rule.Length == 0)
                {
                    continue;
                }
                if (rule.EndsWith(".sdv", StringComparison.OrdinalIgnoreCase))
                {
                    rules.AddRange(ReadFile(Path.Combine(getDataFolder(sdvPath, driverType), rule), sdvPath, driverType));
                }
                else
                {
                    rules.Add(rule);
                }
            }
            return rules;
        }

        /// <summary>
        /// every rule that the rule sets of a driver type name, each once, without extension, sorted
        /// </summary>
        public static ArrayList GetAvailableRules(String sdvPath, String driverType)
        {
            HashSet<String> seen = new HashSet<String>(StringComparer.OrdinalIgnoreCase);
            ArrayList rules = new ArrayList();
            String dataFolder = getDataFolder(sdvPath, driverType);
            foreach (String ruleSet in GetAvailableRuleSets(sdvPath, driverType))
            {
                foreach (String rule in ReadFile(Path.Combine(dataFolder, ruleSet), sdvPath, driverType))
                {
                    // Cut at the first dot, as the window does with rule names.
                    String name = rule.Split(new char[] { '.' })[0];
                    if (seen.Add(name))
                    {
                        rules.Add(name);
                    }
                }
            }
            rules.Sort(StringComparer.OrdinalIgnoreCase);
            return rules;
        }

        /// <summary>
        /// write the rules, then the rule set names, one a line; false on an I/O error
        /// </summary>
        public static bool WriteFile(String path, ArrayList rules, ArrayList ruleSets)
        {
            ArrayList lines = new ArrayList(rules);
            lines.AddRange(ruleSets);
            try
            {
                File.WriteAllLines(path, (String[])lines.ToArray(typeof(String)));
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }
    }
}
