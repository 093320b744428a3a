using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Xml;
using Microsoft.Win32.Security;

namespace BeldeLor.Visualization.fentaTecWorkstation.WindowsService.fentaTecAuditService
{
	public class AuditorCompactThread
	{
		
		private  ManualResetEvent mStopThreadEvent;
		private  ManualResetEvent mThreadStoppedEvent;
		private  ManualResetEvent mCompactEvent;
		
		private string mLogFilename;
		
		public AuditorCompactThread()
		{
			mLogFilename = "";
			mStopThreadEvent = new ManualResetEvent(false);
			mThreadStoppedEvent = new ManualResetEvent(false);
			mCompactEvent = new ManualResetEvent(false);
		}
		
		public void Start()
		{
			mStopThreadEvent.Reset();
			mThreadStoppedEvent.Reset();
			mCompactEvent.Reset();
			Thread compactThread = new Thread(new ThreadStart(Run));
			compactThread.IsBackground = true;
			compactThread.Start();
		}
		
		private void Run()
		{					
			while(!mStopThreadEvent.WaitOne(0, true))
			{
			    if(mCompactEvent.WaitOne(0, true))
			    {
			        mCompactEvent.Reset();
					try
					{
						ProcessStartInfo processInfo = new ProcessStartInfo("compact.exe");
						processInfo.Arguments = "/C \"" + mLogFilename + "\"";

						using (Process compactProcess = Process.Start(processInfo))
						{
						}

						processInfo = null;
					}
					catch (Exception)
					{
					}
			    }
				
				//sleep
				Thread.Sleep(50);
			}
	
			mThreadStoppedEvent.Set();
		}
		
		
		public void Stop()
		{
			if(mStopThreadEvent != null && mThreadStoppedEvent != null)
			{
				mStopThreadEvent.Set();
				mThreadStoppedEvent.WaitOne();
			}
		}

		public void SetFilename(string strLogFilename)
		{
			mLogFilename = strLogFilename;

			if(!mLogFilename.Equals(""))
			{
				mCompactEvent.Set();
			}
		}
	}

	public class AuditorSchemaValidatior
	{
		private System.Xml.Schema.XmlSchema mAuditorSchema;
		
		#region [Constructor]
		
		public AuditorSchemaValidatior(string strSchemaURL)
		{
			if(strSchemaURL != null && strSchemaURL.Length > 1)
			{
				try
				{
					using (XmlTextReader schemaReader = new XmlTextReader(strSchemaURL))
					{
						mAuditorSchema = System.Xml.Schema.XmlSchema.Read(schemaReader, null);
					}
				}
				catch (Exception e)
				{
					throw e;
				}
			}
		}
		#endregion
		
		
		public bool Validate(string strMessageXML)
		{
			if(strMessageXML == null || strMessageXML.Length < 1)
				throw new Exception("Message XML is empty.");
			
			XmlTextReader verifyMessageXMLFormat = null;
			XmlReaderSettings  settings = null;
			XmlReader verifyMessageXMLSchema = null;
			
			try
			{
				verifyMessageXMLFormat = new XmlTextReader(strMessageXML, XmlNodeType.Document, null);
				verifyMessageXMLFormat.XmlResolver = null;
				settings = new XmlReaderSettings();
				settings.ValidationType = ValidationType.Schema;
				settings.Schemas.Add(mAuditorSchema);
				if(verifyMessageXMLFormat != null && settings != null)
					verifyMessageXMLSchema = XmlReader.Create(verifyMessageXMLFormat, settings);
				
				if(verifyMessageXMLSchema != null)
				{
					while (verifyMessageXMLSchema.Read());
				}
			}
			catch(Exception)
			{		  
				return false;
			}
			finally
			{
			  if(verifyMessageXMLFormat != null)
			  {
				verifyMessageXMLFormat.Close();
				verifyMessageXMLFormat = null;
			  }
			  if(verifyMessageXMLSchema != null)
			  {
				verifyMessageXMLSchema.Close();
				settings = null;
			  }
			}
			
			return true;
		}
	}
	

	public class AuditorMarshalByRefObject : System.MarshalByRefObject, IAuditor
	{
		
		/***************************************************************
		 *
		 *
		 *   Private Fields
		 *
		 *
		 **************************************************************/
		#region [Private Fields]

		private AuditorSchemaValidatior mSchemaValidator;

		// one call at a time chooses the day's file and writes to it
		private static object mWriteLock = new object();

		#endregion
		
		
		
		/****************************************************************
		 *
		 *
		 *
		 *
		 *        Constructor
		 *
		 *
		 *
		 ***************************************************************/
		#region [Constructor]
		
		public AuditorMarshalByRefObject()
		{
			//create this once since it'll be used most of the time.
			if(mSchemaValidator == null)
			{
				//note: an exception is thrown if the schema validator is not properly created
				string strAuditorSchemaFilePath="c:\\";
				
				try
				{
				  if(mSchemaValidator == null)
				  {
					strAuditorSchemaFilePath = AuditorCommonLib.GetServicePath() + "AuditMessage.xsd";
					mSchemaValidator = new AuditorSchemaValidatior( strAuditorSchemaFilePath );				
				  }
				}
				catch (Exception e)
				{
				  throw new Exception("Failed to instantiate the schema validator.", e);
				}
			}
		}

		#endregion
		
		/***************************************************************
		 *
		 *
		 *
		 *      Methods 
		 *
		 *
		 *
		 **************************************************************/
		#region [Methods]


		public override object InitializeLifetimeService()
		{
		    return null;
		}
	
		
		//the user needs to validate the schema because we're dealing with marshalbyref
		public bool WriteLogEntry(string messageXML)
		{
			
			// validate first before doing anything
			try
			{
			  if (mSchemaValidator.Validate(messageXML))
			  {
					bool bNewFile = false;
					
					string strLoggingFilePathName;
					lock(mWriteLock)
					{
						strLoggingFilePathName = AuditorCommonLib.CreateAuditorLoggingFilePathName();

						FileStream logFile = new FileStream(strLoggingFilePathName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
						try
						{
							StreamWriter logFileWriter = new StreamWriter(logFile);
					
							if(logFile.Length < 10)
							{
								bNewFile = true;
								logFileWriter.WriteLine("<Audit>");
								logFileWriter.WriteLine(messageXML);
								logFileWriter.WriteLine("</Audit>");
							}
							else
							{
								logFileWriter.BaseStream.Seek(logFileWriter.BaseStream.Length - 10, SeekOrigin.Begin);
								logFileWriter.WriteLine(messageXML);
								logFileWriter.WriteLine("</Audit>");
							}
					
							logFileWriter.Flush();
						}
						finally
						{
							logFile.Close();
							logFile = null;
						}
					}
					
					if(bNewFile)
					{
						//set permission for the file
						try
						{
							if(AuditorCommonLib.Is_NT_2K_XP())
							{
								SecurityDescriptor securityDescriptor = SecurityDescriptor.GetFileSecurity(strLoggingFilePathName, SECURITY_INFORMATION.DACL_SECURITY_INFORMATION);
								Dacl dacl = securityDescriptor.Dacl;
								dacl.SetEmpty();
								dacl.AddAce(new AceAccessAllowed(Sids.Admins, (AccessType)AccessTypeFlags.GENERIC_ALL));
								dacl.AddAce(new AceAccessAllowed(Sids.Users, (AccessType)AccessTypeFlags.GENERIC_READ));
								dacl.AddAce(new AceAccessAllowed(AuditorCommonLib.GetCurrentProcessUser(), (AccessType)AccessTypeFlags.GENERIC_ALL));
								
								securityDescriptor.SetDacl(dacl);
								securityDescriptor.SetFileSecurity(strLoggingFilePathName, SECURITY_INFORMATION.DACL_SECURITY_INFORMATION);
								securityDescriptor = null;
							}
						}
						catch (Exception x)
						{
							throw x;
						}
					}
			  }
			  else
			     return false;
			}
			catch (Exception x)
			{
				throw x;
			}
			
			return true;
		}

		#endregion
	}


	public class AuditorCommonLib
	{
		public static ApplicationSettings mAppSettings;
		public static AuditorCompactThread mCompactThread = null;
		
		public static DateTime mPreviousDate = DateTime.Now;
		
		/// <summary>
		/// This file suffix/order is for multiple log in 1 day
		/// </summary>
		public static int mFileOrder = 0;
		
		/// <summary>
		/// The current file name being used - for logging.
		/// </summary>
		public static string mCurrentLogFilename = "";

		
		public static string GetServicePath()
		{
			return System.Windows.Forms.Application.StartupPath + "\\";
		}
		
		/// method:
		///    	uses the following factors to create the logging filepathname for the auditor
		///    	- day
		///    	- file size
		///    	- user provided information about how large is each file
		public static string CreateAuditorLoggingFilePathName()
	    {
			bool bNeedNewFile = false;
			
			string strLoggingFilePathName = "";
			
			///If date is changed or new application, create new file
			if (mCurrentLogFilename.Equals("") || mPreviousDate.Date != DateTime.Now.Date)
			{
				int nFileOrder = 0;
				
				//check if the folder exists, if it does not then create it
				string strLogFileFolder = GetServicePath() + mAppSettings.mstrSubFolderName + "\\";
				try
				{
				if(!Directory.Exists(strLogFileFolder )) 
				{
					Directory.CreateDirectory (strLogFileFolder);
				}
				}
				catch (Exception x)
				{
					throw x;
				}

				try
				{
					///find if there is some previous log file for today
					//start with zero
					mFileOrder = 0;
                    
					//compute the complete filename
					string completeFilename = "";			
					completeFilename = strLogFileFolder + BuildLoggingFileName(nFileOrder);
					
					while(File.Exists(completeFilename))
					{
						mFileOrder = nFileOrder;
						nFileOrder++;
						
						completeFilename = strLogFileFolder + BuildLoggingFileName(nFileOrder);
					}
					
					//use the last created one
					string completeFilenameToUse = strLogFileFolder + BuildLoggingFileName(mFileOrder);

					///Check if last application log file is not yet compacted
					if(mPreviousDate.Date != DateTime.Now.Date && mCurrentLogFilename.Equals(completeFilenameToUse) == false)
					{
						CompactLogFile(mCurrentLogFilename);
					}
					
					if(File.Exists(completeFilenameToUse))
					{
						FileStream fs = new FileStream(completeFilenameToUse, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
						bNeedNewFile = (fs.Length > mAppSettings.mnFileSize);
						fs.Close();
						fs = null;
						mCurrentLogFilename = completeFilenameToUse;
					}
					else
					{
						// log file does not exist already, then need to create a file
						bNeedNewFile = true;
                        mCurrentLogFilename = "";
					}

					
					if(bNeedNewFile == false)
					{
						strLoggingFilePathName = mCurrentLogFilename;
					}	
				}
				catch (Exception x)
				{
					throw x;
				}
				
				
				mPreviousDate = DateTime.Now;
			}
			else if (mPreviousDate.Date == DateTime.Now.Date)
			{
				
				try
				{
					if(File.Exists(mCurrentLogFilename))
					{
						FileStream fs = new FileStream(mCurrentLogFilename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
						bool bLogFileNotFull = (fs.Length < mAppSettings.mnFileSize);
						fs.Close();
						fs = null;
						
						if(bLogFileNotFull == false)
						{
							bNeedNewFile = true;
						}
						else
						{
							strLoggingFilePathName = mCurrentLogFilename;
						}
						
					}
					else
					{
						//something wrong here - should already be there
						bNeedNewFile = true;
					}
				}
				catch (Exception x)
				{
					throw x;
				}
				
				
			}

			///Check if need new logging file for the application to write to
			if(bNeedNewFile)
			{
				///prepare file path
				string strLogFileFolder = GetServicePath() + mAppSettings.mstrSubFolderName + "\\";
				
				try
				{
				  if(Directory.Exists(strLogFileFolder) == false)
				  {
					//create new folder for path
					Directory.CreateDirectory(strLogFileFolder);
				  }
				}
				catch (Exception x)
				{
					throw x;
				}
				strLoggingFilePathName = strLogFileFolder + BuildLoggingFileName(mFileOrder);
				
				try
				{
					bool bLogFileNotFull = false;
					
					while(!bLogFileNotFull)
					{
						if(File.Exists(strLoggingFilePathName))
						{
							//does not matter if someone uses the file, its only for a quick-and-dirty check
							FileStream fsLoggingFile = new FileStream(strLoggingFilePathName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
							bLogFileNotFull = (fsLoggingFile.Length < mAppSettings.mnFileSize);
							fsLoggingFile.Close();
							fsLoggingFile = null;
							
							if(!bLogFileNotFull)
							{
								//use a new suffix if the file is full
								strLoggingFilePathName = strLogFileFolder + BuildLoggingFileName(++mFileOrder);
							}
						}
						else
						{
							bLogFileNotFull = true;
							FileStream tempFile = new FileStream(strLoggingFilePathName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
							tempFile.Close();
							tempFile = null;
						}
					}
				}
				catch (Exception x)
				{
					throw x;
				}
				

				if(mCurrentLogFilename.Equals(""))
				{
					mCurrentLogFilename = strLoggingFilePathName;
				}
				else if(!mCurrentLogFilename.Equals(strLoggingFilePathName))
				{
					CompactLogFile(mCurrentLogFilename);
					mCurrentLogFilename = strLoggingFilePathName;
					
				}
			}

			return strLoggingFilePathName;
		}
	
		public static void CompactLogFile(string strFilename)
		{
			if(Is_NT_2K_XP())
			{
				if(mCompactThread == null)
				{
					mCompactThread = new AuditorCompactThread();
					if(mCompactThread != null)
					{
						mCompactThread.Start();
					}
					else
					{
						throw new Exception("Can't Create a compact thread");
					}
				}

				if(mCompactThread != null)
				{
					mCompactThread.SetFilename(strFilename);
				}
			}
		}
		
		/// <summary>
		/// build the name of the logging file
		/// </summary>
		public static string BuildLoggingFileName(int nOrder)
		{
			
			if(nOrder == 0) // first run through for the day
			{
				return (mAppSettings.mstrFileStartName + DateTime.Now.ToString("yyy_MM_dd") + ".xml");
			}
			else
			{
				return (mAppSettings.mstrFileStartName + DateTime.Now.ToString("yyy_MM_dd_") + nOrder.ToString("00#")+ ".xml");
			}
		}
		
		public static bool Is_NT_2K_XP()
		{
			OperatingSystem os = Environment.OSVersion;

			if(os.Platform == PlatformID.Win32NT)
				return true;
			else
				return false;
		}
		
		public static Microsoft.Win32.Security.Sid GetCurrentProcessUser()
		{
			Microsoft.Win32.Security.Sid user;
			using (AccessToken at = new AccessTokenProcess(Process.GetCurrentProcess().Id,	TokenAccessType.TOKEN_QUERY))
			{
				user = at.User;
			}
			
			return user;
		}
	}

	/// <summary>
	/// struct to support all the user parameters which you can configure with.
	/// </summary>
	public struct ApplicationSettings
	{
		/// <summary>
		/// Size of each file
		/// </summary>
		public long mnFileSize;
		/// <summary>
		/// name of the file to use
		/// </summary>
		public string mstrFileStartName;
		
		/// <summary>
		/// what subfolder to use
		/// </summary>
		public string mstrSubFolderName;
	}
}
