using System;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using System.Threading;
using Cybevex.Model;
using Cybevex.QAWizard;
using Xunit;

namespace Cybevex.Action.Tests
{
    /// <summary>
    /// An action whose provider throws, loaded from config beside the real ones.
    /// </summary>
    public class ThrowingAction : ActionProvider
    {
        public const string TypeId = "5D1E0F3A-2B4C-4D6E-8F00-112233445566";

        /// <summary>
        /// Runs while this provider is loaded, before it is added to the collection.
        /// </summary>
        public static System.Action Loading;

        public override void Initialize(string name, NameValueCollection config)
        {
            Loading?.Invoke();
            base.Initialize(name, config);
        }

        public override Guid ActionTypeID()
        {
            return new Guid(TypeId);
        }

        public override bool SupportsRun()
        {
            return true;
        }

        public override bool SupportsUI()
        {
            return true;
        }

        public override ActionResult Run(ActionProperties properties)
        {
            throw new ApplicationException("boom");
        }
    }

    public class ActionServiceTests
    {
        public const string SaveToDisk = "83025E4C-6A8D-448E-8267-75B7DE91510A";
        public const string OutputFolder = "0425FDB3-25DF-4D6C-A97D-6A8F0885BF68";
        public const string CreateFolder = "2910C9D8-97F6-4D3A-886F-3CCC0F5F243A";
        public const string DisplayMessage = "AF6B7A2C-7DED-449B-B706-13B60DE5BE86";
        public const string MessageText = "B8BC1B2B-50C4-4DD4-B902-E6C18EB53318";

        private static Job SaveToDiskJob(string folder)
        {
            Job job = new Job(SaveToDisk).Input(OutputFolder, folder).Input(CreateFolder, "true");
            job.Document("Letter", ".docx", "letter");
            return job;
        }

        [Fact]
        public void ProvidersLoadFromConfigAndAreFoundByTheirActionType()
        {
            string[] types = { SaveToDisk, "230DD56C-0018-4D49-945E-5B6E5B08EAF6", "D3F8B0A0-754A-4CAF-B840-B75377577890", "6C8F8992-D770-4309-9BDD-1911014565F2", "A2A5A7BF-D138-462A-B3BC-1E1378B5FAD3", "AFCAF706-F65A-4808-8F1F-4AA11257EFE0", DisplayMessage, "6C7AC48C-3484-4894-B8B2-6A4DDD015979", "7942312B-5F41-43B8-8680-7C6C51B73802" };

            Assert.Equal(types.Length + 1, ActionService.Providers.Count);
            foreach (string type in types)
            {
                Assert.Equal(new Guid(type), ActionService.FindProvider(new Guid(type)).ActionTypeID());
                Assert.NotNull(Controller.RoutingTypeController.GetRoutingType(new Guid(type)));
            }

            ActionCollection collection = new ActionCollection();
            Assert.Throws<ArgumentNullException>(() => collection.Add(null));
            Assert.Throws<ArgumentException>(() => collection.Add(new FailingDelivery()));
        }

        [Fact]
        public void ARequestWhileProvidersLoadWaitsForThemAll()
        {
            Exception error = null;
            Thread request = new Thread(() =>
            {
                try
                {
                    new Job(ThrowingAction.TypeId).Run();
                }
                catch (Exception ex)
                {
                    error = ex;
                }
            });
            ThrowingAction.Loading = () => { request.Start(); request.Join(500); };
            typeof(ActionService).GetField("m_Providers", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            try
            {
                _ = ActionService.Providers;
            }
            finally
            {
                ThrowingAction.Loading = null;
            }

            request.Join();
            Assert.Null(error);
        }

        [Fact]
        public void SaveToDiskWritesTheDocumentsIntoTheFolderThatItsInputNames()
        {
            string root = Job.TempFolder();
            Job job = SaveToDiskJob(root + "/[Client]");
            job.Question("Client", "Acme");

            ActionResult result = job.Run();

            Assert.Equal(ActionResultType.Success, result.Result);
            Assert.Equal("letter", File.ReadAllText(Path.Combine(root, "Acme", "Letter.docx")));
            Assert.Equal(root + "/Acme", result.Outputs.Find(o => o.Name == "Output Folder").Value);
            Assert.Equal(ActionState.Finished, job.Action.State);
        }

        [Fact]
        public void RepeatedActionRunsOncePerRowOfItsRepeater()
        {
            string root = Job.TempFolder();
            Job job = SaveToDiskJob(root + "/[Client]");
            job.Action.IsRepeated = true;
            job.Action.Repeater = job.Question("Client", "Acme", "Zenith");

            job.Run();

            Assert.Equal(2, job.Action.Results.Count);
            Assert.True(File.Exists(Path.Combine(root, "Acme", "Letter.docx")));
            Assert.True(File.Exists(Path.Combine(root, "Zenith", "Letter.docx")));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void DatasourceRepeaterGivesEachRunItsRowAndKeepsItsRepeatSourceFlag(bool repeatSource)
        {
            string root = Job.TempFolder();
            Job job = SaveToDiskJob(root + "/[Rows]");
            DatasourceQuestion rows = job.Add(new DatasourceQuestion { IsDocumentRepeatSource = repeatSource }, "Rows", "X", "Y");
            job.Action.IsRepeated = true;
            job.Action.Repeater = rows;

            job.Run();

            string[] folders = Array.ConvertAll(Directory.GetDirectories(root), Path.GetFileName);
            Array.Sort(folders);
            Assert.Equal(new[] { "X", "Y" }, folders);
            Assert.Equal(repeatSource, rows.IsDocumentRepeatSource);
        }

        [Fact]
        public void FalseConditionOrMergeSourceActionRunsNothing()
        {
            Job job = SaveToDiskJob(Job.TempFolder());
            job.Action.Conditions.Add(new Condition { Question = job.Question("Send", "No"), Value = "Yes" });
            job.Run();

            Job source = SaveToDiskJob(Job.TempFolder());
            source.Add(new DatasourceQuestion { SourceAction = source.Action }, "Rows", "X");
            source.Run();

            Assert.Empty(job.Action.Results);
            Assert.Empty(source.Action.Results);
            Assert.Equal(ActionState.Pending, source.Action.State);
        }

        [Fact]
        public void CustomDocumentsNarrowTheDocumentsForTheProviderCallOnly()
        {
            string root = Job.TempFolder();
            Job job = SaveToDiskJob(root);
            Document report = job.Document("Report", ".pdf", "report");
            job.Action.CustomDocuments.Add(new ActionDocument { DocumentGuid = report.ProjectDocumentGuid });

            job.Run();

            Assert.Equal(new[] { "Report.pdf" }, Array.ConvertAll(Directory.GetFiles(root), Path.GetFileName));
            Assert.Equal(2, job.Properties.Documents.Count);
        }

        [Fact]
        public void ProviderThatThrowsLeavesAFailedMessageAndStillFinishes()
        {
            Job job = new Job(ThrowingAction.TypeId);
            job.Document("Letter", ".docx", "letter");
            job.Action.CustomDocuments.Add(new ActionDocument { DocumentGuid = Guid.NewGuid() });

            job.Run();
            string ui = job.RenderUI();

            Assert.Equal(ActionState.Finished, job.Action.State);
            Assert.Single(job.Action.Results);
            Assert.Equal("<span></span>", ui);
            Assert.All(job.Properties.Wizard.Messages, m => Assert.IsType<ActionFailedMessage>(m));
            Assert.Equal(2, job.Properties.Wizard.Messages.Count);
            Assert.StartsWith("Test Action: Test Action Failure: boom", job.Messages());
            Assert.Single(job.Properties.Documents);
        }

        [Theory]
        [InlineData("#0F0", "Lime")]
        [InlineData("Red", "Red")]
        public void DisplayMessageRendersTheSanitizedMessageWithItsFontSettings(string colour, string rendered)
        {
            Job job = new Job(DisplayMessage)
                .Input(MessageText, "<b>Hello [Name]</b><script>alert(1)</script>")
                .Input("C9DEB5A7-B4C6-452F-9A29-219726B59E32", "Arial")
                .Input("E3697D97-560F-4C7A-B9F9-C5574DD97131", colour)
                .Input("FEF0DC97-6284-4FDB-B207-7814B5794FAD", "12pt")
                .Input("1C110C99-ABEF-488A-9D60-F90FCD369B98", "true")
                .Input("2EA53BDA-1695-40A3-88F6-7D5C3C4763C6", "True");
            job.Question("Name", "Ann");

            string html = job.RenderUI();

            Assert.Contains("<b>Hello Ann</b>", html);
            Assert.DoesNotContain("script", html);
            Assert.Contains("style=\"color:" + rendered + ";font-family:Arial;font-weight:bold;", html);
            Assert.Contains("font-size:12pt", html);
            Assert.Contains("font-style:italic", html);
        }

        [Fact]
        public void RepeatedDisplayMessageRendersOncePerRowInsideOneSpan()
        {
            Job job = new Job(DisplayMessage).Input(MessageText, "Hello [Name]");
            job.Action.IsRepeated = true;
            job.Action.Repeater = job.Question("Name", "Ann", "Bob");

            string html = job.RenderUI();

            Assert.StartsWith("<span>", html);
            Assert.Contains("Hello Ann", html);
            Assert.Contains("Hello Bob", html);
        }

        [Fact]
        public void DisplayMessageWithoutAMessageRendersAnEmptySpanAndReportsIt()
        {
            Job job = new Job(DisplayMessage).Input(MessageText, "");

            Assert.Equal("<span></span>", job.RenderUI());
            Assert.Equal("Download Page Message Action Error: No Download Page message supplied. Check action properties in Design.", job.Messages());
        }
    }
}
