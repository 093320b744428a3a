/*
 * Implements a migration endpoint as an in-memory DataSet backed by an XML file. As a source, it
 * loads the whole file on Connect and hands tables out through Export. As a destination, it
 * collects imported tables by merging them into the data set and writes the file, with its schema,
 * on Disconnect. Transactions and scripts do nothing here, so a failed migration still writes
 * whatever tables were merged before the failure.
 */
using System;
using System.Data;

namespace SQLMigration
{
        internal class XMLMigrationObject : MigrationObject
        {
                string                                  mFilename;
                /// <summary>
                /// Fixes the direction: Export works only when this is true and Import only when it
                /// is false. It also decides whether Connect reads the file or Disconnect writes
                /// it.
                /// </summary>
                bool                                    mbSource;
                DataSet                                 mDataSet                = new DataSet();
        
            
                public                                  XMLMigrationObject(bool bSource, string Filename)
                {
                        mbSource                        = bSource;
                        mFilename                       = Filename;
                        mObjectType                     = ObjectType.XML;
                }
        
                public override void                    Connect()
                {
                        if (!mbSource)    return;
        
                        mDataSet.ReadXml(mFilename, XmlReadMode.Auto);
                }
        
                public override void                    Disconnect()
                {
                        if (mbSource)       return;
                
                        // No file is written when nothing was imported, so a migration that copied
                        // no tables leaves no file; the configuration step already deleted any
                        // earlier one.
                        if (mDataSet.Tables.Count == 0)     return;
        
                        // WriteSchema stores the table schema inline, and XmlReadMode.Auto in
                        // Connect reads it back when the file is later used as a source.
                        mDataSet.WriteXml(mFilename, XmlWriteMode.WriteSchema);
                        mDataSet.Dispose();
                        
                }

                public override void    Transact()
                {
                }
        
                public override void    EndTransact(bool Success)
                {
                }

                public override void    PreMigrate()
                {
                }

                public override void    PostMigrate()
                {
                }
                
                protected override void    CloseConnectScript()
                {
                }
        
                public override void    CleanTable(string TableName)
                {
                        // Drops the table from the data set so that a later Import starts it
                        // fresh. Unknown or non-removable tables are left alone.
                        if (mDataSet.Tables.Contains(TableName)
                            &&          mDataSet.Tables.CanRemove(mDataSet.Tables[TableName]))
                                        mDataSet.Tables.Remove(TableName);
                }
        
                public override void    Export(MigrationObject Destination, string TableName)
                {
                        if (!mbSource)  throw new Exception("Object is the destination object, should be source.");
                
                        // A name missing from the loaded file yields a null table, which is passed
                        // to Import.
                        Destination.Import(mDataSet.Tables[TableName]);
                }
        
                public override void    Import(DataTable SourceTable)
                {
                        if (mbSource)   throw new Exception("Object is the source object, should be destination.");
                
                        // Merge adds the table if the data set lacks it and otherwise merges its
                        // rows into the existing one, matching on the primary key when one is
                        // defined.
                        mDataSet.Merge(SourceTable);
                }
        }
}
