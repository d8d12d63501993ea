using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ATSIICore.Util;
using NUnit.Framework;
using SqlServerStandIn;
using XRite.Utility.DB;

[assembly: Apartment(ApartmentState.STA)]

namespace Report.Tests
{
    /// <summary>A settings folder of the test's own, with the tool's ini holding the given lines.</summary>
    public class TestSettings : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "report-test-" + Guid.NewGuid().ToString("N"));

        public TestSettings(params string[] toolIniLines)
        {
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("REPORT_SETTINGS_DIR", Folder);
            File.WriteAllLines(Path.Combine(Folder, "Report.ini"), toolIniLines);
        }

        public virtual void Dispose()
        {
            Environment.SetEnvironmentVariable("REPORT_SETTINGS_DIR", null);
            Directory.Delete(Folder, true);
        }

        /// <summary>Runs one action each time the form comes on screen, on its UI thread.</summary>
        public static void WhenShown(Form form, params Action[] actions)
        {
            Queue<Action> queue = new Queue<Action>(actions);
            form.VisibleChanged += (sender, e) =>
            {
                if (form.Visible && queue.Count > 0)
                {
                    form.BeginInvoke(queue.Dequeue());
                }
            };
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }
    }

    /// <summary>
    /// The SQL Server stand-in on a free loopback port with a new database made from the schema and
    /// the example job, which the tool's ini points at.
    /// </summary>
    public class TestDatabase : TestSettings
    {
        private readonly TdsListener listener;

        public TestDatabase(params string[] toolIniLines) : base(toolIniLines)
        {
            listener = new TdsListener(0, Path.Combine(Folder, "report.db"), SqlFile("schema.sql"));
            listener.Start();
            File.AppendAllLines(Path.Combine(Folder, "Report.ini"), new[] { "[Database]",
                "ConnectionString=Data Source=127.0.0.1," + listener.Port + ";Initial Catalog=Report;User ID=report;Password=report;Encrypt=false" });
            Execute(File.ReadAllText(SqlFile("example.sql")));
        }

        public static string SqlFile(string name)
        {
            return Path.Combine(TestContext.CurrentContext.TestDirectory, name);
        }

        public static void Execute(string sql)
        {
            using (new ThreadSafeSql())
            {
                new SqlCommand(sql, ATSIIAppsHelper.GetSqlConnection()).ExecuteNonQuery();
            }
        }

        public override void Dispose()
        {
            ATSIIAppsHelper.GetSqlConnection().Close();
            listener.Dispose();
            base.Dispose();
        }
    }

    /// <summary>A fixture whose every test runs against a new TestDatabase.</summary>
    public abstract class DatabaseFixture
    {
        private TestDatabase database;

        [SetUp]
        public void StartDatabase()
        {
            database = new TestDatabase();
        }

        [TearDown]
        public void StopDatabase()
        {
            database.Dispose();
        }
    }
}
