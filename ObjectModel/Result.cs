using System;

namespace Microsoft.StaticDriverVerifier.StaticDV.ObjectModel
{
    /// <summary>
    /// One result of a rule's check.
    /// </summary>
    public class Result
    {
        /// <summary>
        /// Iterations the check ran.
        /// </summary>
        public int Iterations { get; set; }

        /// <summary>
        /// Number of the defect found, 0 for none.
        /// </summary>
        public int Error { get; set; }
    }
}
