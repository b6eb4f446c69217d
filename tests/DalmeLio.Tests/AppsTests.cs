/*
 * Tests the zip viewer's listing and the decompressor on small archives built at run time with
 * SharpZipLib. One test parses only an archive's tail into a folder tree. It checks folders
 * derived from entry paths, a rejected non-zip buffer and a directory record that comes after its
 * files. The other test extracts a plain archive and a password-protected one.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DalmeLio.Transfers.Compression;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace DalmeLio.Tests
{
    /// <summary>
    /// The zip viewer's parts that run without WPF (the apps themselves, their factories and their
    /// property injection touch WPF types): the listing of an archive and its unzip.
    /// </summary>
    [Collection("Container")]
    public class AppsTests
    {
        /// <summary>
        /// Writes three small text entries, one at the root and two nested, with Zip64 off.
        /// AESKeySize 0 means a given password uses classic ZipCrypto rather than AES.
        /// </summary>
        private static string MakeZip(string password)
        {
            var path = Path.Combine(ContainerFixture.TempFolder("zip"), "docs.zip");
            using (var zip = new ZipOutputStream(File.Create(path)) { Password = password, UseZip64 = UseZip64.Off })
            {
                foreach (var (name, text) in new[] { ("readme.txt", "top"), ("docs/a.txt", "alpha"), ("docs/deep/b.txt", "beta") })
                {
                    zip.PutNextEntry(new ICSharpCode.SharpZipLib.Zip.ZipEntry(name) { AESKeySize = 0 });
                    var bytes = System.Text.Encoding.UTF8.GetBytes(text);
                    zip.Write(bytes, 0, bytes.Length);
                }
            }
            return path;
        }

        [Fact]
        public void The_zip_viewer_lists_an_archive_from_its_tail_as_a_folder_tree()
        {
            var bytes = File.ReadAllBytes(MakeZip(null));
            // What the viewer downloads: only the archive's tail, where the central directory is.
            var toRead = (int)Math.Min(bytes.Length, ZipViewer.Misc.ZipUtils.CalculateBytesToRead(bytes.Length) * 5);
            // The stream holds only the tail, while the whole file's length is passed separately.
            // toRead is capped at the file size, so a small archive is read whole.
            var root = ZipParser.ParseZipStructure(new MemoryStream(bytes, bytes.Length - toRead, toRead), bytes.Length, "docs.zip");

            // No directory entries were written, so docs and docs/deep exist only because of the
            // file paths; the root order is readme.txt, then docs.
            Assert.Equal(new[] { "readme.txt", "docs" }, root.Children.Select(c => c.Name));
            var docs = root.Children[1];
            Assert.True(docs.IsDirectory);
            Assert.Equal(new[] { "a.txt", "deep" }, docs.Children.Select(c => c.Name));
            // 4 is the UTF-8 byte length of "beta".
            Assert.Equal(4, docs.Children[1].Children.Single().UncompressedSize);

            // A buffer of 100 zero bytes has no zip structure and is rejected.
            Assert.Throws<InvalidDataException>(() => ZipParser.ParseZipStructure(new MemoryStream(new byte[100]), 100, "bad.zip"));

            // A directory record listed after its files gives no second folder.
            var late = Path.Combine(ContainerFixture.TempFolder("zip"), "late.zip");
            using (var zip = new ZipOutputStream(File.Create(late)) { UseZip64 = UseZip64.Off })
            {
                // The file entry comes before the docs/ directory entry, and neither has data.
                zip.PutNextEntry(new ICSharpCode.SharpZipLib.Zip.ZipEntry("docs/a.txt"));
                zip.PutNextEntry(new ICSharpCode.SharpZipLib.Zip.ZipEntry("docs/"));
            }
            var lateBytes = File.ReadAllBytes(late);
            Assert.Equal(new[] { "docs" }, ZipParser.ParseZipStructure(new MemoryStream(lateBytes), lateBytes.Length, "late.zip").Children.Select(c => c.Name));
        }

        [Fact]
        public async Task Unzip_extracts_the_tree_and_a_protected_archive_asks_for_its_password()
        {
            var target = ContainerFixture.TempFolder("unzip");
            var decompressor = new FileDecompressor();
            await decompressor.ExtractAsync(MakeZip(null), Path.Combine(target, "plain"), null);
            Assert.Equal("beta", File.ReadAllText(Path.Combine(target, "plain", "docs", "deep", "b.txt")));
            // Progress ends at 100 after a full extraction.
            Assert.Equal(100f, decompressor.Progress);

            var secret = MakeZip("s3cret");
            // No password: the dialog shows its password pane; a wrong one: the library's message.
            await Assert.ThrowsAsync<UnauthorizedAccessException>(() => decompressor.ExtractAsync(secret, Path.Combine(target, "locked"), null));
            await Assert.ThrowsAsync<ZipException>(() => decompressor.ExtractAsync(secret, Path.Combine(target, "locked"), "wrong"));
            // The same target folder is reused after the two failed attempts.
            await decompressor.ExtractAsync(secret, Path.Combine(target, "locked"), "s3cret");
            Assert.Equal("top", File.ReadAllText(Path.Combine(target, "locked", "readme.txt")));
        }
    }
}
