/*
 * Keeps an in-memory list of sessions keyed by token and converts objects to and from UTF-8 JSON
 * bytes. Sessions starts null, and it must be assigned before any add, remove or check, or each of
 * them throws NullReferenceException.
 */
using Newtonsoft.Json;
using Ralrolio.Evolution.Application.Audit;
using Ralrolio.Evolution.Application.Dto.Security;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ralrolio.Evolution.Application.Audit
{
    public class SessionInformation
    {
        public Guid SessionToken { get; set; }
        public RalrolioUserDto User { get; set; }
    }
}

namespace Ralrolio.Evolution.Application.Helpers
{
    public static class SerializationManager
    {
        /// <summary>
        /// Auto writes a $type name wherever the runtime type differs from the declared one, so an
        /// object stored in a field of a base or interface type comes back as the same concrete
        /// type.
        /// </summary>
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };

        public static byte[] Serialize(object value)
        {
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value, settings));
        }

        public static T Deserialize<T>(byte[] data)
        {
            return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(data), settings);
        }
    }

    public static class SessionsInformation
    {
        public static List<SessionInformation> Sessions { get; set; }

        public static void AddSession(Guid sessionToken, RalrolioUserDto user)
        {
            // No duplicate check: adding one token twice gives two entries, and both count as the
            // same valid session.
            Sessions.Add(new SessionInformation { SessionToken = sessionToken, User = user });
        }

        public static void RemoveSession(Guid sessionToken)
        {
            // Removes every entry with the token, so one call clears duplicates; an unknown token
            // leaves the list unchanged.
            Sessions.RemoveAll(x => x.SessionToken == sessionToken);
        }

        public static bool IsValidSession(Guid sessionToken)
        {
            return Sessions.Any(x => x.SessionToken == sessionToken);
        }
    }
}
