using System;
using System.Runtime.InteropServices;

namespace Lanvavia.MapPreviewMaker.Runtime
{
    /// <summary>
    /// Copies little-endian Pack=1 records from a byte array into a record array, in index order,
    /// so a two-dimensional array fills [0,0], [0,1] ... [1,0].
    /// </summary>
    internal static class RecordReader
    {
        public static T[] Read<T>(byte[] data, int offset) where T : struct
        {
            T[] records = new T[(data.Length - offset) / Marshal.SizeOf(typeof(T))];

            Copy(data, offset, records);

            return records;
        }

        public static void Copy(byte[] data, int offset, Array records)
        {
            GCHandle handle = GCHandle.Alloc(records, GCHandleType.Pinned);

            Marshal.Copy(data, offset, handle.AddrOfPinnedObject(), Marshal.SizeOf(records.GetType().GetElementType()) * records.Length);

            handle.Free();
        }
    }
}
