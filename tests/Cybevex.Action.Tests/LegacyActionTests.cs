/*
 * Exercises the legacy action, which hands the job to the delivery and submission providers. The
 * provider classes here either record or throw, so the tests can see which ones were called and in
 * what order. RecordingDelivery keeps a static list that RecordingSubmission also writes to, and
 * FailingDelivery throws from both of its methods. Whether delivery runs depends on the project
 * type.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using Cybevex.Delivery;
using Cybevex.Model;
using Cybevex.QAWizard;
using Cybevex.Submission;
using Xunit;
using WebControl = System.Web.UI.WebControls.WebControl;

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

    public class RecordingDelivery : DeliveryProvider
    {
        /// <summary>
        /// The list is static so calls survive across provider instances; LegacyJob clears it
        /// before each test.
        /// </summary>
        public static readonly List<string> Calls = new List<string>();

        public override void DeliverDocument(Guid userGuid, Guid jobGuid, DocumentCollection documents, Wizard wizard)
        {
            // It records the document count and job GUID, so tests can see the delivery got this
            // job's documents.
            Calls.Add("delivered " + documents.Count + " for " + jobGuid);
        }

        public override WebControl CustomUI(Guid userGuid, Guid jobGuid, DocumentCollection documents, Wizard wizard)
        {
            return new WebControl(HtmlTextWriterTag.B);
        }
    }

    public class RecordingSubmission : SubmissionProvider
    {
        public override void Submit(Guid userGuid, Wizard wizard)
        {
            // It reads the first question's answer; LegacyJob adds Name=Ann first, giving
            // "submitted Ann".
            RecordingDelivery.Calls.Add("submitted " + wizard.Questions[0].Answer);
        }

        public override WebControl CustomUI(Guid userGuid, Wizard wizard)
        {
            return new WebControl(HtmlTextWriterTag.I);
        }
    }

    public class LegacyActionTests
    {
        const string Legacy = "7942312B-5F41-43B8-8680-7C6C51B73802";

        private static Job LegacyJob(ProjectType projectType)
        {
            // Clearing before the job is built keeps calls from earlier tests out of the list.
            RecordingDelivery.Calls.Clear();
            Job job = new Job(Legacy);
            job.Properties.ProjectTypeId = projectType;
            job.Question("Name", "Ann");
            job.Document("Letter", ".docx", "letter");
            return job;
        }

        [Fact]
        public void LegacyRunsEveryDeliveryAndSubmissionProviderAndReportsAFailingOne()
        {
            Job job = LegacyJob(ProjectType.Document);

            ActionResult result = job.Run();

            Assert.Equal(ActionResultType.Failure, result.Result);
            // The message title is empty, so the text starts with ": " and is followed by the
            // provider name and the exception text.
            Assert.Equal(": FailingDelivery Failure: no route", job.Messages());
            // The delivery saw the one Letter document, and submission still ran after the failing
            // delivery.
            Assert.Equal(new[] { "delivered 1 for " + job.Properties.JobGuid, "submitted Ann" }, RecordingDelivery.Calls);
        }

        [Fact]
        public void LegacySkipsDeliveryForASearchProject()
        {
            Job job = LegacyJob(ProjectType.Search);

            Assert.Equal(ActionResultType.Success, job.Run().Result);
            // For a search project only the submission provider is called, and only its <i>
            // control is rendered.
            Assert.Equal(new[] { "submitted Ann" }, RecordingDelivery.Calls);
            Assert.Equal("<span><i></i></span>", job.RenderUI());
        }

        [Fact]
        public void LegacyGathersTheProvidersControlsIntoOneSpan()
        {
            Job job = LegacyJob(ProjectType.Document);

            // The providers' controls are gathered in one span; FailingDelivery's CustomUI throws,
            // so it adds a message instead of a control.
            Assert.Equal("<span><b></b><i></i></span>", job.RenderUI());
            Assert.Equal(": FailingDelivery Failure: no UI", job.Messages());
        }
    }
}
