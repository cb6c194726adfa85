/*
 * Tests a Windows Forms notifier that watches the temp folder and lists file events as rows of
 * event type and lowercased path. WithForm gives each test a fresh shown form and closes it
 * afterwards, and WhileWatching wraps that with a click on ButtonWatch before and after so
 * watching stops even when an assertion fails. Rows appear only as the test thread pumps messages,
 * so WaitFor polls for them. The assembly attribute runs the tests one at a time, since they all
 * watch the same temp folder.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace XmlSerial_CS.Tests {
    // Drives the real Form1 under a display (Xvfb): one form at a time, buttons clicked by name.
    public class Form1Tests {
        /// <summary>
        /// Show plus one DoEvents lets the form's pending messages run before the test acts; Close
        /// sits in finally so a failed assertion never leaves the form open.
        /// </summary>
        private static void WithForm(Action<Form1> action) {
            Form1 form = new Form1();
            form.Show();
            Application.DoEvents();
            try {
                action(form);
            }
            finally {
                form.Close();
            }
        }

        private static Button FindButton(Form1 form, String name) {
            return (Button)form.Controls[name];
        }

        private static ListView FindList(Form1 form) {
            return (ListView)form.Controls["EventList"];
        }

        /// <summary>
        /// Returns the first row whose Text equals the event type exactly and whose second column
        /// passes the predicate, or null; every row is expected to have that second column.
        /// </summary>
        private static ListViewItem FindRow(Form1 form, String type, Func<String, Boolean> matches) {
            foreach (ListViewItem item in FindList(form).Items) {
                if (item.Text == type && matches(item.SubItems[1].Text))
                    return item;
            }
            return null;
        }

        private static ListViewItem FindRow(Form1 form, String type, String path) {
            // The row's path is compared with the lowercased argument, so "/tmp/Ab.CS" matches a
            // row showing "/tmp/ab.cs".
            return FindRow(form, type, p => p == path.ToLower());
        }

        // Watcher events reach the form as messages: pump them until the row shows up or time runs out.
        private static ListViewItem WaitFor(Func<ListViewItem> find) {
            // A ten-second deadline with 50 ms sleeps gives about 200 polls; on timeout the null
            // result makes the caller's Assert.NotNull fail.
            DateTime end = DateTime.Now.AddSeconds(10);
            // Checking once before pumping returns a row that is already listed without waiting.
            ListViewItem row = find();
            while (row == null && DateTime.Now < end) {
                Application.DoEvents();
                System.Threading.Thread.Sleep(50);
                row = find();
            }
            return row;
        }

        private static ListViewItem WaitForRow(Form1 form, String type, String path) {
            return WaitFor(() => FindRow(form, type, path));
        }

        private static void WhileWatching(Action<Form1> action) {
            WithForm(form => {
                FindButton(form, "ButtonWatch").PerformClick();
                try {
                    action(form);
                }
                finally {
                    // The second click turns watching back off, leaving the form as it started
                    // before Close.
                    FindButton(form, "ButtonWatch").PerformClick();
                }
            });
        }

        [Fact]
        public void StartShowsTitleReadyStatusAndDisabledSerializeButton() {
            WithForm(form => {
                Assert.Equal("XML Serialization Notifier", form.Text);
                Assert.Equal("Ready to watch", form.Controls["AppStatus"].Text);
                Assert.False(FindButton(form, "ButtonSerialize").Enabled);
            });
        }

        [Fact]
        public void WatchButtonSwitchesWatchingOnAndOff() {
            WithForm(form => {
                Button watch = FindButton(form, "ButtonWatch");
                watch.PerformClick();
                Assert.Equal("Cancel File Watching", watch.Text);
                // The status shows the temp path in lowercase followed by three dots.
                Assert.Equal("Watching on path " + Path.GetTempPath().ToLower() + "...", form.Controls["AppStatus"].Text);
                Assert.True(FindButton(form, "ButtonSerialize").Enabled);

                watch.PerformClick();
                Assert.Equal("Enable File Watching", watch.Text);
                Assert.Equal("Ready to watch", form.Controls["AppStatus"].Text);
                Assert.False(FindButton(form, "ButtonSerialize").Enabled);
            });
        }

        [Fact]
        public void CreatedAndDeletedCsFilesAreListedButTxtFilesAreNot() {
            WhileWatching(form => {
                // The 32-digit "N" form of a new Guid makes a file name that no earlier run or
                // other process will have used.
                String name = Path.Combine(Path.GetTempPath(), "Notifier" + Guid.NewGuid().ToString("N"));
                File.WriteAllText(name + ".txt", "");
                // The uppercase extension checks that .cs files are matched regardless of case,
                // while the .txt file checks that other extensions are left out.
                File.WriteAllText(name + ".CS", "");
                File.Delete(name + ".CS");
                File.Delete(name + ".txt");
                // Rows are added on the form's own thread as it pumps messages, never by the watcher's.
                System.Threading.Thread.Sleep(500);
                // Nothing pumps messages during the sleep, so no row can exist yet even though the
                // file was already created and deleted.
                Assert.Null(FindRow(form, "Created", name + ".CS"));

                ListViewItem created = WaitForRow(form, "Created", name + ".CS");
                Assert.NotNull(created);
                // Each event type has its own row colour: white for Created, bisque for Deleted,
                // alice blue for Accessed.
                Assert.Equal(Color.White, created.BackColor);
                ListViewItem deleted = WaitForRow(form, "Deleted", name + ".CS");
                Assert.NotNull(deleted);
                Assert.Equal(Color.Bisque, deleted.BackColor);
                Assert.Null(FindRow(form, "Created", name + ".txt"));
                Assert.Null(FindRow(form, "Deleted", name + ".txt"));
            });
        }

        [Fact]
        public void ReadingAnExeInTheRuntimeFolderIsListedAsAccessed() {
            WhileWatching(form => {
                // Takes the first .exe in the runtime folder and throws if that folder has none.
                String exe = Directory.GetFiles(System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory(), "*.exe")[0];
                File.ReadAllBytes(exe);

                ListViewItem accessed = WaitForRow(form, "Accessed", exe);
                Assert.NotNull(accessed);
                Assert.Equal(Color.AliceBlue, accessed.BackColor);
            });
        }

        // The runtime caches the serializer per type, so only the first build in a process writes files.
        [Fact]
        public void CallXmlSerializerListsItsTemporaryCsAndDllFiles() {
            WhileWatching(form => {
                FindButton(form, "ButtonSerialize").PerformClick();

                String temp = Path.GetTempPath().ToLower();
                ListViewItem source = WaitFor(() => FindRow(form, "Created", p => p.StartsWith(temp) && p.EndsWith(".0.cs")));
                Assert.NotNull(source);
                // Strips ".0.cs" to get the shared base name, so "/tmp/abc.0.cs" leads the test to
                // expect "/tmp/abc.dll".
                String name = source.SubItems[1].Text.Substring(0, source.SubItems[1].Text.Length - ".0.cs".Length);
                Assert.NotNull(WaitForRow(form, "Created", name + ".dll"));
                Assert.NotNull(WaitForRow(form, "Deleted", name + ".0.cs"));
                Assert.NotNull(WaitForRow(form, "Deleted", name + ".dll"));
            });
        }

        [Fact]
        public void ClearEmptiesTheList() {
            WithForm(form => {
                // The row is added by hand with no watching, so Clear is tested on its own.
                FindList(form).Items.Add("Created").SubItems.Add("/tmp/a.cs");
                FindButton(form, "ButtonClear").PerformClick();
                Assert.Empty(FindList(form).Items);
            });
        }
    }
}
