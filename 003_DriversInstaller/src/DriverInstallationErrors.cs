using Common.Core.Data;

namespace DriversInstaller
{
    /// <summary>
    /// The errors of a driver installation: 0 download failed, 1 downloaded package not kept,
    /// 2 no usable download address, 3 the installing process failed.
    /// </summary>
    internal sealed class DriverInstallationErrors
    {
        private readonly Error[] errors = { new Error(0), new Error(1), new Error(2), new Error(3) };

        public Error this[int index]
        {
            get { return errors[index]; }
        }

        public Error this[ErrorsDictNames name]
        {
            get { return errors[3]; }
        }
    }
}
