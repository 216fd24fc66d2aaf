/*
 * Translates a label key by asking each IResourceProvider registered in the shared container in
 * turn. It takes the first non-null text and otherwise falls back to the key itself.
 */
using Ralrolio.Core.Infraestructure.CrossCutting.Unity;
using Unity;

namespace Ralrolio.Core.Infraestructure.Utils.ResourceProviders
{
    public interface IResourceProvider
    {
        string GetLabel(string key);
    }

    public static class ResourceProviderFactory
    {
        public static string TranslateLabel(string key)
        {
            foreach (IResourceProvider provider in ContainerBootstrapper.Container.ResolveAll<IResourceProvider>())
            {
                string label = provider.GetLabel(key);
                if (label != null)
                    return label;
            }
            // For example, an unknown "Foo" comes back as "Foo", and TranslateLabelWithColon gives
            // "Foo:".
            return key;
        }

        public static string TranslateLabelWithColon(string key)
        {
            return TranslateLabel(key) + ":";
        }
    }
}
