/*
 * Abstract base for one end of a migration, either an ODBC database or an XML file, with a factory
 * that picks the subclass. The migration calls Connect, Transact, CleanTable, PreMigrate, Export,
 * PostMigrate, EndTransact and Disconnect on the endpoints, and a source's Export hands each table
 * to the destination's Import.
 */
using System;
using System.Data;

namespace SQLMigration
{
        public abstract class MigrationObject
        {
                public enum ObjectType
                {
                        ODBC = 0,
                        XML = 1
                }

                protected ObjectType                    mObjectType;

                /// <summary>
                /// Returns null for any ObjectType value other than ODBC or XML. bSource is passed
                /// on to the new object.
                /// </summary>
                public static MigrationObject           CreateObject(ObjectType Type, bool bSource, string ConnectionStringOrFileName)
                {
                        if (Type == ObjectType.ODBC)
                        {
                                return  new OdbcMigrationObject(bSource, ConnectionStringOrFileName);
                        }
                        else if (Type == ObjectType.XML)
                        {
                                return  new XMLMigrationObject(bSource, ConnectionStringOrFileName);
                        }
                        return null;
                }

                public          ObjectType              Type        { get { return mObjectType; } }

                public abstract void    Connect();
                public abstract void    Disconnect();
                public abstract void    Transact();
                public abstract void    EndTransact(bool Success);

                public abstract void    PreMigrate();     
                public abstract void    PostMigrate();
                protected abstract void    CloseConnectScript();     

                public abstract void    CleanTable(string TableName);
                /// <summary>
                /// Reads TableName from this object and passes it, as a DataTable, to
                /// Destination.Import.
                /// </summary>
                public abstract void    Export(MigrationObject Destination, string TableName);
                public abstract void    Import(System.Data.DataTable SourceTable);
        }

}
