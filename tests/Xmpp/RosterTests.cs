/*
 * Exercises the roster tab of the XMPP window through the XmppWindow fixture. Contacts are written
 * straight into the database with XmppWindow.AddContact, the window is driven by clicking its
 * buttons, and results are read both from roster lines and from the XMPPRoster, XMPPAccess and
 * XMPPPatientAccess tables. Controls and dialogs belong to the UI thread, so each access goes
 * through Invoke, BeginInvoke or program.Ui, and WaitFor polls until the window catches up. Most
 * tests delete the contacts they added in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Windows.Forms;
using belriNix;
using Xunit;

namespace BeldeLor.Tests.Xmpp
{
    /// <summary>Jobs 16 to 18: the roster with presence, a contact's permissions and removal, ID requests.</summary>
    [Collection("Xmpp")]
    public class RosterTests
    {
        /// <summary>
        /// Fixture that xUnit passes to the constructor; classes in the Xmpp collection run one
        /// after another rather than in parallel.
        /// </summary>
        private readonly XmppWindow program;

        public RosterTests(XmppWindow program)
        {
            this.program = program;
        }

        [Fact]
        public void TheRosterListsTheStoredContactsWithThePresenceTheServiceReports()
        {
            // The service is started before the roster refresh.
            program.StartService();
            // Ben gets a null access code, which the roster shows as Restricted, as the last test
            // checks on RosterRow.
            string ann = XmppWindow.AddContact("Ann", "F");
            string ben = XmppWindow.AddContact("Ben", null);
            try
            {
                program.Click(program.Window.RosterRefreshButton);

                // A roster line reads nick, presence and access, as the expected arrays show.
                Assert.Equal(new[] { "Ann", "Offline", "Full" }, WaitForPresence(ann));
                Assert.Equal(new[] { "Ben", "Offline", "Restricted" }, WaitForPresence(ben));
            }
            finally
            {
                XmppWindow.DeleteContact(ann);
                XmppWindow.DeleteContact(ben);
            }
        }

        [Fact]
        public void FullAccessAndTheSharedPatientsAreChangedThenTheContactIsRemoved()
        {
            program.StartService();
            string cleo = XmppWindow.AddContact("Cleo", "R", "PAT-0001", "PAT-0002");
            try
            {
                program.Click(program.Window.RosterRefreshButton);
                WaitForPresence(cleo);

                ModifyPermissions dialog = OpenPermissions(cleo);
                // The dialog lists the shared patients it loaded for the contact, in this order.
                Assert.Equal(new[] { "PAT-0001", "PAT-0002" }, SharedPatients(dialog));
                RemoveSharedPatient(dialog, "PAT-0002");
                // Ticks full access and presses OK in one Invoke, on the dialog's own thread.
                dialog.Invoke((MethodInvoker)delegate
                {
                    ((CheckBox)dialog.Controls["ModifyPermissionsFullAccessCheckbox"]).Checked = true;
                    ((Button)dialog.Controls["ModifyPermissionsOkButton"]).PerformClick();
                });

                // OK wrote the new access code and removed the PAT-0002 row, leaving PAT-0001.
                Assert.Equal("F", XmppWindow.Scalar("SELECT AccessType FROM XMPPAccess WHERE UserGUID = ?", cleo));
                Assert.Equal(new[] { "PAT-0001" }, StoredPatients(cleo));
                // The roster's access column is polled because it updates after the write.
                XmppWindow.WaitFor(() => program.RosterLine(cleo)[2], access => access == "Full", "the roster to show full access");

                // The roster item is looked up by the contact's GUID as its key and selected
                // before Remove is pressed.
                program.Ui(() => program.Window.RosterListView.Items[cleo].Selected = true);
                program.Click(program.Window.RosterRemoveButton);

                XmppWindow.WaitFor(() => program.RosterLine(cleo), line => line == null, "the contact to leave the roster");
                // The three counts add up to zero only if the contact has no row left in any of
                // the three tables.
                Assert.Equal("0", XmppWindow.Scalar("SELECT (SELECT COUNT(*) FROM XMPPRoster WHERE UserGUID = ?) + " +
                    "(SELECT COUNT(*) FROM XMPPAccess WHERE UserGUID = ?) + (SELECT COUNT(*) FROM XMPPPatientAccess WHERE UserGUID = ?)",
                    cleo, cleo, cleo));
            }
            finally
            {
                XmppWindow.DeleteContact(cleo);
            }
        }

        /// <summary>
        /// CommitChanges writes only the difference from what the dialog loaded: a removed patient is
        /// deleted, one added through the AddPatient dialog is inserted, a kept one and the untouched
        /// access type are not written again.
        /// </summary>
        [Fact]
        public void CommitChangesWritesOnlyTheDifference()
        {
            // A patient ID unique to this run, built from the first eight hex digits of a GUID.
            string patientId = "PAT-T" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The patient must exist so that the Add Patient dialog can list it.
            XmppWindow.Execute("INSERT INTO Patient (PatientID, PatientsName) VALUES (?, ?)", patientId, "Test^Patient");
            string dora = XmppWindow.AddContact("Dora", "R", "PAT-0001", "PAT-0002");
            try
            {
                program.Click(program.Window.RosterRefreshButton);
                XmppWindow.WaitFor(() => program.RosterLine(dora), line => line != null, "the contact in the roster");
                ModifyPermissions dialog = OpenPermissions(dora);
                // Changed behind the dialog: only a write of the access type would undo it.
                XmppWindow.Execute("UPDATE XMPPAccess SET AccessType = ? WHERE UserGUID = ?", "X", dora);

                RemoveSharedPatient(dialog, "PAT-0001");
                // The dialog's Add Patient button is hidden by its designer code; the dialog it opens is shown the same way.
                dialog.BeginInvoke((MethodInvoker)delegate { new AddPatient(dialog).ShowDialog(dialog); });
                // BeginInvoke is used because ShowDialog blocks until the dialog closes; the test
                // thread instead polls the open forms until a visible Add Patient dialog appears.
                AddPatient addPatient = XmppWindow.WaitFor(() => program.Ui(() => OpenForm<AddPatient>()), form => form != null, "the Add Patient dialog");
                // Selects only the row whose second column holds the new patient ID, then
                // confirms.
                addPatient.Invoke((MethodInvoker)delegate
                {
                    foreach (ListViewItem item in ((ListView)addPatient.Controls["AddPatientListView"]).Items)
                        item.Selected = item.SubItems[1].Text == patientId;
                    ((Button)addPatient.Controls["AddPatientOkButton"]).PerformClick();
                });
                // PAT-0002 kept plus the added patient make two rows, so the add has reached the
                // shared list.
                XmppWindow.WaitFor(() => SharedPatients(dialog).Length, count => count == 2, "the added patient in the list");

                dialog.Invoke((MethodInvoker)delegate { ((Button)dialog.Controls["ModifyPermissionsOkButton"]).PerformClick(); });

                // StoredPatients orders by PatientID, so "PAT-0002" sorts before "PAT-T…" because
                // '0' comes before 'T'.
                Assert.Equal(new[] { "PAT-0002", patientId }, StoredPatients(dora));
                // The X set behind the dialog survives, so OK did not write the untouched access
                // type.
                Assert.Equal("X", XmppWindow.Scalar("SELECT AccessType FROM XMPPAccess WHERE UserGUID = ?", dora));
            }
            finally
            {
                XmppWindow.DeleteContact(dora);
                // The test patient is deleted after the contact.
                XmppWindow.Execute("DELETE FROM Patient WHERE PatientID = ?", patientId);
            }
        }

        [Fact]
        public void AnIdRequestIsAcceptedAndTheContactJoinsTheRosterOnline()
        {
            program.StartService();
            fentaTec_XMPP_GUI window = program.Window;
            // A unique nick, so the roster row can later be found by it.
            string nick = "Nick" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string userGuid = null;
            try
            {
                program.Ui(() =>
                {
                    window.IdRequestConsoleTextbox.Clear();
                    window.IdRequestNickTextbox.Text = nick;
                    window.IdRequestFullAccessCheckbox.Checked = true;
                });
                program.Click(window.IdRequestButton);

                // Polls the ID label until it ends with " : ACCEPTED"; the ID is the text before
                // the first space, so "1234 : ACCEPTED" gives "1234".
                string idText = XmppWindow.WaitFor(() => program.Ui(() => window.IdLabel.Text), text => text.EndsWith(" : ACCEPTED"), "the acceptance");
                string id = idText.Substring(0, idText.IndexOf(' '));
                // The console holds the request line and the acceptance line; the trailing empty
                // string comes from the last line ending in a newline.
                Assert.Equal(new[] { "Requested ID " + id + " for " + nick + ".", nick + " has accepted your request for ID: " + id + ".", "" },
                    program.Ui(() => window.IdRequestConsoleTextbox.Lines));

                // The accepted contact is found by its nick, and ticking full access earlier
                // stored the access code F.
                userGuid = XmppWindow.Scalar("SELECT UserGUID FROM XMPPRoster WHERE Nick = ?", nick);
                Assert.Equal("F", XmppWindow.Scalar("SELECT AccessType FROM XMPPAccess WHERE UserGUID = ?", userGuid));
                // The new contact shows online with an empty access column.
                Assert.Equal(new[] { nick, "Online", "" }, XmppWindow.WaitFor(() => program.RosterLine(userGuid), line => line != null, "the new contact"));
            }
            finally
            {
                // userGuid is still null if the test failed before the roster lookup, and then
                // there is nothing to delete.
                if (userGuid != null)
                    XmppWindow.DeleteContact(userGuid);
            }
        }

        [Fact]
        public void OnlyTheAccessCodeFReadsAsFull()
        {
            // Only an uppercase F passed as the third constructor argument reads as Full;
            // lowercase f and null both read as Restricted.
            Assert.Equal(new[] { "Full", "Restricted", "Restricted", "Restricted" },
                Array.ConvertAll(new[] { "F", "R", "f", null }, code => new RosterRow("Nick", "", code, "guid", false).AccessType));
        }

        private string[] WaitForPresence(string userGuid)
        {
            // Returns the roster line once it exists and its presence column is no longer empty.
            return XmppWindow.WaitFor(() => program.RosterLine(userGuid), line => line != null && line[1] != "", "the presence of " + userGuid);
        }

        /// <summary>
        /// Selects the contact by GUID, presses Modify Permissions and returns the visible dialog
        /// once it appears.
        /// </summary>
        private ModifyPermissions OpenPermissions(string userGuid)
        {
            program.Ui(() => program.Window.RosterListView.Items[userGuid].Selected = true);
            program.Click(program.Window.RosterModifyPermissionsButton);
            return XmppWindow.WaitFor(() => program.Ui(() => OpenForm<ModifyPermissions>()), form => form != null, "the permissions dialog");
        }

        /// <summary>Selects a shared patient and presses Remove, as the user does.</summary>
        private static void RemoveSharedPatient(ModifyPermissions dialog, string patientId)
        {
            dialog.Invoke((MethodInvoker)delegate
            {
                // Every item's selection is set, so only the matching patient stays selected when
                // Remove is pressed.
                foreach (ListViewItem item in ((ListView)dialog.Controls["ModifyPermissionsSharedListView"]).Items)
                    item.Selected = item.SubItems[1].Text == patientId;
                ((Button)dialog.Controls["ModifyPermissionsRemoveButton"]).PerformClick();
            });
        }

        /// <summary>
        /// Returns the first visible open form of type T, or null; callers run it through
        /// program.Ui because Application.OpenForms belongs to the UI thread.
        /// </summary>
        private static T OpenForm<T>() where T : Form
        {
            foreach (Form form in Application.OpenForms)
                if (form is T && form.Visible)
                    return (T)form;
            return null;
        }

        private string[] SharedPatients(ModifyPermissions dialog)
        {
            // Reads the patient ID from the second column of each shared row, on the dialog's
            // thread.
            return (string[])dialog.Invoke((Func<string[]>)delegate
            {
                List<string> ids = new List<string>();
                foreach (ListViewItem item in ((ListView)dialog.Controls["ModifyPermissionsSharedListView"]).Items)
                    ids.Add(item.SubItems[1].Text);
                return ids.ToArray();
            });
        }

        /// <summary>
        /// Reads the stored patient IDs straight from the database over ODBC, sorted by PatientID,
        /// so that assertions can compare them against the dialog's lists.
        /// </summary>
        private static string[] StoredPatients(string userGuid)
        {
            List<string> ids = new List<string>();
            using (OdbcConnection connection = new OdbcConnection(FentaTec.GetConnectionString()))
            {
                OdbcCommand command = new OdbcCommand("SELECT PatientID FROM XMPPPatientAccess WHERE UserGUID = ? ORDER BY PatientID", connection);
                // ODBC parameters are positional; the single "?" in the query takes the user GUID.
                command.Parameters.AddWithValue("?", userGuid);
                connection.Open();
                using (OdbcDataReader reader = command.ExecuteReader())
                    while (reader.Read())
                        ids.Add(reader.GetString(0));
            }
            return ids.ToArray();
        }
    }
}
