/*
 * Runs a database migration on a worker thread and passes its progress to a ProgressDialog.
 * MigrationThreadProc reads the configuration file named at construction and gives its text to a
 * Migration together with Callback, then runs it. Migration calls Callback as each phase starts
 * and advances, and Callback turns those reports into label and progress-bar updates. The dialog
 * is closed when the run ends, whether it succeeds or throws.
 */
using System;
using System.IO;
using System.Diagnostics;
using SQLMigration;

namespace SQLMigrator
{
  public class MigrationThread
  {
    private ProgressDialog mProgressDialog = null;
    private Migration mMigration = null;
    private string mConfigurationXMLFileName = string.Empty;

    public MigrationThread(string ConfigurationXMLFileName, ProgressDialog Progress)
    {
      mProgressDialog = Progress;
      mConfigurationXMLFileName = ConfigurationXMLFileName;
    }

    /// <summary>
    /// Each phase first reports with zero completed operations, which sets the label and resets the
    /// bar's range to the phase's total; later reports move the bar. For example, MIGRATING with a
    /// total of 4 sets a 0..4 range, and a later report with 2 completed shows the current table's
    /// name and sets the bar to 2.
    /// </summary>
    public void Callback(Migration.CallbackInfo Info)
    {
      if (Info.mCurrentTask == Migration.CallbackInfo.Task.CONNECTING)
      {
        if (Info.mCompletedOperations == 0)
        {

          mProgressDialog.SetText("Establishing Connections ...");
          mProgressDialog.SetProgressSteps(Info.mTotalOperations);
        }
        else
        {
          mProgressDialog.SetStep(Info.mCompletedOperations);
        }
      }
      else if (Info.mCurrentTask == Migration.CallbackInfo.Task.CLEANING)
      {
        if (Info.mCompletedOperations == 0)
        {

          mProgressDialog.SetText("Cleaning Tables ...");
          mProgressDialog.SetProgressSteps(Info.mTotalOperations);
        }
        else
        {
          mProgressDialog.SetStep(Info.mCompletedOperations);
        }
      }
      else if (Info.mCurrentTask == Migration.CallbackInfo.Task.MIGRATING)
      {
        if (Info.mCompletedOperations == 0)
        {

          mProgressDialog.SetText("Migrating Tables ...");
          mProgressDialog.SetProgressSteps(Info.mTotalOperations);
        }
        else
        {
          mProgressDialog.SetText("Migrating Table: " + Info.mCurrentObject);
          mProgressDialog.SetStep(Info.mCompletedOperations);
        }
      }

      if (Info.mCurrentTask == Migration.CallbackInfo.Task.DISCONNECTING)
      {
        if (Info.mCompletedOperations == 0)
        {

          mProgressDialog.SetText("Disconnecting ...");
          mProgressDialog.SetProgressSteps(Info.mTotalOperations);
        }
        else
        {
          mProgressDialog.SetStep(Info.mCompletedOperations);
        }
      }
    }

    /// <summary>
    /// Runs on the worker thread, so every dialog call here is handed to the dialog's own thread by
    /// the dialog. ShowException waits until its message box is closed, so CloseIt comes after it;
    /// the finally block closes the dialog after both success and failure.
    /// </summary>
    public void MigrationThreadProc()
    {
      Process currentProcess = Process.GetCurrentProcess();
      StreamReader configFileReader = null;

      try
      {
        configFileReader = new StreamReader(mConfigurationXMLFileName);
        string xmlConfiguration = configFileReader.ReadToEnd();

        mMigration = new Migration(xmlConfiguration, new Migration.MigrationCallbackDelegate(Callback));
        mMigration.PerformMigration();
      }
      catch (Exception exception)
      {
        mProgressDialog.ShowException(exception);
      }
      finally
      {
        if (configFileReader != null)
        {
          configFileReader.Close();
        }

        mProgressDialog.CloseIt();
      }
    }
  }
}
