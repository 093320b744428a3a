/*
 * Implements a migration endpoint over one ODBC connection. Connect opens the connection and
 * Transact optionally starts one transaction. Every later command (cleaning, script batches, reads
 * and inserts) is attached to that transaction, so EndTransact commits or rolls back all of them
 * together. As a source, Export reads a whole table and its schema into memory; as a destination,
 * Import compares that table with its own schema and inserts it row by row using positional
 * parameters. Script files are split into batches by ScriptParser and run as one command per
 * batch.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.Collections;
using  System.IO;

namespace SQLMigration
{
        internal class OdbcMigrationObject : MigrationObject
        {
                private string                          mConnectionString               = string.Empty;
                private OdbcConnection                  mOdbcConnection                 = null;
        
                /// <summary>
                /// Null when transactions are off, when BeginTransaction failed, before Transact
                /// and after EndTransact. Commands given a null transaction run outside any
                /// transaction.
                /// </summary>
                private OdbcTransaction                 mTransaction                    = null;
        
                /// <summary>
                /// When false, destination auto-increment columns are left out of the insert, so
                /// the database assigns their values.
                /// </summary>
                bool                                    mUpdateAutoNumbers              = false;
        
                /// <summary>
                /// Paths of script files; an empty string means no script.
                /// </summary>
                string                                  mPreMigrationScriptFile         = string.Empty;
                string                                  mPostMigrationScriptFile        = string.Empty;
		
				string									mCloseConnectionScriptFile		= string.Empty;
        
                bool                                    mUseTransactions                = true;
        
                /// <summary>
                /// Only stores the connection string; nothing is opened until Connect.
                /// </summary>
                public                                  OdbcMigrationObject(bool bSource, string ConnectionString)
                {
                        mObjectType                     = ObjectType.ODBC;
                        mConnectionString               = ConnectionString;
                }
        
                public                          string  PreMigrationScript
                                                { get { return mPreMigrationScriptFile;         }set { mPreMigrationScriptFile          = value; } }
                public                          string  PostMigrationScript
                                                { get { return mPostMigrationScriptFile;        }set { mPostMigrationScriptFile         = value; } }
		
				public							string	CloseConnectionScript
												{ get { return mCloseConnectionScriptFile;		}set { mCloseConnectionScriptFile		= value; } }
        
                public                          bool    UpdateAutoNumbers
                                                { get { return mUpdateAutoNumbers;              }set { mUpdateAutoNumbers               = value; } }
        
                public                          bool    UseTransactions
                                                { get { return mUseTransactions;                }set { mUseTransactions                 = value; } }
        
                /// <summary>
                /// Doubles closing brackets so that a name can sit inside [ ] in SQL text: a]b
                /// becomes [a]]b]. A null name yields an empty one, which produces [].
                /// </summary>
                private static string           EscapeName(string Name)
                {
                        if (Name == null)
                                return string.Empty;

                        return Name.Replace("]", "]]");
                }

                /// <summary>
                /// Reads the file, splits it into batches at lines that hold only GO, and runs each
                /// batch on the open connection within the current transaction. The first failing
                /// batch stops the rest and propagates. A null or empty file name does nothing.
                /// </summary>
                public void                     ExecuteScriptFile(string Filename)
                {
                        if (Filename == string.Empty    ||      Filename == null)
                                return;
                        
                        StreamReader            Reader  = null;
                        
                        try
                        {
                                Reader          = new StreamReader(Filename);
                                ArrayList       Batches = ScriptParser.GetScriptBatches(Reader);
                                
                                foreach(string batch in Batches)
                                {
                                        using(OdbcCommand command = new OdbcCommand(batch, mOdbcConnection))
                                        {
                                                // While a local transaction is open, an OdbcCommand
                                                // must be given that transaction or ExecuteNonQuery
                                                // throws. The same assignment is repeated on every
                                                // command in this class.
                                                command.Transaction     = mTransaction;
                                                command.ExecuteNonQuery();                                        
                                        }                                        
                                }
                        }
                        catch(System.Exception /*exc*/)
                        {
                                throw;
                        }
                        finally
                        {
                                // The file is released even when a batch fails.
                                if (Reader != null)
                                        Reader.Close();
                        }        
                }

                public override void    PreMigrate()
                {
                        ExecuteScriptFile(mPreMigrationScriptFile);
                }

                public override void    PostMigrate()
                {
                        ExecuteScriptFile(mPostMigrationScriptFile);
                }

                protected override void              CloseConnectScript()
                {
                        ExecuteScriptFile(mCloseConnectionScriptFile);
                }
        
                public override void    Connect()
                {
                        try
                        {
                                mOdbcConnection    = new OdbcConnection(mConnectionString);
                                mOdbcConnection.Open();
                        }
                        catch(System.Exception /*exc*/)
                        {
                                // Left null on failure, so Disconnect skips closing.
                                mOdbcConnection    = null;
                                throw;
                        }
                }
        
                /// <summary>
                /// Rolls back any transaction still open. Then, if connected, it runs the
                /// close-connection script outside any transaction (mTransaction is null by then)
                /// and closes and disposes the connection. When the migration has already ended the
                /// transaction, the rollback here finds nothing to do.
                /// </summary>
                public override void    Disconnect()
                {
                        EndTransact(false);
                        
                        if (mOdbcConnection == null) return;
		
						CloseConnectScript();
                        mOdbcConnection.Close();
                        mOdbcConnection.Dispose();
                        mOdbcConnection    = null;
                        
                }
        
                /// <summary>
                /// A failure to begin a transaction is swallowed and the work continues without
                /// one, so nothing done afterwards can be rolled back.
                /// </summary>
                public override void    Transact()
                {
                        if (!mUseTransactions)
                                return;
                                
                        try
                        {
                                mTransaction = mOdbcConnection.BeginTransaction();
                        }
                        catch(System.Exception /*exc*/)
                        {
                                mTransaction = null;
                        }
                }
        
                public override void    EndTransact(bool Success)
                {
                        // With no transaction (turned off, failed to start or already ended) there
                        // is nothing to commit or roll back, so a second call does nothing.
                        if (mTransaction == null) return;
                        
                        if (Success)
                                mTransaction.Commit();
                        else
                                mTransaction.Rollback();
                                
                        mTransaction = null;
                        
                }

                /// <summary>
                /// Deletes all rows from the bracketed, escaped table name. The delete is part of
                /// the current transaction when one exists.
                /// </summary>
                public override void    CleanTable(string TableName)
                {
                        string      sql;
                        sql         = "DELETE FROM [" + EscapeName(TableName) + "]";

                        using(OdbcCommand Command  = new OdbcCommand(sql, mOdbcConnection))
                        {
                                Command.Transaction     = mTransaction;
                                Command.ExecuteNonQuery();
                        }
                }
        
                /// <summary>
                /// Loads the source table's schema and then all of its rows into a DataSet under
                /// the table name, and passes that DataTable to the destination. The data set is
                /// disposed after Import returns, so Import has to finish with the table during the
                /// call.
                /// </summary>
                public override void    Export(MigrationObject Destination, string TableName)
                {
                        string      sql;
                        sql         = "select * from [" + EscapeName(TableName) + "]";

                        using(OdbcCommand       Command     = new OdbcCommand(sql, mOdbcConnection))
                        {
                                Command.Transaction     = mTransaction;
                                
                                using(OdbcDataAdapter   Adapter     = new OdbcDataAdapter(Command))
                                {
                                        using(DataSet       Data    = new DataSet())
                                        {
                                                // FillSchema runs first to give the columns their
                                                // source types, keys and auto-increment flags before
                                                // Fill adds the rows.
                                                Adapter.FillSchema(Data, SchemaType.Source, TableName);
                                                Adapter.Fill(Data, TableName);
                                                
                                                Destination.Import(Data.Tables[TableName]);
                                        }
                                }
                        }
                }
        
                /// <summary>
                /// Throws for the whole table if no column list can be built; otherwise it inserts
                /// every source row.
                /// </summary>
                public override void    Import(System.Data.DataTable SourceTable)
                {
                        ArrayList       Columns;
            
                        Columns = GetColumnsToMigrate(SourceTable);    
                        if (Columns == null || Columns.Count  == 0)
                        {                                
                                string          error;
                                
                                error   = string.Format("Unable to migrate table ({0}), source and destination schema are inconsistent."
                                                                                                                , SourceTable.TableName);
                                throw new System.Exception(error);
                        }

                        MigrateTable(Columns, SourceTable);
                }
        
                /// <summary>
                /// Reads only the schema of the destination table with the same name and returns
                /// the destination columns to fill. Apart from skipped auto-increment columns,
                /// every destination column must exist in the source table, or the list comes back
                /// empty; source-only columns are ignored. Example: destination (Id auto, Name,
                /// Age), source (Id, Name, Age, Note) and UpdateAutoNumbers false give [Name, Age].
                /// A source without Age gives an empty list.
                /// </summary>
                protected ArrayList     GetColumnsToMigrate(DataTable SourceTable)
                {
                        string          sql;
                        sql             = "select * from [" + EscapeName(SourceTable.TableName) + "]";
                        
                        ArrayList           Columns;
                        Columns             = new ArrayList();
                                
                        using(OdbcCommand   Command    = new OdbcCommand(sql, mOdbcConnection))
                        {
                                Command.Transaction     = mTransaction;

                                using(OdbcDataAdapter   Adapter    = new OdbcDataAdapter(Command))
                                {
                                        using(DataSet       Data      = new DataSet())
                                        {
                                                Adapter.FillSchema(Data, SchemaType.Source, SourceTable.TableName);
                                        
                                                DataTable       DestTable           = Data.Tables[SourceTable.TableName];

                                                if (SourceTable != null && DestTable != null)
                                                {
                                                        foreach(DataColumn destColumn in DestTable.Columns)
                                                        {
                                                                if (!mUpdateAutoNumbers && destColumn.AutoIncrement)
                                                                        continue;
              
                                                                DataColumn      sourceColumn;
                                                                // The DataColumnCollection indexer falls back to a
                                                                // case-insensitive match and returns null when the
                                                                // column is absent.
                                                                sourceColumn        = SourceTable.Columns[destColumn.ColumnName];

                                                                if (sourceColumn != null)
                                                                {
                                                                        Columns.Add(destColumn.ColumnName);
                                                                }
                                                                else
                                                                {
                                                                        // One missing column empties the list, which makes
                                                                        // Import throw with the inconsistent-schema message.
                                                                        Columns.Clear();
                                                                        break;
                                                                }
                                                        }
                                                }
                                        }
                                }
                        }
                        
                        return  Columns;                       

                }
        
                /// <summary>
                /// Builds one parameterized INSERT for the chosen columns and runs it once per
                /// source row. Example: table T with columns [A, B] gives INSERT INTO [T] ([A],
                /// [B])  VALUES (?, ?) . The ODBC provider binds ? placeholders by position, so
                /// parameters are added in the same column order as the SQL, and their @[name]
                /// labels play no part in binding.
                /// </summary>
                protected void          MigrateTable(ArrayList Columns, DataTable SourceTable)
                {
                        string      sql                 = "INSERT INTO [" + EscapeName(SourceTable.TableName) + "] (";
                        string      values              = " VALUES (";
                                        
                        for (int new_col_indx = 0; new_col_indx < Columns.Count; new_col_indx++)
                        {
                                sql         += "[";
                                sql         += EscapeName(Convert.ToString(Columns[new_col_indx]));
                                sql         += "]";
                        
                                values      += "?";
                        
                                // A comma separator goes between columns, and the closing
                                // parenthesis follows the last column.
                                if (new_col_indx < Columns.Count - 1)
                                {
                                        sql     += ", ";
                                        values  += ", ";
                                }
                                else
                                {
                                        sql         +=  ") ";
                                        values      += ") ";
                                }
                        }
                        
                        sql         += values;
                                                
                        using(OdbcCommand Command = new OdbcCommand(sql, mOdbcConnection))
                        {
                                Command.Transaction     = mTransaction;
                                
                                foreach(DataRow row in SourceTable.Rows)
                                {
                                        // Parameters are rebuilt for each row. row[columnName]
                                        // reads the source row by the destination column name,
                                        // which GetColumnsToMigrate already checked exists in the
                                        // source.
                                        Command.Parameters.Clear();
                                
                                        foreach (string columnName in Columns)
                                        {
                                                string      propertyName;
                                                propertyName        = "@[" + columnName + "]";
                        
                                                Command.Parameters.AddWithValue(propertyName,  row[columnName]);
                                        }
                        
                                        try
                                        {
                                                // The first row that fails to insert stops the table
                                                // and propagates.
                                                Command.Prepare();
                                                Command.ExecuteNonQuery();
                                        }
                                        catch(System.Exception /*exc*/)
                                        {
                                                throw;
                                        }
                                }
                        }

                }
        }
}
