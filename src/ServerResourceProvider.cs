/*
 * Supplies Spanish texts for four server label keys from a fixed table. It returns null for any
 * other key, so ResourceProviderFactory moves on to the next provider or falls back to the key.
 */
using Ralrolio.Core.Infraestructure.Utils.ResourceProviders;
using System.Collections.Generic;

namespace Ralrolio.Evolution.WCF.Server
{
    public class ServerResourceProvider : IResourceProvider
    {
        private static readonly Dictionary<string, string> labels = new Dictionary<string, string>
        {
            { "ErrorSesionServicioNoSesionUser", "No hay ninguna sesión de usuario válida en el servicio" },
            { "ErrorServicioNoRegistrado", "El tipo no es un servicio registrado" },
            { "ErrorServicioMetodoNoEncontrado", "El servicio no tiene ningún método con ese nombre y esos parámetros" },
            { "ImposibleConectarBD", "Imposible conectar con la base de datos" }
        };

        public string GetLabel(string key)
        {
            string label;
            // Keys match exactly and are case-sensitive under the default comparer, and a null key
            // makes TryGetValue throw ArgumentNullException.
            return labels.TryGetValue(key, out label) ? label : null;
        }
    }
}
