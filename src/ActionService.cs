/*
 * Keeps one process-wide set of action providers, built lazily from the "action" configuration
 * section, and sends each action's run or custom UI request to the provider whose type ID matches.
 * Before a provider is called, the action's conditions are checked and its inputs are evaluated.
 * The shared Documents collection on the properties is swapped for the action's chosen documents
 * during the call and put back afterwards. Repeated actions hand their work to the repeater as a
 * callback. Provider failures become wizard messages instead of exceptions.
 */
using System;
using System.Configuration.Provider;
using System.Web.Configuration;
using System.Web.UI.WebControls;
using Cybevex.QAWizard;
using Cybevex.Common;

namespace Cybevex.Action
{
    public class ActionService
    {
        /// <summary>
        /// Marked volatile so that the unlocked null check in LoadProviders reads the fully built
        /// collection another thread published.
        /// </summary>
        private static volatile ActionCollection m_Providers = null;
        private static Object m_Lock = new Object();

        public static ActionCollection Providers
        {
            get
            {
                // Loads on first access, so callers never see a null collection here.
                LoadProviders();
                return m_Providers;
            }
        }

        public static void Run(Guid actionId, ActionProperties properties)
        {
            LoadProviders();
            ActionProvider provider = FindProvider(actionId);
            if (provider.SupportsRun())
            {
                // Merge-source actions are skipped entirely, even when the provider supports
                // running.
                if (!properties.Action.IsMergeSourceAction(properties.Wizard))
                {
                    if (properties.Action.IsRepeated && properties.Action.RepeaterGuid != Guid.Empty)
                    {
                        // A repeated action needs both the flag and a non-empty repeater GUID; the
                        // callback captures the same properties object, so each call reuses and
                        // mutates it.
                        properties.Action.Repeater.ForEach(() => RunAction(provider, properties));
                    }
                    else
                    {
                        RunAction(provider, properties);
                    }
                }
            }
        }

        public static void RunAction(ActionProvider provider, ActionProperties properties)
        {
            // A null provider is resolved from the action's routing type ID, so callers such as
            // repeater callbacks may pass null.
            if (provider == null)
            {
                provider = FindProvider(properties.Action.Type.RoutingTypeId);
            }

            if (provider.SupportsRun())
            {
                if (properties.Action.Conditions.CheckCondition())
                {
                    UpdateActionInputs(properties);

                    // Keeps the full collection so it can be restored after the provider sees only
                    // the filtered documents.
                    var temp = properties.Documents;
                    properties.Documents = StripNonSpecifiedDocuments(properties);

                    try
                    {
                        properties.Action.Result = provider.Run(properties);
                    }
                    catch (Exception ex)
                    {
                        // A provider exception is recorded as an action-failed message and does
                        // not stop the wizard; Result keeps its prior value.
                        properties.Wizard.AddMessage(new Model.ActionFailedMessage(properties.Action.Name, ex.Message, properties.Action.Name));
                    }

                    // Restored after the try/catch, so it happens whether or not the provider
                    // threw.
                    properties.Documents = temp;

                    properties.Action.FinishProcessing();
                }
            }
        }

        public static WebControl CustomUI(Guid actionId, ActionProperties properties)
        {
            LoadProviders();
            ActionProvider provider = FindProvider(actionId);

            WebControl ctrl = new WebControl(System.Web.UI.HtmlTextWriterTag.Span);
            if (provider.SupportsUI())
            {
                // For a repeated action, each iteration's control is added as a child of one span
                // wrapper; otherwise the provider's control is returned directly.
                if (properties.Action.IsRepeated && properties.Action.RepeaterGuid != Guid.Empty)
                {
                    properties.Action.Repeater.ForEach(() => ctrl.Controls.Add(ActionCustomUI(provider, properties)));
                }
                else
                {
                    return ActionCustomUI(provider, properties);
                }
            }
            // Also returned empty when the provider does not support UI.
            return ctrl;
        }
        
        private static WebControl ActionCustomUI(ActionProvider provider, ActionProperties properties)
        {
            // Captured outside the try so the catch can restore it even if filtering or the
            // provider throws.
            var temp = properties.Documents;
            try
            {
                if (properties.Action.Conditions.CheckCondition())
                {
                    UpdateActionInputs(properties);

                    properties.Documents = StripNonSpecifiedDocuments(properties);

                    var result = provider.CustomUI(properties);

                    properties.Documents = temp;

                    return result;
                }
            }
            catch (Exception ex)
            {
                properties.Documents = temp;
                properties.Wizard.AddMessage(new Model.ActionFailedMessage(properties.Action.Name, ex.Message, properties.Action.Name));
            }
            // Reached when the condition fails or an exception was caught; an empty span keeps
            // callers from handling null.
            return new WebControl(System.Web.UI.HtmlTextWriterTag.Span);
        }

        private static void LoadProviders()
        {
            ActionSection section;
            // Double-checked locking: the outer check avoids the lock after loading, and the inner
            // check stops a second thread from building the collection again.
            if (m_Providers == null)
            {
                lock (m_Lock)
                {
                    if (m_Providers == null)
                    {
                        section = (ActionSection)WebConfigurationManager.GetSection("action");
                        ActionCollection providers = new ActionCollection();

                        if (section != null)
                        {
                            ProvidersHelper.InstantiateProviders(section.Providers,
                              providers, typeof(ActionProvider));
                        }
                        // Published only after it is filled, so readers never see a partly built
                        // collection; a missing section yields an empty collection.
                        m_Providers = providers;
                    }
                }
            }
        }

        public static ActionProvider FindProvider(Guid actionId)
        {

            // Reads the field directly without loading, so it relies on a prior LoadProviders
            // call; returns the first provider with a matching ID, or null.
            foreach (ActionProvider provider in m_Providers)
            {
                if (provider.ActionTypeID() == actionId)
                    return provider;
            }
            return null;
        }

        private static void UpdateActionInputs(ActionProperties properties)
        {
            var previousDocumentRepeatSource = false;

            // A datasource repeater is temporarily flagged as the document repeat source while
            // inputs are evaluated, then its previous flag is restored.
            if (properties.Action.IsRepeated && properties.Action.Repeater != null && properties.Action.Repeater is DatasourceQuestion)
            {
                previousDocumentRepeatSource = ((DatasourceQuestion)properties.Action.Repeater).IsDocumentRepeatSource;
                ((DatasourceQuestion)properties.Action.Repeater).IsDocumentRepeatSource = true;
            }

            foreach (ActionInput input in properties.Action.ActionInputs)
            {
                try
                {
                    input.OutputValue = AnswerExpressionBuilder.RoutingOptionValue(input, properties.Wizard, properties.Action.State, properties.CurrentTransition);
                }
                catch (Exception ex)
                {
                    // One failing input adds a message and the loop continues, leaving that
                    // input's previous OutputValue in place.
                    properties.AddMessage(properties.Action.Name + " Failure: Problem loading inputs - " + ex.Message);
                }
            }

            if (properties.Action.IsRepeated && properties.Action.Repeater != null && properties.Action.Repeater is DatasourceQuestion)
            {
                ((DatasourceQuestion)properties.Action.Repeater).IsDocumentRepeatSource = previousDocumentRepeatSource;
            }
        }

        private static Model.DocumentCollection StripNonSpecifiedDocuments(ActionProperties properties)
        {
            // Output follows CustomDocuments order, and a document matching two entries is added
            // twice; for example, entries B then A against documents A, B give B, A.
            if (properties.Action.HasCustomDocuments)
            {
                var selectedDocuments = new Model.DocumentCollection();
                foreach (var actionDoc in properties.Action.CustomDocuments)
                {
                    foreach (var doc in properties.Documents)
                    {
                        if (doc.ProjectDocumentGuid == actionDoc.DocumentGuid)
                            selectedDocuments.Add(doc);
                    }
                }
                return selectedDocuments;
            }
            // Without custom documents the same collection instance is returned, so the swap in
            // the callers changes nothing.
            return properties.Documents;
        }
    }
}
