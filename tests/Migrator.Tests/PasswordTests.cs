/*
 * Checks the -pass option of migrate against a source encrypted with a password that contains a
 * double quote and a semicolon. The right password lets migration start and copies the source byte
 * for byte. A wrong or missing password fails with SQLite's encryption error before anything is
 * written.
 */
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace Migrator.Tests
{
    public class PasswordTests
    {
        [Fact]
        public async Task Migrate_with_the_source_password_passes_the_check_and_copies_the_source()
        {
            using (var program = new TestProgram())
            {
                var source = Path.Combine(program.DataDir, "ManicTime.sdf");
                new SourceDatabase(source, "qu\"ote; d").Dispose();
                // Read after Dispose, so these are the bytes of the finished file, which the copy
                // must match.
                var bytes = File.ReadAllBytes(source);

                // A source that another reader holds open is copied all the same.
                using (File.OpenRead(source))
                    await program.MigrateAsync("-pass", "qu\"ote; d");

                Assert.Contains("Starting migration", program.Output);
                Assert.DoesNotContain("not a database", program.Output);
                var copy = Path.Combine(program.TempDir, "ManicTime.sdf", "ManicTimeCore.db");
                Assert.Equal(bytes, File.ReadAllBytes(copy));
            }
        }

        [Theory]
        [InlineData("-pass", "qu\"\"ote; d")]
        [InlineData]
        public async Task Migrate_with_a_wrong_or_no_password_stops_before_anything_is_copied(params string[] args)
        {
            using (var program = new TestProgram())
            {
                var source = Path.Combine(program.DataDir, "ManicTime.sdf");
                new SourceDatabase(source, "qu\"ote; d").Dispose();

                Assert.NotEqual(0, await program.MigrateAsync(args));

                Assert.Contains("file is encrypted or is not a database", program.Output);
                // DataDir must still hold only the source.
                Assert.Equal(new[] { source }, Directory.GetFileSystemEntries(program.DataDir));
                Assert.False(Directory.Exists(program.TempDir));
            }
        }
    }
}
