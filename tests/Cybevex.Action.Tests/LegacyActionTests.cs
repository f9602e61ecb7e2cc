using System;
using WebControl = System.Web.UI.WebControls.WebControl;
using Cybevex.Delivery;
using Cybevex.Model;
using Cybevex.QAWizard;
using Xunit;

namespace Cybevex.Action.Tests
{
    /// <summary>
    /// Delivery and submission providers of an installation, named in the test config.
    /// </summary>
    public class FailingDelivery : DeliveryProvider
    {
        public override void DeliverDocument(Guid userGuid, Guid jobGuid, DocumentCollection documents, Wizard wizard)
        {
            throw new ApplicationException("no route");
        }

        public override WebControl CustomUI(Guid userGuid, Guid jobGuid, DocumentCollection documents, Wizard wizard)
        {
            throw new ApplicationException("no UI");
        }
    }
}
