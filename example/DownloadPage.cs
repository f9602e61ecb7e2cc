/*
 * Loads one job per application, runs its actions a single time, and then on every request builds
 * their custom controls and an HTML report of messages and results. The job and the count of
 * messages left by the run are static and shared by all requests; the lock covers only the first
 * load. Each request trims the wizard's messages back to that count before it creates controls, so
 * messages from an earlier request's controls do not pile up. OnInit fills in the job that
 * OnPreRender later reads.
 */
using System;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Cybevex.Action;
using Cybevex.QAWizard;

namespace Cybevex.Example
{
    /// <summary>
    /// The download page at the end of an interview: runs the job's actions once, shows their
    /// controls on every request, then the wizard's messages and each action's results.
    /// </summary>
    public class DownloadPage : Page
    {
        /// <summary>
        /// Serializes the first load so that concurrent first requests do not run the actions
        /// twice.
        /// </summary>
        private static readonly object m_Lock = new object();
        private static JobFile m_Job;
        /// <summary>
        /// Number of wizard messages right after the actions ran; any later message came from a
        /// control.
        /// </summary>
        private static int m_RunMessages;

        protected PlaceHolder Actions;
        protected Literal Report;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            lock (m_Lock)
            {
                if (m_Job == null)
                {
                    // The CYBEVEX_JOB environment variable wins; otherwise job.xml at the
                    // application root is read.
                    m_Job = JobFile.Load(Environment.GetEnvironmentVariable("CYBEVEX_JOB") ?? Server.MapPath("~/job.xml"));
                    foreach (ActionProperties properties in m_Job.Actions)
                    {
                        ActionService.Run(properties.Action.Type.RoutingTypeId, properties);
                    }
                    m_RunMessages = m_Job.Wizard.Messages.Count;
                }
            }

            // Messages of the controls are this request's own.
            m_Job.Wizard.Messages.RemoveRange(m_RunMessages, m_Job.Wizard.Messages.Count - m_RunMessages);
            foreach (ActionProperties properties in m_Job.Actions)
            {
                // Controls are added during Init so that ASP.NET can restore their state and raise
                // their events on postback.
                Actions.Controls.Add(ActionService.CustomUI(properties.Action.Type.RoutingTypeId, properties));
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            StringBuilder html = new StringBuilder("<h2>Messages</h2><ul>");
            foreach (Model.Message message in m_Job.Wizard.Messages)
            {
                html.AppendFormat("<li>{0}: {1}</li>", HttpUtility.HtmlEncode(message.Title), HttpUtility.HtmlEncode(message.Text));
            }
            html.Append("</ul><h2>Results</h2><ul>");
            foreach (ActionProperties properties in m_Job.Actions)
            {
                foreach (ActionResult result in properties.Action.Results)
                {
                    // A null entry in Results prints "no result"; otherwise the name of the
                    // result's enum value is shown.
                    html.AppendFormat("<li>{0}: {1}", HttpUtility.HtmlEncode(properties.Action.Name), result == null ? "no result" : result.Result.ToString());
                    if (result != null && result.Outputs != null)
                    {
                        foreach (ActionOutput output in result.Outputs)
                        {
                            html.AppendFormat("; {0} = {1}", HttpUtility.HtmlEncode(output.Name), HttpUtility.HtmlEncode(output.Value));
                        }
                    }
                    html.Append("</li>");
                }
            }
            Report.Text = html.Append("</ul>").ToString();
        }
    }
}
