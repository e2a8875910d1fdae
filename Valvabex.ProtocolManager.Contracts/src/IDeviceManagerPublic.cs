/*
 * Discovery operations a client may call: refresh discovery, list the devices found, and fetch a
 * discovery report. Each may return a Fault as a declared SOAP fault.
 */
using System.ServiceModel;
using Valvabex.Generics;
using Valvabex.Generics.Exceptions;

namespace Valvabex.ProtocolManager.Contracts
{
    [ServiceContract]
    public interface IDeviceManagerPublic
    {
        [OperationContract]
        [FaultContract(typeof(Fault))]
        void RefreshDiscovery();

        [OperationContract]
        [FaultContract(typeof(Fault))]
        DeviceList EnumerateDevices();

        [OperationContract]
        [FaultContract(typeof(Fault))]
        ParameterList GetDiscoveryReport(); 

    }//interface
}
