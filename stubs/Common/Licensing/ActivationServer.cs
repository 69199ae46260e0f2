// Stand-in for the licence/activation server: it always refuses. No licence or key is ever made.
namespace Common.Licensing
{
    public static class ActivationServer
    {
        public static ActivationResultEventArgs Activate(string productKey, string activationNumber, string email)
        {
            return new ActivationResultEventArgs { IsActivationNumberReject = true };
        }
    }
}
