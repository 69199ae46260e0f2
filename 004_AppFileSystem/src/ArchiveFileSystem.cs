/*
 * Presents archives from an IArchiveSource as a mounted file system by answering Dokan callbacks.
 * Each handler converts the incoming path with ToArchivePath and resolves it through
 * ResolveArchive to an ArchiveReader plus a path inside that reader, then calls the reader. When
 * RootPath equals StringTable.Get(4), the first path segment selects an entry in the cached device
 * properties, and IsVirtualPath paths are answered as directories with no backing reader.
 * OnCreateFile stores the opened ArchiveStream in Info.Context, where the read, write, flush,
 * resize and close handlers find it again. When HasPathPrefix is set, OnMounting starts a
 * background walk that totals file sizes into Capacity, the write, resize and delete handlers
 * adjust that total, and OnUnmount cancels the walk and waits for it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Common.Core;
using Common.Core.Logging;
using Common.Core.Synchronization;
using Dokan;

namespace App.FileSystem
{
	/// <summary>
	/// A ChainedFileSystem whose handlers all start from ResolveArchive. Results are reported
	/// through the returned check objects: in this class, failed or unresolvable requests set
	/// IsEnabled, and handler-specific cases set the other flags.
	/// </summary>
	public class ArchiveFileSystem : ChainedFileSystem
	{
		/// <summary>
		/// Source of the per-mount ArchiveReader objects and of the device property table.
		/// </summary>
		protected IArchiveSource Backend;
		/// <summary>
		/// Either the single mount path passed to Backend.GetFileSystem, or, when it equals
		/// StringTable.Get(4), the marker that switches ResolveArchive to per-segment lookup.
		/// </summary>
		protected string RootPath;
		/// <summary>
		/// Lazily filled cache behind DeviceProperties. If the backend returns null, the cache
		/// stays null, so the next access asks the backend again.
		/// </summary>
		private Dictionary<string, ArchiveEntry> m_deviceProperties;
		/// <summary>
		/// Shared opener delegate built on the first OnCreateFile call and reused by every later
		/// call.
		/// </summary>
		private static Common.Core.Func<ArchiveStream, ArchiveReader, string, FileAccess, FileShare, FileMode> s_defaultOpenFile;
		/// <summary>
		/// Streams opened with FileOptions.DeleteOnClose. OnCloseFile removes a stream from this
		/// list before deleting its file, so each file is deleted at most once. All access is done
		/// under a lock on the list.
		/// </summary>
		private List<ArchiveStream> m_openFiles = new List<ArchiveStream> ();
		/// <summary>
		/// Shared between the background size walk and OnUnmount. The walk polls it for
		/// cancellation and signals completion through it.
		/// </summary>
		private CancelationObject m_finderCancel = new CancelationObject();

		/// <summary>
		/// Stores the source and mount type. The option factories go straight to the base class.
		/// </summary>
		public ArchiveFileSystem (IArchiveSource a_device, string a_mountType, IEnumerable<FileOperationFactory> a_mountOptions)
			: base(a_mountOptions)
		{
			Backend = a_device;
			RootPath = a_mountType;
		}

		public ArchiveFileSystem (IArchiveSource a_device, string a_mountType, FileOperationFactory a_mountOption)
			: base(a_mountOption)
		{
			Backend = a_device;
			RootPath = a_mountType;
		}

		/// <summary>
		/// Turns a native path into the '/'-separated form that ResolveArchive expects, for example
		/// "\X\a" to "/X/a" where the native separator is a backslash. Where the native separator
		/// is already '/', the path comes back unchanged.
		/// </summary>
		public static string ToArchivePath(string a_dokanPath)
		{
			return a_dokanPath.Replace (Path.DirectorySeparatorChar, '/');
		}

		/// <summary>
		/// Inverse of ToArchivePath, used by IsVirtualPath before it compares the path against
		/// StringTable.Get(1).
		/// </summary>
		public static string ToNativePath(string a_deviceMediaPath)
		{
			return a_deviceMediaPath.Replace ('/', Path.DirectorySeparatorChar);
		}

		/// <summary>
		/// Returns the reader for a '/'-separated path, or null, and always sets a_pathInMount. If
		/// no reader is found, a_pathInMount is the input unchanged. The path is expected to start
		/// with a separator, because position 0 is skipped.
		/// </summary>
		public ArchiveReader ResolveArchive(string a_dokanPath, out string a_pathInMount)
		{
			ArchiveReader fileSystem = null;
			string mountPath = null;
			string pathInMount = a_dokanPath;

			// In per-segment mode, "/X/a/b" gives slashIndex 2, mediaRoot "X" and pathInMount
			// "/a/b". Plain "/X" has no second slash, so slashIndex becomes 2 (the length),
			// mediaRoot is still "X", and pathInMount becomes StringTable.Get(19).
			if (RootPath == StringTable.Get(4)) 
			{
				// the first element is the name of the media root, which we need to map to something else first
				if (a_dokanPath.Length > 1) 
				{
					bool isSlashIndexNegative = false;
					int slashIndex = a_dokanPath.IndexOf ('/', 1);
					if (slashIndex < 0) 
					{
						slashIndex = a_dokanPath.Length;
						isSlashIndexNegative = true;
					}
					// slashIndex - 1 is the length of the segment between the leading separator
					// and the next one.
					string mediaRoot = a_dokanPath.Substring (1, slashIndex-1);

					Dictionary<string, ArchiveEntry> deviceProperties = DeviceProperties;
					if (deviceProperties != null) 
					{
						ArchiveEntry deviceProperty;
						if (deviceProperties.TryGetValue (mediaRoot, out deviceProperty)) 
						{
							if (deviceProperty != null) 
							{
								// The entry's Value is the mount path handed to the backend. An
								// unknown segment or a null entry leaves mountPath null, so no
								// reader is returned.
								mountPath = deviceProperty.Value;
								if (isSlashIndexNegative) 
								{
									pathInMount = StringTable.Get(19);
								}
								else 
								{
									pathInMount = a_dokanPath.Substring (slashIndex);
								}
							}
						}
					}
				}
			}
			else 
			{
				// Outside per-segment mode, every path maps to the one mount named by RootPath,
				// and the path itself is used unchanged inside it.
				mountPath = RootPath;
			}

			// Both null and empty mount paths skip the backend call, so the result stays null.
			if (!String.IsNullOrEmpty (mountPath)) 
			{
				fileSystem = Backend.GetFileSystem(mountPath);
			}

			if (null != fileSystem) 
			{
				a_pathInMount = pathInMount;
			}
			else 
			{
				a_pathInMount = a_dokanPath;
			}

			return fileSystem;
		}

		/// <summary>
		/// Reads through to Backend.GetDeviceProperties only while nothing non-null is cached, so a
		/// successful result is fetched once per instance.
		/// </summary>
		private Dictionary<string, ArchiveEntry> DeviceProperties
		{
			get
			{
				if (m_deviceProperties == null) 
				{
					m_deviceProperties = Backend.GetDeviceProperties ();
				}

				return m_deviceProperties;
			}
		}

		/// <summary>
		/// True only in per-segment mode, when the native form of the path equals
		/// StringTable.Get(1). Handlers answer such paths themselves, because ResolveArchive gives
		/// them no reader.
		/// </summary>
		private bool IsVirtualPath(string a_dokanPath)
		{
			if (RootPath == StringTable.Get(4)) 
			{
				return ToNativePath(a_dokanPath) == StringTable.Get(1);
			}

			return false;
		}

		private bool IsVirtualPathInMountType(string a_dokanPath)
		{
			ArchiveEntry deviceProperty;
			return IsVirtualPathInMountType(a_dokanPath, out deviceProperty);
		}

		/// <summary>
		/// Drops the first character and looks the rest up in DeviceProperties. It succeeds only in
		/// per-segment mode and only for a non-null entry, so "/X" matches the key "X" but "/X/a"
		/// does not.
		/// </summary>
		private bool IsVirtualPathInMountType(string a_dokanPath, out ArchiveEntry a_deviceProperty)
		{
			string path = a_dokanPath.Substring (1);

			if (RootPath == StringTable.Get(4)) 
			{
				ArchiveEntry tempDeviceProperty;
				if (DeviceProperties.TryGetValue (path, out tempDeviceProperty)) 
				{
					if (tempDeviceProperty != null) 
					{
						a_deviceProperty = tempDeviceProperty;
						return true;
					}
				}
			}

			a_deviceProperty = null;
			return false;
		}

		protected override QuadFlagCheck OnCreateFile (OpenRequest a_info)
		{
			// The delegate is created once and cached in a static field, so later calls reuse the
			// same instance.
			if (s_defaultOpenFile == null)
			{
				s_defaultOpenFile = new Common.Core.Func<ArchiveStream, ArchiveReader, string, FileAccess, FileShare, FileMode>(OpenFileDefault);
			}

			return CreateFile2(a_info, s_defaultOpenFile);
		}

		/// <summary>
		/// Opens or creates a file through a_openFile, which receives the reader, the in-mount
		/// path, the access, the share and the adjusted mode. It is protected and takes the opener
		/// as a parameter, so a derived class can pass a different opener.
		/// </summary>
		protected QuadFlagCheck CreateFile2 (OpenRequest a_info, Common.Core.Func<ArchiveStream, ArchiveReader, string, FileAccess, FileShare, FileMode> a_openFile)
		{
			string logPrefix = StringTable.Get(22) + a_info.FileName + StringTable.Get(131) + a_info.Mode + StringTable.Get(170) + a_info.Access + StringTable.Get(173) + Thread.CurrentThread.ManagedThreadId;
			Logger.DebugLog(logPrefix);

			QuadFlagCheck status;

			string fileName = ToArchivePath (a_info.FileName);

			string parentPath;
			ArchiveReader fileSystem = ResolveArchive(fileName, out parentPath);

			if (fileSystem != null) 
			{
				var mode = a_info.Mode;

				// A null info means nothing exists at the path. Otherwise the reader's IsFile and
				// IsDirectory checks choose the branch.
				var info = fileSystem.GetRawFileSystemInfo(parentPath);

				if (info == null) 
				{
					// file does not exist

					switch (mode)
					{
						// Create, CreateNew, OpenOrCreate and Append all create a missing file.
						// Any other mode, such as Open or Truncate, falls to the default branch
						// and sets ModeFlag.
						case FileMode.Create:
						case FileMode.CreateNew:
						case FileMode.OpenOrCreate:
						case FileMode.Append:
						{
							// we will always create in this case, so init mode accordingly
							if (mode == FileMode.OpenOrCreate || mode == FileMode.Append)
							{
								// The file is known to be absent, so the opener is always asked to
								// create it. For example, Append on a missing file is passed on as
								// Create.
								mode = FileMode.Create;
							}

							a_info.Info.IsDirectory = false;

							// A null stream from the opener is reported as IsEnabled, and Context
							// is left untouched.
							ArchiveStream f = a_openFile.Invoke(fileSystem, parentPath, a_info.Access, a_info.Share, mode);
							if (null != f) 
							{
								// f is hereafter owned and disposed of by a_info.Context
								RegisterDeleteOnClose(f, a_info.Options);

								// Context carries the stream to every later handler for this
								// handle, which reads it back with "as ArchiveStream".
								a_info.Info.Context = f;
								status = new QuadFlagCheck();
							}
							else 
							{
								status = new QuadFlagCheck { IsEnabled = true };
							}
							break;
						}
						default:
						{
							status = new QuadFlagCheck { ModeFlag = true };
							break;
						}
					}
				}
				else if (ArchiveReader.IsFile(info))
				{
					// file exists

					if (mode != FileMode.CreateNew)
					{
						// On an existing file, OpenOrCreate becomes Open. Append is passed through
						// unchanged and then positioned at the end below.
						if (mode == FileMode.OpenOrCreate)
						{
							mode = FileMode.Open;
						}

						a_info.Info.IsDirectory = false;

						ArchiveStream f = a_openFile.Invoke(fileSystem, parentPath, a_info.Access, a_info.Share, mode);
						if (null != f) 
						{
							// in case mode == Append, move to end of file
							if (mode == FileMode.Append && !f.Seek(0, SeekOrigin.End))
							{
								// If the seek to the end fails, the just-opened stream is closed
								// here. It has not been put in Context or in the delete-on-close
								// list yet, so nothing else would release it.
								fileSystem.CloseFile(f);
								status = new QuadFlagCheck { IsEnabled = true };
							}
							else
							{
								// f is hereafter owned and disposed of by a_info.Context
								RegisterDeleteOnClose(f, a_info.Options);

								a_info.Info.Context = f;
								status = new QuadFlagCheck();
							}
						}
						else 
						{
							status = new QuadFlagCheck { IsEnabled = true };
						}
					}
					else
					{
						// CreateNew on an existing file is refused with DeleteFlag, and nothing is
						// opened.
						status = new QuadFlagCheck { DeleteFlag = true };
					}
				}
				else if (ArchiveReader.IsDirectory(info))
				{
					// Directories get no stream, so handlers that need Context skip them through
					// their null checks.
					a_info.Info.IsDirectory = true;
					a_info.Info.Context = null;
					status = new QuadFlagCheck();
				}
				else
				{
					// The path exists but is neither a file nor a directory, which is reported as
					// LockFlag.
					status = new QuadFlagCheck { LockFlag = true };
				}
			}
			else if (IsVirtualPath(fileName)) 
			{
				// IsVirtualPath paths are opened as directories without a reader.
				a_info.Info.IsDirectory = true;
				a_info.Info.Context = null;
				status = new QuadFlagCheck();
			}
			else 
			{
				status = new QuadFlagCheck { IsEnabled = true };
			}

			// Logs the evaluated status, plus the stream's hash code when a Context was set, so
			// the open can be matched with the read, write and close log lines for the same
			// stream.
			Logger.DebugLog(logPrefix + StringTable.Get(194) + status.Evaluate() + (a_info.Info.Context == null ? "" : StringTable.Get(215) + a_info.Info.Context.GetHashCode()));

			return status;
		}

		/// <summary>
		/// Only streams opened with FileOptions.DeleteOnClose are recorded. OnCloseFile uses this
		/// list to decide whether closing should also delete the file.
		/// </summary>
		protected void RegisterDeleteOnClose(ArchiveStream a_file, FileOptions a_options)
		{
			if (0 != (a_options & FileOptions.DeleteOnClose))
			{
				lock (m_openFiles)
				{
					m_openFiles.Add (a_file);
				}
			}
		}

		/// <summary>
		/// Succeeds only for an existing directory in a reader, or for an IsVirtualPath path. A
		/// resolved path that is missing or is a file sets IsPresent, and an unresolved path sets
		/// IsEnabled.
		/// </summary>
		protected override ExistsCheck OnOpenDirectory (OpenDirectoryRequest a_info)
		{
			string fileName = ToArchivePath (a_info.FileName);

			string parentPath;
			ArchiveReader fileSystem = ResolveArchive(fileName, out parentPath);
			if (fileSystem != null) 
			{
				var info = fileSystem.GetRawFileSystemInfo(parentPath);

				if (ArchiveReader.IsDirectory(info))
				{
					a_info.Info.IsDirectory = true;
					a_info.Info.Context = null;

					return new ExistsCheck();
				}
				return new ExistsCheck { IsPresent = true };
			}
			else 
			{
				if (IsVirtualPath(fileName)) 
				{
					a_info.Info.IsDirectory = true;
					a_info.Info.Context = null;
					return new ExistsCheck();
				}
				return new ExistsCheck { IsEnabled = true };
			}
		}

		/// <summary>
		/// Creates a directory only when nothing exists at the in-mount path. An existing entry of
		/// either kind sets IsLocked, and a failed CreateDirectory call sets IsEnabled.
		/// </summary>
		protected override LockedCheck OnCreateDirectory(CreateDirectoryRequest a_info)
		{
			string fileName = ToArchivePath (a_info.FileName);

			string parentPath;
			ArchiveReader fileSystem = ResolveArchive(fileName, out parentPath);

			if (null != fileSystem) 
			{
				var info = fileSystem.GetRawFileSystemInfo(parentPath);
				if (info == null)
				{
					if (fileSystem.CreateDirectory(parentPath)) 
					{
						return new LockedCheck();
					}
					return new LockedCheck { IsEnabled = true };
				}
				return new LockedCheck { IsLocked = true };
			}
			else 
			{
				return new LockedCheck { IsEnabled = true };
			}
		}

		/// <summary>
		/// Cleanup does no work here. Streams are released in OnCloseFile.
		/// </summary>
		protected override BasicCheck OnCleanup (CleanupRequest a_info)
		{
			return new BasicCheck();
		}

		/// <summary>
		/// Closes the stream held in Context. If the stream was registered as delete-on-close, the
		/// file is then deleted through HandleDeleteFile. Handles with no stream, such as
		/// directories, only succeed.
		/// </summary>
		protected override DeniedCheck OnCloseFile (CloseFileRequest a_info)
		{
			string logPrefix = StringTable.Get(230) + a_info.FileName + StringTable.Get(173) + Thread.CurrentThread.ManagedThreadId;
			Logger.DebugLog(logPrefix);

			string fileName = ToArchivePath (a_info.FileName);
			string parentPath;

			ArchiveReader fileSystem = ResolveArchive(fileName, out parentPath);
			if (fileSystem != null) 
			{
				ArchiveStream file = a_info.Info.Context as ArchiveStream;
				if (file != null)
				{
					Logger.DebugLog(logPrefix + StringTable.Get(337) + file.GetHashCode());

					// The stream is closed before the delete-on-close check, so the file is no
					// longer held open by this handle when the deletion runs.
					fileSystem.CloseFile(file);

					// only remove the file if it was marked as delete-on-close
					bool found = false;
					lock (m_openFiles)
					{
						int foundIndex = m_openFiles.IndexOf(file);
						if (foundIndex >= 0)
						{
							found = true;
							m_openFiles.RemoveAt(foundIndex);
						}
					}

					if (found)
					{
						// The deletion reuses the original native file name and Info, so it goes
						// through the same path resolution as an ordinary delete request. A
						// non-zero result becomes IsDenied.
						WriteFlagCheck deleteStatus = HandleDeleteFile(new DeleteFileRequest() { FileName = a_info.FileName, Info = a_info.Info });
						if (deleteStatus.Evaluate() != 0)
						{
							return new DeniedCheck { IsDenied = true };
						}
					}
				}
			}
			return new DeniedCheck();
		}

		/// <summary>
		/// Reads through the stream in Context at the requested offset, asking for at most
		/// Buffer.Length bytes. A stream not open for reading sets FirstFlag, and a missing stream
		/// sets SecondFlag.
		/// </summary>
		protected override FlagPairCheck OnReadFile (ReadFileRequest a_info)
		{
			string logPrefix = StringTable.Get(354) + a_info.FileName + StringTable.Get(459) + a_info.Offset + StringTable.Get(170) + a_info.Buffer.Length + StringTable.Get(173) + Thread.CurrentThread.ManagedThreadId;
			Logger.DebugLog(logPrefix);

			string fileName = ToArchivePath (a_info.FileName);

			string parentPath;
			ArchiveReader fileSystem = ResolveArchive(fileName, out parentPath);
			if (fileSystem != null) 
			{
				ArchiveStream file = a_info.Info.Context as ArchiveStream;
				if (file != null)
				{
					Logger.DebugLog(logPrefix + StringTable.Get(502) + file.GetHashCode());

					if (file.IsOpenForRead)
					{
						byte[] tempData;
						if (file.ReadFile(a_info.Offset, (uint)a_info.Buffer.Length, out tempData))
						{
							// The reader returns its own array, which is copied to the start of
							// the caller's buffer. ReadBytes is its actual length, which may be
							// less than the buffer size.
							Array.Copy (tempData, 0, a_info.Buffer, 0, tempData.LongLength);
							a_info.ReadBytes = (uint)tempData.LongLength;

							Logger.DebugLog (logPrefix + StringTable.Get(502) + file.GetHashCode() + StringTable.Get(517));
							return new FlagPairCheck();
						}
						else
						{
							// A failed backend read is reported as an error with zero bytes read, so
							// it is not taken for the end of the file.
							a_info.ReadBytes = 0;
							Logger.DebugLog (logPrefix + StringTable.Get(502) + file.GetHashCode() + StringTable.Get(534));
							return new FlagPairCheck { IsEnabled = true };
						}
					}
					else 
					{
						return new FlagPairCheck { FirstFlag = true };
					}
				}
				else 
				{
					return new FlagPairCheck { SecondFlag = true };
				}
			}
			else 
			{
				return new FlagPairCheck { IsEnabled = true };
			}
		}

		/// <summary>
		/// Writes the whole buffer at the given offset through the stream in Context. When
		/// HasPathPrefix is set, Capacity is adjusted by how much the file's disk usage changed
		/// during the write.
		/// </summary>
		protected override ActiveFlagPairCheck OnWriteFile (WriteFileRequest a_info)
		{
			string logPrefix = StringTable.Get(561) + a_info.FileName + StringTable.Get(459) + a_info.Offset + StringTable.Get(170) + a_info.Buffer.Length + StringTable.Get(173) + Thread.CurrentThread.ManagedThreadId;
			Logger.DebugLog(logPrefix);

			string fileName = ToArchivePath (a_info.FileName);

			string parentPath;
			ArchiveReader fileSystem = ResolveArchive(fileName, out parentPath);
			if (fileSystem != null) 
			{
				ArchiveStream file = a_info.Info.Context as ArchiveStream;
				if (file != null)
				{
					if (file.IsOpenForWrite)
					{
						// -1 marks "no usage reading". The Capacity adjustment below runs only
						// when both the before and after readings are non-negative.
						long usedBytesBeforeWrite = -1;
						if (HasPathPrefix)
							usedBytesBeforeWrite = file.GetFileDiskUsage();

						if (file.WriteFile(a_info.Buffer, a_info.Offset, (uint)a_info.Buffer.Length))
						{
							// Success always reports the full buffer length as written.
							a_info.WrittenBytes = (uint)a_info.Buffer.Length;

							// update our estimate of used space
							long usedBytesAfterWrite = -1;
							if (usedBytesBeforeWrite >= 0 && (usedBytesAfterWrite = file.GetFileDiskUsage()) >= 0)
							{
								long usedBytesDelta = usedBytesAfterWrite - usedBytesBeforeWrite;
								// For example, with Capacity 100, a usage of 50 before and 20
								// after gives a delta of -30, so Capacity drops to 70. With
								// Capacity 10, the same delta would clamp it to 0, because
								// Capacity is unsigned.
								ulong usedBytesDeltaAbs = (ulong)Math.Abs(usedBytesDelta);

								if (usedBytesDelta > 0)
								{
									// the file grew, increase the used space estimate
									Capacity += usedBytesDeltaAbs;
								} 
								else 
								{
									// avoid negative estimates of used space
									if (usedBytesDeltaAbs >= Capacity)
									{
										Capacity = 0;
									}
									else
									{
										Capacity -= usedBytesDeltaAbs;
									}
								}
							}

							Logger.DebugLog (logPrefix + StringTable.Get(668));
							return new ActiveFlagPairCheck();
						} 
						else 
						{
							Logger.DebugLog (logPrefix + StringTable.Get(693));
							return new ActiveFlagPairCheck { IsEnabled = true };
						}
					}
					else 
					{
						Logger.DebugLog (logPrefix + StringTable.Get(734));
						return new ActiveFlagPairCheck { ActiveFlag = true };
					}
				}
				else 
				{
					Logger.DebugLog (logPrefix + StringTable.Get(817));
					return new ActiveFlagPairCheck { SecondFlag = true };
				}
			}
			else 
			{
				Logger.DebugLog (logPrefix + StringTable.Get(884));
				return new ActiveFlagPairCheck { IsEnabled = true };
			}
		}

		/// <summary>
		/// Flushes the stream in Context. A missing stream sets SecondFlag, and an unresolved path
		/// sets IsEnabled.
		/// </summary>
		protected override SecondFlagCheck OnFlushFileBuffers (FlushFileBuffersRequest a_info)
		{
			string fileName = ToArchivePath (a_info.FileName);

			string parentPath;
			ArchiveReader fileSystem = ResolveArchive(fileName, out parentPath);

			if (fileSystem != null) 
			{
				ArchiveStream file = a_info.Info.Context as ArchiveStream;
				if (file != null)
				{
					if (file.FlushFileBuffers())
					{
						return new SecondFlagCheck();
					}
					return new SecondFlagCheck { IsEnabled = true };
				}
				return new SecondFlagCheck { SecondFlag = true };
			}
			return new SecondFlagCheck { IsEnabled = true };
		}

		/// <summary>
		/// Fills a FileInformation from the reader's string dictionary for the path. The name is
		/// the last component of the native path, or StringTable.Get(1) when the whole path equals
		/// that entry.
		/// </summary>
		protected override NegatedPairCheck OnGetFileInformation (FileInfoArgs a_info)
		{
			string fileName = ToArchivePath (a_info.FileName);

			string parentPath;
			ArchiveReader fileSystem = ResolveArchive(fileName, out parentPath);

			if (fileSystem != null) 
			{
				Dictionary<string, string> info = fileSystem.GetRawFileSystemInfo(parentPath);
				if (info != null)
				{
					string name = Path.GetFileName(a_info.FileName);
					if (a_info.FileName == StringTable.Get(1))
					{
						name = StringTable.Get(1);
					}
					a_info.FileInfo.FileName = name;

					bool? isDirectory = null;
					string fileType;
					// The type entry must match either StringTable.Get(970) for a directory or
					// StringTable.Get(985) for a file. Any other value, or a missing entry, leaves
					// isDirectory null and returns FirstFlag after only the name has been set.
					if (info.TryGetValue(StringTable.Get(955), out fileType))
					{
						if (fileType == StringTable.Get(970))
						{
							isDirectory = true;
						}
						else if (fileType == StringTable.Get(985))
						{
							isDirectory = false;
						}
					}

					if (isDirectory.HasValue)
					{
						if (isDirectory.Value)
						{
							a_info.FileInfo.Attributes |= FileAttributes.Directory;
						}
						else
						{
							a_info.FileInfo.Attributes |= FileAttributes.Normal;
						}

						// Time values are parsed as nanoseconds after 1970-01-01. For example,
						// 1500000000000000000 is divided by 1e+09 to give 1.5e9 seconds added to
						// that date. A missing or unparseable value leaves the 1970 date itself.
						DateTime modifiedTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
						string modifiedStr;
						long modifiedNs;
						if (info.TryGetValue(StringTable.Get(1000), out modifiedStr) && long.TryParse(modifiedStr, out modifiedNs))
						{
							modifiedTime = modifiedTime.AddSeconds(modifiedNs / 1e+09);
						}

						DateTime creationTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
						string creationStr;
						long creationNs;
						if (info.TryGetValue(StringTable.Get(1017), out creationStr) && long.TryParse(creationStr, out creationNs))
						{
							creationTime = creationTime.AddSeconds(creationNs / 1e+09);
						}
						else
						{
							// When there is no usable creation time, the modification time is used
							// for it as well.
							creationTime = modifiedTime;
						}

						a_info.FileInfo.CreationTime = creationTime;
						// Last access is not tracked separately and is reported as the
						// modification time.
						a_info.FileInfo.LastAccessTime = a_info.FileInfo.LastWriteTime = modifiedTime;

						string lengthStr;
						long length;
						if (!info.TryGetValue(StringTable.Get(1042), out lengthStr) || !long.TryParse(lengthStr, out length))
						{
							// A missing or unparseable length is reported as 0, so a malformed
							// entry still lists.
							length = 0;
						}
						a_info.FileInfo.Length = length;

						// The mere presence of the StringTable.Get(1057) key marks the entry as a
						// reparse point, whatever its value.
						if (info.ContainsKey(StringTable.Get(1057)))
						{
							a_info.FileInfo.Attributes |= FileAttributes.ReparsePoint;
						}

						if (name.StartsWith(StringTable.Get(1074)))
						{
							a_info.FileInfo.Attributes |= FileAttributes.Hidden;
						}

						return new NegatedPairCheck();
					}
					return new NegatedPairCheck { FirstFlag = true };
				}
				return new NegatedPairCheck { SecondFlag = true };
			}
			else 
			{
				// list media roots, etc.
				if (IsVirtualPath(fileName)) 
				{
					// set filename to the current directory
					a_info.FileInfo.FileName = StringTable.Get(1);
					// IsVirtualPath paths are described as an empty directory stamped with the
					// current time.
					a_info.FileInfo.Attributes |= FileAttributes.Directory;
					a_info.FileInfo.CreationTime = a_info.FileInfo.LastAccessTime = a_info.FileInfo.LastWriteTime = DateTime.Now;
					a_info.FileInfo.Length = 0;
					return new NegatedPairCheck();
				}
				return new NegatedPairCheck { IsEnabled = true };
			}
		}

		/// <summary>
		/// Lists a directory by calling OnGetFileInformation once per child name. Children whose
		/// lookup returns a non-zero status are dropped from the result without any error being
		/// reported.
		/// </summary>
		protected override SecondFlagStrictCheck OnFindFiles (FindFilesRequest a_info)
		{
			string fileName = ToArchivePath (a_info.FileName);

			string parentPath;
			ArchiveReader fileSystem = ResolveArchive(fileName, out parentPath);
			if (fileSystem != null) 
			{
				List<string> filenames = fileSystem.GetFilesInDirectory(parentPath);

				if (filenames != null) 
				{
					List<FileInformation> files = new List<FileInformation>();

					int i = 0;
					for (; i < filenames.Count; ++i) 
					{
						FileInformation tempFileInfo = new FileInformation();
						// Path.Combine builds the child path from the native a_info.FileName, and
						// OnGetFileInformation converts it again through ToArchivePath.
						NegatedPairCheck status = OnGetFileInformation (new FileInfoArgs() { FileName = Path.Combine(a_info.FileName, filenames[i]), FileInfo = tempFileInfo, Info = a_info.Info });
						if (status.Evaluate() == 0)
						{
							files.Add(tempFileInfo);
						}
					}

					a_info.Files = files;
					return new SecondFlagStrictCheck();
				}
			}
			else if (IsVirtualPath(fileName)) 
			{
				// At an IsVirtualPath path, the keys of DeviceProperties are listed as entries.
				// Each key goes through OnGetFileInformation as a path of its own, so it resolves
				// to the root of that device's mount.
				Dictionary<string, ArchiveEntry> deviceProperties = DeviceProperties;
				if (deviceProperties != null) 
				{
					List<string> filenames = new List<string>(deviceProperties.Keys);

					List<FileInformation> files = new List<FileInformation>();

					int i = 0;
					for (; i < filenames.Count; ++i) 
					{
						FileInformation tempFileInfo = new FileInformation();
						NegatedPairCheck status = OnGetFileInformation (new FileInfoArgs() { FileName = Path.Combine(a_info.FileName, filenames[i]), FileInfo = tempFileInfo, Info = a_info.Info });
						if (status.Evaluate() == 0)
						{
							// The listed name is forced to the property key, overriding the name
							// that OnGetFileInformation set.
							tempFileInfo.FileName = filenames[i];

							files.Add(tempFileInfo);
						}
					}

					a_info.Files = files;

					return new SecondFlagStrictCheck();
				}
			}

			// Also reached when a resolved reader returns a null listing, or when the device
			// properties are null.
			return new SecondFlagStrictCheck { IsEnabled = true };
		}

		/// <summary>
		/// Attribute changes are accepted without being stored.
		/// </summary>
		protected override SpareCheck OnSetFileAttributes (AttributesArgs a_info)
		{
			return new SpareCheck();
		}

		/// <summary>
		/// Passes only LastWriteTime to the reader, and only when its year is 1970 or later.
		/// Creation and access times are ignored, and the status is success even for unresolved
		/// paths.
		/// </summary>
		protected override IdleCheck OnSetFileTime (FileTimesArgs a_info)
		{
			string fileName = ToArchivePath (a_info.FileName);

			string parentPath;
			ArchiveReader fileSystem = ResolveArchive(fileName, out parentPath);

			if (fileSystem != null) 
			{
				if (a_info.LastWriteTime.Year >= 1970) 
				{
					fileSystem.SetLastWriteTime(parentPath, a_info.LastWriteTime);
				}
			}

			return new IdleCheck();
		}

		/// <summary>
		/// Deletes only entries that the reader reports as files. Anything else on a resolved path
		/// sets WriteFlag. The size is taken from the info fetched before the deletion, and
		/// Capacity drops by it, clamped at 0.
		/// </summary>
		protected override WriteFlagCheck OnDeleteFile (DeleteFileRequest a_info)
		{
			string fileName = ToArchivePath (a_info.FileName);

			string parentPath;
			ArchiveReader fileSystem = ResolveArchive(fileName, out parentPath);

			if (fileSystem != null)
			{
				Dictionary<string, string> fileInfo = fileSystem.GetRawFileSystemInfo(parentPath);
				if (ArchiveReader.IsFile(fileInfo)) 
				{
					if (fileSystem.DeleteFile(parentPath)) 
					{
						ulong totalFilesize = ArchiveReader.GetFileSize(fileInfo);
						if (HasPathPrefix)
						{
							long tempUsageEstimate = totalFilesize >= Capacity ? 0 : (long)(Capacity - totalFilesize);
							Capacity = (ulong)tempUsageEstimate;
						}
						return new WriteFlagCheck();
					}
					return new WriteFlagCheck { IsEnabled = true };
				}
				return new WriteFlagCheck { WriteFlag = true };
			}
			
			return new WriteFlagCheck { IsEnabled = true };
		}

		/// <summary>
		/// Deletes only entries that the reader reports as directories. When HasPathPrefix is set,
		/// the freed amount is estimated from the reader's free-space figures read before and after
		/// the deletion.
		/// </summary>
		protected override ReadFlagCheck OnDeleteDirectory (DeleteDirectoryRequest a_info)
		{
			string fileName = ToArchivePath (a_info.FileName);

			string parentPath;
			ArchiveReader fileSystem = ResolveArchive(fileName, out parentPath);

			if (fileSystem != null)
			{
				Dictionary<string, string> fileInfo = fileSystem.GetRawFileSystemInfo(parentPath);
				if (ArchiveReader.IsDirectory(fileInfo)) 
				{
					ReadFlagCheck status;
					ulong totalSpace;
					ulong freeSpaceBefore = 0;
					bool haveSizeBefore = HasPathPrefix ? GetCachedFSSizeInformationHelper(fileSystem, out totalSpace, out freeSpaceBefore) : false;

					if (fileSystem.DeleteDirectory(parentPath))
					{
						status = new ReadFlagCheck();
					}
					else
					{
						status = new ReadFlagCheck { IsEnabled = true };
					}

					ulong freeSpaceAfter;
					// Capacity is lowered only when both size readings succeeded and free space
					// grew. For example, free space going from 1000 to 1400 lowers Capacity by
					// 400, clamped at 0. The returned status reflects DeleteDirectory alone.
					if (haveSizeBefore && GetCachedFSSizeInformationHelper(fileSystem, out totalSpace, out freeSpaceAfter) && freeSpaceAfter > freeSpaceBefore)
					{
						ulong freedBytes = freeSpaceAfter - freeSpaceBefore;
						long tempUsageEstimate = freedBytes >= Capacity ? 0 : (long)(Capacity - freedBytes);
						Capacity = (ulong)tempUsageEstimate;
					}
					return status;
				}
				return new ReadFlagCheck { ReadFlag = true };
			}

			return new ReadFlagCheck { IsEnabled = true };
		}

		/// <summary>
		/// Renames only within a single reader. Paths in different mounts, or unresolvable paths,
		/// set IsEnabled. A missing source sets SecondFlag, and an existing destination without
		/// Replace sets FirstFlag.
		/// </summary>
		protected override OrderedFlagCheck OnMoveFile (RenameArgs a_info)
		{
			string srcFileName = ToArchivePath (a_info.FileName);
			string dstFileName = ToArchivePath (a_info.NewName);

			string srcPath;
			string dstPath;
			ArchiveReader srcFileSystem = ResolveArchive(srcFileName, out srcPath);
			ArchiveReader dstFileSystem = ResolveArchive(dstFileName, out dstPath);

			if (srcFileSystem != null && srcFileSystem == dstFileSystem) 
			{
				Dictionary<string, string> srcFileInfo = srcFileSystem.GetRawFileSystemInfo(srcPath);
				if (null != srcFileInfo)
				{
					if (a_info.Replace || dstFileSystem.GetRawFileSystemInfo(dstPath) == null) 
					{
						if (srcFileSystem.RenameFile(srcPath, dstPath))
						{
							return new OrderedFlagCheck();
						}
						else 
						{
							return new OrderedFlagCheck { IsEnabled = true };
						}
					}
					else 
					{
						return new OrderedFlagCheck { FirstFlag = true };
					}
				} 
				else 
				{
					return new OrderedFlagCheck { SecondFlag = true };
				}
			} 
			else 
			{
				return new OrderedFlagCheck { IsEnabled = true };
			}
		}

		/// <summary>
		/// Sets the length of the stream in Context, which must be open for writing. A stream not
		/// open for writing sets ActiveFlag, and a missing stream sets SecondFlag.
		/// </summary>
		protected override SharedFlagPairCheck OnSetEndOfFile (ResizeArgs a_info)
		{
			string fileName = ToArchivePath (a_info.FileName);

			string parentPath;
			ArchiveReader fileSystem = ResolveArchive(fileName, out parentPath);

			if (fileSystem != null)
			{
				ArchiveStream file = a_info.Info.Context as ArchiveStream;
				if (file != null) 
				{
					if (file.IsOpenForWrite) 
					{
						long usedBytesBefore = -1;
						if (HasPathPrefix)
							usedBytesBefore = file.GetFileDiskUsage();

						long newLength = a_info.Length;

						// handle only the append or truncate cases
						if (file.SetEndOfFile((ulong)newLength)) 
						{
							if (usedBytesBefore >= 0)
							{
								// The delta compares the requested length with the usage read
								// before the call. For example, with newLength 200 and a prior
								// usage of 150, Capacity grows by 50. A negative delta lowers
								// Capacity, clamped at 0.
								long usedBytesDelta = newLength - usedBytesBefore;
								ulong usedBytesDeltaAbs = (ulong)Math.Abs(usedBytesDelta);

								if (usedBytesDelta > 0)
								{
									// the file grew, increase the used space estimate
									Capacity += usedBytesDeltaAbs;
								} 
								else 
								{
									// avoid negative estimates of used space
									if (usedBytesDeltaAbs >= Capacity)
									{
										Capacity = 0;
									}
									else
									{
										Capacity -= usedBytesDeltaAbs;
									}
								}
							}

							return new SharedFlagPairCheck();
						}
						else 
						{
							return new SharedFlagPairCheck { IsEnabled = true };
						}
					} 
					else 
					{
						return new SharedFlagPairCheck { ActiveFlag = true };
					}
				}
				else 
				{
					return new SharedFlagPairCheck { SecondFlag = true };
				}
			}
			else 
			{
				return new SharedFlagPairCheck { IsEnabled = true };
			}

		}

		/// <summary>
		/// Allocation size, locking and unlocking are accepted without any effect.
		/// </summary>
		protected override NoOpCheck OnSetAllocationSize (SetLengthArgs a_info)
		{
			return new NoOpCheck();
		}

		protected override TraceCheck OnLockFile (RangeArgs a_info)
		{
			return new TraceCheck();
		}

		protected override ProbeCheck OnUnlockFile (UnlockArgs a_info)
		{
			return new ProbeCheck();
		}

		// these are in case the entire disk must be read (eg, for size calculations) when there is no cached value
		private const ulong DEFAULT_DISK_TOTAL_SPACE_BYTES = 8589934592;
		/// <summary>
		/// 8 GiB total and 4 GiB free. These are reported when the reader's size figures are
		/// unavailable and for IsVirtualPath paths.
		/// </summary>
		private const ulong DEFAULT_DISK_FREE_SPACE_BYTES = 4294967296;

		/// <summary>
		/// Reports space for the mount that PathPrefix resolves to. When HasPathPrefix is set, the
		/// total is rebuilt as free space plus Capacity, so the total follows the used-space
		/// estimate: 4 GiB free and a Capacity of 1 GiB report 5 GiB.
		/// </summary>
		protected override FallbackCheck OnGetDiskFreeSpace (DriveSpaceInfo a_info)
		{
			string fileName = ToArchivePath (PathPrefix);

			string parentPath;
			ArchiveReader fileSystem = ResolveArchive(fileName, out parentPath);

			if (fileSystem != null) 
			{
				ulong totalSpace, totalFreeSpace;

				if (!GetCachedFSSizeInformationHelper(fileSystem, out totalSpace, out totalFreeSpace)) 
				{
					totalSpace = DEFAULT_DISK_TOTAL_SPACE_BYTES;
					totalFreeSpace = DEFAULT_DISK_FREE_SPACE_BYTES;
				}

				if (HasPathPrefix) 
				{
					totalSpace = totalFreeSpace + Capacity;
				}

				a_info.FreeBytesAvailable = a_info.TotalFreeBytes = totalFreeSpace;
				a_info.TotalBytes = totalSpace;

				return new FallbackCheck();
			}
			else if (IsVirtualPath(fileName)) 
			{
				// dummy values since there are no actual files/dirs in the root dir
				a_info.FreeBytesAvailable = a_info.TotalFreeBytes = DEFAULT_DISK_FREE_SPACE_BYTES;
				a_info.TotalBytes = DEFAULT_DISK_TOTAL_SPACE_BYTES;
				return new FallbackCheck();
			}
			else 
			{
				return new FallbackCheck { IsEnabled = true };
			}
		}

		/// <summary>
		/// Reads the total and free sizes from the reader's whole-file-system info. It returns true
		/// only when both entries are present and parse as ulong. Otherwise it returns false with
		/// the default sizes, or with zeros when the reader is null.
		/// </summary>
		private bool GetCachedFSSizeInformationHelper(ArchiveReader a_fileSystem, out ulong o_totalSpaceBytes, out ulong o_freeSpaceBytes)
		{
			if (a_fileSystem != null) 
			{
				Dictionary<string, string> fileSystemInfo = a_fileSystem.GetRawFileSystemInfo();
				string totalSpaceStr = null;
				string freeSpaceStr = null;
				if (fileSystemInfo != null) 
				{
					if (fileSystemInfo.TryGetValue(StringTable.Get(1077), out totalSpaceStr)) 
					{
						if (ulong.TryParse(totalSpaceStr, out o_totalSpaceBytes)) 
						{
							if (fileSystemInfo.TryGetValue(StringTable.Get(1102), out freeSpaceStr)) 
							{
								if (ulong.TryParse(freeSpaceStr, out o_freeSpaceBytes)) 
								{
									return true;
								}
							}
						}
					}
				}

				o_totalSpaceBytes = DEFAULT_DISK_TOTAL_SPACE_BYTES;
				o_freeSpaceBytes = DEFAULT_DISK_FREE_SPACE_BYTES;
				return false;
			}
			else 
			{
				o_totalSpaceBytes = 0;
				o_freeSpaceBytes = 0;
				return false;
			}
		}

		/// <summary>
		/// When HasPathPrefix is set, requests cancellation of the size walk and blocks until
		/// SearchFilesystemLoop calls SetFinished.
		/// </summary>
		protected override PassCheck OnUnmount (UnmountRequest a_info)
		{
			if (HasPathPrefix)
			{
				// cancel running search
				m_finderCancel.RequestCancelation();
				m_finderCancel.WaitForFinished();
			}

			return new PassCheck();
		}

		/// <summary>
		/// When HasPathPrefix is set, starts the size walk and returns without waiting for it.
		/// </summary>
		protected override ReadOnlyCheck OnMounting (MountingRequest a_info)
		{
			if (HasPathPrefix)
			{
				SearchFilesystem();
			}

			return new ReadOnlyCheck();
		}

		private void SearchFilesystem() 
		{
			// The walk runs on a background thread, so it does not keep the process alive on exit.
			Thread thread = new Thread (SearchFilesystemLoop);
			thread.IsBackground = true;
			thread.Name = StringTable.Get(1125);
			thread.Start ();
		}

		/// <summary>
		/// Breadth-first walk from PathPrefix that sums the Length of every non-directory entry
		/// found through OnFindFiles. The total replaces Capacity only if the walk was not cancelled,
		/// so a partial sum is never stored. SetFinished runs on both paths, because
		/// OnUnmount blocks in WaitForFinished until it is called.
		/// </summary>
		private void SearchFilesystemLoop() 
		{
			Queue<string> queue = new Queue<string> ();
			UInt64 diskTotalUsage = 0;

			// initialize our search queue with the root directory
			queue.Enqueue (PathPrefix);

			// breadth - first search
			while ((queue.Count > 0) && !m_finderCancel.IsCancelationRequested) 
			{
				// Each directory is listed through OnFindFiles, so sizes come from the same
				// FileInformation values that listings report. Cancellation is checked once per
				// directory.
				FindFilesRequest request = new FindFilesRequest { FileName = queue.Dequeue (), Files = new List<FileInformation> () };
				SecondFlagStrictCheck status = OnFindFiles(request);
				if (status.Evaluate() == 0) 
				{
					if (request.Files != null) 
					{
						int i = 0;
						for (; i < request.Files.Count; ++i) 
						{
							FileInformation subfile = request.Files[i];

							if ((subfile.Attributes & FileAttributes.Directory) == 0)
							{
								diskTotalUsage += (ulong)subfile.Length;
							}
							else
							{
								// The child path is the parent's path, then StringTable.Get(1),
								// then the child's name. Directories whose listing fails are
								// skipped.
								queue.Enqueue(request.FileName + StringTable.Get(1) + subfile.FileName);
							}
						}
					}
				}
			}

			if (!m_finderCancel.IsCancelationRequested)
			{
				// update global cache with search results
				Capacity = diskTotalUsage;
			}

			// notify waiting threads that the search has finished
			m_finderCancel.SetFinished();
		}

		/// <summary>
		/// Public entry that runs the same cancel-and-wait step as an unmount.
		/// </summary>
		public void Shutdown()
		{
			OnUnmount(new UnmountRequest());
		}

		/// <summary>
		/// Default opener used by OnCreateFile. It forwards the in-mount path, access, share and
		/// adjusted mode to the reader's OpenFile.
		/// </summary>
		private static ArchiveStream OpenFileDefault(ArchiveReader a_fileSystem, string a_path, FileAccess a_access, FileShare a_share, FileMode a_mode)
		{
			return a_fileSystem.OpenFile(a_path, a_access, a_share, a_mode);
		}
	}
}
