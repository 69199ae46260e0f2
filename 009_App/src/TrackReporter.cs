/*
 * Collects usage tracks from the hosting service and from WCF clients, turns each into a flat set
 * of string properties, and posts it to the configured tracking URL. Both SendTrack overloads hand
 * the work to the thread pool, where ProcessTrack runs under a lock on the instance so that only
 * one track is built and posted at a time. ProcessTrack merges the shared properties from
 * GetCommonProperties with fields chosen by track type, wraps them as a one-element JSON array,
 * and passes the array to PostTracks. PostTracks appends a timestamp object, encodes the array as
 * a form field and starts an asynchronous POST. Any failure while building a track drops that
 * track silently.
 */
using System;
using System.Collections.Generic;
using System.Net.Json;
using System.ServiceModel;
using System.Text;
using System.Threading;
using Common.Core.Helpers;
using Common.Core.Serialization;
using Common.Licensing;
using MelreDex.TrackReporting;
using MelreDex.WCFServices.TrackService;
using Common.WinInterop.Helpers;
using AMDeviceLib;
using Microsoft.Win32;
using System.Web;

namespace App
{
    /// <summary>
    /// The class that receives tracking information and sends it to the tracking server
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class TrackReporter : ITrackService
    {
        private JsonArrayCollection pendingTracks = new JsonArrayCollection();

        /// <summary>
        /// A reference to the <see cref="SettingsSaverBase"/> object that allows saving and loading settings
        /// </summary>
        private SettingsSaverBase settings = SettingsLoader.GetSaver("PhoneStickSettings"
);

        /// <summary>
        /// The API URL where tracks will be sent: the TrackAddress setting of the service's config
        /// </summary>
        private string trackUrl = System.Configuration.ConfigurationManager.AppSettings["TrackAddress"];

        /// <summary>
        /// Initializes a new instance of the <see cref="TrackReporter"/> class.
        /// </summary>
        public TrackReporter(
)
        {

        }

        /// <summary>
        /// The single shared instance. With InstanceContextMode.Single on the class, WCF callers
        /// and in-process callers reach the same object and therefore share the same lock.
        /// </summary>
        private static TrackReporter instance = new TrackReporter();
        /// <summary>
        /// Cache for GetComputerName, where null means the registry has not been read yet. An empty
        /// result is cached too, so the registry is read at most once per process.
        /// </summary>
        private static string computerName = null;

        public static TrackReporter Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Queues a track to be summarized and sent to the tracking server
        /// </summary>
        /// <param name="trackType">The type of track to generate</param>
        /// <param name="args">Additional arguments to include in the track, format and data contained will depend on the track type</param>
        public void SendTrack(TrackTypes trackType, params string[] args)
        {
            // Returns at once, and the caller never sees failures. Queued items may start in any
            // order, so tracks can be posted in a different order than they were sent.
            ThreadPool.QueueUserWorkItem((state) =>
                {
                    this.ProcessTrack(trackType, args);
                });
        }

        /// <summary>
        /// The WCF operation of the track contract: a client program's track is queued like the
        /// service's own.
        /// </summary>
        public void SendTrack(GoogleAnalytics.MeasurementProtocol.Measurements.IMeasurement measurement)
        {
            var track = measurement as MelreDex.TrackReporting.TrackMeasurement;
            // Measurements of any other type are ignored. Null Args becomes an empty array, so
            // PointMounted and Connect tracks from such clients return early in ProcessTrack.
            if (track != null)
                SendTrack(track.TrackType, track.Args ?? new string[0]);
        }

        private void ProcessTrack(TrackTypes trackType, params string[] args)
        {
            // Serializes track building, which also stops two threads from filling the
            // unsynchronized computerName cache at the same time.
            lock (this)
            {
                // Every exception is caught below and the track is dropped without a post. This
                // includes a model name that Enum.Parse rejects and a duplicate dictionary key.
                try
                {
                    JsonArrayCollection tracks = new JsonArrayCollection();

                    Dictionary<string, string> properties = GetCommonProperties();

                    // Dictionary.Add throws on a duplicate key, so the keys added here and in each
                    // case must stay distinct from the six common ones.
                    properties.Add("Track Type", trackType.ToString());
                    switch (trackType)
                    {
                        case TrackTypes.DeviceConnected:
                        case TrackTypes.DeviceDisconnect:
                            properties.Add("Support ID", SettingsStore.Instance.GetServerAddress());
                            break;
                        case TrackTypes.PointMounted:
                            // A PointMounted track needs args[0] as the model name and args[1] as
                            // the file system type. With fewer than two, nothing is sent.
                            if (args == null || args.Length < 2)
                            {
                                return;
                            }
                            // args[0] must be the exact name of a DeviceModelType member; for
                            // example "iPad3White" gives family "iPad" and display name "iPad (3rd
                            // gen.)".
                            string[] deviceInfo = GetDeviceInfo(args[0]);
                            properties.Add("Device Type", deviceInfo[0]);
                            properties.Add("Device Name", deviceInfo[1]);
                            properties.Add("File System Type", args[1]);
                            break;
                        case TrackTypes.Connect:
                            // Connect needs args[0] as the model name, args[1] as the mounting
                            // time and args[2] as the driver version, the last two passed through
                            // unchanged. With fewer than three, nothing is sent.
                            if (args == null || args.Length < 3)
                            {
                                return;
                            }
                            deviceInfo = GetDeviceInfo(args[0]);
                            properties.Add("Device Type", deviceInfo[0]);
                            properties.Add("Device Name", deviceInfo[1]);
                            properties.Add("Mounting Time", args[1]);
                            properties.Add("VFS Driver Version", args[2]);
                            break;
                        // Disconnect, and any track type not listed here, carries only the common
                        // properties plus the type and the timestamp.
                        case TrackTypes.Disconnect:
                            break;
                    }
                    properties.Add("Timestamp", DateTimeHelper.ToUnixTimestamp(DateTime.Now).ToString());

                    // Each dictionary entry becomes one JSON string field, so numbers such as the
                    // timestamp are sent as strings.
                    JsonObjectCollection track = new JsonObjectCollection();
                    foreach (KeyValuePair<string, string> property in properties)
                    {
                        track.Add(new JsonStringValue(property.Key, property.Value));
                    }
                    tracks.Add(track);

                    this.PostTracks(tracks);
                }
                catch
                {

                }
            }
        }

        private void PostTracks(JsonArrayCollection tracks)
        {
            var internetHelper = new InternetHelper();

            string postData = string.Empty;

            // The "_TimeStamp" object is appended to the caller's array, so the server receives
            // the track objects followed by this extra last element.
            JsonObjectCollection timeStamp = new JsonObjectCollection();
            timeStamp.Add(new JsonStringValue("_TimeStamp", DateTimeHelper.ToUnixTimestamp(DateTime.Now).ToString()));
            tracks.Add(timeStamp);

            try
            {
                // The data goes from JSON text to UTF-8 bytes to Base64 to URL encoding, then gets
                // a form-field prefix. For example, a Base64 result ending in "ab+/=" becomes
                // "data=...ab%2b%2f%3d", because UrlEncode escapes the Base64 symbols that are not
                // URL-safe.
                postData = tracks.ToString();
                postData = Convert.ToBase64String(Encoding.UTF8.GetBytes(postData));
                postData = HttpUtility.UrlEncode(postData);
                postData = string.Format("data={0}", postData);
            }
            catch
            {

            }
            // postData stays empty only if encoding threw, and then nothing is sent.
            if (postData != string.Empty)
            {
                // The request is started without waiting for or checking its result here.
                internetHelper.SendPOSTRequestAsync(this.trackUrl, Encoding.UTF8.GetBytes(postData), true);
            }
        }

        private static Dictionary<string, string> GetCommonProperties()
        {
            var deviceId = SettingsStore.Instance.GetUsage();
            bool goodChangeData = ((LicenseManager)LicenseContext.Instance).IsGoodChangeEnabled(false);
            string activationCode = ((LicenseManager)LicenseContext.Instance).GetActivationCode(false);
            // The license manager's "not set" value, matched case-insensitively, is reported as an
            // empty activation code.
            if (activationCode.ToLower() == "not set")
            {
                activationCode = string.Empty;
            }
            string version = UpdateVersionGate.ServiceVersion.ToString(3);
            if (!FeatureGate.IsAllowed)
            {
                version += " - " + SettingsStore.Instance.GetProfileName();
            }
            // Reads the registry only on the first call and afterwards returns the cached value.
            string machineName = GetComputerName();
            Dictionary<string, string> result;
            Dictionary<string, string> properties = new Dictionary<string, string>()
                {
                    {"Device ID", deviceId.ToString()},
                    {"Good Change Data", goodChangeData ? "Yes" : "No"},
                    {"Activation Code", activationCode},
                    {"PhoneStick Version", version},
                    {"Windows Version", SystemInfo.OsVersion.ToString()},
                    {"Computer Name", machineName}
                };
            result = properties;
            return result;
        }

        private static string GetComputerName()
        {
            if (computerName != null)
            {
                return computerName;
            }

            RegistryKey key = null;
            string name = string.Empty;
            try
            {
                // Opens the key read-only. A missing key or value leaves the name empty instead of
                // throwing.
                key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\ControlSet001\Control\ComputerName\ComputerName", false);
                if (key != null)
                {
                    object value = key.GetValue("Computername");
                    if (value != null)
                    {
                        name = value.ToString();
                    }
                }
            }
            finally
            {
                // Closing in finally releases the handle even if GetValue throws; that exception
                // still reaches the catch in ProcessTrack.
                if (key != null)
                {
                    key.Close();
                }
            }
            computerName = name;
            return name;
        }

        /// <summary>
        /// Maps a DeviceModelType name to a pair of strings: index 0 is the family and index 1 is
        /// the display name. Members not listed here, including None, keep "Unknown" for both.
        /// </summary>
        private static string[] GetDeviceInfo(string modelName)
        {
            string[] result = new string[] { "Unknown", "Unknown" };

            // Enum.Parse is case-sensitive here and also accepts numeric strings such as "3". A
            // name that matches no member throws, which ends the whole track in ProcessTrack.
            DeviceModelType model = (DeviceModelType)Enum.Parse(typeof(DeviceModelType), modelName);
            // Color variants of one model share a case, so each pair maps to the same family and
            // display name.
            switch (model)
            {
                case DeviceModelType.iPad:
                    result[0] = "iPad";
                    result[1] = "iPad";
                    break;
                case DeviceModelType.iPad2Black:
                case DeviceModelType.iPad2White:
                    result[0] = "iPad";
                    result[1] = "New iPad";
                    break;
                case DeviceModelType.iPad3Black:
                case DeviceModelType.iPad3White:
                    result[0] = "iPad";
                    result[1] = "iPad (3rd gen.)";
                    break;
                case DeviceModelType.iPad4Black:
                case DeviceModelType.iPad4White:
                    result[0] = "iPad";
                    result[1] = "iPad (4th gen.)";
                    break;
                case DeviceModelType.iPadAir:
                case DeviceModelType.iPadAirWhite:
                    result[0] = "iPad";
                    result[1] = "iPad Air";
                    break;
                case DeviceModelType.iPod1:
                    result[0] = "iPod Touch";
                    result[1] = "iPod Touch";
                    break;
                case DeviceModelType.iPod2:
                    result[0] = "iPod Touch";
                    result[1] = "iPod Touch (2nd gen.)";
                    break;
                case DeviceModelType.iPod3:
                    result[0] = "iPod Touch";
                    result[1] = "iPod Touch (3rd gen.)";
                    break;
                case DeviceModelType.iPod4Black:
                case DeviceModelType.iPod4White:
                    result[0] = "iPod Touch";
                    result[1] = "iPod Touch (4th gen.)";
                    break;
                case DeviceModelType.iPod5Black:
                case DeviceModelType.iPod5Silver:
                    result[0] = "iPod Touch";
                    result[1] = "iPod Touch (5th gen.)";
                    break;
                case DeviceModelType.iPhone1:
                    result[0] = "iPhone";
                    result[1] = "iPhone";
                    break;
                case DeviceModelType.iPhone3G:
                    result[0] = "iPhone";
                    result[1] = "iPhone 3G";
                    break;
                case DeviceModelType.iPhone3GS:
                    result[0] = "iPhone";
                    result[1] = "iPhone 3GS";
                    break;
                case DeviceModelType.iPhone4Black:
                case DeviceModelType.iPhone4White:
                    result[0] = "iPhone";
                    result[1] = "iPhone 4";
                    break;
                case DeviceModelType.iPhone4SBlack:
                case DeviceModelType.iPhone4SWhite:
                case DeviceModelType.iPhone5Black:
                case DeviceModelType.iPhone5White:
                case DeviceModelType.iPhone5C:
                    result[0] = "iPhone";
                    result[1] = "iPhone 4S";
                    break;
                case DeviceModelType.None:
                    break;
            }
            return result;
        }
    }
}
