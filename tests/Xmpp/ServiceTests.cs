/*
 * Checks the service controls and the account activation tab of the XMPP window through the
 * XmppWindow fixture, answering each message box an action raises with AnswerMessageBox and
 * checking its text. The first test returns the service to an unregistered state, then walks it
 * through a refused start and restart, installation, start, restart and stop. The second test
 * creates an account, then activates it again with wrong and right passwords.
 */
using System.Threading;
using belriNix;
using Xunit;

namespace BeldeLor.Tests.Xmpp
{
    /// <summary>Jobs 14 and 15: the XMPP service's registration and control, and account activation.</summary>
    [Collection("Xmpp")]
    public class ServiceTests
    {
        private readonly XmppWindow program;

        public ServiceTests(XmppWindow program)
        {
            this.program = program;
        }

        [Fact]
        public void TheServiceIsRegisteredOnFirstStartThenStartedRestartedAndStopped()
        {
            fentaTec_XMPP_GUI window = program.Window;
            // Left registered by an earlier run, the service is stopped if it is running, and
            // RegisterService is called with false; the message box that follows is dismissed.
            if (XmppWindow.ServiceIsRegistered())
            {
                if (fentaTecXmppService.IsRunning())
                    fentaTecXmppService.StopService(false);
                fentaTecXmppService.RegisterService(FentaTec.GetInstallDir() + "fentaTecXmppService.exe", false);
                program.AnswerMessageBox("OK");
            }
            // Not registered, a start or restart is refused with a message.
            program.Click(window.ServiceStartButton);
            Assert.Equal("Unable to start fentaTec FusionXMP service.", program.AnswerMessageBox("OK"));
            program.Click(window.ServiceRestartButton);
            Assert.Equal("Unable to restart fentaTec FusionXMP service.", program.AnswerMessageBox("OK"));

            string installerOutput = null;
            // Initialize shows a message box on this thread, so a second thread answers it and
            // keeps its text; Join waits for that text before it is checked.
            Thread answer = new Thread(() => installerOutput = program.AnswerMessageBox("OK"));
            answer.Start();
            fentaTecXmppService.Initialize();
            answer.Join();
            Assert.Contains("installed", installerOutput);
            // After installation the status label is polled until it shows Stopped.
            XmppWindow.WaitFor(() => program.Ui(() => window.ServiceStatusLabel.Text), text => text == "Stopped", "the status Stopped");

            program.Click(window.ServiceStartButton);
            Assert.Equal("fentaTec FusionXMP service started.", program.AnswerMessageBox("OK"));
            // The status label is read straight after the message box, while the online label is
            // polled because it changes later.
            Assert.Equal("Running", program.Ui(() => window.ServiceStatusLabel.Text));
            XmppWindow.WaitFor(() => program.Ui(() => window.OnlineStatusLabel.Text), text => text == "Service online", "the service online");

            program.Click(window.ServiceRestartButton);
            Assert.Equal("fentaTec FusionXMP service restarted.", program.AnswerMessageBox("OK"));
            Assert.Equal("Running", program.Ui(() => window.ServiceStatusLabel.Text));

            program.Click(window.ServiceStopButton);
            Assert.Equal("fentaTec FusionXMP service stopped.", program.AnswerMessageBox("OK"));
            Assert.Equal("Stopped", program.Ui(() => window.ServiceStatusLabel.Text));
            XmppWindow.WaitFor(() => program.Ui(() => window.OnlineStatusLabel.Text), text => text == "Service offline", "the service offline");
        }

        [Fact]
        public void AnAccountIsCreatedThenActivatedAfterAWrongPassword()
        {
            program.StartService();
            // A fresh user name, so the first activation really creates the account.
            string user = "user" + System.Guid.NewGuid().ToString("N").Substring(0, 8);

            // With activateExisting false the account is created.
            Assert.Equal("Account activation successful.", Activate(user, "se+cr#et&1", false));
            // The service takes the new account and is told to shut down.
            XmppWindow.WaitFor(() => fentaTecXmppService.IsRunning(), running => !running, "the service to shut down");

            // The remaining activations pass activateExisting true to activate the existing
            // account.
            Assert.Equal("The user name or password is incorrect.", Activate(user, "wrong", true));
            // The password reaches the server whole, '+', '#' and '&' included.
            Assert.Equal("The user name or password is incorrect.", Activate(user, "se+cr#et&2", true));
            Assert.Equal("Account activation successful.", Activate(user, "se+cr#et&1", true));
        }

        /// <summary>Fills in the account tab, presses Activate and returns what the console then shows.</summary>
        private string Activate(string user, string password, bool activateExisting)
        {
            fentaTec_XMPP_GUI window = program.Window;
            program.Ui(() =>
            {
                window.AccountConsoleTextbox.Clear();
                window.AccountUsernameTextbox.Text = user;
                window.AccountPasswordTextbox.Text = password;
                window.AccountUrlTextbox.Text = "http://127.0.0.1:8089/account";
                window.AccountActivateExistingCheckbox.Checked = activateExisting;
            });
            program.Click(window.AccountActivateButton);
            // The button is enabled again after the answer is shown.
            string[] lines = XmppWindow.WaitFor(() => program.Ui(() => window.AccountActivateButton.Enabled ? window.AccountConsoleTextbox.Lines : new string[0]),
                shown => shown.Length >= 2 && shown[1] != "", "the account server's answer");
            // The first console line is the sending note; the second is what the account server
            // answered.
            Assert.Equal("Sending request...", lines[0]);
            return lines[1];
        }
    }
}
