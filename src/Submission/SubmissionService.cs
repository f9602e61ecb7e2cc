using System;
using System.Configuration.Provider;
using Cybevex.QAWizard;

namespace Cybevex.Submission
{
    /// <summary>
    /// A legacy provider that submits the answers once the interview finishes.
    /// </summary>
    public abstract class SubmissionProvider : Provider.InfinitiProviderBase.InfinitiProviderBase
    {
        public abstract void Submit(Guid userGuid, Wizard wizard);

        public abstract System.Web.UI.WebControls.WebControl CustomUI(Guid userGuid, Wizard wizard);
    }

    /// <summary>
    /// Runs the submission providers that the config section "submission" lists.
    /// </summary>
    public static class SubmissionService
    {
        private static Lazy<ProviderCollection> m_Providers = new Lazy<ProviderCollection>(() => Cybevex.Action.ActionSection.LoadProviders("submission", typeof(SubmissionProvider)));

        public static ProviderCollection Providers
        {
            get
            {
                return m_Providers.Value;
            }
        }

        public static void Submit(string name, Guid userGuid, Wizard wizard)
        {
            ((SubmissionProvider)Providers[name]).Submit(userGuid, wizard);
        }

        public static System.Web.UI.WebControls.WebControl CustomUI(string name, Guid userGuid, Wizard wizard)
        {
            return ((SubmissionProvider)Providers[name]).CustomUI(userGuid, wizard);
        }
    }
}
