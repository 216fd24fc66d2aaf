/*
 * Declares the WCF contracts: Invoke dispatches a call by type and method name with serialized
 * arguments, and the REST GetInfo answers GET /GetInfo with JSON.
 */
using Ralrolio.Evolution.Application.Dto.Security;
using System;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Ralrolio.Evolution.WCF.Server
{
    [ServiceContract]
    public interface IService
    {
        [OperationContract]
        InvokationResult Invoke(Guid sessionToken, string fullTypeName, string methodName, byte[] parameters, string returnFullTypeName);
    }

    [ServiceContract]
    public interface IRestService
    {
        [OperationContract]
        [WebGet(UriTemplate = "/GetInfo", ResponseFormat = WebMessageFormat.Json)]
        ServiceInfo GetInfo();
    }
}
