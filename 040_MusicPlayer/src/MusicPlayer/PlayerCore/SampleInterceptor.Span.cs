using System;
using System.Buffers;

namespace MusicPlayer.PlayerCore
{
    public partial class SampleInterceptor
    {
        /// <summary>
        /// The span form of Read that NAudio 3 asks for: the samples are read into a pooled array
        /// by the array form (which also reports them) and copied into the span.
        /// </summary>
        public int Read(Span<float> buffer)
        {
            float[] array = ArrayPool<float>.Shared.Rent(buffer.Length);
            try
            {
                int read = Read(array, 0, buffer.Length);
                array.AsSpan(0, read).CopyTo(buffer);
                return read;
            }
            finally
            {
                ArrayPool<float>.Shared.Return(array);
            }
        }
    }
}
