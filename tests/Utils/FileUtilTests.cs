/*
 * Uses a fresh temporary folder for each test, deleted with its contents afterwards. One test
 * round-trips a class through the XML helpers and checks that malformed XML gives null. The others
 * zip two files and unzip them, check zip detection, and unpack a hand-built archive with a "../"
 * entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using Utils;
using Xunit;

namespace Tests.Utils
{
    public class FileUtilTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public FileUtilTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        public class Label
        {
            public string Text { get; set; }
            public int Count { get; set; }
        }

        [Fact]
        public void XmlRoundTripKeepsTheValuesAndBadXmlGivesTheDefault()
        {
            // "A<1>" has angle brackets that must be escaped in the XML and restored on reading.
            string xml = XmlUtil.Serialize(new Label { Text = "A<1>", Count = 7 });

            Label label = XmlUtil.Deserialize<Label>(xml);
            // Copy must give a new object with the same values, not the same reference.
            var copy = (Label)XmlUtil.Copy(label);

            Assert.Equal("A<1>", copy.Text);
            Assert.Equal(7, copy.Count);
            Assert.NotSame(label, copy);
            // Truncated XML and text that is not XML both give null instead of throwing.
            Assert.Null(XmlUtil.Deserialize<Label>("<Label><Text>"));
            Assert.Null(XmlUtil.Deserialize("not xml", typeof(Label)));
        }

        [Fact]
        public void ZippedFilesUnzipIntoTheTarget()
        {
            string first = Path.Combine(_folder, "first.txt");
            string second = Path.Combine(_folder, "second.bin");
            File.WriteAllText(first, "first file");
            var data = new byte[10000];
            // A fixed seed gives the same 10000 random bytes on every run, which checks binary
            // content and not just text.
            new Random(1).NextBytes(data);
            File.WriteAllBytes(second, data);
            string zip = Path.Combine(_folder, "files.zip");

            ZipUtil.ZipFiles(new List<string> { first, second }, zip);
            // The out folder does not exist yet, and entries are expected by file name alone,
            // directly under it.
            ZipUtil.UnZipFile(zip, Path.Combine(_folder, "out"));

            Assert.Equal("first file", File.ReadAllText(Path.Combine(_folder, "out", "first.txt")));
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(_folder, "out", "second.bin")));
            Assert.True(ZipUtil.IsZipFile(zip));
            Assert.False(ZipUtil.IsZipFile(first));
        }

        [Fact]
        public void UnZipFileWritesNoEntryOutsideTheTarget()
        {
            string zip = Path.Combine(_folder, "escape.zip");
            // The archive is built by hand so that it holds an entry named "../escaped.txt" next
            // to a normal one.
            using (var stream = new ZipOutputStream(File.Create(zip)))
            {
                foreach (var name in new[] { "../escaped.txt", "inside.txt" })
                {
                    stream.PutNextEntry(new ZipEntry(name));
                    stream.Write(new byte[] { 65 }, 0, 1);
                }
            }

            ZipUtil.UnZipFile(zip, Path.Combine(_folder, "target"));

            // The entry pointing above the target must not be written there, and the normal entry
            // must still be extracted.
            Assert.False(File.Exists(Path.Combine(_folder, "escaped.txt")));
            Assert.True(File.Exists(Path.Combine(_folder, "target", "inside.txt")));
        }
    }
}
