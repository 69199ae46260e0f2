/*
 * Maps a path of up to three levels (drive, folder, track) onto an AfcDevice's drives, folders and
 * files, and answers CachedFileSystem's callbacks from that tree. Byte reads and writes go to the
 * base class through each track's native path. Every path-based handler that works on the device
 * first splits the incoming path with GetRangeFromFileName, then walks drive, folder and file
 * lookups; with no device open, each handler that checks m_device hands the request to the base
 * class instead. Writes and truncations mark the matching AfcFile modified and keep its Size in
 * step with the open ArchiveStream, while close, delete, rename and folder removal queue a device
 * commit through ScheduleCommit. OnMounting must run first to open the device, and OnUnmount
 * cancels and waits for every queued commit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using AMDeviceLib.Media;
using Common.Core.Collections;
using Common.Core.Synchronization;
using FileInformation = Dokan.FileInformation;


namespace App.FileSystem
{
	/// <summary>
	/// Virtual file system over a phone's track sections; m_device stays null until the drive
	/// mounts writable, and until then (a read-only mount) the handlers serve the base file system.
	/// </summary>
	public sealed class StickFileSystem : CachedFileSystem
	{
		private AfcDevice m_device;
		/// <summary>
		/// Only drives whose MediaType is in this list are shown as folders or accept folder
		/// operations; with just AudioFiles here, other non-flat drives are left out of listings
		/// and rejected by the directory handlers.
		/// </summary>
		private readonly List<TracksSectionType> m_supportedMediaType = new List<TracksSectionType>() {TracksSectionType.AudioFiles};
		/// <summary>
		/// Holds one entry per commit still in flight, and also serves as the lock object that
		/// OnDeleteDirectory takes around folder removal.
		/// </summary>
		private readonly List<CancelationObject> m_cancelList = new List<CancelationObject>();

		public StickFileSystem(IArchiveSource backend, string rootPath, IEnumerable<FileOperationFactory> factories)
			: base(backend, rootPath, factories)
		{
		}
		public StickFileSystem(IArchiveSource backend, string rootPath, FileOperationFactory factory)
			: base(backend, rootPath, factory)
		{
		}

		/// <summary>
		/// Splits a virtual path into at most three segments, returned as directoryName, fileCore
		/// and extension, with null for each missing level. Example with a backslash separator:
		/// "\Music\Rock\a.mp3" gives Music, Rock, a.mp3 and true; "\Music" gives Music, null, null
		/// and true; a four-segment path fills the first three but returns false. A null fileName
		/// returns false with all outputs null.
		/// </summary>
		public static bool GetRangeFromFileName(string fileName, out string directoryName, out string fileCore, out string extension)
		{
			if (fileName != null)
			{
				var trimmedFileName=fileName.Trim(Path.DirectorySeparatorChar);
				// Trimming leaves "" for the root, so it yields zero parts and all three outputs
				// stay null while the method still returns true. Doubled separators inside the
				// path produce empty-string segments, not nulls.
				var parts = string.Equals(trimmedFileName, "") ? new string[0] : trimmedFileName.Split(Path.DirectorySeparatorChar);
				var result = new string[3];
				for (var i = 0; i < parts.Length; i++)
				{
					if (i >= 3)
						break;
					result[i] = parts[i];
				}
				directoryName = result[0];
				fileCore = result[1];
				extension = result[2];
				// The outputs are filled even when this returns false, but every caller treats
				// false as an invalid path before using them.
				return parts.Length <= 3;
			}
			directoryName = null;
			fileCore = null;
			extension = null;
			return false;
		}

		private IKeyedCollection<string> GetFolders(AfcDrive drive)
		{
			return drive.Folders;
		}

		private AfcDirectory GetRootFolder(AfcDrive drive)
		{
			return drive.Folders.GetRootFolder();
		}

		private AfcDirectory CreateFolder(AfcDrive drive, string folderName)
		{
			return drive.CreateFolder(folderName);
		}

		private bool RemoveFolder(AfcDrive drive, AfcDirectory folder)
		{
			return drive.RemoveFolder(folder as AfcFolder);
		}

		private AfcDirectory GetParentFolder(AfcFile file)
		{
			if (file == null)
				return null;
			return file.Folder;
		}

		/// <summary>
		/// Resolves a path to a visible AfcFile in the same order the open handlers use: first a
		/// track inside a non-flat folder of a non-flat drive, then a track in the drive's root
		/// folder named by the second segment, and last a device-wide search by the first segment.
		/// Unlike the handlers, it does not check the drive's media type.
		/// </summary>
		private AfcFile FindFile(string file)
		{
			string directoryName, fileCore, extension;
			if (!GetRangeFromFileName(file, out directoryName, out fileCore, out extension) || directoryName == null)
				return null;
			AfcDrive drive;
			if (m_device.Drives.TryGetValue(directoryName, out drive) && !drive.IsFlat && fileCore != null)
			{
				object obj;
				AfcDirectory trackContainerDirectory;
				if (GetFolders(drive).TryGetValue(fileCore, out obj)
					&& (trackContainerDirectory = obj as AfcDirectory) != null
					&& !trackContainerDirectory.IsFlat
					&& extension != null)
				{
					return trackContainerDirectory.FindFile(f => string.Equals(f.Name, extension, StringComparison.OrdinalIgnoreCase) && !f.IsHidden);
				}
				// Reached both when the second segment is not a non-flat folder and when a folder
				// matched but there is no third segment. In that case the folder name itself is
				// looked up as a track in the root folder.
				AfcDirectory rootFolder = GetRootFolder(drive);
				if (rootFolder != null)
				{
					return rootFolder.FindFile(f => string.Equals(f.Name, fileCore, StringComparison.OrdinalIgnoreCase) && !f.IsHidden);
				}
				return null;
			}
			// Also taken when the first segment names a drive but no second segment exists, so
			// "\Music" searches every drive for a file called Music.
			return m_device.FindFileInDrives(f => string.Equals(f.Name, directoryName, StringComparison.OrdinalIgnoreCase) && !f.IsHidden);
		}

		/// <summary>
		/// Rebuilds the path the file system shows for a device file, placing the
		/// StringTable.Get(1) string before each part. Flat drives and flat folders add no level,
		/// so a track in a flat drive maps to a single-segment path.
		/// </summary>
		private string GetVirtualPath(AfcFile file)
		{
			if (file == null)
				return null;
			string path = "";
			AfcDrive drive = null;
			m_device.TryGetDrive(file.SectionType, ref drive);
			if (drive != null && !drive.IsFlat)
			{
				path = string.Concat(path, StringTable.Get(1), drive.Name);
				AfcDirectory folder = GetParentFolder(file);
				if (folder != null && !folder.IsFlat)
				{
					path = string.Concat(path, StringTable.Get(1), folder.Name);
				}
			}
			return string.Concat(path, StringTable.Get(1), file.Name);
		}

		/// <summary>
		/// A path with more than three segments gets a ModeFlag result. The root and every non-flat
		/// folder level open as directories with no context. Anything naming a track goes to
		/// OpenTrack together with the name and parent a new track would be created under.
		/// </summary>
		protected override QuadFlagCheck OnCreateFile(OpenRequest info)
		{
			if (m_device == null)
				return base.OnCreateFile(info);
			string directoryName, fileCore, extension;
			if (!GetRangeFromFileName(info.FileName, out directoryName, out fileCore, out extension))
			{
				return new QuadFlagCheck() { ModeFlag = true };
			}
			if (directoryName == null)
			{
				info.Info.IsDirectory = true;
				info.Info.Context = null;
				return new QuadFlagCheck();
			}
			var fileMode = info.Mode;
			AfcDrive drive;
			if (m_device.Drives.TryGetValue(directoryName, out drive) && !drive.IsFlat && m_supportedMediaType.Contains(drive.MediaType))
			{
				if (fileCore == null)
				{
					info.Info.IsDirectory = true;
					info.Info.Context = null;
					return new QuadFlagCheck();
				}
				object obj;
				AfcDirectory trackContainerDirectory;
				if (GetFolders(drive).TryGetValue(fileCore, out obj) && (trackContainerDirectory = obj as AfcDirectory) != null && !trackContainerDirectory.IsFlat)
				{
					if (extension == null)
					{
						info.Info.IsDirectory = true;
						info.Info.Context = null;
						return new QuadFlagCheck();
					}
					AfcFile track = trackContainerDirectory.FindFile(f => string.Equals(f.Name, extension, StringComparison.OrdinalIgnoreCase) && !f.IsHidden);
					return OpenTrack(track, fileMode, extension, trackContainerDirectory, info);
				}
				// The second segment is not a usable folder, so it is treated as a track in the
				// drive's root folder, and any third segment is ignored.
				AfcDirectory rootFolder = GetRootFolder(drive);
				AfcFile rootTrack = rootFolder != null
					? rootFolder.FindFile(f => string.Equals(f.Name, fileCore, StringComparison.OrdinalIgnoreCase) && !f.IsHidden)
					: null;
				return OpenTrack(rootTrack, fileMode, fileCore, drive, info);
			}
			// The first segment is not a supported non-flat drive, so the name is searched across
			// all drives, and a new file's parent is the device itself.
			AfcFile deviceTrack = m_device.FindFileInDrives(f => string.Equals(f.Name, directoryName, StringComparison.OrdinalIgnoreCase) && !f.IsHidden);
			return OpenTrack(deviceTrack, fileMode, directoryName, m_device, info);
		}

		/// <summary>
		/// Only a read-only open of an existing track is served. It goes through the base handler
		/// against the track's native path with Mode forced to Open, so an OpenOrCreate request
		/// cannot create a second file. Other access to an existing track is refused with
		/// IsEnabled.
		/// </summary>
		private QuadFlagCheck OpenTrack(AfcFile track, FileMode fileMode, string fileName, AfcDirectory parent, OpenRequest info)
		{
			if (track != null)
			{
				if ((fileMode == FileMode.Open || fileMode == FileMode.OpenOrCreate) && info.Access == FileAccess.Read)
				{
					var readContext = new OpenRequest()
					{
						Info = info.Info,
						Access = info.Access,
						FileName = ToNativePath(track.FullPath),
						Mode = FileMode.Open,
						Share = info.Share,
						Options = info.Options
					};
					return base.OnCreateFile(readContext);
				}
				return new QuadFlagCheck() { IsEnabled = true };
			}
			// A missing track is created only for modes that may create; Open and Truncate fall
			// through to OpenFile with the original request.
			if (fileMode == FileMode.Create || fileMode == FileMode.CreateNew || fileMode == FileMode.OpenOrCreate || fileMode == FileMode.Append)
			{
				var marker = AfcFile.CreateMarker(fileName, parent);
				if (marker != null)
				{
					var createContext = new OpenRequest()
					{
						Info = info.Info,
						Access = info.Access,
						FileName = ToNativePath(marker.FullPath),
						Mode = FileMode.Create,
						Share = info.Share,
						Options = info.Options
					};
					// The trailing true passed to OpenStream belongs to this create path only; the
					// read path in OpenTrack goes through base.OnCreateFile instead.
					var returnResult = CreateFile2(createContext, (reader, path, access, share, mode) => reader.OpenStream(path, access, share, mode, true));
					// On the zero branch the opened ArchiveStream is taken from info.Info.Context
					// and kept on the marker, so later writes and the close can reach it.
					if (returnResult.Evaluate() == 0)
					{
						marker.Stream = info.Info.Context as ArchiveStream;
					}
					else
					{
						// A failed create does not leave the marker in place: it is marked deleted
						// and a commit with a null reader is queued to remove it from the device.
						marker.MarkDeleted();
						ScheduleCommit(null, marker);
					}
					return returnResult;
				}
			}
			return OpenFile(info);
		}

		/// <summary>
		/// Succeeds for the root, for a supported non-flat drive and for a non-flat folder inside
		/// one. A too-deep path gets IsEnabled, and any other path, including one that names a
		/// track, gets IsPresent.
		/// </summary>
		protected override ExistsCheck OnOpenDirectory(OpenDirectoryRequest info)
		{
			if (m_device == null)
				return base.OnOpenDirectory(info);
			string directoryName, fileCore, extension;
			if (!GetRangeFromFileName(info.FileName, out directoryName, out fileCore, out extension))
			{
				return new ExistsCheck() { IsEnabled = true };
			}
			if (directoryName != null)
			{
				AfcDrive drive;
				if (!m_device.Drives.TryGetValue(directoryName, out drive) || drive.IsFlat || !m_supportedMediaType.Contains(drive.MediaType))
				{
					return new ExistsCheck() { IsPresent = true };
				}
				if (fileCore != null)
				{
					object obj;
					AfcDirectory trackContainerDirectory;
					if (!GetFolders(drive).TryGetValue(fileCore, out obj)
						|| (trackContainerDirectory = obj as AfcDirectory) == null
						|| trackContainerDirectory.IsFlat
						|| extension != null)
					{
						return new ExistsCheck() { IsPresent = true };
					}
				}
			}
			info.Info.IsDirectory = true;
			info.Info.Context = null;
			return new ExistsCheck();
		}

		/// <summary>
		/// Folders can only be created one level below a supported non-flat drive, so the path must
		/// have exactly two segments. Every other case, including a failed CreateFolder, returns
		/// IsEnabled.
		/// </summary>
		protected override LockedCheck OnCreateDirectory(CreateDirectoryRequest info)
		{
			if (m_device == null)
				return base.OnCreateDirectory(info);
			string directoryName, fileCore, extension;
			AfcDrive drive;
			if (GetRangeFromFileName(info.FileName, out directoryName, out fileCore, out extension)
				&& directoryName != null
				&& m_device.Drives.TryGetValue(directoryName, out drive)
				&& !drive.IsFlat
				&& m_supportedMediaType.Contains(drive.MediaType)
				&& fileCore != null)
			{
				object existing;
				AfcDirectory rootFolder;
				// The name must not already be a folder or a visible track in the drive's root
				// folder, because FindFile and OnCreateFile resolve the second segment to either
				// of them.
				if (!GetFolders(drive).TryGetValue(fileCore, out existing)
					&& ((rootFolder = GetRootFolder(drive)) == null
						|| rootFolder.FindFile(f => string.Equals(f.Name, fileCore, StringComparison.OrdinalIgnoreCase) && !f.IsHidden) == null)
					&& extension == null)
				{
					AfcDirectory folder = CreateFolder(drive, fileCore);
					if (folder != null && !folder.IsFlat)
					{
						return new LockedCheck();
					}
				}
			}
			return new LockedCheck() { IsEnabled = true };
		}

		protected override BasicCheck OnCleanup(CleanupRequest info)
		{
			return base.OnCleanup(info);
		}

		/// <summary>
		/// A commit is only considered after the base close succeeds for a stream that was written
		/// to. A clean or failed close leaves the device untouched.
		/// </summary>
		protected override DeniedCheck OnCloseFile(CloseFileRequest info)
		{
			var result = base.OnCloseFile(info);
			ArchiveStream stream;
			if (result.Evaluate() == 0 && (stream = info.Info.Context as ArchiveStream) != null && stream.IsDirty && m_device != null)
			{
				// Cleared before the track lookup, so it is reset even when no commit gets queued.
				// It pairs with the set in OnWriteFile.
				m_device.IsWriting = false;
				AfcFile track;
				ArchiveReader reader;
				string archivePath;
				if ((track = FindFile(info.FileName)) != null
					&& track.HasChanges
					&& (reader = ResolveArchive(StringTable.Get(1), out archivePath)) != null)
				{
					ScheduleCommit(reader, track);
				}
			}
			return result;
		}

		/// <summary>
		/// Every commit gets its own cancelation object, tracked until it finishes, so unmount can
		/// cancel and await all pending commits. The lock keeps add, queue and commit start ordered
		/// against the removals in OnCancelationFinished and the unmount's copy. The 1500 passed to
		/// Commit is given without a unit.
		/// </summary>
		private void ScheduleCommit(ArchiveReader reader, AfcFile file)
		{
			lock (m_cancelList)
			{
				var cancelCallback = new CancelationObject();
				cancelCallback.Finished += OnCancelationFinished;
				m_cancelList.Add(cancelCallback);
				file.MarkQueued();
				m_device.Commit(reader, cancelCallback, 1500);
			}
		}

		/// <summary>
		/// Raised when a commit ends; dropping the entry under the lock keeps the list limited to
		/// commits that OnUnmount still has to wait for.
		/// </summary>
		private void OnCancelationFinished(CancelationObject obj)
		{
			lock (m_cancelList)
			{
				m_cancelList.Remove(obj);
			}
		}

		protected override FlagPairCheck OnReadFile(ReadFileRequest info)
		{
			return base.OnReadFile(info);
		}

		/// <summary>
		/// Each successful write sets the device's IsWriting flag, marks the track modified and
		/// copies the stream length into track.Size. Listings and file information then show the
		/// new size before the commit runs.
		/// </summary>
		protected override ActiveFlagPairCheck OnWriteFile(WriteFileRequest info)
		{
			var result = base.OnWriteFile(info);
			if (result.Evaluate() == 0 && m_device != null)
			{
				m_device.IsWriting = true;
				AfcFile track;
				if ((track = FindFile(info.FileName)) != null)
				{
					track.MarkModified();
					ArchiveStream stream;
					if ((stream = info.Info.Context as ArchiveStream) != null)
					{
						track.Size = stream.GetLength();
					}
				}
			}
			return result;
		}

		protected override SecondFlagCheck OnFlushFileBuffers(FlushFileBuffersRequest info)
		{
			return base.OnFlushFileBuffers(info);
		}

		/// <summary>
		/// Answers from the device tree where it can. The root reports the device's creation time
		/// and GetFileSizeOnDevice as its length. A folder or track that does not resolve falls
		/// back to GetFileInformation2, and a too-deep path gets SecondFlag.
		/// </summary>
		protected override NegatedPairCheck OnGetFileInformation(FileInfoArgs info)
		{
			if (m_device == null)
				return base.OnGetFileInformation(info);
			string directoryName, fileCore, extension;
			if (!GetRangeFromFileName(info.FileName, out directoryName, out fileCore, out extension))
			{
				return new NegatedPairCheck() { SecondFlag = true };
			}
			if (directoryName == null)
			{
				info.FileInfo.FileName = StringTable.Get(1);
				info.FileInfo.Attributes = FileAttributes.Directory;
				info.FileInfo.CreationTime = info.FileInfo.LastAccessTime = info.FileInfo.LastWriteTime = m_device.CreationTime;
				info.FileInfo.Length = GetFileSizeOnDevice();
				return new NegatedPairCheck();
			}
			AfcFile track;
			AfcDrive drive;
			if (m_device.Drives.TryGetValue(directoryName, out drive) && !drive.IsFlat && m_supportedMediaType.Contains(drive.MediaType))
			{
				if (fileCore == null)
				{
					SetFolderInformation(info, drive);
					return new NegatedPairCheck();
				}
				object obj;
				AfcDirectory mediaTrackFolder;
				if (GetFolders(drive).TryGetValue(fileCore, out obj) && (mediaTrackFolder = obj as AfcDirectory) != null && !mediaTrackFolder.IsFlat)
				{
					if (extension == null)
					{
						SetFolderInformation(info, mediaTrackFolder);
						return new NegatedPairCheck();
					}
					track = mediaTrackFolder.FindFile(f => string.Equals(f.Name, extension, StringComparison.OrdinalIgnoreCase) && !f.IsHidden);
					if (track != null)
					{
						SetTrackInformation(info, track);
						return new NegatedPairCheck();
					}
					return GetFileInformation2(info);
				}
				AfcDirectory rootFolder = GetRootFolder(drive);
				if (rootFolder != null
					&& (track = rootFolder.FindFile(f => string.Equals(f.Name, fileCore, StringComparison.OrdinalIgnoreCase) && !f.IsHidden)) != null)
				{
					SetTrackInformation(info, track);
					return new NegatedPairCheck();
				}
				return GetFileInformation2(info);
			}
			track = m_device.FindFileInDrives(f => string.Equals(f.Name, directoryName, StringComparison.OrdinalIgnoreCase) && !f.IsHidden);
			if (track != null)
			{
				SetTrackInformation(info, track);
				return new NegatedPairCheck();
			}
			return GetFileInformation2(info);
		}

		private static void SetFolderInformation(FileInfoArgs info, AfcDirectory folder)
		{
			info.FileInfo.FileName = folder.Name;
			info.FileInfo.Attributes = FileAttributes.Directory;
			info.FileInfo.CreationTime = info.FileInfo.LastAccessTime = info.FileInfo.LastWriteTime = folder.CreationTime;
			info.FileInfo.Length = folder.Size;
		}

		private static void SetTrackInformation(FileInfoArgs info, AfcFile track)
		{
			info.FileInfo.FileName = track.Name;
			info.FileInfo.Attributes = FileAttributes.Normal;
			info.FileInfo.CreationTime = info.FileInfo.LastAccessTime = info.FileInfo.LastWriteTime = track.CreationTime;
			info.FileInfo.Length = track.Size;
		}

		/// <summary>
		/// At the root, tracks of flat drives are listed inline and supported non-flat drives
		/// appear as folders, so unsupported non-flat drives are left out. Inside a drive, flat
		/// folders are likewise expanded into their tracks. Asking to list a track path or an
		/// unknown folder returns SecondFlag.
		/// </summary>
		protected override SecondFlagStrictCheck OnFindFiles(FindFilesRequest info)
		{
			if (m_device == null)
				return base.OnFindFiles(info);
			string directoryName, fileCore, extension;
			if (!GetRangeFromFileName(info.FileName, out directoryName, out fileCore, out extension))
			{
				return new SecondFlagStrictCheck() { SecondFlag = true };
			}
			if (directoryName == null)
			{
				foreach (AfcDrive drive in m_device.Drives)
				{
					if (drive.IsFlat)
					{
						AddTracks(info, drive.Files);
					}
					else if (m_supportedMediaType.Contains(drive.MediaType))
					{
						AddFolder(info, drive);
					}
				}
			}
			else
			{
				AfcDrive drive;
				if (!m_device.Drives.TryGetValue(directoryName, out drive) || drive.IsFlat || !m_supportedMediaType.Contains(drive.MediaType))
				{
					return new SecondFlagStrictCheck() { SecondFlag = true };
				}
				IKeyedCollection<string> mediaContainer = GetFolders(drive);
				if (fileCore == null)
				{
					foreach (object item in (IList)mediaContainer)
					{
						var folder = item as AfcDirectory;
						if (folder.IsFlat)
						{
							AddTracks(info, folder.Files);
						}
						else
						{
							AddFolder(info, folder);
						}
					}
				}
				else
				{
					object obj;
					AfcDirectory mediaTrackFolder;
					if (!mediaContainer.TryGetValue(fileCore, out obj)
						|| (mediaTrackFolder = obj as AfcDirectory) == null
						|| mediaTrackFolder.IsFlat
						|| extension != null)
					{
						return new SecondFlagStrictCheck() { SecondFlag = true };
					}
					AddTracks(info, mediaTrackFolder.Files);
				}
			}
			// Called after the device entries are added to info.Files, which it receives along
			// with the request.
			FindFiles2(info);
			return new SecondFlagStrictCheck();
		}

		/// <summary>
		/// Hidden tracks are left out, matching the !IsHidden filter every lookup uses, and all
		/// three timestamps are set to the track's creation time.
		/// </summary>
		private static void AddTracks(FindFilesRequest info, IList<AfcFile> tracks)
		{
			foreach (AfcFile track in tracks)
			{
				if (track.IsHidden)
					continue;
				info.Files.Add(new FileInformation() { FileName = track.Name, Attributes = FileAttributes.Normal, CreationTime = track.CreationTime, LastAccessTime = track.CreationTime, LastWriteTime = track.CreationTime, Length = track.Size });
			}
		}

		private static void AddFolder(FindFilesRequest info, AfcDirectory folder)
		{
			info.Files.Add(new FileInformation() { FileName = folder.Name, Attributes = FileAttributes.Directory, CreationTime = folder.CreationTime, LastAccessTime = folder.CreationTime, LastWriteTime = folder.CreationTime, Length = folder.Size });
		}

		protected override SpareCheck OnSetFileAttributes(AttributesArgs info)
		{
			return base.OnSetFileAttributes(info);
		}

		protected override IdleCheck OnSetFileTime(FileTimesArgs info)
		{
			return base.OnSetFileTime(info);
		}

		/// <summary>
		/// The track is only marked deleted and a commit queued; the deletion reaches the device
		/// when that commit runs. If no archive resolves, the track stays unmarked and IsEnabled is
		/// returned.
		/// </summary>
		protected override WriteFlagCheck OnDeleteFile(DeleteFileRequest info)
		{
			if (m_device == null)
				return base.OnDeleteFile(info);
			AfcFile track = FindFile(info.FileName);
			if (track == null)
			{
				return new WriteFlagCheck() { WriteFlag = true };
			}
			string archivePath;
			ArchiveReader reader = ResolveArchive(StringTable.Get(1), out archivePath);
			if (reader == null)
			{
				return new WriteFlagCheck() { IsEnabled = true };
			}
			track.MarkDeleted();
			ScheduleCommit(reader, track);
			return new WriteFlagCheck();
		}

		/// <summary>
		/// Only a non-flat folder inside a supported drive can be deleted. Deleting the drive
		/// itself gets IsEnabled, and paths that do not resolve to such a folder get ReadFlag.
		/// </summary>
		protected override ReadFlagCheck OnDeleteDirectory(DeleteDirectoryRequest info)
		{
			if (m_device == null)
				return base.OnDeleteDirectory(info);
			string directoryName, fileCore, extension;
			AfcDrive drive;
			if (!GetRangeFromFileName(info.FileName, out directoryName, out fileCore, out extension)
				|| directoryName == null
				|| !m_device.Drives.TryGetValue(directoryName, out drive)
				|| drive.IsFlat
				|| !m_supportedMediaType.Contains(drive.MediaType))
			{
				return new ReadFlagCheck() { ReadFlag = true };
			}
			if (fileCore == null)
			{
				return new ReadFlagCheck() { IsEnabled = true };
			}
			object obj;
			AfcDirectory mediaTrackFolder;
			if (!GetFolders(drive).TryGetValue(fileCore, out obj)
				|| (mediaTrackFolder = obj as AfcDirectory) == null
				|| mediaTrackFolder.IsFlat
				|| extension != null)
			{
				return new ReadFlagCheck() { ReadFlag = true };
			}
			string archivePath;
			ArchiveReader reader = ResolveArchive(StringTable.Get(1), out archivePath);
			if (reader == null)
			{
				return new ReadFlagCheck() { IsEnabled = true };
			}
			// ScheduleCommit takes this same lock again, which is allowed because C# locks are
			// re-entrant on the owning thread.
			lock (m_cancelList)
			{
				// The file list is read before RemoveFolder, and one commit is queued for the last
				// of those tracks. An empty folder is removed with no commit.
				IList<AfcFile> tracks = mediaTrackFolder.Files;
				if (RemoveFolder(drive, mediaTrackFolder) && tracks.Count > 0)
				{
					ScheduleCommit(reader, tracks[tracks.Count - 1]);
				}
			}
			return new ReadFlagCheck();
		}

		/// <summary>
		/// Moves are limited to renames in place. A folder can be renamed only while empty and
		/// within the same drive. A track keeps its drive and folder and may change only its name.
		/// Device-level tracks are never renamed: a missing one gives SecondFlag and an existing
		/// one IsEnabled.
		/// </summary>
		protected override OrderedFlagCheck OnMoveFile(RenameArgs info)
		{
			if (m_device == null)
				return base.OnMoveFile(info);
			string directoryName, fileCore, extension;
			if (!GetRangeFromFileName(info.FileName, out directoryName, out fileCore, out extension) || directoryName == null)
			{
				return new OrderedFlagCheck() { SecondFlag = true };
			}
			string newDirectoryName, newFileCore, newExtension;
			AfcDrive drive;
			if (m_device.Drives.TryGetValue(directoryName, out drive) && !drive.IsFlat && m_supportedMediaType.Contains(drive.MediaType))
			{
				if (fileCore == null)
				{
					return new OrderedFlagCheck() { IsEnabled = true };
				}
				IKeyedCollection<string> mediaContainer = GetFolders(drive);
				object obj;
				AfcDirectory mediaTrackFolder;
				if (mediaContainer.TryGetValue(fileCore, out obj) && (mediaTrackFolder = obj as AfcDirectory) != null && !mediaTrackFolder.IsFlat)
				{
					if (extension == null)
					{
						if (mediaTrackFolder.Files.Count == 0
							&& GetRangeFromFileName(info.NewName, out newDirectoryName, out newFileCore, out newExtension)
							&& string.Equals(directoryName, newDirectoryName, StringComparison.OrdinalIgnoreCase)
							&& newFileCore != null
							&& newExtension == null)
						{
							object existing;
							if (mediaContainer.TryGetValue(newFileCore, out existing))
							{
								// The new name resolves to this same folder, so nothing needs to
								// change and success is returned. A different existing folder
								// gives FirstFlag.
								if (ReferenceEquals(existing, mediaTrackFolder))
								{
									return new OrderedFlagCheck();
								}
								return new OrderedFlagCheck() { FirstFlag = true };
							}
							// The folder rename is done by creating the new folder and then
							// removing the old one, which is why only empty folders qualify.
							AfcDirectory newFolder = CreateFolder(drive, newFileCore);
							if (newFolder != null && !newFolder.IsFlat)
							{
								RemoveFolder(drive, mediaTrackFolder);
								return new OrderedFlagCheck();
							}
						}
						return new OrderedFlagCheck() { IsEnabled = true };
					}
					AfcFile track = mediaTrackFolder.FindFile(f => string.Equals(f.Name, extension, StringComparison.OrdinalIgnoreCase) && !f.IsHidden);
					if (track == null)
					{
						return new OrderedFlagCheck() { SecondFlag = true };
					}
					// The extension must stay the same: a.mp3 to b.mp3 passes, while a.mp3 to
					// b.m4a or a move to another folder is refused with IsEnabled.
					if (GetRangeFromFileName(info.NewName, out newDirectoryName, out newFileCore, out newExtension)
						&& string.Equals(directoryName, newDirectoryName, StringComparison.OrdinalIgnoreCase)
						&& string.Equals(fileCore, newFileCore, StringComparison.OrdinalIgnoreCase)
						&& newExtension != null
						&& string.Equals(Path.GetExtension(extension), Path.GetExtension(newExtension), StringComparison.OrdinalIgnoreCase))
					{
						return RenameTrack(track, newExtension);
					}
					return new OrderedFlagCheck() { IsEnabled = true };
				}
				if (extension != null)
				{
					return new OrderedFlagCheck() { SecondFlag = true };
				}
				AfcDirectory rootFolder = GetRootFolder(drive);
				AfcFile rootTrack = rootFolder != null
					? rootFolder.FindFile(f => string.Equals(f.Name, fileCore, StringComparison.OrdinalIgnoreCase) && !f.IsHidden)
					: null;
				if (rootTrack == null)
				{
					return new OrderedFlagCheck() { SecondFlag = true };
				}
				// Same rule for tracks in the drive's root folder: the new path must keep the
				// drive, have two segments and keep the extension.
				if (GetRangeFromFileName(info.NewName, out newDirectoryName, out newFileCore, out newExtension)
					&& string.Equals(directoryName, newDirectoryName, StringComparison.OrdinalIgnoreCase)
					&& newFileCore != null
					&& newExtension == null
					&& string.Equals(Path.GetExtension(fileCore), Path.GetExtension(newFileCore), StringComparison.OrdinalIgnoreCase))
				{
					return RenameTrack(rootTrack, newFileCore);
				}
				return new OrderedFlagCheck() { IsEnabled = true };
			}
			if (fileCore != null || extension != null)
			{
				return new OrderedFlagCheck() { SecondFlag = true };
			}
			if (m_device.FindFileInDrives(f => string.Equals(f.Name, directoryName, StringComparison.OrdinalIgnoreCase) && !f.IsHidden) == null)
			{
				return new OrderedFlagCheck() { SecondFlag = true };
			}
			return new OrderedFlagCheck() { IsEnabled = true };
		}

		/// <summary>
		/// Renames the track in memory and queues a commit, returning IsEnabled when no archive
		/// resolves. Only the base name is passed, so "b.mp3" becomes Rename("b").
		/// </summary>
		private OrderedFlagCheck RenameTrack(AfcFile track, string newName)
		{
			string archivePath;
			ArchiveReader reader = ResolveArchive(StringTable.Get(1), out archivePath);
			if (reader == null)
			{
				return new OrderedFlagCheck() { IsEnabled = true };
			}
			track.Rename(Path.GetFileNameWithoutExtension(newName));
			ScheduleCommit(reader, track);
			return new OrderedFlagCheck();
		}

		/// <summary>
		/// Mirrors OnWriteFile after a successful truncate or extend, but leaves IsWriting
		/// unchanged.
		/// </summary>
		protected override SharedFlagPairCheck OnSetEndOfFile(ResizeArgs info)
		{
			var result = base.OnSetEndOfFile(info);
			if (result.Evaluate() == 0 && m_device != null)
			{
				AfcFile track = FindFile(info.FileName);
				if (track != null)
				{
					track.MarkModified();
					ArchiveStream stream;
					if ((stream = info.Info.Context as ArchiveStream) != null)
					{
						track.Size = stream.GetLength();
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Nothing is allocated. The result is enabled only for sizes above uint.MaxValue:
		/// 5,000,000,000 is enabled, 4,294,967,295 is not.
		/// </summary>
		protected override NoOpCheck OnSetAllocationSize(SetLengthArgs info)
		{
			return new NoOpCheck() { IsEnabled = info.Length > uint.MaxValue };
		}

		protected override TraceCheck OnLockFile(RangeArgs info)
		{
			return base.OnLockFile(info);
		}

		protected override ProbeCheck OnUnlockFile(UnlockArgs info)
		{
			return base.OnUnlockFile(info);
		}

		/// <summary>
		/// A path prefix gets IsEnabled without asking the base class. Otherwise the total reported
		/// is the free bytes plus the device space that is not taken by supported drives.
		/// </summary>
		protected override FallbackCheck OnGetDiskFreeSpace(DriveSpaceInfo info)
		{
			if (HasPathPrefix)
			{
				return new FallbackCheck() { IsEnabled = true };
			}
			var result = base.OnGetDiskFreeSpace(info);
			if (result.Evaluate() == 0 && m_device != null)
			{
				long allocatedSize = GetFileSizeOnDevice();
				info.TotalBytes = (ulong)allocatedSize + info.TotalFreeBytes;
			}
			return result;
		}

		/// <summary>
		/// Device size minus the size of every supported-type drive found, for example 10,000 −
		/// 3,000 for the audio drive gives 7,000. The same variable is reused across TryGetDrive
		/// calls, and a drive that is not found subtracts nothing.
		/// </summary>
		private long GetFileSizeOnDevice()
		{
			AfcDrive drive = null;
			long result = m_device.Size;
			for (int i = 0; i < m_supportedMediaType.Count; i++)
			{
				if (m_device.TryGetDrive(m_supportedMediaType[i], ref drive))
				{
					result -= drive.Size;
				}
			}
			return result;
		}

		/// <summary>
		/// Pending commits are asked to cancel and then awaited before the backend is flushed. The
		/// lock is held only to copy the list, because OnCancelationFinished takes it to remove its
		/// entry while the commit finishes.
		/// </summary>
		protected override PassCheck OnUnmount(UnmountRequest info)
		{
			List<CancelationObject> pending;
			lock (m_cancelList)
				pending = new List<CancelationObject>(m_cancelList);
			foreach (var item in pending)
				item.RequestCancelation();
			foreach (var item in pending)
				item.WaitForFinished();
			Backend.Flush();
			return base.OnUnmount(info);
		}

		/// <summary>
		/// The device is opened only when RootPath equals StringTable.Get(2006) and the backend is
		/// writable. If OpenDevice returns null the mount stays read-only and m_device stays null,
		/// so every handler keeps using the base behaviour.
		/// </summary>
		protected override ReadOnlyCheck OnMounting(MountingRequest info)
		{
			var result = base.OnMounting(info);
			if (result.Evaluate() == 0)
			{
				bool readOnly = RootPath != StringTable.Get(2006) || !Backend.IsWritable();
				result.IsReadOnly = readOnly;
				if (!readOnly)
				{
					m_device = Backend.OpenDevice();
					// The assignment inside the condition records read-only exactly when no device
					// was opened, and the event handlers are attached only for an opened device.
					if (!(result.IsReadOnly = m_device == null))
					{
						m_device.FileChanged += OnDeviceFileChanged;
						m_device.FileCommitted += OnDeviceFileCommitted;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Both device events are forwarded with the file's virtual path from GetVirtualPath, so
		/// status reports use the same paths the handlers accept.
		/// </summary>
		private void OnDeviceFileCommitted(AfcDevice device, AfcFile file, bool succeeded)
		{
			OnStatusDetailReported(GetVirtualPath(file), file, succeeded);
		}

		private void OnDeviceFileChanged(AfcDevice device, AfcFile file)
		{
			OnStatusReported(GetVirtualPath(file), file);
		}
	}
}
