// Stand-in for the maker's licensing framework: the licence as a source of the product's settings
// (whether it is licensed and which edition).
namespace Common.Licensing
{
    public abstract class ConfigSource : LicenseContext
    {
        public event Common.Core.Action Reloaded;

        public event Common.Core.Action<ConfigSource, SettingChangedArgs> SettingChanged;

        public abstract bool IsLicensed(bool refresh);

        public abstract string GetEdition(bool refresh);

        protected void OnReloaded()
        {
            var handler = Reloaded;
            if (handler != null)
                handler();
        }

        protected void OnSettingChanged(SettingChangedArgs args)
        {
            var handler = SettingChanged;
            if (handler != null)
                handler(this, args);
        }
    }
}
