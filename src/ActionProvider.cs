using Provider.InfinitiProviderBase;
using System;
using System.ComponentModel;
using System.Web.UI.WebControls;
using Cybevex.QAWizard;

namespace Cybevex.Action
{
    /// <summary>
    /// An Action Provider that encapsulates functionality that can be run in an Interview
    /// </summary>
    [Obsolete("Action providers are now obsolete. Please migrate to the new extension")]
    public abstract class ActionProvider : InfinitiProviderBase
    {
        /// <summary>
        /// Execute the Action. The Action will be run within the DocumentGeneration process and correspond to the model
        /// Action that has been defined as the required Action Type
        /// </summary>
        /// <remarks>Throwing an exception will cause the interview to fail</remarks>
        /// <param name="properties">The properties of the action being run</param>
        public abstract ActionResult Run(ActionProperties properties);

        /// <summary>
        /// Returns the globally unique id of the Action Type that this provider will return results for.
        /// </summary>
        public abstract Guid ActionTypeID();

        /// <summary>
        /// Indicates if the provider supports a UI
        /// </summary>
        /// <returns>A value indicating if the Action type supports the creation of a UI</returns>
        public abstract bool SupportsUI();

        /// <summary>
        /// Indicates if the provider supports executing
        /// </summary>
        /// <returns>If an action can be run as part of an interview</returns>
        public abstract bool SupportsRun();

        /// <summary>
        /// Creates a user interface
        /// </summary>
        /// <param name="properties">The properties of the action</param>
        /// <returns>A WebControl containing the UI of the action type</returns>
        /// <exception cref="NotImplementedException">Thrown if the provider does not supports a UI</exception>
        public virtual WebControl CustomUI(ActionProperties properties)
        {
            // The default has no UI. A provider that returns true from SupportsUI must override
            // this, or rendering fails.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Registers the action type. Must be called to without the module id if the Action Provider is expected to be used
        /// </summary>
        /// <param name="id">The globally unique id of the Action Type as defined in the actiontype database table.</param>
        /// <param name="description">The description of the Action Type as defined in the actiontype database table.</param>
        /// <param name="runForAllProjects">A flag indicating if the action can be run for any project</param>
        public void RegisterActionType(Guid id, String description, Boolean runForAllProjects)
        {
            // No module id is passed, so an action type registered only through this overload is
            // not licence-checked.
            RegisterActionType(id, description, runForAllProjects, null);
        }

        /// <summary>
        /// Registers the action type. Must be called to without the module id if the Action Provider is expected to be used
        /// </summary>
        /// <param name="id">The globally unique id of the Action Type as defined in the actiontype database table.</param>
        /// <param name="description">The description of the Action Type as defined in the actiontype database table.</param>
        /// <param name="runForAllProjects">A flag indicating if the action can be run for any project</param>
        /// <param name="moduleId">The module id for licensing</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void RegisterActionType(Guid id, String description, Boolean runForAllProjects, String moduleId)
        {
            // SupportsRun and SupportsUI are called here and stored with the type, so they must
            // already return their final answers when registration runs. Calling this from a base
            // constructor would reach them before the derived constructor has set any state.
            Cybevex.Controller.RoutingTypeController.RegisterType(id, description, Model.ProviderType.Action, runForAllProjects, this.SupportsRun(), this.SupportsUI(), false, moduleId);

            // The first non-empty module id is kept. Later registrations with another id, or with
            // null, leave it unchanged, so one provider answers every licence check with a single
            // module.
            if (String.IsNullOrEmpty(RegisteredModuleId))
            {
                RegisteredModuleId = moduleId;
            }
        }

        /// <summary>
        /// Registers that the action type supports an attribute. Call to specify the Action Type is expected to see an attribute.
        /// </summary>
        /// <param name="routingId">The globally unique id of the Action Type for which the attribute is being registered</param>
        /// <param name="id">The globally unique id of the attribute type</param>
        /// <param name="description">The description of the Action Type as defined in the actiontype database table.</param>
        /// <param name="elementLimit">The number of that element that the provider understands</param>
        /// <param name="required">If the action cannot run successfully without this element</param>
        public void RegisterActionAttribute(Guid routingId, Guid id, string description, int elementLimit, bool required)
        {
            // Attributes registered through this overload never appear on the translations screen.
            RegisterActionAttribute(routingId, id, description, elementLimit, required, false);
        }

        /// <summary>
        /// Registers that the action type supports an attribute. Call to specify the Action Type is expected to see an attribute.
        /// </summary>
        /// <param name="routingId">The globally unique id of the Action Type for which the attribute is being registered</param>
        /// <param name="id">The globally unique id of the attribute type</param>
        /// <param name="description">The description of the Action Type as defined in the actiontype database table.</param>
        /// <param name="elementLimit">The number of that element that the provider understands</param>
        /// <param name="required">If the action cannot run successfully without this element</param>
        /// <param name="allowTranslation">If the element should appear in the translations screen</param>
        public void RegisterActionAttribute(Guid routingId, Guid id, string description, int elementLimit, bool required, bool allowTranslation)
        {
            // The elementLimit and required flags are only stored here; this class never enforces
            // them when the action runs.
            Controller.RoutingElementTypeController.RegisterTypeAttribute(routingId, id, description, elementLimit, required, allowTranslation);
        }

        /// <summary>
        /// Registers that the action type supports producing an action output. Call to specify that an action will creating output that can be used in an Output Location
        /// </summary>
        /// <param name="routingID">The globally unique id of the action provider for which the action output is being registered</param>
        /// <param name="id">The globally unique id of the output</param>
        /// <param name="description">The description of the output</param>
        public void RegisterActionOutput(Guid routingID, Guid id, string description)
        {
            // Registration only declares the output, so the action must still create it during Run
            // for an Output Location to use it.
            Controller.ActionOutputController.RegisterActionOutput(routingID, id, description);
        }
    }
}
