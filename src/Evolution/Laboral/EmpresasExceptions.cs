using System;

namespace Ralrolio.Evolution.Laboral.Domain.Exceptions.Empresas
{
    /// <summary>
    /// Both derive from Exception, not CoreDomainException, and carry no message.
    /// </summary>
    [Serializable] public class EmpresaHasTrabajadoresException : Exception { }
    [Serializable] public class NoExisteInfoEmpresaLaboralException : Exception { }
}
