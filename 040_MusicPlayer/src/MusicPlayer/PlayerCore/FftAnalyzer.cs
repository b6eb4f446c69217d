/*
 * Turns a stream of mono samples into a short array of smoothed, log-spaced levels for display.
 * AddSample writes into a 2048-slot ring buffer. GetSpectrum windows that whole buffer, runs a
 * forward FFT in place, picks one bin per bar on a logarithmic scale, converts it to decibels and
 * eases each bar against its previous value. The buffers and the per-bar history are fields, so
 * each GetSpectrum call also advances the smoothing state.
 */
using NAudio.Dsp;
using System;

namespace MusicPlayer.PlayerCore
{
    public class FftAnalyzer
    {
        private int _sampleBufferPos = 0;
        private readonly float[] _sampleBuffer = new float[2048];
        private readonly Complex[] _fftBuffer = new Complex[2048];
        /// <summary>
        /// _processedData and _previousData hold one value per bar, so a barCount above 32 indexes
        /// past their end.
        /// </summary>
        private readonly double[] _processedData = new double[32];
        private readonly double[] _previousData = new double[32];


        public void AddSample(float sample)
        {
            _sampleBuffer[_sampleBufferPos++] = sample;

            // サンプルの位置を巻き戻す
            if (_sampleBufferPos >= 2048)
            {
                _sampleBufferPos = 0;
            }
        }

        /// <summary>
        /// 周波数スペクトルを取得
        /// </summary>
        /// <param name="barCount">スペクトル表示範囲</param>
        public double[] GetSpectrum(int barCount = 32)
        {
            // 窓関数(ハミング窓)を適用
            for (int i = 0; i < 2048; i++)
            {
                float windowedValue = _sampleBuffer[i] * HammingWindow(i, 2048);
                _fftBuffer[i].X = windowedValue;
                _fftBuffer[i].Y = 0;
            }

            // FFTを適用する
            FastFourierTransform.FFT(true, (int)Math.Log(2048, 2.0), _fftBuffer);

            // スペクトル値を取得
            var spectrum = new double[barCount];
            for (int i = 0; i < barCount; i++)
            {
                // 対数周波数マッピングでFFTインデックスを計算
                int fftIndex = (int)(Math.Pow(2, (double)i / barCount * Math.Log(1024, 2.0)));
                fftIndex = Math.Min(fftIndex, 1023); // 範囲内に制限(1024-1)

                // 複素数の絶対値を計算（振幅）
                var complex = _fftBuffer[fftIndex];
                double magnitude = Math.Sqrt(complex.X * complex.X + complex.Y * complex.Y);

                // 対数スケールに変換
                double dB = 20 * Math.Log10(magnitude + 1e-10);

                // -80dBから0dBの範囲にマッピング
                double normalized = Math.Max(0, (dB + 80) / 80);

                // 時間軸での簡易スムージング
                if (normalized > _previousData[i])
                {
                    // A rising bar moves 20% of the way to the new level, so 0 toward 1 gives 0.2.
                    // A falling bar drops at most 5% per call, so 1.0 followed by silence gives
                    // 0.95.
                    _processedData[i] = normalized * (1 - 0.8) + _previousData[i] * 0.8;
                }
                else
                {
                    _processedData[i] = Math.Max(normalized, _previousData[i] * 0.95); // 落下速度を0.95に
                }

                _previousData[i] = _processedData[i];

                spectrum[i] = _processedData[i];
            }

            return spectrum;
        }

        /// <summary>
        /// FFT処理用の関数
        /// </summary>
        /// <param name="sampleIndex">処理範囲</param>
        /// <param name="fftSize">FFTサイズ</param>
        private float HammingWindow(int sampleIndex, int fftSize)
        {
            // Weight is 0.08 at both ends of the block and 1.0 at its middle.
            return (float)(0.54 - 0.46 * Math.Cos(2 * Math.PI * sampleIndex / (fftSize - 1)));
        }
    }
}
