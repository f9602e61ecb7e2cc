/*
 * Runs the save-to-SQL-Server action against the local server and checks the stored rows with
 * psql. SaveJob builds a job with connection, procedure and parameter inputs plus two answers.
 * Postgres runs one query and returns its text result. The tests cover a save, a fallback to a
 * connection string set through Job.Manage, and the messages for missing or unknown procedures.
 */
using System;
using System.Diagnostics;
using Cybevex.QAWizard;
using Xunit;

namespace Cybevex.Action.Tests
{
    /// <summary>
    /// Save to SQL Server Database against the SQL Server stand-in on 127.0.0.1:1433, which hands
    /// each call on to PostgreSQL (scripts/answers.sql).
    /// </summary>
    public class SqlServerActionTests
    {
        const string SqlServer = "A2A5A7BF-D138-462A-B3BC-1E1378B5FAD3";
        const string Connection = "B9C2C419-2395-4EA2-9511-43E38CC7A46A";
        const string Procedure = "CBD95F32-3C0D-4DBB-A9AE-27365CF1484F";
        const string Parameters = "DF33399F-F148-450E-AC23-004634AAF41A";
        const string ConnectionString = "Data Source=127.0.0.1,1433;User ID=cybevex;Password=cybevex;Initial Catalog=cybevex";

        private static string Postgres(string sql)
        {
            // -t and -A drop headers and alignment, and -c runs the single command, so the output
            // is just the value; the SQL is wrapped in double quotes inside the argument string.
            ProcessStartInfo psql = new ProcessStartInfo("psql", "-h 127.0.0.1 -U cybevex -d cybevex -tAc \"" + sql + "\"") { RedirectStandardOutput = true, UseShellExecute = false };
            // PGPASSWORD lets psql log in without a prompt.
            psql.EnvironmentVariables["PGPASSWORD"] = "cybevex";
            using (Process process = Process.Start(psql))
            {
                // Trim removes the newline that psql prints after the value.
                return process.StandardOutput.ReadToEnd().Trim();
            }
        }

        private static Job SaveJob(string connection, string procedure, string parameters)
        {
            Job job = new Job(SqlServer).Input(Connection, connection).Input(Procedure, procedure).Input(Parameters, parameters);
            job.Question("Name", "Ann");
            // A 5000-character answer makes the answer file long, so comparing it checks that it
            // was stored whole.
            job.Question("Notes", new string('n', 5000));
            return job;
        }

        [Fact]
        public void SaveToSqlServerStoresTheAnswersAndReturnsTheNewId()
        {
            // Each line binds a procedure parameter; [CybevexAnswerFile] is filled with the
            // wizard's answers.
            Job job = SaveJob(ConnectionString, "save_answers", "@name=[Name]\r\n@answers=[CybevexAnswerFile]");

            ActionResult result = job.Run();

            Assert.Equal(ActionResultType.Success, result.Result);
            // The new row id comes back as the Response output.
            string id = result.Outputs.Find(o => o.Name == "Response").Value;
            Assert.Equal("Ann", Postgres("SELECT name FROM answers WHERE id = " + int.Parse(id)));
            // The stored answer file must equal the wizard's XML form exactly.
            Assert.Equal(job.Properties.Wizard.WizardToString(AnswerFileFormat.XML), Postgres("SELECT answer_file FROM answers WHERE id = " + id));
        }

        [Fact]
        public void SaveToSqlServerUsesTheDefaultConnectionStringFromManage()
        {
            const string Settings = "0E792312-BAFE-444A-A789-C7B0B4111938";
            const string DefaultConnection = "1ADAC843-D5C6-4843-B2FB-AFA7B23ACEDC";
            // An empty connection input makes the action use the managed default.
            Job job = SaveJob("", "save_answers", "@name=Manage\r\n@answers=none");
            // The managed value adds a Provider= prefix to the plain connection string, and the
            // run is still expected to succeed.
            Job.Manage(Settings, DefaultConnection, "Provider=SQLOLEDB.1;" + ConnectionString);
            try
            {
                ActionResult result = job.Run();

                Assert.Equal(ActionResultType.Success, result.Result);
                Assert.Equal("Manage", Postgres("SELECT name FROM answers WHERE id = " + int.Parse(result.Outputs[0].Value)));
            }
            finally
            {
                // Reset so later tests see no default connection.
                Job.Manage(Settings, DefaultConnection, null);
            }
        }

        [Theory]
        [InlineData("", "@name=Ann", "No stored procedure name. Check action properties in Design.")]
        [InlineData("save_answers", "", "No stored procedure parameters'. Check action properties in Design.")]
        [InlineData("no_such_procedure", "@name=Ann", "Execution of stored procedure 'no_such_procedure' failed with error: 'function no_such_procedure(name => text) does not exist")]
        public void SaveToSqlServerReportsAMissingProcedureOrParametersAndAnUnknownProcedure(string procedure, string parameters, string error)
        {
            // Each case changes one input; StartsWith lets the database error text run on after
            // the expected part.
            Job job = SaveJob(ConnectionString, procedure, parameters);

            Assert.Equal(ActionResultType.Failure, job.Run().Result);
            Assert.StartsWith("SQL Server Action Error: " + error, job.Messages());
        }
    }
}
