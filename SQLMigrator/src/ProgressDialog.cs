/*
 * Shows migration progress in a small window and starts the program. Main allows one running
 * instance through a named mutex and needs exactly one command-line argument naming the
 * configuration file. It then starts a background worker thread running MigrationThread and runs
 * this form's message loop until the form closes. The worker updates the form through SetText,
 * SetProgressSteps, SetStep, ShowException and CloseIt; each of these, when called off the UI
 * thread, posts itself back to the form's thread.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;

namespace SQLMigrator
{
  public class ProgressDialog : System.Windows.Forms.Form
  {
    private System.Windows.Forms.ProgressBar ProgressBar;
    private System.Windows.Forms.Label ProgressStatus;
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.Container components = null;

    /// <summary>
    /// Set by SetThreadObject before the worker starts; OnClosing waits on it.
    /// </summary>
    protected Thread mMigrationThread = null;

    public ProgressDialog()
    {
      //
      // Required for Windows Form Designer support
      //
      InitializeComponent();
    }

    public void SetThreadObject(Thread ThreadObject)
    {
      mMigrationThread = ThreadObject;
    }

    public delegate void ExceptionParameterDelegate(Exception value);
    /// <summary>
    /// Uses Invoke rather than BeginInvoke, so the calling worker blocks until the message box is
    /// dismissed before it goes on.
    /// </summary>
    public void ShowException(Exception TheException)
    {
      if (this.InvokeRequired)
      {
        ExceptionParameterDelegate dlgt = new ExceptionParameterDelegate(ShowException);
        object[] args = new object[1];
        args[0] = TheException;
        this.Invoke(dlgt, args);
        return;
      }
      MessageBox.Show(this, TheException.Message, "Exception");
    }
    public delegate void IntParameterDelegate(int value);
    /// <summary>
    /// The value must lie between the bar's Minimum and Maximum, so SetProgressSteps has to set the
    /// phase's range first; BeginInvoke runs these posted calls in the order they were posted.
    /// </summary>
    public void SetStep(int nStep)
    {
      if (this.InvokeRequired)
      {
        IntParameterDelegate dlgt = new IntParameterDelegate(SetStep);
        object[] args = new object[1];
        args[0] = nStep;
        this.BeginInvoke(dlgt, args);
        return;
      }

      ProgressBar.Value = nStep;
    }
    public delegate void StringParameterDelegate(string value);
    public void SetText(string Text)
    {
      if (this.InvokeRequired)
      {
        StringParameterDelegate dlgt = new StringParameterDelegate(SetText);
        object[] args = new object[1];
        args[0] = Text;
        this.BeginInvoke(dlgt, args);
        return;
      }
      ProgressStatus.Text = Text;
    }

    public void SetProgressSteps(int nSteps)
    {

      if (this.InvokeRequired)
      {
        IntParameterDelegate dlgt = new IntParameterDelegate(SetProgressSteps);
        object[] args = new object[1];
        args[0] = nSteps;
        this.BeginInvoke(dlgt, args);
        return;
      }


      // Value is set to zero before Maximum changes, so each phase starts with an empty bar; for
      // example, nSteps of 5 gives a 0..5 range.
      ProgressBar.Minimum = 0;
      ProgressBar.Value = 0;
      ProgressBar.Maximum = nSteps;
    }

    public void CloseIt()
    {
      if (this.InvokeRequired)
      {
        MethodInvoker dlgt = new MethodInvoker(CloseIt);
        this.BeginInvoke(dlgt);
        return;
      }
      Close();
    }

    /// <summary>
    /// Waits for the worker thread to finish before the form closes, so Application.Run in Main
    /// does not return while the migration is still running.
    /// </summary>
    protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
    {
      if (mMigrationThread != null)
      {
        mMigrationThread.Join();
      }
      base.OnClosing(e);
    }
    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ProgressDialog));
      this.ProgressBar = new System.Windows.Forms.ProgressBar();
      this.ProgressStatus = new System.Windows.Forms.Label();
      this.SuspendLayout();
      // 
      // ProgressBar
      // 
      this.ProgressBar.Location = new System.Drawing.Point(16, 64);
      this.ProgressBar.Name = "ProgressBar";
      this.ProgressBar.Size = new System.Drawing.Size(392, 32);
      this.ProgressBar.Step = 1;
      this.ProgressBar.TabIndex = 0;
      // 
      // ProgressStatus
      // 
      this.ProgressStatus.Location = new System.Drawing.Point(16, 24);
      this.ProgressStatus.Name = "ProgressStatus";
      this.ProgressStatus.Size = new System.Drawing.Size(392, 16);
      this.ProgressStatus.TabIndex = 1;
      this.ProgressStatus.Text = "Migrating Database ...";
      // 
      // ProgressDialog
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.ClientSize = new System.Drawing.Size(424, 117);
      this.ControlBox = false;
      this.Controls.Add(this.ProgressStatus);
      this.Controls.Add(this.ProgressBar);
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "ProgressDialog";
      this.Text = "Migrating Database";
      this.ResumeLayout(false);
    }
    #endregion
    [STAThread]
    private static void Main(string[] Arguments)
    {
      bool createdNew = true;
      // Initial ownership is requested; createdNew is false when another instance already holds
      // this name, and in that case this instance exits while the other keeps running.
      Mutex mutex = new Mutex(true, "fentaTecSQLMigrator", out createdNew);
      if (createdNew == false)
      {
        mutex.Close();
        Application.Exit();
        return;
      }

      if (Arguments.Length != 1)
      {
        MessageBox.Show("Please specify a configuration file in the command line.\n" +
          "\tUsage: SQLMigrator configfile.xml");
        mutex.ReleaseMutex();
        mutex.Close();
        Application.Exit();
        return;
      }
      ProgressDialog dlg = new ProgressDialog();

      MigrationThread migrationThreadClass = new MigrationThread(Arguments[0], dlg);
      Thread migrationThread = new Thread(new ThreadStart(migrationThreadClass.MigrationThreadProc));
      // A background thread does not keep the process alive once the message loop has ended.
      migrationThread.IsBackground = true;
      dlg.SetThreadObject(migrationThread);

      // The dialog's handle exists before the thread starts, so that the thread's calls are queued
      // to this thread even when the migration fails at once.
      IntPtr dialogHandle = dlg.Handle;
      migrationThread.Start();

      Application.Run(dlg);

      // This thread took ownership when the mutex was created, so it releases it here, as it also
      // does on the argument error path.
      mutex.ReleaseMutex();
      mutex.Close();
    }
  }
}
