using System;

namespace Ralrolio.Evolution.Laboral.Domain.Exceptions.Convenios
{
    /// <summary>
    /// This derives from Exception, not CoreDomainException, and carries no message.
    /// </summary>
    [Serializable] public class ConvenioVigenteException : Exception { }
}
