using System;

namespace Ralrolio.Evolution.Laboral.Domain.Exceptions.Nominas
{
    /// <summary>
    /// All of these derive from System.Exception, not CoreDomainException, so a catch of
    /// CoreDomainException misses them. None carries a message or data, so callers distinguish them
    /// only by type. Having no active account and having several active accounts are separate
    /// types, so each case can be handled on its own.
    /// </summary>
    [Serializable] public class CentroNoTieneCuentaCotizacionActivaException : Exception { }
    [Serializable] public class CentroSinCnaeException : Exception { }
    [Serializable] public class CentroSinRegimenLaboralException : Exception { }
    [Serializable] public class CentroTieneMasDeUnaCuentaCotizacionActivaException : Exception { }
    [Serializable] public class CnaeSinPorcentajeException : Exception { }
    [Serializable] public class DatosContratoSinTarifaException : Exception { }
    [Serializable] public class FichaSinContratoException : Exception { }
    [Serializable] public class FichaSinDatosContratoException : Exception { }
    [Serializable] public class NoExistePorcentajesDeCotizacionEnElPeriodoException : Exception { }
    [Serializable] public class NoHayCalendarioException : Exception { }
    [Serializable] public class NoHayDiasAltaException : Exception { }
    [Serializable] public class NoSePuedeCalcularBaseCotizacionesException : Exception { }
    [Serializable] public class NoSePuedeCalcularImporteConceptoException : Exception { }
    [Serializable] public class NoSePuedeCalcularLaPrestacionEIndemnizacionExceptionException : Exception { }
    [Serializable] public class NoSePuedeCalcularLaProrrataDeLasPagasExtraException : Exception { }
    [Serializable] public class NoSePuedeCalcularLosDiasDeLaNominaException : Exception { }
    [Serializable] public class NoSePuedeCalcularNominaSalariosTramitacionException : Exception { }
    [Serializable] public class NoSePuedeGenerarNominaException : Exception { }
    [Serializable] public class NoSePuedeInstaciarConceptoDeNominaException : Exception { }
    [Serializable] public class TrabajadorSinConceptosSalarialesException : Exception { }
}
