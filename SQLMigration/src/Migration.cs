/*
 * Copies a configured list of tables from one source to one destination, each either an ODBC
 * database or an XML file, and reports progress through an optional delegate. PerformMigration
 * runs a fixed sequence: it validates the configuration text against an XSD, loads the table lists
 * and both endpoints into fields, connects, begins a destination transaction, cleans the tables,
 * runs the pre-migration script, exports every table from source to destination, runs the
 * post-migration script and then disconnects. Each phase writes its task and counts into the
 * shared mCallbackInfo and calls Callback, which hands the delegate a copy. The endpoint fields
 * stay null until LoadConfiguration sets them, so it must run before any connection step.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Schema;

using System.Collections;

using System.Data.Odbc;

namespace SQLMigration
{  
        public class Migration
        {
                /// <summary>
                /// Progress record sent to the callback. It holds the current phase, the table or
                /// script being processed, and a completed-out-of-total count that each phase
                /// restarts from zero.
                /// </summary>
                public class CallbackInfo
                {
                        public enum Task                { NONE = 0, CONNECTING = 1, CLEANING = 2, EXECUTING_SCRIPT = 3, MIGRATING = 4, DISCONNECTING = 5 }

                        public Task                     mCurrentTask;
                        public int                      mTotalOperations;
                        public int                      mCompletedOperations;
                        /// <summary>
                        /// Empty during connect, during disconnect and at the start of each phase.
                        /// It is set to a table name while that table is cleaned or migrated, or to
                        /// a script label while a script runs.
                        /// </summary>
                        public string                   mCurrentObject                  = string.Empty;

                        public          CallbackInfo()
                                                        { }

                        /// <summary>
                        /// Copies all four fields, so each callback receives a snapshot that later
                        /// changes to the shared instance do not alter.
                        /// </summary>
                        public          CallbackInfo(CallbackInfo Source)
                        {
                                mCurrentTask            = Source.mCurrentTask;
                                mCurrentObject          = Source.mCurrentObject;

                                mCompletedOperations    = Source.mCompletedOperations;
                                mTotalOperations        = Source.mTotalOperations;
                        }

                        public void     Reset()
                        {
                                mCurrentTask            = Task.NONE;
                                mCurrentObject          = string.Empty;

                                mCompletedOperations    = 0;
                                mTotalOperations        = 0;
                        }
                }

                /// <summary>
                /// Invoked synchronously on the migrating thread at the start and end of each phase
                /// and around each table.
                /// </summary>
                public delegate void MigrationCallbackDelegate(CallbackInfo value);

                private MigrationCallbackDelegate       mCallbackDelegate;

                /// <summary>
                /// Single progress record that every phase changes in place. It is never handed out
                /// directly; Callback only passes copies of it.
                /// </summary>
                private CallbackInfo                    mCallbackInfo           = new CallbackInfo();

                /// <summary>
                /// The whole configuration document as text. It is read twice: once for schema
                /// validation and once for loading.
                /// </summary>
                private string                          mConfigXMLAsString;
                /// <summary>
                /// Target namespace under which the schema is added to the schema set. It has to
                /// match the schema file's targetNamespace for the configuration to validate.
                /// </summary>
                private string                          mDefaultNamespace       = "urn:schemas-beldelor-com:database-migration";
                /// <summary>
                /// Schema file name without a directory, read from disk each time validation runs.
                /// </summary>
                private string                          mConfigXSD              = "Config.xsd";

                /// <summary>
                /// Set by LoadConfiguration. It is null before that runs, and loading throws if no
                /// usable source element is found.
                /// </summary>
                private MigrationObject                 mSourceMigrationObject;
                private MigrationObject                 mDestinationMigrationObject;

                /// <summary>
                /// Ordered list of table names plus a flag. Names keep document order and
                /// duplicates. CleanOnly true means the tables are emptied in the destination but
                /// not copied.
                /// </summary>
                protected class TableCollection
                {
                        protected System.Collections.ArrayList  mTables         = new System.Collections.ArrayList();
                        protected bool                          mCleanOnly      = false;

                        public          TableCollection()
                                                        { }

                        public System.Collections.ArrayList     Tables
                                                        { get { return mTables; } }
                        public bool                             CleanOnly
                                                        { get { return mCleanOnly; } set { mCleanOnly = value; } }

                }

                private TableCollection                 mTables                 = new TableCollection();
                /// <summary>
                /// Tables named under ImageTables. They are cleaned and migrated after the plain
                /// tables and have their own CleanOnly flag.
                /// </summary>
                private TableCollection                 mImageTables            = new TableCollection();
                
                protected bool                          Tables_CleanOnly
                                                        { get { return mTables.CleanOnly; } set { mTables.CleanOnly = value; } }
                protected bool                          ImageTables_CleanOnly
                                                        { get { return mImageTables.CleanOnly; } set { mImageTables.CleanOnly = value; } }

                protected ArrayList                     Tables
                                                        { get { return mTables.Tables; } }
                protected ArrayList                     ImageTables
                                                        { get { return mImageTables.Tables; } }

                protected MigrationObject               SourceObject
                                                        { get { return mSourceMigrationObject; } }

                protected MigrationObject               DestinationObject
                                                        { get { return mDestinationMigrationObject; } }

                /// <summary>
                /// Only stores its arguments; nothing is parsed or opened until PerformMigration. A
                /// null delegate turns progress reporting off.
                /// </summary>
                public                                  Migration(string ConfigXMLAsString, MigrationCallbackDelegate CallbackDelegate)
                {
                        mConfigXMLAsString      = ConfigXMLAsString;
                        mCallbackDelegate       = CallbackDelegate;
                }

                protected void          Callback()
                {
                        if (mCallbackDelegate == null)
                                             return;

                        // DynamicInvoke runs the handler on this thread and wraps anything it
                        // throws in a TargetInvocationException, which aborts the step that called
                        // Callback.
                        mCallbackDelegate.DynamicInvoke(new object[] { new CallbackInfo(mCallbackInfo) });
                }

                /// <summary>
                /// Reads the entire configuration through a schema-validating reader and throws on
                /// the first error. Nothing from this pass is kept.
                /// </summary>
                protected void          ValidateConfiguration()
                {
                        XmlTextReader           TR              = null;
                        XmlReaderSettings       Settings        = null;
                        XmlTextReader           TRXSD           = null;
                        StringReader            SReader         = null;
                        XmlReader               R               = null;

                        try
                        {
                                TRXSD                   = new XmlTextReader(mConfigXSD);
                                XmlSchemaSet        SS  = new XmlSchemaSet();
                                SS.Add(mDefaultNamespace, TRXSD);

                                SReader                 = new StringReader(mConfigXMLAsString);
                                TR                      = new XmlTextReader(SReader);
                                // With no resolver, external references in the configuration text
                                // are not fetched.
                                TR.XmlResolver          = null;
                                Settings                = new XmlReaderSettings();
                                // No ValidationEventHandler is attached, so a schema violation is
                                // raised as an XmlSchemaValidationException from Read instead of
                                // being reported and skipped.
                                Settings.ValidationType = ValidationType.Schema;
                                Settings.Schemas        = SS;

                                // Validation happens only as nodes are read, so the empty loop
                                // that follows walks to the end of the document to check all of
                                // it.
                                R                       = XmlReader.Create(TR, Settings);

                                while (R.Read()) ;
                        }
                        catch(System.Exception /*exc*/)
                        {
                                throw;                  
                        }
                        finally
                        {
                                // Closing in finally releases the schema file and the readers
                                // whether validation passed or threw. TR is closed after R, which
                                // wraps it.
                                if (TRXSD != null)      TRXSD.Close();
                                if (SReader != null)    SReader.Close();
                                if (R != null)          R.Close();

                                if (TR != null)         TR.Close();
                        }
                }

                /// <summary>
                /// Fills the table lists, the CleanOnly flags and both endpoint objects from the
                /// configuration. It throws when no table is listed or when either endpoint cannot
                /// be determined. Each endpoint is looked up first as a Database element and then
                /// as an XMLFile element.
                /// </summary>
                protected void          LoadConfiguration()
                {
                        XmlTextReader           TR              = null;
                        StringReader            SReader         = null;
                        
                        try
                        {
                                SReader                 = new StringReader(mConfigXMLAsString);
                                TR                      = new XmlTextReader(SReader);
                                // With namespace processing off, elements carry no namespace, so
                                // the unprefixed XPath paths below match even though the document
                                // declares a default namespace for validation.
                                TR.Namespaces           = false;
                                TR.XmlResolver          = null;

                                XmlDocument             Doc     = new XmlDocument();
                                Doc.Load(TR);

                                XPathNavigator          Navigator       = Doc.CreateNavigator();
                                
                                XPathNodeIterator       It;
                                // Every Tables element is visited. Any one with CleanOnly equal to
                                // true, in any letter case, sets the flag. A missing attribute
                                // reads as an empty string, which leaves the flag unset.
                                It                              = Navigator.Select("//Tables");

                                while (It.MoveNext())
                                {
                                        string      CleanOnly;
                                        CleanOnly               = It.Current.GetAttribute("CleanOnly", "");
                                        CleanOnly               = CleanOnly.ToUpper();

                                        if (CleanOnly == "TRUE")
                                                Tables_CleanOnly        = true;
                                }

                                // Table names are collected from all Tables elements in document
                                // order, duplicates included. A Table element without a Name
                                // attribute adds an empty string.
                                It                              = Navigator.Select("//Tables/Table");
                                while (It.MoveNext())
                                {
                                        Tables.Add(It.Current.GetAttribute("Name", ""));
                                }

                                // The image tables follow the same rules as above, for both their
                                // names and their flag.
                                It                              = Navigator.Select("//ImageTables");

                                while (It.MoveNext())
                                {
                                        string      CleanOnly;
                                        CleanOnly               = It.Current.GetAttribute("CleanOnly", "");
                                        CleanOnly               = CleanOnly.ToUpper();

                                        if (CleanOnly == "TRUE")
                                                ImageTables_CleanOnly   = true;
                                }

                                It                              = Navigator.Select("//ImageTables/Table");
                                while (It.MoveNext())
                                {
                                        ImageTables.Add(It.Current.GetAttribute("Name", ""));
                                }

                                // Example: two Table elements and no image tables give a count of
                                // 2, which passes. The error is raised only when both lists are
                                // empty.
                                if (Tables.Count + ImageTables.Count == 0)
                                        throw new Exception("No Tables exist to be migrated.");

                                // Only the first matching Database element is read.
                                It                              = Navigator.Select("//DatabaseSequence/Source/Database");

                                if (It.MoveNext())
                                {
										
										string	type = It.Current.GetAttribute("Type", "");
										
										// Type is compared case-sensitively. A Database source
										// whose Type is not exactly ODBC stops loading with an
										// exception instead of falling back to XMLFile.
										if (type != "ODBC")
											throw new Exception("Only ODBC connections are currently supported.");
										
										string		ConnectionString    = It.Current.GetAttribute("ConnectionString", "");
										
										// An empty ConnectionString leaves the source null, which
										// lets the XMLFile lookup below run.
										if (ConnectionString.Length > 0)
										{
												mSourceMigrationObject 					= MigrationObject.CreateObject(MigrationObject.ObjectType.ODBC, true, ConnectionString);
												OdbcMigrationObject	ODBCMigrationObject  	= mSourceMigrationObject as OdbcMigrationObject;
												
												// Empty when the attribute is absent;
												// ExecuteScriptFile treats an empty name as no
												// script.
												string				CCS			 			= It.Current.GetAttribute("CloseConnectionScript", "");
												
												ODBCMigrationObject.CloseConnectionScript				= CCS;
                                        }
                                }

                                if (mSourceMigrationObject == null)
                                {
                                        // An XML source must name an existing file. Otherwise the
                                        // source stays null and the exception below is thrown.
                                        It                              = Navigator.Select("//DatabaseSequence/Source/XMLFile");
                                        if (It.MoveNext())
                                        {
                                                string              Filename;
                                                Filename                        = It.Current.GetAttribute("FileName", "");
                                                if (Filename.Length > 0     
                                                    && File.Exists(Filename)        )
                                                {
                                                        mSourceMigrationObject  = MigrationObject.CreateObject(MigrationObject.ObjectType.XML, true, Filename);
                                                }
                                        }
                                }

                                if (mSourceMigrationObject == null)
                                        throw new Exception("Unable to determine migration source.");

                                It                              = Navigator.Select("//DatabaseSequence/Destination/Database");
                                
                                if (It.MoveNext())
                                {
										string	type = It.Current.GetAttribute("Type", "");
										
										if (type != "ODBC")
											throw new Exception("Only ODBC connections are currently supported.");
										
										string		ConnectionString    = It.Current.GetAttribute("ConnectionString", "");
										
										if (ConnectionString.Length > 0)
										{
												// Passing false marks this object as the
												// destination. For XML objects, this flag decides
												// the direction of Export and Import.
												mDestinationMigrationObject 			= MigrationObject.CreateObject(MigrationObject.ObjectType.ODBC, false, ConnectionString);
												OdbcMigrationObject	ODBCMigrationObject  	= mDestinationMigrationObject as OdbcMigrationObject;
												
												string				PreMigrationScript		= It.Current.GetAttribute("PreMigrationScript", "");
												string				PostMigrationScript		= It.Current.GetAttribute("PostMigrationScript", "");
												string				CCS						= It.Current.GetAttribute("CloseConnectionScript", "");
												
										        ODBCMigrationObject.PreMigrationScript					= PreMigrationScript;
												ODBCMigrationObject.PostMigrationScript					= PostMigrationScript;
												ODBCMigrationObject.CloseConnectionScript				= CCS;
										
										        string              UpdateAutoNumbers;
												  
										        // Defaults to false. Only TRUE, in any letter case,
										        // turns it on, which lets auto-increment columns be
										        // written.
										        UpdateAutoNumbers       = It.Current.GetAttribute("UpdateAutonumbers", "");
										        UpdateAutoNumbers       = UpdateAutoNumbers.ToUpper();
										
										        bool                AutoNumbersBool;
										
										        AutoNumbersBool         = false;
										
										        if (UpdateAutoNumbers == "TRUE")
										                AutoNumbersBool = true;
										
										        ODBCMigrationObject.UpdateAutoNumbers           		= AutoNumbersBool;
										
										        string              UseTransactions;
										
										        // Defaults to true. Only FALSE, in any letter case,
										        // turns it off; any other value, including an absent
										        // attribute, keeps transactions on.
										        UseTransactions         = It.Current.GetAttribute("UseTransactions", "");
										        UseTransactions         = UseTransactions.ToUpper();
										
										        bool                UseTransactionsBool;
										
										        UseTransactionsBool     = true;
										
										        if (UseTransactions == "FALSE")
										                UseTransactionsBool = false;
										
										        ODBCMigrationObject.UseTransactions             = UseTransactionsBool;
                                        }
                                }

                                if (mDestinationMigrationObject == null)
                                {
                                        It                              = Navigator.Select("//DatabaseSequence/Destination/XMLFile");

                                        // An existing file of that name is deleted now, before any
                                        // connection is made. The destination object is created
                                        // whenever the element is present, whether or not the file
                                        // existed.
                                        if (It.MoveNext())
                                        {
                                                string              Filename;
                                                Filename                        = It.Current.GetAttribute("FileName", "");
                                                if (Filename.Length > 0     
                                                    && File.Exists(Filename)        )
                                                {
                                                        File.Delete(Filename);
                                                }
                                                
                                                mDestinationMigrationObject     = MigrationObject.CreateObject(MigrationObject.ObjectType.XML, false, Filename);
                                        }
                                }
                                
                                // Reached when no destination Database element has a connection
                                // string and no destination XMLFile element exists.
                                if (mDestinationMigrationObject == null)
                                        throw new Exception("Unable to determine migration destination.");
                        }
                        catch(System.Exception /*exc*/)
                        {
                                throw;                  
                        }
                        finally
                        {
                                if (TR != null)         TR.Close();
                                if (SReader != null)    SReader.Close();
                        }
                }

                /// <summary>
                /// The order matters: the transaction starts before the tables are cleaned, so with
                /// ODBC the DELETEs run inside the transaction and are rolled back with the later
                /// steps. Disconnect runs in every case, and bSuccess decides commit or rollback.
                /// </summary>
                public void     PerformMigration()
                {
                        // Starts true and is cleared only when a step throws. Disconnect uses it
                        // to choose between commit and rollback and to decide whether to rethrow
                        // its own errors.
                        bool        bSuccess    = true;
                        
                        try
                        {
                                // If configuration fails, the endpoints are still null. The
                                // finally block still calls Disconnect, where the resulting
                                // exceptions are caught and, because bSuccess is false, not
                                // rethrown.
                                ValidateConfiguration();
                                LoadConfiguration();
                                EstablishConnections();

                                DestinationObject.Transact();

                                CleanTables(DestinationObject);

                                PreMigration();

                                MigrateTables();

                                PostMigration();
                        }
                        catch(System.Exception /*exc*/)
                        {
                                bSuccess        = false;
                                // throw without an operand keeps the original stack trace.
                                // Disconnect in the finally block runs before the exception leaves
                                // the method.
                                throw;
                        }
                        finally
                        {
                                Disconnect(bSuccess);
                        }
                }

                /// <summary>
                /// Reports the phase as one operation and connects the source, then the
                /// destination. The phase is reported done only if both succeed. If the destination
                /// fails, the source is already open and is closed later by Disconnect.
                /// </summary>
                protected void  EstablishConnections()
                {
                        mCallbackInfo.mCurrentTask              = CallbackInfo.Task.CONNECTING;
                        mCallbackInfo.mCurrentObject            = string.Empty;
                        mCallbackInfo.mCompletedOperations      = 0;
                        mCallbackInfo.mTotalOperations          = 1;

                        Callback();

                        SourceObject.Connect();
                        DestinationObject.Connect();

                        mCallbackInfo.mCompletedOperations      = 1;
                        mCallbackInfo.mTotalOperations          = 1;

                        Callback();

                }

                /// <summary>
                /// The source is closed first, then the destination transaction is ended, then the
                /// destination is closed. Each step catches its own exception, so one failing step
                /// does not skip the rest. After a successful migration, a failed commit or close of
                /// the destination is thrown at the end.
                /// </summary>
                protected void  Disconnect(bool bSuccess)
                {
                        // Holds the first destination failure; a later close error does not
                        // replace an earlier commit error.
                        System.Exception        DestinationException    = null;

                        mCallbackInfo.mCurrentTask              = CallbackInfo.Task.DISCONNECTING;
                        mCallbackInfo.mCurrentObject            = string.Empty;
                        mCallbackInfo.mCompletedOperations      = 0;
                        mCallbackInfo.mTotalOperations          = 1;

                        Callback();

                        try
                        {
                                // Errors from the source are dropped entirely, even after a
                                // successful migration.
                                SourceObject.Disconnect();
                        }
                        catch(System.Exception /*exc*/)
                        {
                                //      swallow exception
                        }

                        try
                        {
                                // For ODBC this commits or rolls back; XML objects do nothing
                                // here.
                                DestinationObject.EndTransact(bSuccess);
                        }
                        catch(System.Exception exc)
                        {
                                DestinationException    = exc;
                        }

                        try
                        {
                                DestinationObject.Disconnect();
                        }
                        catch(System.Exception exc)
                        {
                                if (DestinationException == null)
                                        DestinationException    = exc;
                        }

                        mCallbackInfo.mCompletedOperations      = 1;
                        mCallbackInfo.mTotalOperations          = 1;

                        Callback();

                        // After a failed migration, destination errors are dropped, so the
                        // exception the caller sees is the original one from PerformMigration.
                        if (bSuccess && DestinationException != null)
                                throw DestinationException;
                }

                /// <summary>
                /// Runs the destination's pre-migration script after cleaning and before copying,
                /// inside the destination transaction when one is open. For an XML destination it
                /// does nothing.
                /// </summary>
                protected void  PreMigration()
                {
                        mCallbackInfo.mCurrentTask      = CallbackInfo.Task.EXECUTING_SCRIPT;
                        mCallbackInfo.mCurrentObject    = "Pre-migration";
                        mCallbackInfo.mTotalOperations  = 1;
                        mCallbackInfo.mCompletedOperations      = 0;

                        Callback();

                        DestinationObject.PreMigrate();

                        mCallbackInfo.mTotalOperations  = 1;
                        mCallbackInfo.mCompletedOperations      = 1;

                        Callback();
                }

                /// <summary>
                /// Runs after all tables are copied, still inside the transaction, so a failing
                /// post-migration script also rolls back the copied rows.
                /// </summary>
                protected void  PostMigration()
                {
                        mCallbackInfo.mCurrentTask      = CallbackInfo.Task.EXECUTING_SCRIPT;
                        mCallbackInfo.mCurrentObject    = "Post-migration";
                        mCallbackInfo.mTotalOperations  = 1;
                        mCallbackInfo.mCompletedOperations      = 0;

                        Callback();

                        DestinationObject.PostMigrate();

                        mCallbackInfo.mCurrentTask      = CallbackInfo.Task.EXECUTING_SCRIPT;
                        mCallbackInfo.mTotalOperations  = 1;
                        mCallbackInfo.mCompletedOperations      = 1;

                        Callback();
                }

                /// <summary>
                /// Empties every listed table in the destination, plain tables first and then image
                /// tables, whatever their CleanOnly flags. Index continues across both lists: with
                /// 3 tables and 2 image tables the total is 5 and completed runs from 1 to 5. The
                /// first failure stops cleaning and propagates.
                /// </summary>
                protected void  CleanTables(MigrationObject connection)
                {
                        mCallbackInfo.mCurrentTask      = CallbackInfo.Task.CLEANING;
                        mCallbackInfo.mTotalOperations  = Tables.Count + ImageTables.Count;
                        mCallbackInfo.mCurrentObject    = string.Empty;
                        mCallbackInfo.mCompletedOperations      = 0;

                        Callback();

                        int     Index = 1;

                        foreach(string tableName in Tables)
                        {
                                mCallbackInfo.mCurrentObject    = tableName;
                                Callback();

                                try
                                {
                                        DestinationObject.CleanTable(tableName);
                                }
                                catch(Exception /*exc*/)
                                {
                                        throw;
                                }
                                mCallbackInfo.mCompletedOperations      = Index;
                                Callback();

                                Index++;
                        }

                        foreach(string tableName in ImageTables)
                        {
                                mCallbackInfo.mCurrentObject    = tableName;
                                Callback();

                                try
                                {
                                        DestinationObject.CleanTable(tableName);
                                }
                                catch(Exception /*exc*/)
                                {
                                        throw;
                                }
                                mCallbackInfo.mCompletedOperations      = Index;
                                Callback();

                                Index++;
                        }
                }

                /// <summary>
                /// Copies each table from source to destination, in the same order as cleaning. The
                /// total counts both lists whether or not a list is skipped, and Index advances
                /// only for exported tables. With 3 plain tables and 2 clean-only image tables,
                /// completed ends at 3 of 5.
                /// </summary>
                protected void  MigrateTables()
                {
                        mCallbackInfo.mCurrentTask      = CallbackInfo.Task.MIGRATING;
                        mCallbackInfo.mTotalOperations  = Tables.Count + ImageTables.Count;
                        mCallbackInfo.mCurrentObject    = string.Empty;
                        mCallbackInfo.mCompletedOperations      = 0;

                        Callback();

                        int     Index = 1;

                        // A clean-only list is skipped here, so its tables stay empty in the
                        // destination after CleanTables.
                        if (!Tables_CleanOnly)
                        {
                                foreach(string tableName in Tables)
                                {
                                        mCallbackInfo.mCurrentObject    = tableName;
                                        Callback();

                                        try
                                        {
                                                // The source reads the table and calls the
                                                // destination's Import with it, so errors from
                                                // either side surface here.
                                                SourceObject.Export(DestinationObject, tableName);
                                        }
                                        catch(Exception /*exc*/)
                                        {
                                                throw;
                                        }

                                        mCallbackInfo.mCompletedOperations      = Index;
                                        Callback();

                                        Index++;
                                }
                        }

                        if (!ImageTables_CleanOnly)
                        {
                                foreach(string tableName in ImageTables)
                                {
                                        mCallbackInfo.mCurrentObject    = tableName;
                                        Callback();

                                        try
                                        {
                                                SourceObject.Export(DestinationObject, tableName);
                                        }
                                        catch(Exception /*exc*/)
                                        {
                                                throw;
                                        }

                                        mCallbackInfo.mCompletedOperations      = Index;
                                        Callback();

                                        Index++;
                                }
                        }
                }

        }

}
