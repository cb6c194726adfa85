/*
 * Shows a window that logs file activity in two folders while watching is switched on. On load it
 * sets up one watcher on the temp folder for created and deleted names, and one on the runtime
 * directory for last-access changes to .exe files. Both stay idle until the watch button enables
 * them. Each event passes through a filter handler into TraceEvent, which appends a coloured row
 * to EventList.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Xml.Serialization;

namespace XmlSerial_CS {
    public class Form1 : System.Windows.Forms.Form {
        private StatusBar AppStatus;
        private ListView EventList;
        private ColumnHeader ColFile;
        private ColumnHeader ColType;
        private Button ButtonSerialize;
        private Button ButtonClear;
        private Button ButtonWatch;
        private String m_tempPath;
        private String m_fxPath;
        /// <summary>
        /// Both watchers are created in Form1_Load, so the click handlers that use them depend on
        /// the form having loaded first.
        /// </summary>
        private System.IO.FileSystemWatcher m_tempPathWatcher;
        private System.IO.FileSystemWatcher m_fxPathWatcher;

        public Form1() {
            InitializeComponent();
        }

        [STAThreadAttribute()]
        static void Main() {
            Application.Run(new Form1());
        }

        private void InitializeComponent() {
            this.AppStatus = new System.Windows.Forms.StatusBar();
            this.ButtonWatch = new System.Windows.Forms.Button();
            this.EventList = new System.Windows.Forms.ListView();
            this.ColType = new System.Windows.Forms.ColumnHeader();
            this.ColFile = new System.Windows.Forms.ColumnHeader();
            this.ButtonSerialize = new System.Windows.Forms.Button();
            this.ButtonClear = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // AppStatus
            this.AppStatus.Location = new System.Drawing.Point(0, 303);
            this.AppStatus.Name = "AppStatus";
            this.AppStatus.Size = new System.Drawing.Size(680, 22);
            this.AppStatus.TabIndex = 1;
            this.AppStatus.Text = "Ready to watch";
            // ButtonWatch
            this.ButtonWatch.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
            this.ButtonWatch.Location = new System.Drawing.Point(464, 277);
            this.ButtonWatch.Name = "ButtonWatch";
            this.ButtonWatch.Size = new System.Drawing.Size(208, 23);
            this.ButtonWatch.TabIndex = 2;
            this.ButtonWatch.Text = "Enable File  Watching";
            this.ButtonWatch.Click += new System.EventHandler(this.ButtonWatch_Click);
            // EventList
            this.EventList.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
            this.EventList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.ColType, this.ColFile });
            this.EventList.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.EventList.FullRowSelect = true;
            this.EventList.GridLines = true;
            this.EventList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.EventList.Location = new System.Drawing.Point(8, 40);
            this.EventList.MultiSelect = false;
            this.EventList.Name = "EventList";
            this.EventList.Size = new System.Drawing.Size(664, 229);
            this.EventList.TabIndex = 3;
            this.EventList.View = System.Windows.Forms.View.Details;
            // ColType
            this.ColType.Text = "Event";
            this.ColType.Width = 154;
            // ColFile
            this.ColFile.Text = "File Name";
            this.ColFile.Width = 500;
            // ButtonSerialize
            this.ButtonSerialize.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.ButtonSerialize.Enabled = false;
            this.ButtonSerialize.Location = new System.Drawing.Point(464, 8);
            this.ButtonSerialize.Name = "ButtonSerialize";
            this.ButtonSerialize.Size = new System.Drawing.Size(208, 23);
            this.ButtonSerialize.TabIndex = 4;
            this.ButtonSerialize.Text = "Call XmlSerializer";
            this.ButtonSerialize.Click += new System.EventHandler(this.ButtonSerialize_Click);
            // ButtonClear
            this.ButtonClear.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
            this.ButtonClear.Location = new System.Drawing.Point(8, 277);
            this.ButtonClear.Name = "ButtonClear";
            this.ButtonClear.Size = new System.Drawing.Size(112, 23);
            this.ButtonClear.TabIndex = 5;
            this.ButtonClear.Text = "Clear";
            this.ButtonClear.Click += new System.EventHandler(this.ButtonClear_Click);
            // Form1
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(680, 325);
            this.Controls.AddRange(new System.Windows.Forms.Control[] { this.ButtonClear, this.ButtonSerialize, this.EventList, this.ButtonWatch, this.AppStatus });
            this.MinimumSize = new System.Drawing.Size(536, 288);
            this.Name = "Form1";
            this.Text = "XML Serialization Notifier";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.ResumeLayout(false);
        }

        private void Form1_Load(object sender, EventArgs e) {
            m_tempPath = Path.GetTempPath();
            m_tempPathWatcher = new FileSystemWatcher(m_tempPath, "*.*");
            m_tempPathWatcher.IncludeSubdirectories = true;
            // Only file-name changes are reported, so Created and Deleted fire here but edits to
            // file contents do not.
            m_tempPathWatcher.NotifyFilter = NotifyFilters.FileName;
            // Events are raised on the form's thread, which owns EventList.
            m_tempPathWatcher.SynchronizingObject = this;
            m_tempPathWatcher.Created += new FileSystemEventHandler(FileCreated);
            m_tempPathWatcher.Deleted += new FileSystemEventHandler(FileDeleted);

            m_fxPath = System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory();
            m_fxPathWatcher = new FileSystemWatcher(m_fxPath, "*.exe");
            m_fxPathWatcher.IncludeSubdirectories = true;
            // Only last-access time changes are reported, so a Changed event here means a file's
            // access time moved, not that the file was written.
            m_fxPathWatcher.NotifyFilter = NotifyFilters.LastAccess;
            m_fxPathWatcher.SynchronizingObject = this;
            m_fxPathWatcher.Changed += new FileSystemEventHandler(FileChanged);
        }

        private void FileCreated(object sender, FileSystemEventArgs e) {
            // The path is lowercased first, so "A.DLL" yields ".dll" and passes the check; every
            // other extension is dropped.
            String ext = Path.GetExtension(e.FullPath.ToLower());
            if (ext == ".cs" || ext == ".dll")
                TraceEvent(e, Color.White);
        }

        private void FileDeleted(object sender, FileSystemEventArgs e) {
            String ext = Path.GetExtension(e.FullPath.ToLower());
            if (ext == ".cs" || ext == ".dll")
                TraceEvent(e, Color.Bisque);
        }

        private void FileChanged(object sender, FileSystemEventArgs e) {
            TraceEvent(e, Color.AliceBlue);
        }

        private void TraceEvent(FileSystemEventArgs e, Color bkColor) {
            String type = e.ChangeType.ToString();
            // Changed events come only from the runtime-directory watcher, which listens for
            // last-access changes, so they are relabelled.
            if (e.ChangeType == WatcherChangeTypes.Changed)
                type = "Accessed";
            ListViewItem item = EventList.Items.Add(type);
            item.BackColor = bkColor;
            item.SubItems.Add(e.FullPath.ToLower());
        }

        /// <summary>
        /// Both watchers are toggled together, using the temp watcher's state as the only flag; the
        /// status line names only the temp path.
        /// </summary>
        private void ButtonWatch_Click(object sender, EventArgs e) {
            if (m_tempPathWatcher.EnableRaisingEvents == false) {
                ButtonWatch.Text = "Cancel File Watching";
                m_tempPathWatcher.EnableRaisingEvents = true;
                m_fxPathWatcher.EnableRaisingEvents = true;
                AppStatus.Text = "Watching on path " + m_tempPath.ToLower() + "...";
            }
            else {
                ButtonWatch.Text = "Enable File Watching";
                m_tempPathWatcher.EnableRaisingEvents = false;
                m_fxPathWatcher.EnableRaisingEvents = false;
                AppStatus.Text = "Ready to watch";
            }
            // Serializing is allowed only while events are being raised, so any file activity it
            // causes can appear in the list.
            ButtonSerialize.Enabled = m_tempPathWatcher.EnableRaisingEvents;
        }

        private void ButtonSerialize_Click(object sender, EventArgs e) {
            Employee emp = new Employee();
            emp.ID = 1;
            emp.FirstName = "Jane";
            emp.LastName = "Sample";

            // Only the constructor runs here; the instance is discarded.
            new XmlSerializer(typeof(Employee));
        }

        private void ButtonClear_Click(object sender, EventArgs e) {
            EventList.Items.Clear();
        }
    }
}
