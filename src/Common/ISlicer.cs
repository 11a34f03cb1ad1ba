/*
 * Splits a sequence into consecutive arrays of at most chunkSize items.
 */
using System.Collections.Generic;

namespace ZendeTo.Common
{
    public interface ISlicer
    {
        IEnumerable<T[]> Slice<T>(IEnumerable<T> collection, int chunkSize);
    }
}
