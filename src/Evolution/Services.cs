/*
 * Implements the authentication and preference services that the container maps to their
 * interfaces. A login is checked against an appSettings entry named "User:" plus the user name,
 * and a match yields a user record with a new session token. Preferences are read again from
 * appSettings on each call.
 */
using Ralrolio.Core.Domain.Exceptions;
using Ralrolio.Core.Infraestructure.CrossCutting.Logging;
using Ralrolio.Evolution.Application.Dto.Configuracion;
using Ralrolio.Evolution.Application.Dto.Security;
using Ralrolio.Evolution.Application.Services.Interfaces;
using Ralrolio.Evolution.Application.Services.Interfaces.Configuracion;
using System;
using System.Configuration;

namespace Ralrolio.Evolution.Application.Services.Interfaces
{
    public interface IRalrolioAuthenticationProvider
    {
        string GetVersionService();
        RalrolioUserDto AuthenticateUser(string userName, string password);
        void Logout();
    }
}

namespace Ralrolio.Evolution.Application.Services.Interfaces.Configuracion
{
    public interface IPreferenciaService
    {
        PreferenciaDto GetPreferenciasComun();
    }
}

namespace Ralrolio.Evolution.Application.Services
{
    /// <summary>
    /// Valida los usuarios contra los que lista el fichero de configuración (appSettings "User:nombre" = contraseña)
    /// </summary>
    public class RalrolioAuthenticationProvider : IRalrolioAuthenticationProvider
    {
        public string GetVersionService()
        {
            // Reports the version of the assembly that holds the runtime type, so a subclass in
            // another assembly reports that assembly's version.
            return GetType().Assembly.GetName().Version.ToString();
        }

        public RalrolioUserDto AuthenticateUser(string userName, string password)
        {
            // For user "admin" the key is "User:admin", and its value must equal the password
            // exactly.
            string expected = ConfigurationManager.AppSettings["User:" + userName];
            // A missing user and a wrong password raise the same exception with the same message.
            if (expected == null || expected != password)
                throw new UnauthorizedException("Usuario o contraseña incorrectos");
            // The token is not recorded in SessionsInformation here.
            return new RalrolioUserDto { SessionToken = Guid.NewGuid(), UserName = userName };
        }

        public void Logout()
        {
            // Only logs; it takes no token, so it ends no session, and it needs
            // LoggerManager.SetCurrent to have run.
            LoggerManager.GetLogger<RalrolioAuthenticationProvider>().Info("Logout");
        }
    }
}

namespace Ralrolio.Evolution.Application.Services.Configuracion
{
    public class PreferenciaService : IPreferenciaService
    {
        public PreferenciaDto GetPreferenciasComun()
        {
            // A key missing from appSettings leaves that property null.
            return new PreferenciaDto
            {
                RazonSocialAsesoria = ConfigurationManager.AppSettings["RazonSocialAsesoria"],
                NifAsesoria = ConfigurationManager.AppSettings["NifAsesoria"]
            };
        }
    }
}
