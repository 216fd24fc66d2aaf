/*
 * Defines plain data types: several classes with no members, the user record returned at login,
 * and the preference record filled from two appSettings keys.
 */
using System;

namespace Ralrolio.Evolution.Domain.Entities.Authorization
{
    public class RalrolioPermission { }
}

namespace Ralrolio.Evolution.Domain.Entities.Empresas
{
    public class Empresa { }
}

namespace Ralrolio.Evolution.Application.Dto.Empresas
{
    public class EmpresaSelectableDto { }
}

namespace Ralrolio.Evolution.Application.Dto.Security
{
    public class RalrolioPermissionDto { }

    public class RalrolioRoleDto { }

    public class RalrolioUserDto
    {
        /// <summary>
        /// AuthenticateUser sets this to a fresh Guid on every successful login, so two logins by
        /// one user get different tokens.
        /// </summary>
        public Guid SessionToken { get; set; }
        public string UserName { get; set; }
    }
}

namespace Ralrolio.Evolution.Application.Dto.Configuracion
{
    public class PreferenciaDto
    {
        public string RazonSocialAsesoria { get; set; }
        public string NifAsesoria { get; set; }
    }
}
