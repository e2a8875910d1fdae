/*
 * A concurrent map from session ID to session, serialized as a collection, that can report whether
 * any stored session manages a product with a given ID.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.Serialization;

namespace Valvabex.Sessions
{
    [CollectionDataContract(Namespace = "")]
    [KnownType(typeof(SessionContext))]
    public class SessionContexts : ConcurrentDictionary<Guid, ISession>
    {
        public bool Contains(SessionProperties MatchProperties)
        {
            lock (this)
            {
                // Returns true at the first stored session whose product ID matches; each value is
                // cast to SessionContext, and false means none matched.
                foreach (var session in Values)
                {
                    // Test for same product
                    if (((SessionContext)session).Properties.ManagedProduct.ID == MatchProperties.ManagedProduct.ID)
                        return true;
                }

                return false;
            }
        }
    }
}
