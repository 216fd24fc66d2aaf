/*
 * Fills the shared Unity container with two configurations. One maps the application initializer
 * and the authentication provider; the other maps the preferences service. Both ignore isClient,
 * so client and server get the same mappings. Neither passes a lifetime manager, so Unity builds a
 * new instance on each resolve.
 */
using Ralrolio.Core.Infraestructure.CrossCutting.Dependency;
using Ralrolio.Core.Infraestructure.CrossCutting.Initialization;
using Ralrolio.Core.Infraestructure.CrossCutting.Unity;
using Ralrolio.Evolution.Application.Services;
using Ralrolio.Evolution.Application.Services.Configuracion;
using Ralrolio.Evolution.Application.Services.Interfaces;
using Ralrolio.Evolution.Application.Services.Interfaces.Configuracion;
using Ralrolio.Evolution.WCF.Server;
using Unity;

namespace Ralrolio.Evolution.CrossCutting.Unity
{
    public class RalrolioContainerConfiguration : IContainerConfiguration
    {
        public int Order => 0;

        public void Configure(bool isClient)
        {
            // Until Configure has run, ContainerBootstrapper.Resolve<IApplicationInitializer>()
            // returns null rather than an ApplicationInitializer.
            ContainerBootstrapper.Container.RegisterType<IApplicationInitializer, ApplicationInitializer>();
            ContainerBootstrapper.Container.RegisterType<IRalrolioAuthenticationProvider, RalrolioAuthenticationProvider>();
        }
    }
}

namespace Ralrolio.Evolution.Laboral.Presentation.WPF.ContainerConfiguration
{
    public class LaboralContainerConfiguration : IContainerConfiguration
    {
        public int Order => 1;

        public void Configure(bool isClient)
        {
            ContainerBootstrapper.Container.RegisterType<IPreferenciaService, PreferenciaService>();
        }
    }
}
