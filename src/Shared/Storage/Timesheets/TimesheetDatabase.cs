/*
 * Saves timesheets as documents. The constructor registers Timesheet's document configuration with
 * the database it is given. SaveAsync then hands each timesheet to CreateAsync and returns that
 * call's task.
 */
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.DocumentDb;

namespace Shared.Storage.Timesheets
{
    /// <summary>
    /// Stores each timesheet as its own document.
    /// </summary>
    public class TimesheetDatabase
    {
        private readonly DocumentDatabase documentDatabase;

        public TimesheetDatabase(DocumentDatabase documentDatabase)
        {
            this.documentDatabase = documentDatabase;
            documentDatabase.Configure(DocumentConfiguration.Create<Timesheet>());
        }

        public Task<Timesheet> SaveAsync(Timesheet timesheet, CancellationToken cancellationToken)
        {
            return documentDatabase.CreateAsync(timesheet, cancellationToken);
        }
    }
}
