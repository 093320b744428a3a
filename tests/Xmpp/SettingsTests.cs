/*
 * Checks how the XMPP window saves its streamhost and log-level settings under the XMPP registry
 * key and how a freshly built window reads them back. Tests either fill in the controls and press
 * Save, answering the message box, or write the registry directly before calling ReadNewWindow.
 * Some tests delete registry keys and restore them in finally blocks. One test resets FentaTec's
 * cached connection string through reflection so that the registry is read again, and another
 * checks the log file.
 */
using System;
using System.IO;
using System.Reflection;
using belriNix;
using Microsoft.Win32;
using Xunit;

namespace BeldeLor.Tests.Xmpp
{
    /// <summary>Job 13: the streamhost options and the log level in the registry.</summary>
    [Collection("Xmpp")]
    public class SettingsTests
    {
        private readonly XmppWindow program;

        public SettingsTests(XmppWindow program)
        {
            this.program = program;
        }

        [Fact]
        public void SavedSettingsAreReadBackByTheNextStart()
        {
            fentaTec_XMPP_GUI window = program.Window;
            program.Ui(() =>
            {
                // Autodetect off and remote streamhost off, so the read-back should show the local
                // address field enabled and the remote one disabled.
                window.UseLocalStreamhostCheckbox.Checked = true;
                window.AutodetectIPCheckbox.Checked = false;
                window.LocalStreamhostAddressTextbox.Text = "10.1.2.3";
                window.LocalStreamhostPortTextbox.Text = "8010";
                window.UseRemoteStreamhostCheckbox.Checked = false;
                window.RemoteStreamhostAddressTextbox.Text = "relay.example";
                window.RemoteStreamhostPortTextbox.Text = "8020";
                window.LogLevelTraceRadio.Checked = true;
            });

            program.Click(window.SaveSettingsButton);
            // No declines the restart the message offers; the settings are already saved.
            Assert.Contains("needs to be restarted", program.AnswerMessageBox("No"));

            // The order follows ReadNewWindow: local on, autodetect off, local address and
            // enabled, local port, remote off, remote address and disabled, remote port, log
            // level.
            Assert.Equal(new object[] { true, false, "10.1.2.3", true, "8010", false, "relay.example", false, "8020", "Trace" },
                ReadNewWindow());
        }

        [Fact]
        public void APortThatIsNotANumberIsRefusedAndNothingIsSaved()
        {
            fentaTec_XMPP_GUI window = program.Window;
            // A known stored value, to show whether the save below wrote anything.
            Settings.SetString("RemoteStreamhostAddress", "kept.example");
            program.Ui(() =>
            {
                window.RemoteStreamhostAddressTextbox.Text = "changed.example";
                // "77x7" is not a number, so the save is refused.
                window.LocalStreamhostPortTextbox.Text = "77x7";
                window.RemoteStreamhostPortTextbox.Text = "7777";
            });

            program.Click(window.SaveSettingsButton);

            Assert.Equal("Please enter a valid number for the local streamhost port.", program.AnswerMessageBox("OK"));
            // The valid remote address change was not stored either, so nothing is saved once a
            // port is refused.
            Assert.Equal("kept.example", Settings.GetString("RemoteStreamhostAddress", null));
        }

        [Fact]
        public void SettingsThatCannotBeWrittenAreNotReportedAsSaved()
        {
            fentaTec_XMPP_GUI window = program.Window;
            // With the XMPP key deleted the save cannot write; finally recreates the key empty for
            // the other tests.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\fentaTec Medical\fentaTec\XMPP");
            try
            {
                program.Ui(() =>
                {
                    window.LocalStreamhostPortTextbox.Text = "8010";
                    window.RemoteStreamhostPortTextbox.Text = "8020";
                });

                program.Click(window.SaveSettingsButton);

                Assert.Equal("Unable to save the settings in the registry.", program.AnswerMessageBox("OK"));
            }
            finally
            {
                Registry.LocalMachine.CreateSubKey(@"SOFTWARE\fentaTec Medical\fentaTec\XMPP").Close();
            }
        }

        [Fact]
        public void WithoutTheInstallersSettingsKeyTheDefaultDataSourceIsUsed()
        {
            // The installer's values are read first so that finally can restore them.
            const string settingsKey = @"SOFTWARE\fentaTec Medical\fentaTec\Settings";
            string installDir, connectionString;
            using (RegistryKey settings = Registry.LocalMachine.OpenSubKey(settingsKey))
            {
                installDir = (string)settings.GetValue("Install Dir");
                connectionString = (string)settings.GetValue("Secondary Database Connection String");
            }
            // The private static flag connectionStringFetched makes GetConnectionString reuse its
            // first result; setting it to false forces a fresh registry read.
            FieldInfo fetched = typeof(FentaTec).GetField("connectionStringFetched", BindingFlags.NonPublic | BindingFlags.Static);
            Registry.LocalMachine.DeleteSubKeyTree(settingsKey);
            try
            {
                fetched.SetValue(null, false);
                // With the settings key gone, GetConnectionString falls back to the built-in DSN.
                Assert.Equal("DSN=DICOMServer;Trusted_Connection=Yes", FentaTec.GetConnectionString());
            }
            finally
            {
                using (RegistryKey settings = Registry.LocalMachine.CreateSubKey(settingsKey))
                {
                    settings.SetValue("Install Dir", installDir);
                    settings.SetValue("Secondary Database Connection String", connectionString);
                }
                // Reset once more so the next call reads the restored key, which the last
                // assertion proves.
                fetched.SetValue(null, false);
            }
            Assert.Equal(connectionString, FentaTec.GetConnectionString());
        }

        [Fact]
        public void LoggedTextWithBracesIsWrittenAsItIs()
        {
            // Braces around a GUID must reach the log literally instead of being read as format
            // placeholders.
            string text = "<Presence><Nick>{" + Guid.NewGuid().ToString("N") + "}</Nick></Presence>";
            Log.Error(text);

            // The log path comes from BELDELOR_XMPP_LOG when it is set, else the default path.
            Assert.Contains("(GUI) Error: " + text, File.ReadAllText(Environment.GetEnvironmentVariable("BELDELOR_XMPP_LOG") ?? "/tmp/fentaTecXmpp.log"));
        }

        [Fact]
        public void NothingStoredOrAPortStoredAsTextGivesTheDefaults()
        {
            // Deletes every stored value, then stores the local port as a string rather than a
            // number.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\fentaTec Medical\fentaTec\XMPP", true))
            {
                foreach (string name in key.GetValueNames())
                    key.DeleteValue(name);
                key.SetValue("LocalStreamhostPort", "8010");
            }

            // The port stored as text is not used: every field shows its default, with both
            // address fields enabled and the Error log level.
            Assert.Equal(new object[] { true, true, "", false, "7777", true, "ixs.streamhost.example", true, "7777", "Error" },
                ReadNewWindow());
        }

        /// <summary>What a new start of the program shows: the checkboxes, texts, enabled states and log level.</summary>
        private object[] ReadNewWindow()
        {
            // Builds a new window on the UI thread, reads its state and disposes it; the log level
            // is the first checked radio among Error, Warning, Debug and Trace, else "none".
            return program.Ui(() =>
            {
                using (fentaTec_XMPP_GUI next = new fentaTec_XMPP_GUI())
                {
                    return new object[]
                    {
                        next.UseLocalStreamhostCheckbox.Checked, next.AutodetectIPCheckbox.Checked,
                        next.LocalStreamhostAddressTextbox.Text, next.LocalStreamhostAddressTextbox.Enabled,
                        next.LocalStreamhostPortTextbox.Text, next.UseRemoteStreamhostCheckbox.Checked,
                        next.RemoteStreamhostAddressTextbox.Text, next.RemoteStreamhostAddressTextbox.Enabled,
                        next.RemoteStreamhostPortTextbox.Text,
                        next.LogLevelErrorRadio.Checked ? "Error" : next.LogLevelWarningRadio.Checked ? "Warning" :
                            next.LogLevelDebugRadio.Checked ? "Debug" : next.LogLevelTraceRadio.Checked ? "Trace" : "none"
                    };
                }
            });
        }
    }
}
