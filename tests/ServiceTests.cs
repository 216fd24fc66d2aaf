/*
 * Drives Service.Invoke through IService with a session Guid, a type name, a method name,
 * serialized arguments and an optional return type name, then reads the InvokationResult's
 * Exception or deserializes its Result. Login authenticates with Guid.Empty and returns the
 * session token used by later calls, and Logout ends that session. ConversionService is registered
 * in the container by each test's constructor so that Invoke can resolve it by name. Its overloads
 * and parameter types show which method Invoke picks and how it converts arguments.
 */
using Ralrolio.Core.Domain.Exceptions;
using Ralrolio.Core.Infraestructure.CrossCutting.Unity;
using Ralrolio.Core.Infraestructure.Utils.ResourceProviders;
using Ralrolio.Evolution.Application.Dto.Configuracion;
using Ralrolio.Evolution.Application.Dto.Security;
using Ralrolio.Evolution.Application.Helpers;
using Ralrolio.Evolution.Application.Services.Interfaces;
using Ralrolio.Evolution.Application.Services.Interfaces.Configuracion;
using System;
using Unity;
using Xunit;

namespace Ralrolio.Evolution.WCF.Server.Tests
{
    /// <summary>
    /// Used both plain and nullable by ConversionService, so enum arguments must reach the method
    /// as the same named member.
    /// </summary>
    public enum Periodo { Mensual = 1, Anual = 2 }

    /// <summary>A small service of the tests' own, to reach Invoke's method choice and conversions.</summary>
    public class ConversionService
    {
        /// <summary>
        /// Same name as the string overload: Invoke must choose by the runtime type of the
        /// argument, so 7 and "7" give different results.
        /// </summary>
        public string Describe(int number) => "int " + number;
        public string Describe(string text) => "string " + text;
        public string Periodicity(Periodo periodo) => periodo.ToString();
        public decimal Twice(decimal amount) => amount * 2;
        public string Day(DateTime? date) => date?.ToString("yyyy-MM-dd");
        /// <summary>
        /// Every parameter is nullable. For the test's 1.5, ratio * 2 gives 3, so "9000000000 True
        /// 3 Anual" shows that a long beyond int range, a bool, a double and an enum each arrived
        /// converted.
        /// </summary>
        public string Optional(long? number, bool? flag, double? ratio, Periodo? periodo) => number + " " + flag + " " + ratio * 2 + " " + periodo;
        /// <summary>
        /// A null argument fits only this overload, because the other takes the non-nullable
        /// Periodo; the number prints as nothing, giving "count ".
        /// </summary>
        public string Count(int? number) => "count " + number;
        public string Count(Periodo periodo) => periodo.ToString();
        /// <summary>
        /// The test sends an assembly-qualified name as a string, so Invoke has to turn that string
        /// into a Type.
        /// </summary>
        public string TypeName(Type type) => type.Name;
        /// <summary>
        /// Has no arguments; the test passes a type name as returnType and expects that type's name
        /// back, so that name is what closes T.
        /// </summary>
        public string Generic<T>() => typeof(T).Name;
        /// <summary>
        /// The outer exception wraps an inner one; the test expects the innermost ArgumentException
        /// back, not the outer one.
        /// </summary>
        public void Fail() => throw new InvalidOperationException("outer", new ArgumentException("innermost"));
    }

    public class ServiceTests
    {
        /// <summary>
        /// The provider interface is named by its full name, while the test's own service is named
        /// by its assembly-qualified name.
        /// </summary>
        private static readonly string Authentication = typeof(IRalrolioAuthenticationProvider).FullName;
        private static readonly string Conversion = typeof(ConversionService).AssemblyQualifiedName;

        public ServiceTests()
        {
            // Reading this field runs TestServer's static constructor first, so the server and
            // Application_Start are up before any call here.
            Assert.NotNull(TestServer.ConnectionString);
            // Runs again for every test, since xUnit builds a new instance per test.
            ContainerBootstrapper.Container.RegisterType<ConversionService>();
        }

        private static InvokationResult Invoke(Guid session, string type, string method, string returnType, params object[] args)
        {
            // Calls without arguments send null rather than a serialized empty array, as with
            // GetVersionService and Logout.
            byte[] parameters = args.Length == 0 ? null : SerializationManager.Serialize(args);
            return ((IService)new Service()).Invoke(session, type, method, parameters, returnType);
        }

        private static T Result<T>(InvokationResult result)
        {
            // Asserting first makes a failed call fail the test here, instead of deserializing a
            // missing result.
            Assert.Null(result.Exception);
            return SerializationManager.Deserialize<T>(result.Result);
        }

        private static Guid Login()
        {
            // No session exists yet, so Guid.Empty is sent; the returned user's SessionToken is
            // the session for every later call.
            return Result<RalrolioUserDto>(Invoke(Guid.Empty, Authentication, "AuthenticateUser", null, "admin", "admin-password")).SessionToken;
        }

        [Fact]
        public void Invoke_OpensUsesAndClosesASession()
        {
            Guid session = Login();

            var preferencias = Result<PreferenciaDto>(Invoke(session, typeof(IPreferenciaService).FullName, "GetPreferenciasComun", null));
            Assert.Equal("Asesoría Pruebas S.L.", preferencias.RazonSocialAsesoria);
            Assert.Null(Invoke(session, Authentication, "Logout", null).Exception);

            var afterLogout = Invoke(session, typeof(IPreferenciaService).FullName, "GetPreferenciasComun", null);
            // The same token is refused once logged out.
            Assert.IsType<InvalidOperationException>(afterLogout.Exception);
            Assert.Equal(ResourceProviderFactory.TranslateLabel("ErrorSesionServicioNoSesionUser"), afterLogout.Exception.Message);
            // The message must be the translated text, not the label key itself.
            Assert.NotEqual("ErrorSesionServicioNoSesionUser", afterLogout.Exception.Message);
        }

        [Fact]
        public void Invoke_ErrorPaths()
        {
            // GetVersionService answers without a session and returns the service assembly's
            // version.
            Assert.Equal(typeof(Service).Assembly.GetName().Version.ToString(), Result<string>(Invoke(Guid.Empty, Authentication, "GetVersionService", null)));
            // Other services are refused both without a session and with an unknown session Guid.
            Assert.IsType<InvalidOperationException>(Invoke(Guid.Empty, Conversion, "Describe", null, "x").Exception);
            Assert.IsType<InvalidOperationException>(Invoke(Guid.NewGuid(), Conversion, "Describe", null, "x").Exception);

            var wrongPassword = Invoke(Guid.Empty, Authentication, "AuthenticateUser", null, "admin", "wrong");
            Assert.IsType<UnauthorizedException>(wrongPassword.Exception);
            Assert.Null(wrongPassword.Result);

            // Each Login opens a new session; a type not registered in the container is refused
            // even with a valid session.
            var unregistered = Invoke(Login(), typeof(System.Text.StringBuilder).AssemblyQualifiedName, "Append", null, "x");
            Assert.IsType<InvalidOperationException>(unregistered.Exception);
            Assert.Null(unregistered.Result);

            var failing = Invoke(Login(), Conversion, "Fail", null);
            Assert.Equal("innermost", Assert.IsType<ArgumentException>(failing.Exception).Message);
        }

        [Fact]
        public void Invoke_PicksTheMethodAndConvertsTheArguments()
        {
            Guid session = Login();

            Assert.Equal("int 7", Result<string>(Invoke(session, Conversion, "Describe", null, 7)));
            Assert.Equal("string 7", Result<string>(Invoke(session, Conversion, "Describe", null, "7")));
            Assert.Equal("Anual", Result<string>(Invoke(session, Conversion, "Periodicity", null, Periodo.Anual)));
            // The decimal survives serialization exactly: 12.75 times 2 is 25.5.
            Assert.Equal(25.5m, Result<decimal>(Invoke(session, Conversion, "Twice", null, 12.75m)));
            Assert.Equal("2026-03-31", Result<string>(Invoke(session, Conversion, "Day", null, new DateTime(2026, 3, 31))));
            Assert.Equal("9000000000 True 3 Anual", Result<string>(Invoke(session, Conversion, "Optional", null, 9000000000L, true, 1.5, Periodo.Anual)));
            // The cast makes the params array hold one null element; a bare null would pass a null
            // array instead.
            Assert.Equal("count ", Result<string>(Invoke(session, Conversion, "Count", null, (object)null)));
            Assert.Equal("PreferenciaDto", Result<string>(Invoke(session, Conversion, "TypeName", null, typeof(PreferenciaDto).AssemblyQualifiedName)));
            Assert.Equal("RalrolioUserDto", Result<string>(Invoke(session, Conversion, "Generic", typeof(RalrolioUserDto).AssemblyQualifiedName)));
        }

        [Fact]
        public void GetInfo_AnswersVersionDatabaseAndAsesoria()
        {
            // Called directly with no session; the client fields are expected to come from the
            // database preferences.
            ServiceInfo info = new Service().GetInfo();

            Assert.Equal(typeof(Service).Assembly.GetName().Version.ToString(), info.Version);
            Assert.Equal("127.0.0.1,14331", info.Server);
            Assert.Equal("RalrolioPruebas", info.Database);
            Assert.Equal("Asesoría Pruebas S.L.", info.ClienteRazonSocial);
            Assert.Equal("B12345678", info.ClienteNifCif);
        }
    }
}
