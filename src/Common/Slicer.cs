/*
 * Lazily splits a sequence into arrays of chunkSize items, with a shorter final array when the
 * count does not divide evenly.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZendeTo.Common
{
    public class Slicer : ISlicer
    {
        public IEnumerable<T[]> Slice<T>(IEnumerable<T> collection, int chunkSize)
        {
            var collectionSize = collection.Count();
            // 95 items with a chunk size of 40 give ceiling(2.375) = 3 slices of 40, 40 and 15;
            // empty input gives no slices; a chunk size of 0 throws on the first enumeration.
            var numberOfSlices = (int)Math.Ceiling(collectionSize * 1.0m / chunkSize);

            for (int slice = 0; slice < numberOfSlices; ++slice)
            {
                // The source is re-enumerated from the start for each slice, so it must yield the
                // same items every time.
                yield return collection.Skip(slice * chunkSize).Take(chunkSize).ToArray();
            }
        }
    }
}
