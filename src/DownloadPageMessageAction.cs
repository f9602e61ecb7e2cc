/*
 * Shows a configured message on the download page. DownloadPageMessageAction registers the action
 * type and seven attributes, each keyed by a fixed GUID. CustomUI matches every action input by
 * ElementTypeId to one of those keys, parses size, bold and italic, and passes everything to
 * DownloadPageMessageActionUI. A bad value or a missing message is reported through
 * properties.AddMessage, and CustomUI then returns an empty span instead. The UI control renders
 * an optional heading row and a styled label row, passing the text through
 * Common.HtmlParsing.Sanitize. The action has a UI only; Run throws.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Cybevex.QAWizard;
using System.Drawing;
using System.Text.RegularExpressions;

namespace Cybevex.Action
{
	internal class DownloadPageMessageAction : ActionProvider
	{
        /// <summary>
        /// Each key links a registered attribute to the ActionInput whose ElementTypeId equals it
        /// in CustomUI.
        /// </summary>
        Guid m_AttributeHeading = new Guid("D0873C6F-1FED-4CAD-8F36-46871B88E01A");
        Guid m_AttributeMessage = new Guid("B8BC1B2B-50C4-4DD4-B902-E6C18EB53318");
        Guid m_AttributeFontName = new Guid("C9DEB5A7-B4C6-452F-9A29-219726B59E32");
        Guid m_AttributeFontColour = new Guid("E3697D97-560F-4C7A-B9F9-C5574DD97131");
        Guid m_AttributeFontSize = new Guid("FEF0DC97-6284-4FDB-B207-7814B5794FAD");
        Guid m_AttributeFontBold = new Guid("1C110C99-ABEF-488A-9D60-F90FCD369B98");
        Guid m_AttributeFontItalic = new Guid("2EA53BDA-1695-40A3-88F6-7D5C3C4763C6");
		public DownloadPageMessageAction()
		{
            // The type and its attributes are registered under ActionTypeID(), the id the
            // framework receives for this action.
            RegisterActionType(ActionTypeID(), "Display Message", false);
            RegisterActionAttribute(ActionTypeID(), m_AttributeHeading, "Heading", 1, false);
            RegisterActionAttribute(ActionTypeID(), m_AttributeMessage, "Message", 1, true);
            RegisterActionAttribute(ActionTypeID(), m_AttributeFontName, "Font Name", 1, false);
            RegisterActionAttribute(ActionTypeID(), m_AttributeFontColour, "Font Colour", 1, false);
            RegisterActionAttribute(ActionTypeID(), m_AttributeFontSize, "Font Size", 1, false);
            RegisterActionAttribute(ActionTypeID(), m_AttributeFontBold, "Font Bold", 1, false);
            RegisterActionAttribute(ActionTypeID(), m_AttributeFontItalic, "Font Italic", 1, false);
		}

        public override bool SupportsUI()
        {
            return true;
        }

        public override bool SupportsRun()
        {
            return false;
        }

        public override System.Web.UI.WebControls.WebControl CustomUI(ActionProperties properties)
        {
            // Null, zero and false mean "not set"; the UI control skips styling for each of them.
            string heading = null;
            string message = null;
            string fontName = null;
            string fontColour = null;
            int fontSize = 0;
            bool bold = false;
            bool italic = false;

            WebControl result;
            try
            {
                // If an id appears more than once, the last input wins.
                foreach (ActionInput item in properties.ActionInputs)
                {
                    if (item.ElementTypeId == m_AttributeHeading)
                    {
                        heading = item.OutputValue;
                    }
                    else if (item.ElementTypeId == m_AttributeMessage)
                    {
                        message = item.OutputValue;
                    }
                    else if (item.ElementTypeId == m_AttributeFontName)
                    {
                        fontName = item.OutputValue;
                    }
                    else if (item.ElementTypeId == m_AttributeFontColour)
                    {
                        fontColour = item.OutputValue;
                    }
                    else if (item.ElementTypeId == m_AttributeFontSize)
                    {
                        // The value is lowercased, then 'p' and 't' are trimmed from both ends,
                        // then whitespace: " 14 PT" becomes " 14 pt", then " 14 ", then "14". A
                        // null or non-numeric value throws to the catch below.
                        if (item.OutputValue == null || ! int.TryParse(item.OutputValue.ToLower().Trim("pt".ToCharArray()).Trim(), out fontSize))
                        {
                            throw new ApplicationException("Invalid font size. Check action properties in Design.");
                        }
                    }
                    else if (item.ElementTypeId == m_AttributeFontBold)
                    {
                        // Boolean.TryParse accepts "true" or "false" in any case; null or anything
                        // else throws.
                        if (! Boolean.TryParse(item.OutputValue, out bold))
                        {
                            throw new ApplicationException("Invalid bold value. Check action properties in Design.");
                        }
                    }
                    else if (item.ElementTypeId == m_AttributeFontItalic)
                    {
                        if (! Boolean.TryParse(item.OutputValue, out italic))
                        {
                            throw new ApplicationException("Invalid italic value. Check action properties in Design.");
                        }
                    }
                }

                // The message is the only value whose absence is an error.
                if (string.IsNullOrEmpty(message))
                {
                    throw new ApplicationException("No Download Page message supplied. Check action properties in Design.");
                }

                result = new DownloadPageMessageActionUI(heading, message, fontName, fontColour, fontSize, bold,italic);
            }
            catch (Exception myEx)
            {
                properties.AddMessage(myEx.Message, "Download Page Message Action Error");
                result = new WebControl(HtmlTextWriterTag.Span);
            }

            return result;
        }

        public override ActionResult Run(ActionProperties properties)
        {
            // SupportsRun returns false, so this action is display-only.
            throw new NotSupportedException();
        }

        public override Guid ActionTypeID()
        {
            return new Guid("AF6B7A2C-7DED-449B-B706-13B60DE5BE86");
        }
    }

    /// <summary>
    /// Holds the values given at construction in public fields and keeps nothing in ViewState, so
    /// it shows only what the provider passes in.
    /// </summary>
    internal class DownloadPageMessageActionUI : CompositeControl
    {
        public string Heading;
        public string Message;
        public string FontName;
        public string FontColour;
        public int FontSize;
        public bool FontBold;
        public bool FontItalic;
        private Label lblMessage;

        public DownloadPageMessageActionUI(string heading, string message, string fontName, string fontColour, int fontSize, bool fontBold, bool fontItalic)
        {
            this.Heading = heading;
            this.Message = message;
            this.FontName = fontName;
            this.FontColour = fontColour;
            this.FontSize = fontSize;
            this.FontBold = fontBold;
            this.FontItalic = fontItalic;
        } 

        /// <summary>
        /// Writes bare table rows, so it expects to be placed inside a table.
        /// </summary>
        protected override void Render(System.Web.UI.HtmlTextWriter writer)
        {
            this.AddAttributesToRender(writer);

            // A null or empty heading leaves out the heading row entirely.
            if (!string.IsNullOrEmpty(this.Heading))
            {
                writer.Write("<tr><td class=\"cell-heading\">" + Common.HtmlParsing.Sanitize(this.Heading) + "</td></tr>");
            }

            writer.Write("<tr><td class=\"cell-normal\">");
            this.lblMessage.Text = Common.HtmlParsing.Sanitize(this.Message);
            if (! string.IsNullOrEmpty(this.FontName))
            {
                this.lblMessage.Font.Name = this.FontName;
            }

            // A hex code such as "#0F0" or "#0000FF" goes to ColorTranslator.FromHtml; any other
            // text, such as "Red", goes to Color.FromName.
            if (! string.IsNullOrEmpty(this.FontColour))
            {
                Color c;
                // One or two groups of three hex digits after '#', so only 3- or 6-digit codes
                // match.
                Regex colorPattern = new Regex("^#(([a-fA-F0-9]){3}){1,2}$"); //HTML color code pattern ex: #0000FF, #0F0

                if (colorPattern.IsMatch(this.FontColour))
                {
                    c = ColorTranslator.FromHtml(this.FontColour);
                }
                else
                {
                    c = Color.FromName(this.FontColour);
                }

                this.lblMessage.ForeColor = c;
            }

            // Zero keeps the default size; any exception from FontUnit is dropped, also leaving
            // the default size.
            if (this.FontSize != 0)
            {
                try
                {
                    // The integer is taken as a size in points.
                    System.Web.UI.WebControls.FontUnit fu = new System.Web.UI.WebControls.FontUnit(this.FontSize);
                    this.lblMessage.Font.Size = fu;
                }
                catch { }
            }

            if (this.FontBold)
			{
                this.lblMessage.Font.Bold = true;
			}

            if (this.FontItalic)
            {
                this.lblMessage.Font.Italic = true;
            }

            this.lblMessage.RenderControl(writer);

            writer.Write("</td></tr>");
        }

        /// <summary>
        /// Render uses lblMessage, so this must run before rendering.
        /// </summary>
        protected override void CreateChildControls()
        {
            this.Controls.Clear();

            this.lblMessage = new System.Web.UI.WebControls.Label();
            this.lblMessage.ID = "lblMessage";

            this.Controls.Add(lblMessage);
        }

        protected override void RecreateChildControls()
        {
            this.EnsureChildControls();
        }
    }
}
