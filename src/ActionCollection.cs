using System;
using System.Configuration.Provider;

namespace Cybevex.Action
{
    /// <summary>
    /// Action provider Collection.  Actions are used to determine the final destination to send the generated document.  E.g. Email, FTP, Save to disk.
    /// </summary>
    public class ActionCollection : ProviderCollection
    {
        /// <summary>
        /// Add a new routing provider to the collection.
        /// </summary>
        /// <param name="provider"></param>
        public override void Add(ProviderBase provider)
        {
            if (provider == null)
            {
                throw new ArgumentNullException("provider");
            }

            if (!(provider is ActionProvider))
            {
                throw new ArgumentException("Invalid provider type", "provider");
            }

            base.Add(provider);
        }

        /// <summary>
        /// Returns null when no provider has that name.
        /// </summary>
        public new ActionProvider this[string name]
        {
            get
            {
                return (ActionProvider)base[name];
            }
        }
    }
}
