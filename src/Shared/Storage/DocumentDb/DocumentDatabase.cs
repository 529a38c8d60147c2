using System.Threading;
using System.Threading.Tasks;

namespace Shared.Storage.DocumentDb
{
    /// <summary>
    /// Stores documents by type, as Configure describes each type; a type never configured is
    /// stored under its name, with its key from the sequence and no partition.
    /// </summary>
    public abstract class DocumentDatabase
    {
        /// <summary>
        /// A later configuration of the same type replaces the earlier one.
        /// </summary>
        public abstract void Configure<T>(DocumentConfiguration<T> configuration);

        /// <summary>
        /// Gives back the document as the before-save handlers returned it.
        /// </summary>
        public abstract Task<T> CreateAsync<T>(T document, CancellationToken cancellationToken);

        /// <summary>
        /// Replaces the document stored under the same key, or stores it if there is none; gives
        /// back the document as the before-save handlers returned it.
        /// </summary>
        public abstract Task<T> UpdateAsync<T>(T document, CancellationToken cancellationToken);
    }
}
