using System;

namespace SDVController
{
    /// <summary>
    /// Bounds of the resource configuration, progress bar range and results of killSDV.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Timeout bounds in minutes, as typed in the timeout box; the maximum times 60 fits an int.
        /// </summary>
        public const int SDV_MINIMUM_TIMEOUT = 1;
        public const int SDV_MAXIMUM_TIMEOUT = 10080;

        /// <summary>
        /// Spaceout bounds in MB.
        /// </summary>
        public const int SDV_MINIMUM_SPACEOUT = 1;
        public const int SDV_MAXIMUM_SPACEOUT = 1048576;

        public const int PROGRESS_BAR_MIN = 0;
        public const int PROGRESS_BAR_MAX = 100;

        public const int KILL_SUCCESS = 0;
        public const int KILL_ERROR = 1;
    }
}
