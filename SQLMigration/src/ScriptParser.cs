/*
 * Splits SQL script text into batches at lines that hold only GO, for ExecuteScriptFile to run one
 * at a time.
 */
using System.IO;
using System.Collections;

namespace SQLMigration
{
        public class ScriptParser
        {
                /// <summary>
                /// Each line is trimmed. A line equal to GO in any letter case ends the current
                /// batch, blank lines are dropped, and other lines are joined with single spaces.
                /// Example: SELECT 1, FROM t, go, SELECT 2 gives [SELECT 1 FROM t, SELECT 2]. A GO
                /// with nothing before it adds an empty string, and text after the last GO becomes
                /// a final batch. A line such as GO 2 is kept as SQL text.
                /// </summary>
                public static ArrayList GetScriptBatches(TextReader Reader)
                {
                        ArrayList       Strings     = new ArrayList();
                        
                        try
                        {
                                string      line        = string.Empty;
                                string      batch       = string.Empty;
                                
                                while((line = Reader.ReadLine()) != null)
                                {
                                        line        = line.Trim();
                                        
                                        string      comparer;
                                        comparer    = line.ToUpper();
                                        
                                        if (string.Compare(comparer, "GO") == 0)
                                        {
                                                Strings.Add(batch);
                                                batch   = string.Empty;
                                        }
                                        else if (line != string.Empty    &&  line != null)
                                        {
                                                if (batch != string.Empty    &&  batch != null)
                                                        batch       += " ";
                                                batch       += line;      
                                        }
                                }
                                
                                if (batch != string.Empty    &&  batch != null)
                                        Strings.Add(batch);

                        }
                        catch(System.Exception /*exc*/)
                        {
                                throw;
                        }
                        
                        return Strings;
                }        
        }
}
