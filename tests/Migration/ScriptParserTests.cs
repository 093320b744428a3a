/*
 * Feeds ScriptParser one script and expects batches split at lines holding only GO, in any case. A
 * leading GO yields an empty batch, lines are trimmed and joined by spaces, and GOTO stays text.
 */
using System.Collections;
using System.IO;
using SQLMigration;
using Xunit;

namespace BeldeLor.Tests.Migration
{
    public class ScriptParserTests
    {
        [Fact]
        public void SplitsAtGoLinesInAnyCaseAndKeepsTheTail()
        {
            ArrayList batches = ScriptParser.GetScriptBatches(new StringReader(
                "GO\n  CREATE TABLE a (x int)\n\n  INSERT a VALUES (1)\ngo\nGOTO\n DELETE FROM a \n"));

            Assert.Equal(new object[] { "", "CREATE TABLE a (x int) INSERT a VALUES (1)", "GOTO DELETE FROM a" },
                batches.ToArray());
        }
    }
}
