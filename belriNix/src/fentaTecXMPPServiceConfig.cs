/*
 * Moves the streamhost and log-level settings between the Settings store and the controls of the
 * configuration form. Load fills the checkboxes, text boxes and radio buttons, using defaults for
 * missing values, and sets which fields are enabled. Save checks both port fields first, then
 * writes every value back. It returns whether all writes succeeded and shows a message box when
 * they did not.
 */
namespace belriNix
{
    using System;
    using System.Windows.Forms;

    internal static class fentaTecXMPPServiceConfig
    {
        public static void Load(fentaTec_XMPP_GUI form)
        {
            Log.Debug("Loading service configuration.");
            try
            {
                // A stored 0 turns the flag off; any other value turns it on, and so does a
                // missing one, since the default is 1.
                bool useLocal = Settings.GetDWORD("UseLocalStreamhost", 1) != 0;
                form.UseLocalStreamhostCheckbox.Checked = useLocal;
                form.LocalStreamhostPortTextbox.Enabled = useLocal;
                bool autodetect = Settings.GetDWORD("AutodetectLocalStreamhostAddress", 1) != 0;
                form.AutodetectIPCheckbox.Checked = autodetect;
                // The address box is editable only when the local streamhost is used and
                // autodetection is off; for example, local on with autodetect on leaves it
                // disabled.
                form.LocalStreamhostAddressTextbox.Enabled = useLocal && !autodetect;
                form.AutodetectIPCheckbox.Enabled = useLocal;
                bool useRemote = Settings.GetDWORD("UseRemoteStreamhost", 1) != 0;
                form.UseRemoteStreamhostCheckbox.Checked = useRemote;
                form.RemoteStreamhostAddressTextbox.Enabled = useRemote;
                form.RemoteStreamhostPortTextbox.Enabled = useRemote;
                form.LocalStreamhostAddressTextbox.Text = Settings.GetString("LocalStreamhostAddress", "");
                // The default 0x1e61 is port 7777, the same default as the remote port.
                form.LocalStreamhostPortTextbox.Text = Settings.GetDWORD("LocalStreamhostPort", 0x1e61).ToString();
                form.RemoteStreamhostAddressTextbox.Text = Settings.GetString("RemoteStreamhostAddress", "ixs.streamhost.example");
                form.RemoteStreamhostPortTextbox.Text = Settings.GetDWORD("RemoteStreamhostPort", 0x1e61).ToString();
                // Unknown stored levels, including "Profile", select the Error radio, so the next
                // Save writes "Error" unless the user picks another level.
                string level = Settings.GetString("LogLevel", "Error");
                if (level == "Warning")
                {
                    form.LogLevelWarningRadio.Checked = true;
                }
                else if (level == "Debug")
                {
                    form.LogLevelDebugRadio.Checked = true;
                }
                else if (level == "Trace")
                {
                    form.LogLevelTraceRadio.Checked = true;
                }
                else
                {
                    form.LogLevelErrorRadio.Checked = true;
                }
            }
            catch (Exception exception)
            {
                // An exception stops the remaining controls from being filled; they keep whatever
                // they held before.
                Log.Exception(exception);
            }
        }

        /// <summary>
        /// Returns false when a port fails to parse, and then nothing is written because both ports
        /// are parsed before any setting is saved; or when a setting cannot be written.
        /// </summary>
        public static bool Save(fentaTec_XMPP_GUI form)
        {
            Log.Debug("Saving service configuration.");
            try
            {
                int localPort = -1;
                int remotePort = -1;
                try
                {
                    // ushort.Parse refuses negative and out-of-range numbers such as 70000.
                    localPort = ushort.Parse(form.LocalStreamhostPortTextbox.Text);
                }
                catch (Exception)
                {
                    MessageBox.Show("Please enter a valid number for the local streamhost port.");
                    return false;
                }
                try
                {
                    // Empty or non-numeric text also throws in both parses; for example "8080"
                    // passes and "8080a" shows the message.
                    remotePort = ushort.Parse(form.RemoteStreamhostPortTextbox.Text);
                }
                catch (Exception)
                {
                    MessageBox.Show("Please enter a valid number for the remote streamhost port.");
                    return false;
                }
                // The non-short-circuit &= still attempts every later write after one fails, so a
                // single failure does not block the rest.
                bool saved = Settings.SetDWORD("UseLocalStreamhost", form.UseLocalStreamhostCheckbox.Checked ? 1 : 0);
                saved &= Settings.SetDWORD("UseRemoteStreamhost", form.UseRemoteStreamhostCheckbox.Checked ? 1 : 0);
                saved &= Settings.SetDWORD("AutodetectLocalStreamhostAddress", form.AutodetectIPCheckbox.Checked ? 1 : 0);
                saved &= Settings.SetString("LocalStreamhostAddress", form.LocalStreamhostAddressTextbox.Text);
                saved &= Settings.SetDWORD("LocalStreamhostPort", localPort);
                saved &= Settings.SetString("RemoteStreamhostAddress", form.RemoteStreamhostAddressTextbox.Text);
                saved &= Settings.SetDWORD("RemoteStreamhostPort", remotePort);
                // Error is the fallback when none of the Warning, Debug or Trace radios is
                // checked; Warning wins if several are checked.
                string level = "Error";
                if (form.LogLevelWarningRadio.Checked)
                {
                    level = "Warning";
                }
                else if (form.LogLevelDebugRadio.Checked)
                {
                    level = "Debug";
                }
                else if (form.LogLevelTraceRadio.Checked)
                {
                    level = "Trace";
                }
                saved &= Settings.SetString("LogLevel", level);
                if (!saved)
                {
                    MessageBox.Show("Unable to save the settings in the registry.");
                    return false;
                }
            }
            catch (Exception exception)
            {
                Log.Exception(exception);
                return false;
            }
            return true;
        }
    }
}
