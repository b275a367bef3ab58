using System;

namespace GoogleMobileAds.Api
{
    /// <summary>
    /// Ad error information.
    /// </summary>
    public class AdFailedToLoadEventArgs : EventArgs
    {

        /// <summary>
        /// the error message from network side
        /// </summary>
        public string Message { get; set; }
    }
}
