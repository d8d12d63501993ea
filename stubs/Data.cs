// Stand-ins for the host program's data access: the shared database connection, the job
// information rows, the job look-up and the job lock, all read through SqlConnection.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Threading;
using ATSIICore.Util;
using XRite.Utility.DB;

namespace XRite.Utility.DB
{
    /// <summary>Serialises the SQL it brackets: one holder at a time uses the shared connection.</summary>
    public class ThreadSafeSql : IDisposable
    {
        private static readonly object sqlLock = new object();

        public ThreadSafeSql()
        {
            Monitor.Enter(sqlLock);
        }

        public void Dispose()
        {
            Monitor.Exit(sqlLock);
        }
    }
}

namespace ATSIICore.Util
{
    public static class ATSIIAppsHelper
    {
        private static SqlConnection connection;
        private static string connectionString;

        /// <summary>
        /// The program's open connection, made from [Database] ConnectionString of the tool's ini
        /// (made anew when that setting changes or the connection was closed).
        /// </summary>
        public static SqlConnection GetSqlConnection()
        {
            string setting = new XRite.Utility.IniFile.IniFile(XRite.Utility.FileLocationHelper.ToolIniFileSpec).GetIniValue("Database", "ConnectionString");
            if (connection == null || connection.State != ConnectionState.Open || setting != connectionString)
            {
                connection = new SqlConnection(setting);
                connection.Open();
                connectionString = setting;
            }
            return connection;
        }

        internal static SqlCommand CreateCommand(string select, params object[] namesAndValues)
        {
            SqlCommand command = new SqlCommand(select, GetSqlConnection());
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                command.Parameters.AddWithValue((string)namesAndValues[i], namesAndValues[i + 1]);
            }
            return command;
        }
    }
}

namespace ATSIICore.Report
{
    public interface IJobInformationRow
    {
        IDeltaEParameters IDEParams { get; }
        bool IsNetProfilerJob { get; }
        string PaperName { get; }
        string PaperGroupName { get; }
        string ProjectName { get; }
        string JobName { get; }
        string PressName { get; }
        DateTime CreationTime { get; }
        string CalSpaceType { get; }
        string DensitometricMeasurementCondition { get; }
        string ColorimetricMeasurementCondition { get; }
        string DensityStatus { get; }
    }

    public class JobInformationRow : IJobInformationRow
    {
        /// <summary>No weighting object: the ΔE values in ZoneValues are stored with the job's weighting.</summary>
        public IDeltaEParameters IDEParams { get { return null; } }
        public bool IsNetProfilerJob { get; set; }
        public string PaperName { get; set; }
        public string PaperGroupName { get; set; }
        public string ProjectName { get; set; }
        public string JobName { get; set; }
        public string PressName { get; set; }
        public DateTime CreationTime { get; set; }
        public string CalSpaceType { get; set; }
        public string DensitometricMeasurementCondition { get; set; }
        public string ColorimetricMeasurementCondition { get; set; }
        public string DensityStatus { get; set; }
    }

    public class DBJobInformationDataSource
    {
        /// <summary>The job's row for one side, or null when the job has no such side.</summary>
        public IJobInformationRow ReadJobInformationRow(int jobId, bool front)
        {
            using (new ThreadSafeSql())
            using (SqlDataReader reader = ATSIIAppsHelper.CreateCommand(
                "SELECT prName, jbName, jbPressName, jbCreationTime, jbCalSpaceType, jbDensitometricCondition, jbColorimetricCondition, jbDensityStatus, jbIsNetProfiler, jsPaperName, jsPaperGroupName " +
                "FROM Jobs INNER JOIN Projects ON jbprID = prID INNER JOIN JobSides ON jsjbID = jbID WHERE jbID = @jbID AND jsSide = @side",
                "@jbID", jobId, "@side", front ? 0 : 1).ExecuteReader())
            {
                if (!reader.Read())
                {
                    return null;
                }
                return new JobInformationRow
                {
                    ProjectName = reader.GetString(0),
                    JobName = reader.GetString(1),
                    PressName = reader.GetString(2),
                    CreationTime = reader.GetDateTime(3),
                    CalSpaceType = reader.GetString(4),
                    DensitometricMeasurementCondition = reader.GetString(5),
                    ColorimetricMeasurementCondition = reader.GetString(6),
                    DensityStatus = reader.GetString(7),
                    IsNetProfilerJob = reader.GetInt32(8) != 0,
                    PaperName = reader.GetString(9),
                    PaperGroupName = reader.GetString(10)
                };
            }
        }
    }
}

namespace ATSIICore.Jobs
{
    public interface IJobInfoDB
    {
        int GetJobID();
    }

    public interface IJobDataSource
    {
        IJobInfoDB GetIJobInfo(string job, string project);
    }

    public interface IJobLock : IDisposable
    {
        bool IsLocked { get; }
    }

    public interface IJobLocker
    {
        IJobLock Lock(IJobInfoDB job);
    }

    public class JobInfoDB : IJobInfoDB
    {
        private readonly int jobId;

        public JobInfoDB(int jobId)
        {
            this.jobId = jobId;
        }

        public int GetJobID()
        {
            return jobId;
        }
    }

    public class JobDataSource : IJobDataSource
    {
        public IJobInfoDB GetIJobInfo(string job, string project)
        {
            using (new ThreadSafeSql())
            {
                object jobId = ATSIIAppsHelper.CreateCommand("SELECT jbID FROM Jobs INNER JOIN Projects ON jbprID = prID WHERE jbName = @job AND prName = @project",
                    "@job", job, "@project", project).ExecuteScalar();
                if (jobId == null)
                {
                    throw new ArgumentException(string.Format("There is no job {0} in project {1}.", job, project));
                }
                return new JobInfoDB(Convert.ToInt32(jobId));
            }
        }
    }

    /// <summary>Locks a job by writing a holder id into Jobs.jbLockedBy while it is free.</summary>
    public class JobLocker : IJobLocker
    {
        public IJobLock Lock(IJobInfoDB job)
        {
            return new JobLock(job.GetJobID());
        }

        private class JobLock : IJobLock
        {
            private readonly int jobId;
            private readonly string holder = Guid.NewGuid().ToString();

            public JobLock(int jobId)
            {
                this.jobId = jobId;
                using (new ThreadSafeSql())
                {
                    IsLocked = ATSIIAppsHelper.CreateCommand("UPDATE Jobs SET jbLockedBy = @holder WHERE jbID = @jbID AND jbLockedBy IS NULL",
                        "@holder", holder, "@jbID", jobId).ExecuteNonQuery() == 1;
                }
            }

            public bool IsLocked { get; private set; }

            public void Dispose()
            {
                if (IsLocked)
                {
                    using (new ThreadSafeSql())
                    {
                        ATSIIAppsHelper.CreateCommand("UPDATE Jobs SET jbLockedBy = NULL WHERE jbID = @jbID AND jbLockedBy = @holder",
                            "@jbID", jobId, "@holder", holder).ExecuteNonQuery();
                    }
                    IsLocked = false;
                }
            }
        }
    }
}
