using MelreDex.Data;

namespace Support
{
    /// <summary>
    /// The family part of a device's image names: "ipad", "iphone", "ipod", or "default" for any
    /// other model.
    /// </summary>
    public static class DeviceIconResolver
    {
        public static string GetModelPrefix(DeviceModelType modelType)
        {
            string name = modelType.ToString();
            if (name.StartsWith("iPad"))
                return "ipad";
            if (name.StartsWith("iPhone"))
                return "iphone";
            if (name.StartsWith("iPod"))
                return "ipod";
            return "default";
        }
    }
}
