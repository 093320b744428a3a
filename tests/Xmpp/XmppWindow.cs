using System;
using System.Data.Odbc;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using belriNix;
using Xunit;

namespace BeldeLor.Tests.Xmpp
{
    /// <summary>
    /// The XMPP settings program (001) as its Main joins it: one window on its own UI thread, the
    /// ID responses, the service control, the pipes, the roster and the ping. Needs a display
    /// (Xvfb), the DICOMServer DSN (ODBCINI), the installer's registry values and the account
    /// server stand-in, all from stubs/xmpp/start.sh, and the pipe stand-ins on LD_LIBRARY_PATH.
    /// </summary>
    public class XmppWindow : IDisposable
    {
        public fentaTec_XMPP_GUI Window;
        private readonly Thread uiThread;

        public XmppWindow()
        {
            ManualResetEvent ready = new ManualResetEvent(false);
            uiThread = new Thread(() =>
            {
                Window = new fentaTec_XMPP_GUI();
                ready.Set();
                Application.Run(Window);
            });
            uiThread.SetApartmentState(ApartmentState.STA);
            uiThread.IsBackground = true;
            uiThread.Start();
            ready.WaitOne();

            IDResponse.Init(Window);
            fentaTecXmppService.form = Window;
            NamedPipeManager.Start();
            RosterManager.Initialize(Window);
            ServicePing.StartPingThread(Window);
        }

        public void Dispose()
        {
            if (ServiceIsRegistered() && fentaTecXmppService.IsRunning())
                fentaTecXmppService.StopService(false);
            Window.Invoke((MethodInvoker)delegate { Window.Close(); });
            uiThread.Join(5000);
            NamedPipeManager.Stop();
        }

        /// <summary>Runs on the window's thread, as a user's action does.</summary>
        public T Ui<T>(Func<T> read)
        {
            return (T)Window.Invoke(read);
        }

        public void Ui(Action action)
        {
            Window.Invoke(action);
        }

        /// <summary>
        /// A click as the user makes it: on the button's tab, and queued, so a dialog it opens does
        /// not block the test.
        /// </summary>
        public void Click(Button button)
        {
            Window.BeginInvoke((MethodInvoker)delegate
            {
                for (Control parent = button.Parent; parent != null; parent = parent.Parent)
                    if (parent is TabPage)
                        ((TabControl)parent.Parent).SelectedTab = (TabPage)parent;
                button.PerformClick();
            });
        }

        public static T WaitFor<T>(Func<T> probe, Func<T, bool> done, string what)
        {
            DateTime end = DateTime.Now.AddSeconds(20);
            T value = probe();
            while (!done(value))
            {
                if (DateTime.Now > end)
                    throw new TimeoutException("Waited in vain for " + what + "; last seen: " + value);
                Thread.Sleep(100);
                value = probe();
            }
            return value;
        }

        /// <summary>
        /// Waits for a message box of any thread, presses the named button and returns the box's
        /// text (Mono's message box draws its text itself, so it is read from its field).
        /// </summary>
        public string AnswerMessageBox(string buttonText)
        {
            Form box = WaitFor(() => Ui(() =>
            {
                foreach (Form form in Application.OpenForms)
                    if (form.GetType().Name == "MessageBoxForm" && form.Visible)
                        return form;
                return (Form)null;
            }), form => form != null, "a message box");
            string text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
            box.Invoke((MethodInvoker)delegate
            {
                foreach (Control control in box.Controls)
                    if (control is Button && control.Text == buttonText)
                        ((Button)control).PerformClick();
            });
            WaitFor(() => box.IsDisposed || !Ui(() => box.Visible), closed => closed, "the message box to close");
            return text;
        }

        public static bool ServiceIsRegistered()
        {
            try
            {
                fentaTecXmppService.IsRunning();
                return true;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        /// <summary>Registers (answering the installer's output) and starts the service when needed.</summary>
        public void StartService()
        {
            if (!ServiceIsRegistered())
            {
                fentaTecXmppService.RegisterService(FentaTec.GetInstallDir() + "fentaTecXmppService.exe", true);
                AnswerMessageBox("OK");
            }
            if (!fentaTecXmppService.IsRunning())
                fentaTecXmppService.StartService(false);
            WaitFor(() => Ui(() => Window.OnlineStatusLabel.Text), text => text == "Service online", "the service to answer pings");
        }

        public static int Execute(string sql, params object[] values)
        {
            using (OdbcConnection connection = new OdbcConnection(FentaTec.GetConnectionString()))
            {
                OdbcCommand command = new OdbcCommand(sql, connection);
                foreach (object value in values)
                    command.Parameters.AddWithValue("?", value);
                connection.Open();
                return command.ExecuteNonQuery();
            }
        }

        public static string Scalar(string sql, params object[] values)
        {
            using (OdbcConnection connection = new OdbcConnection(FentaTec.GetConnectionString()))
            {
                OdbcCommand command = new OdbcCommand(sql, connection);
                foreach (object value in values)
                    command.Parameters.AddWithValue("?", value);
                connection.Open();
                object result = command.ExecuteScalar();
                return result == null || result is DBNull ? null : result.ToString();
            }
        }

        /// <summary>A contact as the service would have stored it, under a fresh GUID; no access type, no access row.</summary>
        public static string AddContact(string nick, string accessType, params string[] patientIds)
        {
            string userGuid = Guid.NewGuid().ToString();
            Execute("INSERT INTO XMPPRoster (UserGUID, Nick) VALUES (?, ?)", userGuid, nick);
            if (accessType != null)
                Execute("INSERT INTO XMPPAccess (UserGUID, AccessType) VALUES (?, ?)", userGuid, accessType);
            foreach (string patientId in patientIds)
                Execute("INSERT INTO XMPPPatientAccess (UserGUID, PatientID) VALUES (?, ?)", userGuid, patientId);
            return userGuid;
        }

        public static void DeleteContact(string userGuid)
        {
            Execute("DELETE FROM XMPPRoster WHERE UserGUID = ?", userGuid);
            Execute("DELETE FROM XMPPAccess WHERE UserGUID = ?", userGuid);
            Execute("DELETE FROM XMPPPatientAccess WHERE UserGUID = ?", userGuid);
        }

        /// <summary>The roster line of a contact (name, status, access), or null when it is not listed.</summary>
        public string[] RosterLine(string userGuid)
        {
            return Ui(() =>
            {
                ListViewItem item = Window.RosterListView.Items[userGuid];
                return item == null ? null : new[] { item.SubItems[0].Text, item.SubItems[1].Text, item.SubItems[2].Text };
            });
        }
    }

    [CollectionDefinition("Xmpp")]
    public class XmppCollection : ICollectionFixture<XmppWindow>
    {
    }
}
