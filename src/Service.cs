/*
 * Runs remote calls by reflection. Invoke checks the session token and deserializes an argument
 * array. It resolves the named service type from the Unity container, picks an overload that fits
 * the arguments, converts them to the parameter types, invokes the method and serializes the
 * result. Failures are never thrown as faults; they come back in InvokationResult.Exception. Login
 * results and Logout calls update the shared SessionsInformation list, while GetInfo reports
 * version, server, database and client data for the REST endpoint.
 */
using Ralrolio.Core.Infraestructure.CrossCutting.Logging;
using Ralrolio.Core.Infraestructure.CrossCutting.Unity;
using Ralrolio.Evolution.Application.Dto.Configuracion;
using Ralrolio.Evolution.Application.Dto.Security;
using Ralrolio.Evolution.Application.Helpers;
using Ralrolio.Evolution.Application.Services.Interfaces;
using Ralrolio.Evolution.Application.Services.Interfaces.Configuracion;
using System;
using System.Linq;
using System.Reflection;
using System.Configuration;
using System.Data.Common;
using Unity;

namespace Ralrolio.Evolution.WCF.Server
{
    /// <summary>
    /// The basic Service implementation
    /// </summary>
    public class Service : IService, IRestService
    {
        /// <summary>
        /// Steps run in order: session check, argument deserialization, execution, result
        /// serialization, then session bookkeeping; an exception at any step skips the rest.
        /// </summary>
        InvokationResult IService.Invoke(Guid sessionToken, string fullTypeName, string methodName, byte[] parameters, string returnFullTypeName)
        {
            InvokationResult result = new InvokationResult();
            try
            {
                ValidateSession(sessionToken, methodName);
                
                // Missing or empty parameter bytes mean a call without arguments; args is then
                // null and GetMethod looks only at overloads with zero parameters.
                object[] args = (parameters != null && parameters.Length > 0) ? SerializationManager.Deserialize<object[]>(parameters) : null;
                object rslt = ExecuteMethod(fullTypeName, methodName, args, returnFullTypeName);
                if (rslt != null)
                    result.Result = SerializationManager.Serialize(rslt);

                // Runs after the call so that a login can register the token carried in its own
                // result.
                AuthenticationSessionToken(sessionToken, rslt, methodName);
            }
            catch (TargetInvocationException ex)
            {
                // MethodInfo.Invoke wraps anything the target throws in TargetInvocationException;
                // unwrapping hands the service's own exception to the client.
                result.Exception = GetLastInnerException(ex);
            }
            catch (Exception ex)
            {
                result.Exception = ex;
            }

            return result;
        }

        /// <summary>
        /// A call made without a token that returns a RalrolioUserDto registers that user under
        /// user.SessionToken, and a Logout call with a token removes that session.
        /// </summary>
        private static void AuthenticationSessionToken(Guid sessionToken, object rslt, string methodName) {
            // Si no hay token y el método es de autenticación de usuario, el resultado será un RalrolioUserDto
            // Por tanto, nos guardamos el token del usuario
            if (sessionToken == Guid.Empty &&
                    rslt is RalrolioUserDto user)
                SessionsInformation.AddSession(user.SessionToken, user);
            else if (sessionToken != Guid.Empty && methodName == "Logout")
                SessionsInformation.RemoveSession(sessionToken);
        }

        private void ValidateSession(Guid sessionToken, string methodName)
        {
            // These five method names are the only calls accepted with an empty token; the
            // exemption depends on the method name alone, not on fullTypeName.
            if (sessionToken == Guid.Empty && 
                (methodName == "AuthenticateUser" || 
                 methodName == "WindowsAuthentication" ||
                 methodName == "GetVersionService" ||
                 methodName == "GetLicenciaProductoLaboral" ||
                 methodName == "HasActivatedLicencia"))
                return;

            // Every other call, including one with an empty token, needs a token that
            // SessionsInformation reports as valid; otherwise a localized
            // InvalidOperationException is returned.
            if (!SessionsInformation.IsValidSession(sessionToken))
                throw new InvalidOperationException(Core.Infraestructure.Utils.ResourceProviders.ResourceProviderFactory.TranslateLabel("ErrorSesionServicioNoSesionUser"));
        }

        /// <summary>
        /// Type.GetType finds types outside the calling assembly and mscorlib only by
        /// assembly-qualified name, so fullTypeName needs the assembly part; an unknown name yields
        /// null.
        /// </summary>
        private object GetInstance(string fullTypeName)
        {
            // Solo se invocan los servicios registrados en el contenedor, nunca el propio contenedor
            Type type = Type.GetType(fullTypeName);
            // Rejects unknown types, the container interface itself and any type not registered in
            // the container, so only registered services are resolved and invoked.
            if (type == null || type == typeof(IUnityContainer) || !ContainerBootstrapper.Container.IsRegistered(type))
                throw new InvalidOperationException(Core.Infraestructure.Utils.ResourceProviders.ResourceProviderFactory.TranslateLabelWithColon("ErrorServicioNoRegistrado") + " " + fullTypeName);
            return ContainerBootstrapper.Container.Resolve(type);
        }

        /// <summary>
        /// The overload is chosen from the raw deserialized arguments; HandleParameters converts
        /// them only after a method has been picked.
        /// </summary>
        private object ExecuteMethod(string fullTypeName, string methodName, object[] parameters, string returnFullTypeName)
        {
            object instance = GetInstance(fullTypeName);
            MethodInfo mi = GetMethod(methodName, parameters, instance);
            if (mi == null)
                throw new InvalidOperationException(Core.Infraestructure.Utils.ResourceProviders.ResourceProviderFactory.TranslateLabelWithColon("ErrorServicioMetodoNoEncontrado") + " " + methodName);

            // An open generic method is closed with the one type named by returnFullTypeName; for
            // example, Get<T>() with that name set to a DTO type becomes Get<ThatDto>().
            if (mi.IsGenericMethodDefinition)
            {

                Type returnGenericType = Type.GetType(returnFullTypeName);
                mi = mi.MakeGenericMethod(returnGenericType);
            }
            // HandleParameters returns the same array it receives, so null becomes an empty array
            // for parameterless methods.
            return mi.Invoke(instance, HandleParameters(mi.GetParameters(), parameters) ?? new object[] { });
        }

        /// <summary>
        /// Looks at public methods with the requested name and argument count. A single candidate
        /// is taken without type checks. Otherwise a strict pass needs every argument to be
        /// non-null and of, or assignable to, its parameter type. If that finds nothing, a lenient
        /// pass accepts the cases HandleParameters can convert. Returns null when nothing fits.
        /// </summary>
        private static MethodInfo GetMethod(string methodName, object[] parameters, object instance)
        {
            MethodInfo mi = null;

            int numParameters = parameters != null ? parameters.Length : 0;
            var methods = instance.GetType().GetMethods().Where(candidate => candidate.Name == methodName && candidate.GetParameters().Length == numParameters);

            if (methods.Count() == 1)
                mi = methods.First();
            else
                foreach (MethodInfo method in methods)
                {
                    // Strict pass: any null argument disqualifies the candidate, so calls passing
                    // nulls are resolved only in the lenient pass.
                    ParameterInfo[] pia = method.GetParameters();

                    bool valid = true;
                    int j = 0;
                    while (valid && j < pia.Length)
                    {
                        if (parameters[j] == null ||
                            pia[j].ParameterType != parameters[j].GetType() &&
                            !pia[j].ParameterType.IsAssignableFrom(parameters[j].GetType()))
                            valid = false;
                        j++;
                    }

                    if (valid)
                    {
                        mi = method;
                        break;
                    }
                }

            // Lenient pass: each mismatched argument is tested against the cases below, and the
            // first candidate whose arguments all pass wins, in the order GetMethods returned
            // them.
            if(mi == null)
                foreach (MethodInfo method in methods)
                {
                    ParameterInfo[] pia = method.GetParameters();

                    bool valid = true;
                    int j = 0;
                    while (valid && j < pia.Length)
                    {
                        if (parameters[j] == null ||
                            pia[j].ParameterType != parameters[j].GetType() &&
                            !pia[j].ParameterType.IsAssignableFrom(parameters[j].GetType()))
                        {
                            // A null for a plain enum parameter rejects the candidate, because
                            // Nullable.GetUnderlyingType of an enum type is null.
                            if (pia[j].ParameterType.IsEnum &&
                                parameters[j] == null)
                            {
                                Type nullUnderlyingType = Nullable.GetUnderlyingType(pia[j].ParameterType);
                                var esNullable = nullUnderlyingType != null;
                                if (esNullable)
                                    valid = true;
                                else
                                    valid = false;
                            }
                            else if (pia[j].ParameterType.IsEnum && parameters[j].GetType() == typeof(long))
                            {

                                // A long argument is accepted for an enum parameter;
                                // HandleParameters later turns it into an int.
                                Type nullUnderlyingType = Nullable.GetUnderlyingType(pia[j].ParameterType);
                                var esNullable = nullUnderlyingType != null;
                                if(!esNullable)
                                    nullUnderlyingType = pia[j].ParameterType;
                                var esValorValido = parameters[j] != null || esNullable;
                                if (esValorValido)
                                {
                                    valid = true;
                                }
                                else
                                    valid = false;
                            }
                            else if (
                                       (
                                            pia[j].ParameterType == typeof(int) ||
                                            pia[j].ParameterType == typeof(long) ||
                                            pia[j].ParameterType == typeof(int?) ||
                                            pia[j].ParameterType == typeof(long?)
                                        )
                                         &&
                                        (
                                            parameters[j] == null && Nullable.GetUnderlyingType(pia[j].ParameterType) != null ||
                                            parameters[j]?.GetType() == typeof(long) ||
                                            parameters[j]?.GetType() == typeof(int) ||
                                            parameters[j]?.GetType() == typeof(int?) ||
                                            parameters[j]?.GetType() == typeof(long?)
                                        )
                                    )
                            {
                                // Integer parameters accept long or int arguments, and nullable
                                // ones also accept null; for example, Get(5L) matches Get(int id)
                                // here, and HandleParameters then converts 5L to 5.
                                valid = true;
                            }
                            else if (pia[j].ParameterType == typeof(decimal?) && parameters[j] == null)
                            {
                                // Null is accepted for decimal? parameters, and the next case
                                // accepts it for DateTime and DateTime?.
                                valid = true;
                            }
                            else if ((pia[j].ParameterType == typeof(DateTime) ||
                                     pia[j].ParameterType == typeof(DateTime?)) && parameters[j] == null)
                            {
                                valid = true;
                            }
                            else if (pia[j].ParameterType.IsGenericType && pia[j].ParameterType.GetGenericTypeDefinition() == typeof(Nullable<>) &&
                                        pia[j].ParameterType.GetGenericArguments().FirstOrDefault().IsEnum)
                            {
                                // Any argument is accepted for a nullable enum parameter;
                                // HandleParameters converts non-null values with Enum.ToObject.
                                valid = true;
                            }
                            else if (parameters[j] == null && pia[j].ParameterType.IsClass)
                                valid = true;

                            else
                                valid = false;
                        }
                        j++;
                    }

                    if (valid)
                    {
                        mi = method;
                        break;
                    }
                }
            return mi;
        }

        /// <summary>
        /// Converts arguments in place to the chosen method's parameter types and returns the same
        /// array, which is null for a call without arguments. The loop runs over parameterInfos,
        /// whose length GetMethod already matched to the argument count.
        /// </summary>
        private object[] HandleParameters(ParameterInfo[] parameterInfos, object[] parameters)
        {
            for (var i = 0; i < parameterInfos.Length; ++i)
            {

                if (parameters[i] != null && parameterInfos[i].ParameterType == parameters[i].GetType())
                {
                    //ok  Apto para todos;
                }
                else if ((parameterInfos[i].ParameterType == typeof(int) || 
                            parameterInfos[i].ParameterType == typeof(int?) ||
                            parameterInfos[i].ParameterType.IsEnum) && 
                            parameters[i] != null && 
                            parameters[i].GetType() == typeof(long))
                {
                    // A long for an int, int? or enum parameter is converted through its text; for
                    // example, 42L becomes "42" and then int 42.
                    parameters[i] = int.Parse(parameters[i]?.ToString());
                }
                else if (parameterInfos[i].ParameterType == typeof(DateTime?) && parameters[i] != null)
                {
                    // A non-null value for DateTime? goes through Convert.ToDateTime, which
                    // accepts a DateTime or a date string.
                    parameters[i] = Convert.ToDateTime(parameters[i]);
                }
                else if (parameterInfos[i].ParameterType == typeof(decimal) || parameterInfos[i].ParameterType == typeof(decimal?) && parameters[i] != null)
                {
                    // Decimal parameters are parsed again from the argument's text with the
                    // current culture; for example, long 7 becomes 7m.
                    parameters[i] = decimal.Parse(parameters[i]?.ToString());
                }
                else if (parameterInfos[i].ParameterType == typeof(Type))
                {
                    // A Type parameter arrives as a type name and is resolved with Type.GetType; a
                    // name that cannot be resolved becomes null.
                    parameters[i] = Type.GetType(parameters[i]?.ToString());
                }
                else if (parameters[i] != null && parameterInfos[i].ParameterType.IsGenericType && parameterInfos[i].ParameterType.GetGenericTypeDefinition().Equals(typeof(Nullable<>)))
                {
                    Type nullUnderlyingType = parameterInfos[i].ParameterType;
                    // For a non-null Nullable<T> whose T is an enum, Enum.ToObject turns the
                    // number into that enum, so 2L becomes the member whose value is 2; other
                    // nullable values pass through unchanged.
                    var esEnum = Nullable.GetUnderlyingType(nullUnderlyingType).IsEnum;
                    if (esEnum)
                    {
                        nullUnderlyingType = Nullable.GetUnderlyingType(nullUnderlyingType);
                        parameters[i] = Enum.ToObject(nullUnderlyingType, parameters[i]);
                    }
                    else
                    {
                        Type underlyingType = Nullable.GetUnderlyingType(parameterInfos[i].ParameterType);
                        var esNullable = underlyingType != null;
                        if (!esNullable)
                            underlyingType = parameterInfos[i].ParameterType;
                        var esValorValido = parameters[i] != null || esNullable;
                        if (esValorValido && underlyingType.IsEnum)
                        {
                            parameters[i] = Enum.Parse(underlyingType, parameters[i].ToString());
                        }
                    }
                }
            }
            return parameters;
        }

        /// <summary>
        /// Follows InnerException to the end of the chain; for example, a TargetInvocationException
        /// wrapping a ValidationException returns the ValidationException.
        /// </summary>
        private Exception GetLastInnerException(Exception ex)
        {
            while (ex.InnerException != null)
            {
                ex = ex.InnerException;
            }
            return ex;
        }

        /// <summary>
        /// Each part of the summary is filled only when its source is available, so a missing
        /// service, connection string or preference leaves the matching fields null.
        /// </summary>
        public ServiceInfo GetInfo()
        {
            IRalrolioAuthenticationProvider provider = ContainerBootstrapper.Resolve<IRalrolioAuthenticationProvider>();
            IPreferenciaService preferenciaService = ContainerBootstrapper.Resolve<IPreferenciaService>();
            var result = new ServiceInfo();
            
            if(provider != null)
                result.Version = provider.GetVersionService();

            // Server and Database come from the "Ralrolio" connection string;
            // DbConnectionStringBuilder ignores key case, so "Data Source=srv;Initial Catalog=db"
            // gives Server srv and Database db.
            string connectionString = ConfigurationManager.ConnectionStrings["Ralrolio"]?.ConnectionString;
            if (!string.IsNullOrEmpty(connectionString))
            {
                var connectionBuilder = new DbConnectionStringBuilder() {
                    ConnectionString = connectionString
                };

                if (connectionBuilder.ContainsKey("Data Source"))
                    result.Server = connectionBuilder["Data Source"]?.ToString();

                if (connectionBuilder.ContainsKey("Initial Catalog"))
                    result.Database = connectionBuilder["Initial Catalog"]?.ToString();
            }

            if(preferenciaService != null)
            {
                PreferenciaDto preferenciasComun = preferenciaService.GetPreferenciasComun();
                if (preferenciasComun != null)
                {
                    result.ClienteRazonSocial = preferenciasComun.RazonSocialAsesoria;
                    result.ClienteNifCif = preferenciasComun.NifAsesoria;
                }
            }

            return result;
        }
    }
}
