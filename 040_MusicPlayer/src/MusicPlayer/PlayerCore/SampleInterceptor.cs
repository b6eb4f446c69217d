/*
 * Passes samples from a source provider through unchanged, while handing a callback one mono value
 * per frame. Read fills the caller's buffer from the source, then averages each frame's channels;
 * for example, stereo 0.4 and 0.2 give 0.3. The callback runs synchronously before Read returns,
 * so its cost adds to every read.
 */
using NAudio.Wave;
using System;

namespace MusicPlayer.PlayerCore
{
    public partial class SampleInterceptor : ISampleProvider
    {
        private readonly ISampleProvider _source;
        private readonly Action<float> _onSample;
        private readonly WaveFormat _waveFormat;

        public SampleInterceptor(ISampleProvider source, Action<float> onSample)
        {
            _source = source;
            _onSample = onSample;
            _waveFormat = source.WaveFormat;
        }

        public WaveFormat WaveFormat => _waveFormat;

        public int Read(float[] buffer, int offset, int count)
        {
            // Only the samples actually read are analysed; a read of 0 at the end of the stream
            // sends none.
            var read = _source.Read(buffer.AsSpan(offset, count));

            // サンプルを分析用に送る
            for (int i = 0; i < read; i += _waveFormat.Channels)
            {
                // モノラル変換
                float mono = 0;
                for (int ch = 0; ch < _waveFormat.Channels; ch++)
                {
                    mono += buffer[offset + i + ch];
                }
                mono /= _waveFormat.Channels;

                _onSample(mono);
            }

            return read;
        }
    }
}
