/*
 * Declares the shared vocabulary for device and media handling: enums for connection, sync and
 * provider progress, media sections and device models, plus internal interfaces through which
 * track and playlist data is read. Both providers return dictionaries keyed by a long identifier,
 * whose values expose per-item metadata through the info interfaces. ITrackInfo links to the media
 * namespace below through its Section result.
 */
using System;
using System.Collections.Generic;

namespace App.ITunesSupport
{
    /// <summary>
    /// Disconnected is zero, the enum's default value, so an unset ConnectionState field reads as
    /// Disconnected.
    /// </summary>
    public enum ConnectionState
    {
        Disconnected = 0,
        Connecting = 1,
        Connected = 2
    }

    internal interface ITrackInfo
    {

        long Size();
        string Title();
        string Artist();
        string Album();
        string Genre();
        string Comment();
        string Composer();
        string Kind();
        string Description();
        string FilePath();
        string Copyright();
        string Lyrics();
        int TrackNumber();
        bool IsPlayable();
        /// <summary>
        /// The return type lives in the AMDeviceLib.Media namespace declared later in this file, so
        /// it is written with its full namespace.
        /// </summary>
        AMDeviceLib.Media.TracksSectionType Section();
		string Identifier();
		long FileSize();
		System.DateTime DateAdded();
	}
    internal interface IPlaylistInfo
    {
        long Size();
        string Title();
        System.Collections.Generic.List<string> Items();
		string Identifier();
		long FileSize();
		System.DateTime DateAdded();
	}
    /// <summary>
    /// Idle is zero, so a SyncPhase field that was never assigned reads as Idle.
    /// </summary>
    public enum SyncPhase
    {
        Idle = 0,
        Scanning = 1,
        Transferring = 2,
        Verifying = 3,
        Complete = 4
    }
    internal interface IPlaylistProvider
    {
        System.Collections.Generic.Dictionary<long, IPlaylistInfo> GetPlaylists();
    }

    /// <summary>
    /// GetTracks returns tracks keyed by the same long id that GetTrack and HasTrack take.
    /// </summary>
    internal interface ITrackProvider
    {
        Dictionary<long, ITrackInfo> GetTracks();
        ITrackInfo GetTrack(long trackId);
        bool HasTrack(long trackId);
        long TrackCount { get; }
        long TotalSize { get; }
        long FreeSpace { get; }
        TrackStatistics GetStatistics();
    }
    public enum ProviderState
    {
        Unknown = 0,
        Loading = 1,
        Loaded = 2
    }
}
namespace AMDeviceLib.Media
{
    public enum TracksSectionType
    {
        Unknown = 0,
        Audio = 1,
        Video = 2,
        AudioAndVideo = 3,
        Podcast = 4,
        VideoPodcast = 5,
        TVShow = 6,
        Book = 7,
        Audiobook = 8,
        Ringtone = 9,
        ItunesU = 10,
        VoiceMemo = 11
    }
}
namespace AMDeviceLib
{
    public enum DeviceModelType
    {
        None = 0,
        iPad = 1,
        iPad2Black = 2,
        iPad2White = 3,
        iPad3Black = 4,
        iPad3White = 5,
        iPad4Black = 6,
        iPad4White = 7,
        iPadMiniBlack = 8,
        iPadMiniWhite = 9,
        iPhone1 = 10,
        iPhone3G = 11,
        iPhone3GS = 12,
        iPhone4Black = 13,
        iPhone4White = 14,
        iPhone4SBlack = 15,
        iPhone4SWhite = 16,
        iPhone5Black = 17,
        iPhone5White = 18,
        iPod1 = 19,
        iPod2 = 20,
        iPod3 = 21,
        iPod4Black = 22,
        iPod4White = 23,
        iPod5Black = 24,
        iPod5Red = 25,
        iPod5Pink = 26,
        iPod5Yellow = 27,
        iPod5Silver = 28,
        iPod5Blue = 29,
        /// <summary>
        /// Members from here on have no explicit value and continue counting from iPod5Blue, so
        /// IPhone4CDMA is 30 and AppleTV3 is 37. Inserting a member above this line shifts all of
        /// their values.
        /// </summary>
        IPhone4CDMA,
        iPhone5C,
        iPhone5S,
        iPadAir,
        iPadAirWhite,
        iPadMiniRetina,
        AppleTV2,
        AppleTV3,
    }
}
