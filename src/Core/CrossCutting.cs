/*
 * Provides logging, module loading and a process-wide Unity container. LoggerManager hands out
 * loggers from whichever ILoggerFactory was set last. The log4net factory wraps each log4net
 * logger so that messages with arguments are formatted with the invariant culture.
 * ContainerBootstrapper owns one shared Unity container that the IContainerConfiguration
 * implementations fill. ModulesLoader pulls every DLL in a folder into the app domain. SetCurrent
 * must run before any GetLogger call.
 */
using log4net;
using log4net.Config;
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using Unity;

namespace Ralrolio.Core.Infraestructure.CrossCutting.Logging
{
    public interface ILogger
    {
        void Info(string message, params object[] args);
        void Error(string message, Exception exception, params object[] args);
        void Fatal(string message, Exception exception, params object[] args);
    }

    public interface ILoggerFactory
    {
        ILogger Create(Type type);
    }

    public static class LoggerManager
    {
        private static ILoggerFactory current;

        public static void SetCurrent(ILoggerFactory factory)
        {
            // Replaces any earlier factory; loggers already handed out keep wrapping the log4net
            // loggers they were built with.
            current = factory;
        }

        public static ILogger GetLogger<T>()
        {
            // Throws NullReferenceException until SetCurrent has run, because current starts null;
            // each call builds a new wrapper for T's type.
            return current.Create(typeof(T));
        }
    }
}

namespace Ralrolio.Core.Infraestructure.CrossCutting.Log4Net
{
    using Logging;

    public class LoggerFactory : ILoggerFactory
    {
        public LoggerFactory()
        {
            // Parameterless Configure reads the log4net section of the application config file,
            // and every new factory runs it again.
            XmlConfigurator.Configure();
        }

        public ILogger Create(Type type)
        {
            return new Logger(LogManager.GetLogger(type));
        }

        private class Logger : ILogger
        {
            private readonly ILog log;

            public Logger(ILog log)
            {
                this.log = log;
            }

            public void Info(string message, params object[] args)
            {
                log.Info(Format(message, args));
            }

            public void Error(string message, Exception exception, params object[] args)
            {
                log.Error(Format(message, args), exception);
            }

            public void Fatal(string message, Exception exception, params object[] args)
            {
                log.Fatal(Format(message, args), exception);
            }

            private static string Format(string message, object[] args)
            {
                // Without arguments the message is logged verbatim, so braces in it are not read
                // as placeholders. With arguments, Info("{0} of {1}", 1.5, 2) logs "1.5 of 2"
                // under any culture, and an unmatched brace throws FormatException.
                return args == null || args.Length == 0 ? message : string.Format(CultureInfo.InvariantCulture, message, args);
            }
        }
    }
}

namespace Ralrolio.Core.Infraestructure.CrossCutting.Modules
{
    public static class ModulesLoader
    {
        public static void LoadModules(string folder)
        {
            // The folder is taken relative to the application base directory, and a missing folder
            // is skipped without error.
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, folder);
            if (!Directory.Exists(path))
                return;
            // Only files directly in the folder are loaded, not those in subfolders; a file that
            // is not a valid assembly makes LoadFrom throw and ends the loop.
            foreach (string file in Directory.GetFiles(path, "*.dll"))
                Assembly.LoadFrom(file);
        }
    }
}

namespace Ralrolio.Core.Infraestructure.CrossCutting.Dependency
{
    public interface IContainerConfiguration
    {
        int Order { get; }
        void Configure(bool isClient);
    }
}

namespace Ralrolio.Core.Infraestructure.CrossCutting.Unity
{
    public static class ContainerBootstrapper
    {
        /// <summary>
        /// Created once with the class and shared by every configuration, resolver and label lookup
        /// in the process.
        /// </summary>
        public static IUnityContainer Container { get; } = new UnityContainer();

        public static T Resolve<T>()
        {
            // Unlike Unity's own Resolve, an unregistered T gives default(T), which is null for
            // classes and interfaces, so callers must check for null. A concrete class that Unity
            // could build still gives null if it was never registered.
            return Container.IsRegistered<T>() ? Container.Resolve<T>() : default(T);
        }
    }
}

namespace Ralrolio.Core.Infraestructure.CrossCutting.Initialization
{
    public interface IApplicationInitializer
    {
        void InitializeApplication(bool isServer);
    }
}
