using System;

namespace Ralrolio.Evolution.Laboral.Domain.Exceptions.Trabajadores
{
    [Serializable] public class BonificacionAlreadyAddedException : Exception { }
    /// <summary>
    /// Having no active record and having several are separate types, so each can be caught alone.
    /// </summary>
    [Serializable] public class TrabajadorNoTieneFichaActivaException : Exception { }
    [Serializable] public class TrabajadorTieneMasDeUnaFichaActivaException : Exception { }
}
