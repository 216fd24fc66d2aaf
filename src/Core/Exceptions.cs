/*
 * Declares exception types that report failures by their type. The CoreDomainException family
 * covers domain failures, and only InitializationException and UnauthorizedException accept a
 * message. The rest carry the default Exception text. A separate FileManagerException family
 * covers file errors.
 */
using System;

namespace Ralrolio.Core.Domain.Exceptions
{
    [Serializable]
    public class CoreDomainException : Exception
    {
        public CoreDomainException() { }
        protected CoreDomainException(string message) : base(message) { }
    }

    /// <summary>
    /// These six have only the parameterless constructor, so a caller can tell them apart only by
    /// type.
    /// </summary>
    [Serializable] public class DuplicateException : CoreDomainException { }
    [Serializable] public class InfraestructureDataException : CoreDomainException { }
    [Serializable] public class ParseException : CoreDomainException { }
    [Serializable] public class ReferenceConstraintException : CoreDomainException { }
    [Serializable] public class ReportEmptyException : CoreDomainException { }
    [Serializable] public class ValidationException : CoreDomainException { }

    [Serializable]
    public class InitializationException : CoreDomainException
    {
        public InitializationException(string message) : base(message) { }
    }

    [Serializable]
    public class UnauthorizedException : CoreDomainException
    {
        public UnauthorizedException(string message) : base(message) { }
    }
}

namespace Ralrolio.Core.Infraestructure.File.Exceptions.Base
{
    /// <summary>
    /// Derives from Exception, not from CoreDomainException, so a handler catching
    /// CoreDomainException lets file errors through.
    /// </summary>
    [Serializable] public class FileManagerException : Exception { }
}

namespace Ralrolio.Core.Infraestructure.File.Exceptions
{
    using Base;

    [Serializable] public class FileAlreadyExistsException : FileManagerException { }
    /// <summary>
    /// These two share their simple names with System.IO.FileNotFoundException and
    /// System.Security.SecurityException, so a file that imports either namespace as well must
    /// qualify them.
    /// </summary>
    [Serializable] public class FileNotFoundException : FileManagerException { }
    [Serializable] public class SecurityException : FileManagerException { }
}
