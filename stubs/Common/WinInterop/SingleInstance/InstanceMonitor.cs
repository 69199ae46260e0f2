// Stand-in for the maker's framework: tells a single-instance program's first instance about the
// arguments of a later launch; available once its single-instance endpoint listens.
namespace Common.WinInterop.SingleInstance
{
    public sealed class InstanceMonitor
    {
        public static readonly InstanceMonitor Current = new InstanceMonitor();

        private bool isListening;

        public event Common.Core.Action<string[]> ExternalArgumentsArrived;

        public bool IsAvailable()
        {
            return isListening;
        }

        internal void SetListening(bool listening)
        {
            isListening = listening;
        }

        internal void RaiseExternalArgumentsArrived(string[] args)
        {
            var handler = ExternalArgumentsArrived;
            if (handler != null)
                handler(args);
        }
    }
}
