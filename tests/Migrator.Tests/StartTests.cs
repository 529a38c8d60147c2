using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace Migrator.Tests
{
    public class StartTests
    {
        [Theory]
        [InlineData("help")]
        [InlineData]
        public async Task Help_and_no_argument_show_how_to_run_the_program(params string[] args)
        {
            using (var program = new TestProgram())
            {
                Assert.Equal(0, await program.RunAsync(args));
                Assert.Contains("migrate", program.Output);
                Assert.Contains("-dataDir", program.Output);
                Assert.Contains("-sourceDatabaseFile", program.Output);
            }
        }

        [Fact]
        public async Task Migrate_without_a_source_database_stops_and_creates_nothing()
        {
            using (var program = new TestProgram())
            {
                await program.MigrateAsync();

                Assert.Contains("ManicTime.sdf is missing - nothing to migrate", program.Output);
                Assert.Empty(Directory.GetFileSystemEntries(program.DataDir));
                Assert.False(Directory.Exists(program.TempDir));
            }
        }
    }
}
