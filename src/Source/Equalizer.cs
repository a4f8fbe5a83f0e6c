/*
 * An eight-band peaking equalizer whose gains come from WPF sliders. InitEQ must run first: it
 * fixes each band's centre frequency and allocates a grid of filters, one per channel and band.
 * MainWindow then polls UpdateEQ once per drawn frame. UpdateEQ creates or retunes a band's
 * filters only when that band's slider value differs from the stored gain. MainWindow's capture
 * handler reads the filters directly to process samples.
 */
using NAudio.Dsp;
using System.Windows.Controls;

namespace Waveform
{
    internal sealed class Equalizer
    {
        /// <summary>
        /// Index of the last band whose gain changed in UpdateEQ; when several change in one pass,
        /// the highest index wins.
        /// </summary>
        public int bandIndex;

        public Slider[] eqControls;

        /// <summary>
        /// Indexed [channel, band]. An entry stays null until its band's slider first differs from
        /// 0, so readers must skip nulls.
        /// </summary>
        public BiQuadFilter[,] filters;

        private EQBand[] bands;
        private readonly int channels, sampleRate;

        public Equalizer(int channels, int sampleRate, Slider[] controls)
        {
            this.channels = channels;
            this.sampleRate = sampleRate;
            eqControls = controls;
        }

        public void InitEQ()
        {
            int band = 8, frequency = 50;
            bands = new EQBand[band];
            filters = new BiQuadFilter[channels, band];
            // Each band doubles the frequency, and band 4 first resets it to 600, giving 100, 200,
            // 400, 800, 1200, 2400, 4800 and 9600 Hz. Every gain starts at 0, matching sliders at
            // rest.
            for (int index = 0; index < band; index++)
            {
                if (index == 4)
                {
                    frequency = 600;
                }
                frequency *= 2;
                bands[index] = new EQBand
                {
                    BandWidth = 0.8f,
                    Frequency = frequency,
                    Gain = 0
                };
            }
        }

        public void UpdateEQ()
        {
            for (int index = 0; index < bands.Length; index++)
            {
                // A band is rebuilt only when its slider has moved, which keeps the per-frame poll
                // cheap. eqControls needs at least as many sliders as there are bands.
                if (bands[index].Gain != (float)eqControls[index].Value)
                {
                    bands[index].Gain = (float)eqControls[index].Value;
                    bandIndex = index;
                    var eq = bands[index];
                    for (int i = 0; i < channels; i++)
                    {
                        // The first change creates the filter; later changes retune the same
                        // object in place, so readers keep using the same instance.
                        if (filters[i, index] == null)
                        {
                            filters[i, index] = BiQuadFilter.PeakingEQ(sampleRate, eq.Frequency, eq.BandWidth, eq.Gain);
                        }
                        else
                        {
                            filters[i, index].SetPeakingEq(sampleRate, eq.Frequency, eq.BandWidth, eq.Gain);
                        }
                    }
                }
            }
        }

        private class EQBand
        {
            public float Frequency { get; set; }
            public float Gain { get; set; }
            public float BandWidth { get; set; }
        }
    }
}
