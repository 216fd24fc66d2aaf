/*
 * Carries one Service.Invoke outcome back to the client: either the serialized return value or the
 * exception raised on the server.
 */
using System;
using System.Runtime.Serialization;

namespace Ralrolio.Evolution.WCF.Server
{
    // Exception is declared as the base Exception type, so the data contract serializer can write
    // a concrete exception only if its type is listed here as known. These attributes list core
    // domain, file manager, system and Laboral domain exceptions. An exception type that a service
    // can throw but that is missing from this list cannot be serialized into the reply, so each
    // new exception that must reach the client needs its own KnownType entry.
    [KnownType(typeof(Core.Domain.Exceptions.CoreDomainException))]
    [KnownType(typeof(Core.Domain.Exceptions.DuplicateException))]
    [KnownType(typeof(Core.Domain.Exceptions.InfraestructureDataException))]
    [KnownType(typeof(Core.Domain.Exceptions.InitializationException))]
    [KnownType(typeof(Core.Domain.Exceptions.ParseException))]
    [KnownType(typeof(Core.Domain.Exceptions.ReferenceConstraintException))]
    [KnownType(typeof(Core.Domain.Exceptions.ReportEmptyException))]
    [KnownType(typeof(Core.Domain.Exceptions.UnauthorizedException))]
    [KnownType(typeof(Core.Domain.Exceptions.ValidationException))]

    [KnownType(typeof(Core.Infraestructure.File.Exceptions.FileAlreadyExistsException))]
    [KnownType(typeof(Core.Infraestructure.File.Exceptions.FileNotFoundException))]
    [KnownType(typeof(Core.Infraestructure.File.Exceptions.SecurityException))]
    [KnownType(typeof(Core.Infraestructure.File.Exceptions.Base.FileManagerException))]

    [KnownType(typeof(System.ComponentModel.WarningException))]
    [KnownType(typeof(System.IO.DirectoryNotFoundException))]
    [KnownType(typeof(System.IO.IOException))]
    [KnownType(typeof(System.InvalidOperationException))]
    [KnownType(typeof(System.UnauthorizedAccessException))]

    [KnownType(typeof(Laboral.Domain.Exceptions.Convenios.ConvenioVigenteException))]

    [KnownType(typeof(Laboral.Domain.Exceptions.Empresas.EmpresaHasTrabajadoresException))]
    [KnownType(typeof(Laboral.Domain.Exceptions.Empresas.NoExisteInfoEmpresaLaboralException))]

    [KnownType(typeof(Laboral.Domain.Exceptions.Nominas.CentroNoTieneCuentaCotizacionActivaException))]
    [KnownType(typeof(Laboral.Domain.Exceptions.Nominas.CentroSinCnaeException))]
    [KnownType(typeof(Laboral.Domain.Exceptions.Nominas.CentroSinRegimenLaboralException))]
    [KnownType(typeof(Laboral.Domain.Exceptions.Nominas.CentroTieneMasDeUnaCuentaCotizacionActivaException))]

    [KnownType(typeof(Laboral.Domain.Exceptions.Nominas.CnaeSinPorcentajeException))]
    [KnownType(typeof(Laboral.Domain.Exceptions.Nominas.DatosContratoSinTarifaException))]
    [KnownType(typeof(Laboral.Domain.Exceptions.Nominas.FichaSinContratoException))]
    [KnownType(typeof(Laboral.Domain.Exceptions.Nominas.FichaSinDatosContratoException))]
    [KnownType(typeof(Laboral.Domain.Exceptions.Nominas.NoExistePorcentajesDeCotizacionEnElPeriodoException))]
    [KnownType(typeof(Laboral.Domain.Exceptions.Nominas.NoHayCalendarioException))]
    [KnownType(typeof(Laboral.Domain.Exceptions.Nominas.NoHayDiasAltaException))]
    [KnownType(typeof(Laboral.Domain.Exceptions.Nominas.NoSePuedeCalcularBaseCotizacionesException))]
    [KnownType(typeof(Laboral.Domain.Exceptions.Nominas.NoSePuedeCalcularImporteConceptoException))]
    [KnownType(typeof(Laboral.Domain.Exceptions.Nominas.NoSePuedeCalcularLaPrestacionEIndemnizacionExceptionException))]
    [KnownType(typeof(Laboral.Domain.Exceptions.Nominas.NoSePuedeCalcularLaProrrataDeLasPagasExtraException))]
    [KnownType(typeof(Laboral.Domain.Exceptions.Nominas.NoSePuedeCalcularLosDiasDeLaNominaException))]
    [KnownType(typeof(Laboral.Domain.Exceptions.Nominas.NoSePuedeCalcularNominaSalariosTramitacionException))]
    [KnownType(typeof(Laboral.Domain.Exceptions.Nominas.NoSePuedeGenerarNominaException))]
    [KnownType(typeof(Laboral.Domain.Exceptions.Nominas.NoSePuedeInstaciarConceptoDeNominaException))]
    [KnownType(typeof(Laboral.Domain.Exceptions.Nominas.TrabajadorSinConceptosSalarialesException))]

    [KnownType(typeof(Laboral.Domain.Exceptions.Profesionales.TrabajadorProfesionalHasFacturasException))]

    [KnownType(typeof(Laboral.Domain.Exceptions.Trabajadores.BonificacionAlreadyAddedException))]
    [KnownType(typeof(Laboral.Domain.Exceptions.Trabajadores.TrabajadorNoTieneFichaActivaException))]
    [KnownType(typeof(Laboral.Domain.Exceptions.Trabajadores.TrabajadorTieneMasDeUnaFichaActivaException))]
    public class InvokationResult
    {
        // Set only when the call failed; when the target method threw, this holds the innermost
        // exception of the chain rather than the reflection wrapper.
        public Exception Exception;
        // Bytes produced by SerializationManager from the return value; stays null when the method
        // returned null, has a void return, or the call failed.
        public byte[] Result;
        public byte[] Context;
    }
}
