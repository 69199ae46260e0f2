using System.Configuration;
using System.IO;
using Common.WinInterop.ManagedProgram;

namespace App
{
    /// <summary>
    /// The service's update locations: the feed address comes from the UpdateFeedAddress setting
    /// (the service's App.config); the package is downloaded into the Updates\Download data folder.
    /// </summary>
    public class UpdateLocation : IUpdateLocation
    {
        public UpdateLocation()
        {
            FeedAddress = ConfigurationManager.AppSettings["UpdateFeedAddress"];
        }

        public string FeedAddress { get; set; }

        string IUpdateLocation.TempDirectory
        {
            get
            {
                DirectoryInfo directory = DirectoryHelper.GetDirectory(Path.Combine("Updates", "Download"), true);
                return directory != null ? directory.FullName : Path.GetTempPath();
            }
        }

        string IUpdateLocation.UpdatePackageFilename
        {
            get { return "PhoneStickUpdate.download"; }
        }
    }
}
