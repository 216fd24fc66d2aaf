/*
 * Returns a principal whose GenericIdentity has an empty name, so it reports IsAuthenticated false
 * and belongs to no role. None of its members uses the five type parameters.
 */
using System.Security.Principal;

namespace Ralrolio.Core.Application.Authentication
{
    public class Principal<TPermission, TEmpresa, TPermissionDto, TEmpresaDto, TRoleDto> : IPrincipal
    {
        public IIdentity Identity { get; } = new GenericIdentity(string.Empty);

        public bool IsInRole(string role)
        {
            return false;
        }
    }
}
