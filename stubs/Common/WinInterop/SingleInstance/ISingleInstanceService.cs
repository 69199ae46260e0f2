// Stand-in for the maker's framework: the contract on which a later launch hands its arguments to the first instance.
using System.ServiceModel;

namespace Common.WinInterop.SingleInstance
{
    [ServiceContract]
    public interface ISingleInstanceService
    {
        [OperationContract(IsOneWay = true)]
        void PassArguments(string[] args);
    }
}
