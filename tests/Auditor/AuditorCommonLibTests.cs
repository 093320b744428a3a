/*
 * Tests how the auditor library names the day's log files and when it rolls over to a new one. The
 * constructor sets the library's static settings to a fresh subfolder name, the start name "Log"
 * and a size of 100 bytes, then resets the library's static state. Because that state is static,
 * each test depends on the tests running one after another. Dispose removes the subfolder and
 * every file the test left in it.
 */
using System;
using System.IO;
using BeldeLor.Visualization.fentaTecWorkstation.WindowsService.fentaTecAuditService;
using Xunit;

namespace BeldeLor.Tests.Auditor
{
    /// <summary>
    /// AuditorCommonLib's naming of the day's log files and its rollover, in a log folder of its own
    /// under GetServicePath(), with files of 100 bytes.
    /// </summary>
    public class AuditorCommonLibTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own subfolder name, so files from one test are never seen by
        /// another.
        /// </summary>
        private readonly string mSubFolderName = "AuditorTestLog" + Guid.NewGuid().ToString("N");

        public AuditorCommonLibTests()
        {
            AuditorCommonLib.mAppSettings.mstrSubFolderName = mSubFolderName;
            AuditorCommonLib.mAppSettings.mstrFileStartName = "Log";
            AuditorCommonLib.mAppSettings.mnFileSize = 100;
            Restart();
        }

        public void Dispose()
        {
            Directory.Delete(AuditorCommonLib.GetServicePath() + mSubFolderName, true);
        }

        /// <summary>The state a new start of the service begins with.</summary>
        private static void Restart()
        {
            AuditorCommonLib.mCurrentLogFilename = "";
            AuditorCommonLib.mFileOrder = 0;
            // This resets the library to a fresh start within today, the same day that Day names.
            AuditorCommonLib.mPreviousDate = DateTime.Now;
        }

        private static string Name(string path)
        {
            // The library's paths are built with backslashes, as the expected path below shows.
            return path.Substring(path.LastIndexOf('\\') + 1);
        }

        private static void Fill(string path, int size)
        {
            File.WriteAllText(path, new string('x', size));
        }

        private static string Day
        {
            get { return "Log" + DateTime.Now.ToString("yyyy_MM_dd"); }
        }

        [Fact]
        public void TheDaysFileRollsOverToTheNextNumberedFileWhenFull()
        {
            string path = AuditorCommonLib.CreateAuditorLoggingFilePathName();
            Assert.Equal(AuditorCommonLib.GetServicePath() + mSubFolderName + "\\" + Day + ".xml", path);
            Assert.True(File.Exists(path));
            // At 99 bytes, one under the 100-byte size, the file is not full, so the same path
            // comes back.
            Fill(path, 99);
            Assert.Equal(path, AuditorCommonLib.CreateAuditorLoggingFilePathName());

            // At exactly 100 bytes the file counts as full: the next call gives _001, creates it,
            // and after _001 is filled, gives _002.
            Fill(path, 100);
            path = AuditorCommonLib.CreateAuditorLoggingFilePathName();
            Assert.Equal(Day + "_001.xml", Name(path));
            Assert.True(File.Exists(path));

            Fill(path, 100);
            Assert.Equal(Day + "_002.xml", Name(AuditorCommonLib.CreateAuditorLoggingFilePathName()));
        }

        [Fact]
        public void ANewStartContinuesTheDaysLastFileUnlessItIsPastTheSize()
        {
            string folder = AuditorCommonLib.GetServicePath() + mSubFolderName + "\\";
            Directory.CreateDirectory(folder);
            // This sets up the files a previous run would leave: the base file is far past the
            // size and _001 is at exactly 100 bytes. A new start continues _001 rather than
            // rolling over.
            Fill(folder + Day + ".xml", 500);
            Fill(folder + Day + "_001.xml", 100);
            Assert.Equal(Day + "_001.xml", Name(AuditorCommonLib.CreateAuditorLoggingFilePathName()));

            // At 101 bytes _001 is past the size, so after another new start the library moves on
            // to _002.
            Fill(folder + Day + "_001.xml", 101);
            Restart();
            Assert.Equal(Day + "_002.xml", Name(AuditorCommonLib.CreateAuditorLoggingFilePathName()));
        }
    }
}
