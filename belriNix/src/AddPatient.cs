/*
 * A dialog that fills a two-column list from the Patient table over ODBC when it is built. On OK
 * it passes each selected row's ID and name back to the owning ModifyPermissions through its
 * AddPatient method, then closes. Errors in construction, loading and OK are written with
 * Log.Exception and swallowed, so a failed query leaves the list empty or only partly filled.
 */
using System;
using System.Data.Odbc;
using System.Drawing;
using System.Windows.Forms;

namespace belriNix
{
    /// <summary>
    /// Lists the DICOM server's patients; OK hands the chosen ones to the ModifyPermissions dialog
    /// that opened this one.
    /// </summary>
    public class AddPatient : System.Windows.Forms.Form
    {
        private ModifyPermissions PermissionsDialog;
        private ListView AddPatientListView;

        public AddPatient(ModifyPermissions owner)
        {
            try
            {
                PermissionsDialog = owner;
                InitializeComponent();
                // InitializeComponent must run first, because FillList adds rows to
                // AddPatientListView, which it creates.
                FillList();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        //---------------------------------------------------------------------------
        public void FillList()
        {
            try
            {
                OdbcConnection connection = new OdbcConnection(FentaTec.GetConnectionString());
                // Sorting by name makes the list show patients in alphabetical order.
                OdbcCommand cmd = new OdbcCommand("SELECT PatientID, PatientsName FROM Patient ORDER BY PatientsName", connection);
                connection.Open();

                try
                {
                    OdbcDataReader dr = cmd.ExecuteReader();
                    while (dr.Read())
                    {
                        // Name in the first column, ID in the second, as in ModifyPermissions.
                        string[] Input = { dr["PatientsName"] as string, dr["PatientID"] as string };
                        AddPatientListView.Items.Add(new ListViewItem(Input));
                    }
                }
                finally
                {
                    // The connection is closed whether or not reading fails, and any exception
                    // still reaches the outer catch.
                    connection.Close();
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        //---------------------------------------------------------------------------
        private void AddPatientOkButton_Click(object sender, EventArgs e)
        {
            try
            {
                foreach (ListViewItem lvi in AddPatientListView.SelectedItems)
                    PermissionsDialog.AddPatient(lvi.SubItems[1].Text, lvi.SubItems[0].Text);
                // Close runs only if every AddPatient call succeeded. Otherwise the dialog stays
                // open, and the patients handed over before the failure remain added.
                Close();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        private void AddPatientCancelButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();

            AddPatientListView = new ListView();
            AddPatientListView.Name = "AddPatientListView";
            AddPatientListView.Location = new Point(13, 13);
            AddPatientListView.Size = new Size(386, 295);
            AddPatientListView.View = View.Details;
            AddPatientListView.FullRowSelect = true;
            AddPatientListView.Columns.Add("Patient", 250);
            AddPatientListView.Columns.Add("PatientID", 120);

            Button okButton = new Button();
            okButton.Name = "AddPatientOkButton";
            okButton.Text = "OK";
            okButton.Location = new Point(233, 320);
            okButton.Click += new EventHandler(AddPatientOkButton_Click);

            Button cancelButton = new Button();
            cancelButton.Name = "AddPatientCancelButton";
            cancelButton.Text = "Cancel";
            cancelButton.Location = new Point(325, 320);
            cancelButton.Click += new EventHandler(AddPatientCancelButton_Click);

            this.Controls.Add(AddPatientListView);
            this.Controls.Add(okButton);
            this.Controls.Add(cancelButton);
            this.AcceptButton = okButton;
            this.CancelButton = cancelButton;
            this.ClientSize = new Size(412, 355);
            this.Text = "Add Patient";
            this.ResumeLayout(false);
        }
    }
}
