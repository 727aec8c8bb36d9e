using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.StaticDriverVerifier.StaticDV.ObjectModel
{
    /// <summary>
    /// A rule and the outcome of its check, as the verifier writes it to sdv\results\&lt;rule&gt;.xml
    /// and to check_sdv.xml.
    /// </summary>
    public class Rule
    {
        /// <summary>
        /// Name of the rule; "&lt;rule&gt;.fsm" once its result is complete.
        /// </summary>
        public String Name { get; set; } = String.Empty;

        public bool Precondition { get; set; }

        public String Result { get; set; }

        public String PreconditionResult { get; set; }

        public bool SingleDefect { get; set; }

        public bool IsWarningRule { get; set; }

        public bool IsMustFixRule { get; set; }

        public String HelpUri { get; set; }

        public String RoleSignature { get; set; }

        public List<Result> ResultCollection { get; set; } = new List<Result>();

        /// <summary>
        /// read &lt;driverFolder&gt;\sdv\results\&lt;ruleName&gt;.xml; while it is missing, partial or
        /// unreadable, a rule with an empty name and no results
        /// </summary>
        public static Rule DeserializeRule(String ruleName, String driverFolder, String workingFolder)
        {
            Rule rule = (Rule)XmlFile.TryRead(typeof(Rule), Path.Combine(workingFolder, driverFolder, "sdv", "results", ruleName + ".xml"));
            if (rule == null)
            {
                return new Rule();
            }
            return rule;
        }
    }
}
