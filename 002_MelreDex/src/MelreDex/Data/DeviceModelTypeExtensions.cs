namespace MelreDex.Data
{
	public static class DeviceModelTypeExtensions
	{
		/// <summary>
		/// The device family of a model: "iPad", "iPhone" or "iPod", or "None".
		/// </summary>
		public static string ToDeviceString(this DeviceModelType modelType)
		{
			var name = modelType.ToString();
			foreach (var family in new[] { "iPad", "iPhone", "iPod" })
			{
				if (name.StartsWith(family))
					return family;
			}
			return name;
		}
	}
}
