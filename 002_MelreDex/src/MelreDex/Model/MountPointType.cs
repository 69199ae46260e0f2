/*
 * Mount point kinds passed through the device-data contract, which takes them in GetMountPoint and
 * IsWriteSupported. Values run from 1 to 34, and no member is numbered 19, so casting 19 gives an
 * unnamed value.
 */
namespace MelreDex.Model
{
	public enum MountPointType
	{
		USB = 1,
		Media = 2,
		Root = 3,
		Application = 4,
		Tracks = 5,
		Books = 6,
		Photos = 7,
		AFC6 = 8,
		Docs = 9,
		Containers_Data = 10,
		Containers_Bundle = 11,
		App = 12,
		Phone = 13,
		Sd = 14,
		CompactFlash = 15,
		Dvd = 16,
		AutoSync = 17,
		Wmdc = 18,
		Backup = 20,
		Restore = 21,
		Manufacturer = 22,
		RetailSolutions = 23,
		Applications = 24,
		ApplicationsData = 25,
		DeviceData = 26,
		Device = 27,
		RemovableDisk = 28,
		NetworkDrive = 29,
		USBDevice = 30,
		Mounting = 31,
		AppleNormal = 32,
		Jailbroken = 33,
		AppleInsecure = 34,
	}
}
