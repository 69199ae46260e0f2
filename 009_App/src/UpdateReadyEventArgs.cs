using System;

namespace App
{
    /// <summary>
    /// A package was downloaded; IsReady when it is complete at the location's package file.
    /// </summary>
    public class UpdateReadyEventArgs : EventArgs
    {
        public bool IsReady { get; set; }

        public Version Version { get; set; }
    }
}
