/*
 * Routes delivery calls by provider name to DeliveryProvider instances loaded from the "delivery"
 * config section. The collection is created on the first access to Providers and then reused for
 * every call. Each call casts the named provider and passes its arguments on unchanged.
 */
using System;
using System.Configuration.Provider;
using Cybevex.Model;
using Cybevex.QAWizard;

namespace Cybevex.Delivery
{
    /// <summary>
    /// A legacy provider that delivers a job's documents once the interview finishes.
    /// </summary>
    public abstract class DeliveryProvider : Provider.InfinitiProviderBase.InfinitiProviderBase
    {
        public abstract void DeliverDocument(Guid userGuid, Guid jobGuid, DocumentCollection documents, Wizard wizard);

        public abstract System.Web.UI.WebControls.WebControl CustomUI(Guid userGuid, Guid jobGuid, DocumentCollection documents, Wizard wizard);
    }

    /// <summary>
    /// Runs the delivery providers that the config section "delivery" lists.
    /// </summary>
    public static class DeliveryService
    {
        /// <summary>
        /// Lazy&lt;T&gt; in its default mode builds the collection once, even when threads race on
        /// the first access.
        /// </summary>
        private static Lazy<ProviderCollection> m_Providers = new Lazy<ProviderCollection>(() => Cybevex.Action.ActionSection.LoadProviders("delivery", typeof(DeliveryProvider)));

        public static ProviderCollection Providers
        {
            get
            {
                return m_Providers.Value;
            }
        }

        public static void DeliverDocument(string name, Guid userGuid, Guid jobGuid, DocumentCollection documents, Wizard wizard)
        {
            ((DeliveryProvider)Providers[name]).DeliverDocument(userGuid, jobGuid, documents, wizard);
        }

        public static System.Web.UI.WebControls.WebControl CustomUI(string name, Guid userGuid, Guid jobGuid, DocumentCollection documents, Wizard wizard)
        {
            // Returns the control that the provider builds for the same job, documents and wizard
            // that delivery uses.
            return ((DeliveryProvider)Providers[name]).CustomUI(userGuid, jobGuid, documents, wizard);
        }
    }
}
