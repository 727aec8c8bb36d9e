using System;

namespace SDVController
{
    /// <summary>
    /// A row of the result lists: a rule or property, its result and, for a defect, the path that
    /// the defect viewer opens.
    /// </summary>
    public class RuleResult
    {
        public RuleResult(String name, String result, bool defect, String defectPath, bool precondition,
            bool isWarningRule, bool isMustFixRule, String helpUri)
        {
            Name = name;
            Result = result;
            Defect = defect;
            DefectPath = defectPath;
            Precondition = precondition;
            IsWarningRule = isWarningRule;
            IsMustFixRule = isMustFixRule;
            HelpUri = helpUri;
        }

        public String Name { get; private set; }

        public String Result { get; private set; }

        public bool Defect { get; private set; }

        /// <summary>
        /// Path of the defect, relative to sdv\check in the driver folder.
        /// </summary>
        public String DefectPath { get; private set; }

        public bool Precondition { get; private set; }

        public bool IsWarningRule { get; private set; }

        public bool IsMustFixRule { get; private set; }

        public String HelpUri { get; private set; }

        /// <summary>
        /// order rows by name, for List.Sort
        /// </summary>
        public static int compareResult(RuleResult x, RuleResult y)
        {
            return String.Compare(x.Name, y.Name, StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
