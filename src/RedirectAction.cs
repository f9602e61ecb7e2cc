/*
 * Sends the browser to a URL taken from the action's inputs by rendering a control that hides the
 * page and sets window.location. The action works only through CustomUI; Run throws
 * NotSupportedException.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

using Cybevex.Model;
using Cybevex.QAWizard;

namespace Cybevex.Action
{
    class RedirectAction : ActionProvider
    {
        private Guid m_AttributeUrl = new Guid("B982467B-8000-4B81-BA27-30AC83B1395A");

        public RedirectAction()
        {
            RegisterActionType(ActionTypeID(), "Redirect", false);
            RegisterActionAttribute(ActionTypeID(), m_AttributeUrl, "Redirect URL", 1, true);
        }

        public override bool SupportsUI()
        {
            return true;
        }

        public override bool SupportsRun()
        {
            return false;
        }

        public override WebControl CustomUI(ActionProperties properties)
        {
            string redirectURL = null;

            try
            {
                // If the URL element appears more than once, the last value wins.
                foreach (RoutingOption ro in properties.ActionInputs)
                {
                    if (ro.ElementTypeId == m_AttributeUrl)
                    {
                        redirectURL = ro.OutputValue;
                    }
                }

                if (string.IsNullOrEmpty(redirectURL))
                {
                    throw new ApplicationException("No URL provided for redirect action. Check action properties in Design.");
                }

                if (!redirectURL.StartsWith("http", StringComparison.InvariantCultureIgnoreCase) &&
                    !redirectURL.StartsWith("file", StringComparison.InvariantCultureIgnoreCase) &&
                    !redirectURL.StartsWith("ftp", StringComparison.InvariantCultureIgnoreCase) &&
                    !redirectURL.StartsWith("/") && !redirectURL.StartsWith(".."))
                {
                    redirectURL = "http://" + redirectURL;
                }

                return new RedirectActionUI(redirectURL);           
            }
            catch (Exception e)
            {
                // Failures become a message and an empty span, so the page renders without a
                // redirect.
                properties.AddMessage(e.Message, "Download Page Redirect Error");
                return new WebControl(HtmlTextWriterTag.Span);
            }
        }

        public override ActionResult Run(ActionProperties properties)
        {
            throw new NotSupportedException();
        }

        public override Guid ActionTypeID()
        {
            return new Guid("AFCAF706-F65A-4808-8F1F-4AA11257EFE0");
        }
    }

    /// <summary>
    /// Custom Control for when Redirect action is used.
    /// </summary>
    class RedirectActionUI : CompositeControl
    {
        public string redirectURL;

        public RedirectActionUI(string redirectURL)
        {
            this.redirectURL = redirectURL;
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // The style hides the page body, so the page content stays hidden while the browser
            // navigates away.
            writer.Write("<style type=\"text/css\">body{display:none;}</style>");
            // JavaScriptEncode produces a quoted JavaScript string literal, which is why no quotes
            // are written around it here.
            writer.Write("<script>window.location=" 
                + Microsoft.Security.Application.Encoder.JavaScriptEncode(redirectURL) 
                + "</script>");
        }
    }
}
