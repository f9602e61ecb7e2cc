/*
 * Runs every registered delivery and submission provider as one action, and collects each
 * provider's failure as a message instead of letting it stop the interview. Run first delivers the
 * documents through each delivery provider, skipping this step for Search projects, and then
 * submits through each submission provider. CustomUI makes the same two passes and gathers each
 * provider's control into a single span. An error from one provider is caught inside its loop, so
 * later providers still run.
 */
using Cybevex.Delivery;
using Cybevex.QAWizard;
using Cybevex.Submission;
using System;
using System.Configuration.Provider;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Cybevex.Action
{
    public class LegacyAction : ActionProvider
    {
        public LegacyAction()
        {
            // No module id is passed, so registration itself assigns no licensing module to this
            // action type.
            RegisterActionType(ActionTypeID(), "Legacy", false);
        }

        public override bool SupportsUI()
        {
            return true;
        }

        public override bool SupportsRun()
        {
            return true;
        }

        public override ActionResult Run(ActionProperties properties)
        {
            ActionResult result = new ActionResult();
            // The result starts as Success, and any caught failure sets it to Failure with nothing
            // setting it back. If one of three providers throws, the result is Failure even though
            // the other two ran.
            result.Result = ActionResultType.Success;

            //Run document providers
            if (properties.ProjectTypeId != Model.ProjectType.Search)
            {
                // This outer catch covers failures while getting or enumerating the provider
                // collection. Per-provider errors are handled by the inner try.
                try
                {
                    foreach (DeliveryProvider prv in DeliveryService.Providers)
                    {
                        try
                        {
                            DeliveryService.DeliverDocument(prv.Name, properties.UserGuid, properties.JobGuid, properties.Documents, properties.Wizard);
                        }
                        catch (Exception myEx)
                        {
                            // The provider name prefixes the message so that failures from several
                            // providers can be told apart in the collected messages.
                            properties.AddMessage(prv.Name + " Failure: " + myEx.Message);
                            result.Result = ActionResultType.Failure;
                        }
                    }
                }
                catch (Exception myEx)
                {
                    properties.AddMessage("Problem running Legacy Providers: " + myEx.Message);
                    result.Result = ActionResultType.Failure;
                }
            }

            //Run submission providers
            try
            {
                // Submission is not guarded by the project type check, so it also runs for Search
                // projects.
                foreach (SubmissionProvider prv in SubmissionService.Providers)
                {
                    try
                    {
                        SubmissionService.Submit(prv.Name, properties.UserGuid, properties.Wizard);
                    }
                    catch (Exception myEx)
                    {
                        properties.AddMessage(prv.Name + " Failure: " + myEx.Message);
                        result.Result = ActionResultType.Failure;
                    }
                }
            }
            catch (Exception myEx)
            {
                properties.AddMessage("Problem running Legacy Providers: " + myEx.Message);
                result.Result = ActionResultType.Failure;
            }

            return result;
        }

        public override WebControl CustomUI(ActionProperties properties)
        {
            // The span is only a container for the providers' controls, and it is returned even
            // when no provider adds a control.
            WebControl c = new WebControl(HtmlTextWriterTag.Span);

            //Grab document providers' CustomUI controls
            if (properties.ProjectTypeId != Model.ProjectType.Search)
            {
                try
                {
                    foreach (DeliveryProvider prv in DeliveryService.Providers)
                    {
                        try
                        {
                            c.Controls.Add(DeliveryService.CustomUI(prv.Name, properties.UserGuid, properties.JobGuid, properties.Documents, properties.Wizard));
                        }
                        catch (Exception myEx)
                        {
                            // Unlike Run, a failure here only adds a message, since CustomUI has
                            // no result to mark as failed.
                            properties.AddMessage(prv.Name + " Failure: " + myEx.Message);
                        }
                    }
                }
                catch (Exception myEx)
                {
                    properties.AddMessage("Problem running Legacy Providers: " + myEx.Message);
                }
            }

            //Grab submission providers' CustomUUI controls
            try
            {
                foreach (SubmissionProvider prv in SubmissionService.Providers)
                {
                    try
                    {
                        c.Controls.Add(SubmissionService.CustomUI(prv.Name, properties.UserGuid, properties.Wizard));
                    }
                    catch (Exception myEx)
                    {
                        properties.AddMessage(prv.Name + " Failure: " + myEx.Message);
                    }
                }
            }
            catch (Exception myEx)
            {
                properties.AddMessage("Problem running Legacy Providers: " + myEx.Message);
            }

            return c;
        }

        public override Guid ActionTypeID()
        {
            // The id is fixed, so every call returns the same value, and the constructor registers
            // the action type under it.
            return new System.Guid("7942312B-5F41-43B8-8680-7C6C51B73802");
        }
    }
}
