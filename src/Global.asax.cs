/*
 * Sets up the hosting web application once, when Application_Start calls LoadConfigurations. In
 * turn it installs logging, loads modules from the bin folder and applies the Unity container
 * configurations. It then registers each concrete IResourceProvider type found in the loaded
 * assemblies, sets the spreadsheet licence and the AppDomain's default principal, initializes the
 * application and resets the shared session list. Later steps rely on earlier ones:
 * ApplicationInitializer is resolved from the container that LoadContainerConfigurations fills.
 * The other HttpApplication handlers are empty.
 */
using Ralrolio.Core.Application.Authentication;
using Ralrolio.Core.Infraestructure.CrossCutting.Dependency;
using Ralrolio.Core.Infraestructure.CrossCutting.Initialization;
using Ralrolio.Core.Infraestructure.CrossCutting.Log4Net;
using Ralrolio.Core.Infraestructure.CrossCutting.Logging;
using Ralrolio.Core.Infraestructure.CrossCutting.Modules;
using Ralrolio.Core.Infraestructure.CrossCutting.Unity;
using Ralrolio.Core.Infraestructure.Utils.ResourceProviders;
using Ralrolio.Evolution.Application.Audit;
using Ralrolio.Evolution.Application.Dto.Security;
using Ralrolio.Evolution.Application.Helpers;
using Ralrolio.Evolution.CrossCutting.Unity;
using Ralrolio.Evolution.Domain.Entities.Authorization;
using Ralrolio.Evolution.Laboral.Presentation.WPF.ContainerConfiguration;
using Unity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Web;
using System.Web.Security;

namespace Ralrolio.Evolution.WCF.Server
{
    public class Global : HttpApplication
    {
        private IApplicationInitializer applicationInitializer;

        /// <summary>
        /// Resolved from the container on first read and cached in applicationInitializer, so it
        /// must not be read before the container configurations have been applied.
        /// </summary>
        public IApplicationInitializer ApplicationInitializer
        {
            get
            {
                if (applicationInitializer == null)
                    applicationInitializer = ContainerBootstrapper.Container.Resolve<IApplicationInitializer>();
                return applicationInitializer;
            }
        }

        protected void Application_Start(object sender, EventArgs e)
        {
           LoadConfigurations();
        }

        protected void Session_Start(object sender, EventArgs e)
        {

        }

        protected void Application_BeginRequest(object sender, EventArgs e)
        {
        }

        protected void Application_AuthenticateRequest(object sender, EventArgs e)
        {

        }

        protected void Application_Error(object sender, EventArgs e)
        {

        }

        protected void Session_End(object sender, EventArgs e)
        {

        }

        protected void Application_End(object sender, EventArgs e)
        {

        }

        private void LoadConfigurations()
        {
            // An exception at any step is logged and swallowed, so the application keeps running
            // but every step after the failing one is skipped.
            try
            {
                LoggerManager.SetCurrent(new LoggerFactory());
                LoggerManager.GetLogger<Global>().Info("LoadConfigurations");
                ModulesLoader.LoadModules("bin");
                LoadContainerConfigurations();
                // Runs after LoadModules because it only scans assemblies that are already loaded
                // in the AppDomain.
                LoadResourceProviders();

                ConfigureGemBoxLicense();
                ConfigurePrincipalSecurity();
                ApplicationInitializer.InitializeApplication(true);
                // The session list is replaced with an empty one, which Service then fills and
                // queries through SessionsInformation.
                SessionsInformation.Sessions = new List<SessionInformation>();
            }
            catch (Exception ex)
            {
                LoggerManager.GetLogger<Global>().Error("LoadConfigations", ex);
            }
        }

        private void LoadContainerConfigurations()
        {
            try
            {
                IContainerConfiguration core = new RalrolioContainerConfiguration();
                IContainerConfiguration laboral = new LaboralContainerConfiguration();
                IList<IContainerConfiguration> moduleConfigurations = new List<IContainerConfiguration> { core, laboral };
                // Configurations run in ascending Order, each through Configure(false), so their
                // position in the list above does not matter.
                moduleConfigurations.OrderBy(x => x.Order).ToList().ForEach(x => x.Configure(false));
            }
            catch (ReflectionTypeLoadException ex)
            {
                // Only type-load failures are caught here, and just the first loader exception's
                // message is logged; other exceptions reach the catch in LoadConfigurations.
                LoggerManager.GetLogger<Global>().Fatal("Error loading containers of modules, type load exception was: {0}", ex, ex.LoaderExceptions[0].Message);
            }


        }

        private static void LoadResourceProviders()
        {

            // For an assembly whose types fail to load, the types that did load are taken from
            // ReflectionTypeLoadException.Types with the null entries dropped, so one broken
            // assembly does not stop the scan.
            var resourceProviders = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException ex) { return ex.Types.Where(t => t != null).ToArray(); } })
                .Where(x => x.IsClass && !x.IsAbstract)
                .Where(x => typeof(IResourceProvider).IsAssignableFrom(x));

            foreach (var resourceProvider in resourceProviders)
            {
                // Each provider becomes a named registration keyed by its simple type name and is
                // kept as one instance for the container's lifetime.
                ContainerBootstrapper.Container.RegisterType(
                    typeof(IResourceProvider),
                    resourceProvider,
                    resourceProvider.Name,
                    new Unity.Lifetime.ContainerControlledLifetimeManager());
            }
        }

        private void ConfigureGemBoxLicense() {
            GemBox.Spreadsheet.SpreadsheetInfo.SetLicense("YOUR-GEMBOX-LICENSE-KEY");
        }


        private static void ConfigurePrincipalSecurity()
        {
            IPrincipal principal = new Principal<RalrolioPermission, Domain.Entities.Empresas.Empresa, RalrolioPermissionDto, Application.Dto.Empresas.EmpresaSelectableDto, RalrolioRoleDto>();
            // Sets the default principal for this AppDomain's threads; the runtime allows this
            // only once per AppDomain, and a second call throws.
            AppDomain.CurrentDomain.SetThreadPrincipal(principal);
        }

    }
}
