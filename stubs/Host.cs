// Stand-ins for the host program's services: the job chooser (projects and jobs read from the
// database), the wait and error shower, opening a document, file utilities and the options model.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ATSIICore;
using ATSIICore.Util;
using XRite.Utility.DB;

namespace ATSIICore.UI
{
    public interface IJobChooserView
    {
        event Action<string> JobSelected;
        event Action<string> ProjectSelected;
        DialogResult ShowDialog();
    }

    /// <summary>
    /// Lists the database's projects and the jobs of the chosen one; choosing a project raises
    /// ProjectSelected, and Report (or a double click on a job) raises JobSelected.
    /// </summary>
    public class JobChooserView : Form, IJobChooserView
    {
        private readonly ListBox projects = new ListBox { Name = "projects", Location = new Point(8, 28), Size = new Size(200, 260) };
        private readonly ListBox jobs = new ListBox { Name = "jobs", Location = new Point(216, 28), Size = new Size(200, 260) };
        private readonly Button report = new Button { Name = "report", Text = "Report", Location = new Point(316, 296), Size = new Size(100, 28) };

        public event Action<string> JobSelected;
        public event Action<string> ProjectSelected;

        public JobChooserView()
        {
            Text = "Choose a job";
            ClientSize = new Size(424, 332);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            Controls.Add(new Label { Text = "Projects", Location = new Point(8, 8), AutoSize = true });
            Controls.Add(new Label { Text = "Jobs", Location = new Point(216, 8), AutoSize = true });
            Controls.AddRange(new Control[] { projects, jobs, report });
            projects.SelectedIndexChanged += (sender, e) => OnProjectChosen();
            report.Click += (sender, e) => OnJobChosen();
            jobs.DoubleClick += (sender, e) => OnJobChosen();
            Load += (sender, e) => projects.Items.AddRange(ReadNames("SELECT prName FROM Projects ORDER BY prName").ToArray());
        }

        private void OnProjectChosen()
        {
            string project = (string)projects.SelectedItem;
            jobs.Items.Clear();
            jobs.Items.AddRange(ReadNames("SELECT jbName FROM Jobs INNER JOIN Projects ON jbprID = prID WHERE prName = @project ORDER BY jbName",
                "@project", project).ToArray());
            ProjectSelected?.Invoke(project);
        }

        private void OnJobChosen()
        {
            if (jobs.SelectedItem != null)
            {
                JobSelected?.Invoke((string)jobs.SelectedItem);
            }
        }

        private static List<string> ReadNames(string select, params object[] namesAndValues)
        {
            List<string> names = new List<string>();
            using (new ThreadSafeSql())
            using (SqlDataReader reader = ATSIIAppsHelper.CreateCommand(select, namesAndValues).ExecuteReader())
            {
                while (reader.Read())
                {
                    names.Add(reader.GetString(0));
                }
            }
            return names;
        }
    }
}

namespace GenericGUI
{
    /// <summary>Shows a wait window while work runs, and errors in a message box.</summary>
    public class ShowerWaitDialog
    {
        private Form waitForm;

        public virtual void ShowWait(string message)
        {
            waitForm = new Form { Text = message, Size = new Size(320, 80), StartPosition = FormStartPosition.CenterScreen, ControlBox = false };
            waitForm.Controls.Add(new Label { Text = message, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
            waitForm.Show();
            waitForm.Refresh();
        }

        public virtual void HideWait()
        {
            if (waitForm != null)
            {
                waitForm.Close();
                waitForm = null;
            }
        }

        public virtual void PopupErrorMessageBox(Exception e)
        {
            MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}

namespace AlraLio.Utility.Diagnostics
{
    public class ProcessUtility
    {
        /// <summary>Opens the document with the system's opener once the UI has nothing left to do.</summary>
        public void OpenDocumentWhenSystemIsIdle(string fileSpec)
        {
            EventHandler open = null;
            open = (sender, e) =>
            {
                Application.Idle -= open;
                // Mono cannot shell-execute a document on Unix, so the desktop's opener gets it there.
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                    Process.Start("xdg-open", "\"" + fileSpec + "\"");
                else
                    Process.Start(new ProcessStartInfo(fileSpec) { UseShellExecute = true });
            };
            Application.Idle += open;
        }
    }
}

namespace AlraLio.Utility.FileIO
{
    public interface IFileUtility
    {
        string CombinePath(string path1, string path2);
        bool DirectoryExists(string path);
        void DeleteDirectory(string path, bool recursive);
        void CreateDirectory(string path);
    }

    public class FileUtility : IFileUtility
    {
        public string CombinePath(string path1, string path2)
        {
            return Path.Combine(path1, path2);
        }

        public bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
        }

        public void DeleteDirectory(string path, bool recursive)
        {
            Directory.Delete(path, recursive);
        }

        public void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }
    }
}

namespace ATSIICore.Report.Data
{
    /// <summary>The options of one report: the attributes offered and chosen, and whether to open it.</summary>
    public class ReportOptionsModel
    {
        private Dictionary<EAttributeType, bool> attributeTypeToSelectedState = new Dictionary<EAttributeType, bool>();

        public bool OpenFileInBrowser { get; set; }

        public void InitAttributeInfo(Dictionary<EAttributeType, bool> attributeTypeToSelectedState)
        {
            this.attributeTypeToSelectedState = attributeTypeToSelectedState;
        }

        public Dictionary<EAttributeType, bool> GetAttributeTypeToSelectedStateMap()
        {
            return attributeTypeToSelectedState;
        }
    }
}

namespace ATSIICore.Report
{
    /// <summary>Makes the report's data sources; the start builds them itself here.</summary>
    public class ReportDataSourceFactory
    {
    }

    public class ReportDensityOnlyController
    {
        public void UpdateDensityOnlyView(int jobId)
        {
            throw new NotSupportedException("This version's options dialog has no density-only view.");
        }
    }
}
