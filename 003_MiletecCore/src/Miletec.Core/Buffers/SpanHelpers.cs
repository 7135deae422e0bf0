/*
 * Views a struct used as inline storage as elements without copying: a read-only span over its
 * first length elements, or a writable reference to one element.
 */
using System;
using System.Runtime.CompilerServices;

namespace Miletec.Core.Buffers
{
    internal sealed class SpanHelpers
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static ReadOnlySpan<TElement> AsReadOnlySpan<TBuffer, TElement>(in TBuffer buffer, int length)
            => System.Runtime.InteropServices.MemoryMarshal.CreateReadOnlySpan(ref System.Runtime.CompilerServices.Unsafe.As<TBuffer, TElement>(ref System.Runtime.CompilerServices.Unsafe.AsRef(in buffer)), length);

        /// <summary>
        /// Nothing checks index here, so callers must keep it within the elements the buffer holds.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static ref TElement ElementAt<TBuffer, TElement>(ref TBuffer buffer, int index)
            => ref System.Runtime.CompilerServices.Unsafe.Add<TElement>(ref Unsafe.As<TBuffer, TElement>(ref buffer), index);
    }
}
