/*
 * Reduces a set of change records to a short, repeatable hex hash.
 */
using System.Collections.Generic;
using System.Linq;
using Lormetra.WhatsChanged.Core.Models;

namespace Lormetra.WhatsChanged.Core
{
    /// <summary>
    /// Вычисляет короткий стабильный хеш набора изменений.
    /// </summary>
    public static class DiffHash
    {
        /// <summary>
        /// Each record becomes key:id:primary:aggregated:description, and the records are joined
        /// with semicolons, so the record order changes the hash.
        /// </summary>
        public static string Compute(IEnumerable<ChangeRecord> changes)
            => Compute(string.Join(";", changes.Select(c => $"{c.DocumentKey}:{c.UniqueId}:{c.PrimaryType}:{c.AggregatedType}:{c.Description}")));

        /// <summary>
        /// Keeps the first 16 of the 64 hex characters of the SHA-256 digest.
        /// </summary>
        public static string Compute(string input)
            => HashHelper.Sha256Hex(input).Substring(0, 16);
    }
}
