/*
 * Shows one user's full-access flag and the list of patients shared with that user, and saves any
 * edits to the database. The constructor that takes a user GUID reads the patient rows from
 * XMPPPatientAccess into two ID lists: a snapshot of what was loaded and a working copy. It also
 * reads the flag from XMPPAccess and records the checkbox state as loaded. Remove and AddPatient
 * change only the working list and the list view. Nothing is written until OK calls CommitChanges,
 * which compares the working state with the snapshot and writes only the differences. Each method
 * except Dispose and InitializeComponent catches and logs its own exceptions, so a failed step
 * does not stop the steps after it.
 */
using System;
using System.Data.Odbc;
using System.Text;
using System.Security.Principal;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Collections.Generic;
using System.ServiceProcess;
using Microsoft.Win32;
using System.Windows.Forms;


namespace belriNix
{
	public class ModifyPermissions : System.Windows.Forms.Form
	{
		#region Designer State
		private System.ComponentModel.IContainer components;	// declared by the designer

		private System.Windows.Forms.Button ModifyPermissionsOkButton;
		private System.Windows.Forms.Button ModifyPermissionsCancelButton;
		private System.Windows.Forms.CheckBox ModifyPermissionsFullAccessCheckbox;
		private System.Windows.Forms.Button ModifyPermissionsRemoveButton;
		private System.Windows.Forms.ListView ModifyPermissionsSharedListView;
		private System.Windows.Forms.ColumnHeader PatientNameColumn;
        private System.Windows.Forms.ColumnHeader PatientIDColumn;
        private System.Windows.Forms.Button ModifyPermissionsAddPatientButton;
        #endregion

        /// <summary>
        /// Bound as the user parameter in every query and insert; a null value is sent as DBNull.
        /// </summary>
        string UserGUID;
        /// <summary>
        /// Checkbox state captured after loading, so CommitChanges writes the access type only when
        /// the user actually changed it.
        /// </summary>
        bool InitialAccessCheckboxState;
        /// <summary>
        /// IDs as loaded from the database; CommitChanges strips the ones still present, and the
        /// IDs left over are the rows to delete.
        /// </summary>
        List<string> InitialPatientIDList;
        /// <summary>
        /// Working set of IDs edited by Remove and AddPatient; after CommitChanges strips the
        /// unchanged IDs, the rest are the rows to insert.
        /// </summary>
        List<string> PatientIDList;

        /// <summary>
        /// Builds only the controls; the ID lists and UserGUID stay null, so loading and committing
        /// depend on the constructor that takes a user GUID.
        /// </summary>
        public ModifyPermissions()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        public ModifyPermissions(string userGUID)
		{
            try
            {
                InitializeComponent();

                InitialPatientIDList = new List<string>();
                PatientIDList = new List<string>();

                UserGUID = userGUID;

                // Loading happens in this order, and the snapshot comes last, so the value read
                // from the database is not counted as a user change.
                FillList();
                UpdateCheckboxValueFromDB();

                InitialAccessCheckboxState = ModifyPermissionsFullAccessCheckbox.Checked;
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
		}

        #region Events

        //---------------------------------------------------------------------------
        protected override void OnShown(EventArgs e)
        {
            try
            {
                base.OnShown(e);

                // Nothing is selected when the form first shows, so Remove starts disabled.
                UpdateRemoveButtonState();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        //---------------------------------------------------------------------------
        void UpdateRemoveButtonState()
        {
            try
            {
                ModifyPermissionsRemoveButton.Enabled = ((ModifyPermissionsSharedListView.SelectedItems.Count > 0) ? true : false);
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        //---------------------------------------------------------------------------
        private void ModifyPermissionsFullAccessCheckbox_CheckedChanged(object sender, System.EventArgs e)
        {
            try
            {
                // Clearing the selection first means the Remove button state recomputed next turns
                // off whenever full access disables the list.
                UpdateListState();
                UpdateRemoveButtonState();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        //---------------------------------------------------------------------------
        void UpdateListState()
        {
            try
            {
                // Deselects the rows so Remove cannot act on items in a list that is about to be
                // disabled.
                foreach (ListViewItem lvi in ModifyPermissionsSharedListView.SelectedItems)
                    lvi.Selected = false;

                ModifyPermissionsSharedListView.Enabled = ((ModifyPermissionsFullAccessCheckbox.Checked == true) ? false : true);
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        //---------------------------------------------------------------------------
        private void ModifyPermissionsOkButton_Click(object sender, System.EventArgs e)
        {
            try
            {
                // CommitChanges logs its own failures instead of throwing, so the dialog closes
                // even when a database write fails.
                CommitChanges();
                Close();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        //---------------------------------------------------------------------------
        private void ModifyPermissionsCancelButton_Click(object sender, System.EventArgs e)
        {
            try
            {
                // Closing without committing discards every pending edit, because only
                // CommitChanges writes to the database.
                Close();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        //---------------------------------------------------------------------------
        private void ModifyPermissionsRemoveButton_Click(object sender, System.EventArgs e)
        {
            try
            {
                foreach (ListViewItem lvi in ModifyPermissionsSharedListView.SelectedItems)
                {
                    // SubItems[1] is the hidden patient ID column; only the in-memory list changes
                    // here, and the database row is deleted later by CommitChanges.
                    PatientIDList.Remove(lvi.SubItems[1].Text);
                    ModifyPermissionsSharedListView.Items.Remove(lvi);
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }
        #endregion // events

        #region List Management
        //---------------------------------------------------------------------------
        public void FillList()
		{
            try
            {
                ModifyPermissionsSharedListView.Clear();
                OdbcConnection connection = new OdbcConnection(FentaTec.GetConnectionString());
                // The outer join keeps access rows that have no matching Patient row; their name
                // comes back null and the check below skips them. The single ? is bound by
                // position to the parameter added next.
                string command = "SELECT DISTINCT p.PatientID AS PatientID, p.PatientsName as PatientsName FROM XMPPPatientAccess a LEFT OUTER JOIN Patient p ON a.PatientID = p.PatientID WHERE UserGUID = ?";

                OdbcCommand cmd = new OdbcCommand(command, connection);
                cmd.Parameters.AddWithValue("@UserGUID", (object)UserGUID ?? DBNull.Value);
                connection.Open();

                try
                {
                    OdbcDataReader dr = cmd.ExecuteReader();
                    while (dr.Read())
                    {
                        if (dr != null)
                        {
                            // The as operator turns DBNull or non-string values into null.
                            string patientId = dr["PatientID"] as string;
                            string patientName = dr["PatientsName"] as string;

                            // A row without a name never enters either list, so CommitChanges will
                            // neither delete nor insert it.
                            if (!string.IsNullOrEmpty(patientName))
                            {
                                AddItemToPatientList(patientName, patientId);

                                // The same ID goes into both lists, so a patient the user leaves
                                // alone cancels out in CommitChanges.
                                InitialPatientIDList.Add(patientId);
                                PatientIDList.Add(patientId);
                            }
                        }
                    }
                } 
                finally
                {
                    connection.Close();
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
		}

        public void AddItemToPatientList(string patientName, string patientId)
        {
            try
            {
                // The name becomes the item text and the ID becomes subitem 1, which is where the
                // Remove handler reads it.
                string[] Input = { patientName, patientId };
                ListViewItem PatientItem = new ListViewItem(Input);

                ModifyPermissionsSharedListView.Items.Add(PatientItem);
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        #endregion // List Management

        //---------------------------------------------------------------------------
        public void UpdateCheckboxValueFromDB()
		{
            try
            {	
			    OdbcConnection connection = new OdbcConnection(FentaTec.GetConnectionString());
			    string command = "SELECT * FROM XMPPAccess WHERE UserGUID = ?";

			    OdbcCommand cmd = new OdbcCommand(command, connection);
			    cmd.Parameters.AddWithValue("@UserGUID", (object)UserGUID ?? DBNull.Value);
			    connection.Open();
				
			    try
			    {
				    OdbcDataReader dr = cmd.ExecuteReader();
				    while (dr.Read())
				    {
					    if (dr != null)
					    {
						    string accessType = dr["AccessType"] as string;

						    // Only an exact "F" checks the box; if several rows match, the last
						    // one read wins, and with no row the box keeps its designer default of
						    // unchecked.
						    if ((!string.IsNullOrEmpty(accessType)) && (accessType == "F"))
						    {
							    ModifyPermissionsFullAccessCheckbox.Checked = true;
						    }
						    else ModifyPermissionsFullAccessCheckbox.Checked = false;
					    }
				    }
			    }
				
			    finally
			    {
				    connection.Close();
			    }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
		}

        /// <summary>
        /// Sets the access type in the database and updates the roster in memory
        /// </summary>
        public void SetAccessType()
        {
            try
            {
                // Check the Full Access checkbox state and set the local string final access type
                string finalAccessType = ((ModifyPermissionsFullAccessCheckbox.Checked) ? "F" : "R");

                // Set the user access type in the XMPPAccess table
                FentaTec.SetUserAccessType(UserGUID, finalAccessType);

                // Updates In-memory roster
                RosterManager.SetUserAccessType(UserGUID, finalAccessType);
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        public void RemovePatients(List<string> patientIDs)
        {
            try
            {
                OdbcConnection connection = new OdbcConnection(FentaTec.GetConnectionString());
                StringBuilder command = new StringBuilder();
                // Builds one placeholder per ID; for example, two IDs give "WHERE UserGUID = ? AND
                // (  PatientID = ?  OR  PatientID = ?  )". CommitChanges calls this only with a
                // non-empty list, so the parentheses are never left empty.
                command.Append("DELETE FROM XMPPPatientAccess WHERE UserGUID = ? AND ( ");

                int idCount = 0;

                foreach (string patientID in patientIDs)
                {
                    if (idCount > 0)
                        command.Append(" OR ");

                    command.Append(" PatientID = ? ");
                    idCount++;
                }

                command.Append(" )");

                {
                    OdbcCommand cmd = new OdbcCommand(command.ToString(), connection);
                    // Parameters are added in placeholder order, UserGUID first and then the IDs,
                    // because ODBC binds ? markers by position and the names are only labels.
                    cmd.Parameters.AddWithValue("@UserGUID", (object)UserGUID ?? DBNull.Value);
                    int paramIndex = 0;
                    foreach (string patientID in patientIDs)
                    {
                        cmd.Parameters.AddWithValue("@PatientID" + paramIndex, (object)patientID ?? DBNull.Value);
                        paramIndex++;
                    }
                    connection.Open();

                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        public void CommitChanges()
        {
            try
            {
                if (InitialAccessCheckboxState != ModifyPermissionsFullAccessCheckbox.Checked)
                    SetAccessType();

                // Example: loaded [A,B,C] and working [B,C,D] give matches [B,C]. After both lists
                // are stripped, A is deleted and D is inserted.
                List<string> similarIDs = new List<string>();
                foreach (string initialID in InitialPatientIDList)
                {
                    foreach (string patientID in PatientIDList)
                    {
                        if (patientID == initialID)
                            similarIDs.Add(patientID);
                    }
                }

                foreach (string similarID in similarIDs)
                {
                    // List.Remove drops one occurrence for each match, so a repeated ID is removed
                    // once per time it matched.
                    InitialPatientIDList.Remove(similarID);
                    PatientIDList.Remove(similarID);
                }

                // Skipped when the list is empty, which avoids both the database round trip and a
                // delete with no ID terms.
                if (InitialPatientIDList.Count > 0)
                    RemovePatients(InitialPatientIDList);

                if (PatientIDList.Count > 0)
                    AddPatients(PatientIDList);
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        private void ModifyPermissionsAddPatientButton_Click(object sender, EventArgs e)
        {
            try
            {
                // The dialog receives this form as its owner. The button that opens it has Visible
                // set to false in InitializeComponent.
                AddPatient addPatient = new AddPatient(this);
                addPatient.ShowDialog();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        /// <summary>
        /// Changes only the list view and the working list; the insert happens when CommitChanges
        /// runs.
        /// </summary>
        public void AddPatient(string patientId, string patientName)
        {
            try
            {
                AddItemToPatientList(patientName, patientId);
                PatientIDList.Add(patientId);
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        /// <summary>
        /// Sends one insert per ID, each on its own connection; ActualAddPatient logs its own
        /// failures, so one bad ID does not stop the rest.
        /// </summary>
        public void AddPatients(List<string> patientIDs)
        {
            try
            {
                foreach (string patientID in patientIDs)
                    ActualAddPatient(patientID);
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        public void ActualAddPatient(string patientId)
        {
            try
            {
                OdbcConnection connection = new OdbcConnection(FentaTec.GetConnectionString());
                // Both ? markers are bound in column order: first UserGUID, then PatientID.
                string command = "INSERT XMPPPatientAccess (UserGUID, PatientID) VALUES (?, ?)";

                OdbcCommand cmd = new OdbcCommand(command, connection);
                cmd.Parameters.AddWithValue("@UserGUID", (object)UserGUID ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@PatientID", (object)patientId ?? DBNull.Value);
                connection.Open();

                try
                {
                    cmd.ExecuteNonQuery();
                }

                finally
                {
                    connection.Close();
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        private void ModifyPermissionsSharedListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Keeps Remove enabled only while at least one row is selected.
                UpdateRemoveButtonState();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        #region Windows Form Designer generated code
        protected override void Dispose(bool disposing)
        {
            // Releases the designer's component container, then lets the base form dispose its
            // controls.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the controls. The PatientID column has width 0, which keeps the ID out of sight
        /// while Remove reads it from subitem 1. The list uses List view, and the Add Patient
        /// button is created hidden.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ModifyPermissions));
            this.ModifyPermissionsOkButton = new System.Windows.Forms.Button();
            this.ModifyPermissionsCancelButton = new System.Windows.Forms.Button();
            this.ModifyPermissionsFullAccessCheckbox = new System.Windows.Forms.CheckBox();
            this.ModifyPermissionsRemoveButton = new System.Windows.Forms.Button();
            this.ModifyPermissionsSharedListView = new System.Windows.Forms.ListView();
            this.PatientNameColumn = new System.Windows.Forms.ColumnHeader();
            this.PatientIDColumn = new System.Windows.Forms.ColumnHeader();
            this.ModifyPermissionsAddPatientButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // ModifyPermissionsOkButton
            // 
            this.ModifyPermissionsOkButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.ModifyPermissionsOkButton.Location = new System.Drawing.Point(233, 360);
            this.ModifyPermissionsOkButton.Name = "ModifyPermissionsOkButton";
            this.ModifyPermissionsOkButton.Size = new System.Drawing.Size(75, 23);
            this.ModifyPermissionsOkButton.TabIndex = 0;
            this.ModifyPermissionsOkButton.Text = "OK";
            this.ModifyPermissionsOkButton.UseVisualStyleBackColor = true;
            this.ModifyPermissionsOkButton.Click += new System.EventHandler(this.ModifyPermissionsOkButton_Click);
            // 
            // ModifyPermissionsCancelButton
            // 
            this.ModifyPermissionsCancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.ModifyPermissionsCancelButton.Location = new System.Drawing.Point(325, 360);
            this.ModifyPermissionsCancelButton.Name = "ModifyPermissionsCancelButton";
            this.ModifyPermissionsCancelButton.Size = new System.Drawing.Size(75, 23);
            this.ModifyPermissionsCancelButton.TabIndex = 1;
            this.ModifyPermissionsCancelButton.Text = "Cancel";
            this.ModifyPermissionsCancelButton.UseVisualStyleBackColor = true;
            this.ModifyPermissionsCancelButton.Click += new System.EventHandler(this.ModifyPermissionsCancelButton_Click);
            // 
            // ModifyPermissionsFullAccessCheckbox
            // 
            this.ModifyPermissionsFullAccessCheckbox.AutoSize = true;
            this.ModifyPermissionsFullAccessCheckbox.Location = new System.Drawing.Point(13, 13);
            this.ModifyPermissionsFullAccessCheckbox.Name = "ModifyPermissionsFullAccessCheckbox";
            this.ModifyPermissionsFullAccessCheckbox.Size = new System.Drawing.Size(134, 17);
            this.ModifyPermissionsFullAccessCheckbox.TabIndex = 2;
            this.ModifyPermissionsFullAccessCheckbox.Text = "Grant User Full Access";
            this.ModifyPermissionsFullAccessCheckbox.UseVisualStyleBackColor = true;
            this.ModifyPermissionsFullAccessCheckbox.CheckedChanged += new System.EventHandler(this.ModifyPermissionsFullAccessCheckbox_CheckedChanged);
            // 
            // ModifyPermissionsRemoveButton
            // 
            this.ModifyPermissionsRemoveButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.ModifyPermissionsRemoveButton.Location = new System.Drawing.Point(12, 314);
            this.ModifyPermissionsRemoveButton.Name = "ModifyPermissionsRemoveButton";
            this.ModifyPermissionsRemoveButton.Size = new System.Drawing.Size(75, 23);
            this.ModifyPermissionsRemoveButton.TabIndex = 4;
            this.ModifyPermissionsRemoveButton.Text = "Remove";
            this.ModifyPermissionsRemoveButton.UseVisualStyleBackColor = true;
            this.ModifyPermissionsRemoveButton.Click += new System.EventHandler(this.ModifyPermissionsRemoveButton_Click);
            // 
            // ModifyPermissionsSharedListView
            // 
            this.ModifyPermissionsSharedListView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.ModifyPermissionsSharedListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.PatientNameColumn,
            this.PatientIDColumn});
            this.ModifyPermissionsSharedListView.Location = new System.Drawing.Point(13, 36);
            this.ModifyPermissionsSharedListView.Name = "ModifyPermissionsSharedListView";
            this.ModifyPermissionsSharedListView.Size = new System.Drawing.Size(386, 272);
            this.ModifyPermissionsSharedListView.TabIndex = 5;
            this.ModifyPermissionsSharedListView.UseCompatibleStateImageBehavior = false;
            this.ModifyPermissionsSharedListView.View = System.Windows.Forms.View.List;
            this.ModifyPermissionsSharedListView.SelectedIndexChanged += new System.EventHandler(this.ModifyPermissionsSharedListView_SelectedIndexChanged);
            // 
            // PatientNameColumn
            // 
            this.PatientNameColumn.Text = "Patient";
            this.PatientNameColumn.Width = 2000;
            // 
            // PatientIDColumn
            // 
            this.PatientIDColumn.Text = "PatientID";
            this.PatientIDColumn.Width = 0;
            // 
            // ModifyPermissionsAddPatientButton
            // 
            this.ModifyPermissionsAddPatientButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.ModifyPermissionsAddPatientButton.Location = new System.Drawing.Point(309, 314);
            this.ModifyPermissionsAddPatientButton.Name = "ModifyPermissionsAddPatientButton";
            this.ModifyPermissionsAddPatientButton.Size = new System.Drawing.Size(90, 23);
            this.ModifyPermissionsAddPatientButton.TabIndex = 6;
            this.ModifyPermissionsAddPatientButton.Text = "Add Patient...";
            this.ModifyPermissionsAddPatientButton.UseVisualStyleBackColor = true;
            this.ModifyPermissionsAddPatientButton.Visible = false;
            this.ModifyPermissionsAddPatientButton.Click += new System.EventHandler(this.ModifyPermissionsAddPatientButton_Click);
            // 
            // ModifyPermissions
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(412, 395);
            this.Controls.Add(this.ModifyPermissionsAddPatientButton);
            this.Controls.Add(this.ModifyPermissionsSharedListView);
            this.Controls.Add(this.ModifyPermissionsRemoveButton);
            this.Controls.Add(this.ModifyPermissionsFullAccessCheckbox);
            this.Controls.Add(this.ModifyPermissionsCancelButton);
            this.Controls.Add(this.ModifyPermissionsOkButton);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ModifyPermissions";
            this.Text = "Modify Permissions";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
