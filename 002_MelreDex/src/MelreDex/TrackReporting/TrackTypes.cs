/*
 * Defines ten named enum values; their declaration order fixes each member's underlying integer,
 * counting up from zero.
 */
namespace MelreDex.TrackReporting
{
    public enum TrackTypes
    {
        ActivationComplete,

        TrialActivationComplete,

        DeviceConnected,

        PointMounted,

        AppStarted,

        DeviceDisconnect,

        Connect,

        Disconnect,

        ActivationServerUnreachable,

        ActivationNoNetwork
    }
}
