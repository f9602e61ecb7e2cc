/*
 * Covers the print, Oracle, redirect, save-to-disk and display-message actions, mostly through the
 * errors they report. Each test builds jobs with Job, runs them or renders their UI, and compares
 * the joined messages. Some tests reuse element GUIDs from ActionServiceTests. The print test
 * changes shared provider settings through Job.Manage and resets them in a finally block.
 */
using System;
using System.IO;
using Cybevex.QAWizard;
using Xunit;

namespace Cybevex.Action.Tests
{
    public class ProviderTests
    {
        /// <summary>
        /// These are routing types and input GUIDs; the lowercase ones are provider settings set
        /// through Job.Manage.
        /// </summary>
        const string Print = "D3F8B0A0-754A-4CAF-B840-B75377577890";
        const string PrinterName = "2AB63291-6CBB-4EB6-A3A1-D5B9061EA791";
        const string Copies = "ABD51937-86C8-4576-8B37-75C15F5C92E3";
        const string Tray = "F1BBC234-17DF-4B39-83FA-B220A04F7183";
        const string PrinterSettings = "c8f07d32-53ad-400c-86a2-65e2544496ad";
        const string DefaultPrinter = "1754f02e-0ce8-47ec-97b8-c1eeaee674c9";
        const string DefaultTray = "8585d2b7-de77-4448-94f5-85329488c058";

        const string Oracle = "6C8F8992-D770-4309-9BDD-1911014565F2";
        const string OracleConnection = "E1BE65D8-A813-449B-B306-407DCE5AF547";
        const string OracleProcedure = "BE592C17-35D1-478A-B486-EAE6F7E5E16B";
        const string OracleParameters = "997D6E8E-AC49-4B8B-8FD1-95552C58997C";

        const string Redirect = "AFCAF706-F65A-4808-8F1F-4AA11257EFE0";
        const string RedirectUrl = "B982467B-8000-4B81-BA27-30AC83B1395A";

        [Fact]
        public void SaveToDiskReportsAMissingFolderABadCreateFolderValueAndNoDocuments()
        {
            // This path is never created; all three jobs point at it.
            string missing = Job.TempFolder();
            Job noFolder = new Job(ActionServiceTests.SaveToDisk).Input(ActionServiceTests.OutputFolder, missing).Input(ActionServiceTests.CreateFolder, "false");
            noFolder.Document("Letter", ".docx", "letter");
            Job badValue = new Job(ActionServiceTests.SaveToDisk).Input(ActionServiceTests.OutputFolder, missing).Input(ActionServiceTests.CreateFolder, "yes");
            // This job has no documents and no CreateFolder input.
            Job noDocuments = new Job(ActionServiceTests.SaveToDisk).Input(ActionServiceTests.OutputFolder, missing);

            Assert.Equal(ActionResultType.Failure, noFolder.Run().Result);
            Assert.Equal("Save to Disk Action Error: Folder '" + missing + "' does not exist", noFolder.Messages());
            Assert.Equal(ActionResultType.Failure, badValue.Run().Result);
            Assert.Equal("Save to Disk Action Error: Invalid Create Folder value. Check action properties in Design.", badValue.Messages());
            // With nothing to save, the run still succeeds but leaves a message.
            Assert.Equal(ActionResultType.Success, noDocuments.Run().Result);
            Assert.Equal("Save to Disk Action Error: No documents generated to save to folder.", noDocuments.Messages());
            // None of the three runs may have created the folder.
            Assert.False(Directory.Exists(missing));
        }

        private static Job PrintJob()
        {
            Job job = new Job(Print);
            job.Document("Letter", ".docx", "letter");
            return job;
        }

        [Fact]
        public void PrintLayersConfigThenManageThenInputsAndEndsAtTheLicenceRefusal()
        {
            // A managed default printer lets these jobs run without a PrinterName input.
            Job.Manage(PrinterSettings, DefaultPrinter, "PDF");
            try
            {
                Job fromConfig = PrintJob();
                Job fromManage = PrintJob();
                Job fromInputs = PrintJob().Input(Tray, "Input Tray");

                Assert.Equal(ActionResultType.Failure, fromConfig.Run().Result);
                // With no managed tray and no Tray input yet, the tray named in config is used;
                // the run then fails at the licence check.
                Assert.Equal("Print Action Error: Printer Delivery: Tray (Config Tray) could not be found. Using default tray.\n"
                    + "Print Action Error: The licence 'Aspose.Total.lic' was refused: this is a stand-in for Aspose.Words, which is not installed. - ", fromConfig.Messages());
                // A managed tray set between runs replaces the config tray for fromManage.
                Job.Manage(PrinterSettings, DefaultTray, "Manage Tray");
                fromManage.Run();
                Assert.StartsWith("Print Action Error: Printer Delivery: Tray (Manage Tray) could not be found.", fromManage.Messages());
                // The Tray input wins over the managed tray set above.
                fromInputs.Run();
                Assert.StartsWith("Print Action Error: Printer Delivery: Tray (Input Tray) could not be found.", fromInputs.Messages());
            }
            finally
            {
                // null puts both settings back to unset for the other tests.
                Job.Manage(PrinterSettings, DefaultPrinter, null);
                Job.Manage(PrinterSettings, DefaultTray, null);
            }
        }

        [Fact]
        public void PrintReportsNoPrinterNameAPrinterThatCupsDoesNotKnowAndBadCopies()
        {
            // An empty PrinterName counts as no printer; unknown adds no PrinterName and fails
            // with a null reference instead.
            Job noName = PrintJob().Input(PrinterName, "");
            Job unknown = PrintJob();
            // Copies must parse as a number, so "many" gives a format error.
            Job badCopies = PrintJob().Input(PrinterName, "PDF").Input(Copies, "many");

            Assert.Equal(ActionResultType.Failure, noName.Run().Result);
            Assert.Equal("Print Action Error: No Printer name provided, check Provider Settings in Manage or Action Settings in Design. - ", noName.Messages());
            Assert.Equal(ActionResultType.Failure, unknown.Run().Result);
            Assert.Contains("Object reference not set", unknown.Messages());
            Assert.Equal(ActionResultType.Failure, badCopies.Run().Result);
            Assert.Contains("format", badCopies.Messages());
        }

        [Fact]
        public void OracleEvaluatesItsParametersThenReportsThatOleDbCannotRun()
        {
            Job job = new Job(Oracle)
                .Input(OracleConnection, "Provider=OraOLEDB.Oracle;Data Source=orcl")
                .Input(OracleProcedure, "save_answers")
                .Input(OracleParameters, "p_name=[Name]\r\np_answers=[CybevexAnswerFile]");
            job.Question("Name", "Ann");
            // "p_name" has no "=", so the run fails before execution and no stored-procedure
            // message appears.
            Job malformed = new Job(Oracle).Input(OracleConnection, "Data Source=orcl").Input(OracleProcedure, "save_answers").Input(OracleParameters, "p_name");

            Assert.Equal(ActionResultType.Failure, job.Run().Result);
            Assert.Equal("Oracle Action Error: Execution of stored procedure 'save_answers' failed with error: 'OleDb is not implemented.'", job.Messages());
            Assert.Equal(ActionResultType.Failure, malformed.Run().Result);
            Assert.DoesNotContain("Execution of stored procedure", malformed.Messages());
        }

        [Theory]
        [InlineData(null, "save_answers", "p_name=Ann", "No Oracle connection string. Set a default in Manage or check action properties in Design.")]
        [InlineData("Data Source=orcl", "", "p_name=Ann", "No stored procedure name. Check action properties in Design.")]
        [InlineData("Data Source=orcl", "save_answers", "", "No stored procedure parameters'. Check action properties in Design.")]
        public void OracleReportsAMissingConnectionProcedureOrParameters(string connection, string procedure, string parameters, string error)
        {
            Job job = new Job(Oracle).Input(OracleProcedure, procedure).Input(OracleParameters, parameters);
            // Null leaves the connection input out entirely instead of adding an empty value.
            if (connection != null)
            {
                job.Input(OracleConnection, connection);
            }

            Assert.Equal(ActionResultType.Failure, job.Run().Result);
            Assert.Equal("Oracle Action Error: " + error, job.Messages());
        }

        [Fact]
        public void RedirectAddsAMissingSchemeAndEncodesTheUrlForTheScript()
        {
            Job job = new Job(Redirect).Input(RedirectUrl, "example.com/?q=[Name]");
            // The answer holds quote, angle-bracket and slash characters to show how they reach
            // the script.
            job.Question("Name", "';</script><script>alert(1)//");

            Assert.Equal("<style type=\"text/css\">body{display:none;}</style><script>window.location="
                + "'http\\x3a\\x2f\\x2fexample.com\\x2f\\x3fq\\x3d\\x27\\x3b\\x3c\\x2fscript\\x3e\\x3cscript\\x3ealert\\x281\\x29\\x2f\\x2f'</script>", job.RenderUI());
        }

        [Fact]
        public void RedirectWithoutAUrlRendersAnEmptySpanAndReportsIt()
        {
            Job job = new Job(Redirect).Input(RedirectUrl, "");

            // An empty URL renders an empty span and a message instead of a script.
            Assert.Equal("<span></span>", job.RenderUI());
            Assert.Equal("Download Page Redirect Error: No URL provided for redirect action. Check action properties in Design.", job.Messages());
        }

        [Theory]
        [InlineData("FEF0DC97-6284-4FDB-B207-7814B5794FAD", "large", "Invalid font size. Check action properties in Design.")]
        [InlineData("1C110C99-ABEF-488A-9D60-F90FCD369B98", "yes", "Invalid bold value. Check action properties in Design.")]
        [InlineData("2EA53BDA-1695-40A3-88F6-7D5C3C4763C6", "1", "Invalid italic value. Check action properties in Design.")]
        public void DisplayMessageReportsAnInvalidFontValueAndRendersAnEmptySpan(string element, string value, string error)
        {
            // Each case adds one invalid font input to an otherwise valid message.
            Job job = new Job(ActionServiceTests.DisplayMessage).Input(ActionServiceTests.MessageText, "Hello").Input(element, value);

            Assert.Equal("<span></span>", job.RenderUI());
            Assert.Equal("Download Page Message Action Error: " + error, job.Messages());
        }
    }
}
