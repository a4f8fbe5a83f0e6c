/*
 * Main window of an audio processor. It captures input (the default input device for the
 * microphone option) and sends each 16-bit sample through two equalizers, an optional chain of up
 * to eight VST plugins and optional level effects. The result is recorded to a WAV file and queued
 * for a monitor output. Capture_DataAvailable does this on the capture thread and publishes the
 * processed bytes as stream. GenerateImage's DrawFrame, re-queued on the dispatcher, reads that
 * stream to draw a waveform bitmap and drive monitoring. The first click starts capture, then
 * drawing, then loads saved EQ values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using JalleVel.Dotnet;
using Jacobi.Vst.Host.Interop;
using Jacobi.Vst.Core;
using Jacobi.Vst.Core.Host;
using Jacobi.Vst.Core.Plugin;
using MicVS;
using NAudio.CoreAudioApi;
using NAudio.Dsp;
using NAudio.Wave.SampleProviders;
using NAudio.Wave;
using Microsoft.Win32;

namespace Waveform
{
    public partial class MainWindow : Window, IDisposable
    {
        private MMDevice currentDevice;

        // options/flags
        private bool audioPlayback;
        /// <summary>
        /// Set when the WaveOut output stops and is replaced.
        /// </summary>
        private bool audioChanged;
        /// <summary>
        /// True while the last drawn sample lay inside ±noiseGate, which opens the envelope in
        /// DrawFrame.
        /// </summary>
        private bool gateTrigger;
        private bool startedGenerate;
        /// <summary>
        /// Number of samples DrawFrame appends from each capture; Capture_DataAvailable keeps it
        /// between 512 and 1536.
        /// </summary>
        private int length;
        /// <summary>
        /// Gate threshold: samples whose magnitude is below it count as silence for the envelope.
        /// </summary>
        private float noiseGate;
        // drawing/painting
        private Pen pen;
        /// <summary>
        /// Disposed and cleared when the source changes or playback stops.
        /// </summary>
        private WaveFileReader reader;
        /// <summary>
        /// Latest processed capture buffer; Capture_DataAvailable replaces it and DrawFrame reads
        /// it.
        /// </summary>
        private WaveStream stream;
        private WaveOut output;
        private WasapiOut monitorOutput;
        private WaveFileWriter writer;
        private EnvelopeGenerator envelope;
        private SampleChannel sc;
        /// <summary>
        /// Rolling history of drawn samples; index always equals its count, marking where the
        /// newest data ends.
        /// </summary>
        private readonly List<float> samples = new();
        /// <summary>
        /// Stays closed until the first capture buffer is processed or microphone setup fails;
        /// GenerateImage blocks on it.
        /// </summary>
        private readonly ManualResetEvent wait = new(false);
        /// <summary>
        /// Guards writer between the capture thread, which writes samples, and the UI thread, which
        /// closes the file when recording stops.
        /// </summary>
        private readonly object writerLock = new();
        // normalize
        private float averageNormal;
        /// <summary>
        /// A sample whose buffer peak is above this value restarts the normalize hold timer.
        /// </summary>
        private float thresholdNormal = 0.2f;
        private bool ncFlag, limiterFlag;
        // audio processing
        private WasapiCapture capture;
        private bool set;
        /// <summary>
        /// Recreated on every capture with the full capture buffer length; GenerateImage sizes its
        /// float read buffer from it.
        /// </summary>
        private byte[] recordBuffer;
        /// <summary>
        /// Replaced by the input device's mix rate when microphone capture starts; each plugin
        /// receives it as its sample rate.
        /// </summary>
        private int captureRate = 16000;
        private int bytesRecorded;
        /// <summary>
        /// Queue feeding monitorOutput; when full it drops new data instead of growing.
        /// </summary>
        private BufferedWaveProvider bufferGated;
        /// <summary>
        /// Two equalizers applied in series to each sample.
        /// </summary>
        private readonly Equalizer[] EQs = new Equalizer[2];

        /// <summary>
        /// Largest magnitude of the current capture buffer once Capture_DataAvailable has adjusted
        /// it; it drives the noise, normalize and limiter effects.
        /// </summary>
        private float Peak { get; set; }
        private float Distance { get; set; }
        private float Percent { get; set; }
        /// <summary>
        /// Restarted for each loud sample; normalization applies while it reads no more than
        /// NormalRelease milliseconds.
        /// </summary>
        private Stopwatch Release { get; set; }
        private float Trough { get; set; }
        /// <summary>
        /// Normalize hold time in milliseconds, set from the release slider.
        /// </summary>
        private int NormalRelease { get; set; }
        private bool Normalize { get; set; }

        /// <summary>
        /// True while the normalize hold is active; DrawFrame then paints the status label red.
        /// </summary>
        private bool timeFlag;

        // available VST plugin(s)
        private Grid[] vstBox => new Grid[] { grid_plugin_1, grid_plugin_2, grid_plugin_3, grid_plugin_4, grid_plugin_5, grid_plugin_6, grid_plugin_7, grid_plugin_8 };
        /// <summary>
        /// Like the grid list above, this builds a new array on every read; both list the eight
        /// plugin slots in order.
        /// </summary>
        private CheckBox[] enabledBox => new CheckBox[] { check_1, check_2, check_3, check_4, check_5, check_6, check_7, check_8 };
        /// <summary>
        /// Parallel to PluginEnabled: slot i holds a loaded plugin or null, and a plugin runs only
        /// when its slot has a context and is enabled.
        /// </summary>
        public VstPluginContext[] PluginContext = new VstPluginContext[8];
        public bool[] PluginEnabled = new bool[8];

        /// <summary>
        /// Points per drawn frame; DrawFrame sets it to 1280 on every frame.
        /// </summary>
        private int drawCount = 30;
        private float width = 3f;
        /// <summary>
        /// sampleRate and channels size the equalizers at startup; channels is later overwritten
        /// with the input device's channel count when microphone capture starts.
        /// </summary>
        private uint sampleRate = 32000, channels = 2;
        /// <summary>
        /// Slider value that sizes length; it stays 0 until the slider moves, which gives the 512
        /// minimum.
        /// </summary>
        private float scale = 0f;

        private float attack = 0.1f;

        private bool AutoNormalize
        {
            get;
            set;
        }

        /// <summary>
        /// Values compared against option to choose the capture source.
        /// </summary>
        private sealed class OptionID
        {
            public const int System = -10;
            public const int Microphone = 0;
            public const int File = 1;
        }

        /// <summary>
        /// EULA runs before the XAML controls exist; UIInit then hides the controls and Init builds
        /// the equalizers.
        /// </summary>
        public MainWindow()
        {
            EULA();
            InitializeComponent();
            UIInit();
            Init();
        }

        private void Init()
        {
            options.SelectedIndex = 3;
            // Both equalizers use the default 2 channels and 32000 Hz, set before capture has read
            // the device format.
            EQs[0] = new Equalizer((int)channels, (int)sampleRate, new Slider[] { slider_band1, slider_band2, slider_band3, slider_band4, slider_band5, slider_band6, slider_band7, slider_band8 });
            EQs[1] = new Equalizer((int)channels, (int)sampleRate, new Slider[] { slider_band1_2, slider_band2_2, slider_band3_2, slider_band4_2, slider_band5_2, slider_band6_2, slider_band7_2, slider_band8_2 });

            // InitEQ has to run before any frame calls UpdateEQ.
            foreach (var item in EQs)
            {
                item.InitEQ();
            }
        }

        private void UIInit()
        {
            // Every slot starts hidden and only slot 1 is enabled; loading a plugin into a slot
            // enables the next one.
            foreach (var grid in vstBox)
            {
                grid.Visibility = Visibility.Hidden;
                if (grid.Name != grid_plugin_1.Name)
                {
                    grid.IsEnabled = false;
                }
            }

            image_logo.Visibility = Visibility.Visible;
            options_normalize.Visibility = Visibility.Hidden;
            text_info.Visibility = Visibility.Hidden;
            slider.Visibility = Visibility.Hidden;
            options.Visibility = Visibility.Hidden;
            text_width.Visibility = Visibility.Hidden;
            selection_width.Visibility = Visibility.Hidden;
            text_gate.Visibility = Visibility.Hidden;
            grid_bottom.Visibility = Visibility.Hidden;

            MMDeviceEnumerator devices = new();
            // The default endpoint is fetched on each pass, so currentDevice becomes the default
            // render device when at least one device is active and stays null otherwise.
            foreach (MMDevice device in devices.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active))
            {
                selection_devices.Items.Add(device);
                currentDevice = devices.GetDefaultAudioEndpoint(DataFlow.Render, Role.Console);
            }
        }

        private void EULA()
        {
            // Acceptance is kept under the current user's Software key as a "register" value that
            // defaults to false.
            var baseRegistry = Registry.CurrentUser.OpenSubKey("Software", true);
            var key = baseRegistry.CreateSubKey("JalleVel").CreateSubKey("farsight");
            // Only a value that parses as a boolean reaches the prompt. Answering Yes, or finding
            // the value already true, writes true so later starts skip the prompt.
            if (bool.TryParse(key.GetValue("register", false).ToString(), out bool value))
            {
                if (!value && MessageBox.Show("EULA\n\nThe end-user holds no responsiblity over the party this software was purchased from nor the party who designed this sofware regarding the functions of this program such as faults that can be claimed to damage other software on the user's hardware, the OS (operating system) of the user or the hardware this software runs on.\n\nIf this software was activated via a product key, the user also agrees not to proliferate the software key that was granted upon purchase of this software to other individuals. The key, if delivered upon purchase of this software, may be used only by the individual -- the solitary individual that purchased this software -- indefinitely and as many times, and on as many machines, as the user owns.\n\nDecompiling this software is by no means permitted.\n\nBy clicking \"Yes\", you agree to this EULA.", "License", MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    Application.Current.Shutdown();
                    return;
                }
                key.SetValue("register", true);
            }
            baseRegistry.Close();
        }

        protected virtual void Dispose(bool collect)
        {
            // Audio objects exist only after GenerateImage has started, so nothing is disposed
            // before the first click.
            if (startedGenerate)
            {
                pen?.Dispose();
                output?.Dispose();
                capture?.Dispose();
                stream?.Dispose();
            }
            if (collect)
            {
                GC.Collect();
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private void GenerateImage()
        {
            // Tells Dispose and On_Closing that the audio objects now exist.
            startedGenerate = true;
            bool playbackStart = true;
            gateTrigger = false;

            int index = 0;
            MemoryStream bmpStream = new();
            pen = new Pen(Color.White, width);

            // Blocks the UI thread until Capture_DataAvailable has produced one buffer or
            // AudioCapture has failed; each of those sets wait.
            wait.WaitOne();

            float[] buffer = new float[] { };
            output = new();
            // Created even without capture, because On_Closing stops it whenever startedGenerate
            // is set.
            monitorOutput = new(currentDevice, AudioClientShareMode.Shared, false, 0);
            if (capture != null)
            {
                // The monitor queue uses the capture format, since Capture_DataAvailable writes
                // processed samples back in that 16-bit layout.
                bufferGated = new BufferedWaveProvider(capture.WaveFormat);
                bufferGated.DiscardOnBufferOverflow = true;

                // Rates are counts of samples, that is seconds times the capture rate; at 48000 Hz
                // the attack is 0.81 × 48000 = 38880 samples.
                envelope = new EnvelopeGenerator
                {
                    SustainLevel = 1,
                    AttackRate = 0.81f * capture.WaveFormat.SampleRate,
                    DecayRate = 4.9f * capture.WaveFormat.SampleRate,
                    ReleaseRate = 0.8f * capture.WaveFormat.SampleRate
                };

                // recordBuffer has as many bytes as the capture buffer, which is at least as many
                // floats as one 16-bit capture yields.
                buffer = new float[recordBuffer.Length];
                sc = new SampleChannel(stream);
            }

            // Registering a dependency property with the same name on Window a second time throws,
            // so GenerateImage must run only once; the init flag in On_MouseDown ensures that.
            DependencyProperty property = DependencyProperty.Register("effect", typeof(float), typeof(Window));

            // Renders one frame and then queues itself again, so drawing repeats on the UI thread
            // for the window's lifetime.
            void DrawFrame()
            {
                label_status.Foreground = timeFlag ? System.Windows.Media.Brushes.Red : System.Windows.Media.Brushes.Black;

                // Polling here is how slider moves reach the filters the capture thread uses.
                foreach (var item in EQs)
                {
                    item.UpdateEQ();
                }
                using (Bitmap bmp = new((int)wave_image.Width, (int)wave_image.Height))
                {
                    using Graphics g = Graphics.FromImage(bmp);
                    // After a source change the history and reader are dropped, so old samples are
                    // not drawn next to new ones.
                    if (optionChanged)
                    {
                        if (reader != null)
                        {
                            reader.Dispose();
                            reader = null;
                        }

                        samples.Clear();
                        index = 0;
                        optionChanged = false;
                        drawCount = 30;
                    }

                    // Overrides the reset value above; every frame draws 1280 points.
                    drawCount = 1280;
                    if (option == OptionID.Microphone)
                    {
                        if (stream != null && stream.Length != 0)
                        {
                            // A new reader is made each frame because every capture replaces
                            // stream.
                            sc = new SampleChannel(stream);

                            if (audioPlayback)
                            {
                                // The monitor output is rebuilt on first use, after a gate change
                                // or after a device choice; the flags are then cleared, so each
                                // change rebuilds it once.
                                if (playbackStart || changedGate || updateDevice)
                                {
                                    monitorOutput.Dispose();
                                    monitorOutput = new(currentDevice, AudioClientShareMode.Shared, false, 0);
                                    monitorOutput.Init(bufferGated);
                                    playbackStart = false;
                                    changedGate = false;
                                    updateDevice = false;
                                }
                                if (monitorOutput.PlaybackState != PlaybackState.Playing)
                                {
                                    monitorOutput.Play();
                                }
                            }
                            else
                            {
                                if (monitorOutput.PlaybackState != PlaybackState.Stopped)
                                {
                                    monitorOutput.Stop();
                                }
                            }

                            sc.Read(buffer, 0, buffer.Length);
                            // Only the first length samples read are kept for drawing; the same
                            // capture set length.
                            for (int i = 0; i < length; i++)
                            {
                                samples.Add(buffer[i]);
                                index++;
                            }
                        }
                    }

                    float height = (float)wave_image.Height / 2;
                    float width = (float)wave_image.Width / drawCount;
                    PointF[] points = new PointF[drawCount];
                    byte[] bytes = new byte[drawCount];

                    // Drawing waits until more than one frame of history exists, so index + i - 1
                    // never falls below zero.
                    if (samples.Count() > drawCount)
                    {
                        // i runs from -drawCount to -1, so y = i + drawCount walks the newest
                        // drawCount samples from 0 to drawCount - 1, oldest first.
                        for (int i = drawCount * -1; i < 0; i++)
                        {
                            _ = samples[(index + i) - 1];
                            float x = samples[index + i];
                            int y = i + drawCount;

                            // With the gate on and the envelope not releasing, a sample inside
                            // ±noiseGate opens the envelope. The drawn value is then scaled by 1
                            // minus the envelope output, so a full envelope flattens it.
                            if (gate && envelope.State != EnvelopeGenerator.EnvelopeState.Release)
                            {
                                gateTrigger = x < noiseGate && x > noiseGate * -1f;
                                envelope.Gate(gateTrigger);
                                x *= (envelope.Process() * -1) + 1;
                            }

                            // Samples in -1..1 span the full image height, with 0 on the centre
                            // line.
                            points[y] = new PointF(width * y, (height * x) + height);
                            // Filled points are marked as line segments; points not yet filled
                            // keep type 0.
                            bytes[y] = 1;

                            // The path is drawn at the first step, then at each step whose
                            // distance from the end is below length, or below a third of length
                            // when scale is at least 0.3. With length 512 and scale 0.2 that is i
                            // = -1280 and i = -511 to -1.
                            if ((i * -1 % drawCount) / ((length == 0 ? drawCount : length) / (scale >= 0.3f ? 3 : 1)) == 0)
                            {
                                g.DrawPath(pen, new GraphicsPath(points, bytes));
                            }
                        }
                    }

                    // Keeps history bounded: beyond 3840 samples the second block of 1280 is
                    // removed, and index moves back by the same amount.
                    if (samples.Count() > drawCount * 3)
                    {
                        samples.RemoveRange(drawCount, drawCount);
                        index -= drawCount;
                    }

                    bmpStream.SetLength(0);
                    // Encoding to BMP in memory hands the GDI+ bitmap to WPF; OnLoad reads the
                    // pixels immediately, so the stream can be cleared and reused next frame.
                    bmp.Save(bmpStream, System.Drawing.Imaging.ImageFormat.Bmp);
                    bmpStream.Position = 0;
                    System.Windows.Media.Imaging.BitmapSource source = System.Windows.Media.Imaging.BitmapFrame.Create(
                        bmpStream, System.Windows.Media.Imaging.BitmapCreateOptions.None, System.Windows.Media.Imaging.BitmapCacheOption.OnLoad
                    );
                    bmpStream.Flush();
                    // Blur is applied only while the controls are shown.
                    System.Windows.Media.Effects.BlurEffect blur = new()
                    {
                        Radius = visible ? 3 : 0
                    };
                    blur.SetValue(property, 4f);

                    wave_image.Source = source;
                    wave_image.Effect = blur;
                }
                // Queues the next frame before this one's work is handed back to the dispatcher.
                wave_image.Dispatcher.BeginInvoke(new Action(DrawFrame), System.Windows.Threading.DispatcherPriority.Input);
            }
            // Starts the drawing loop; GenerateImage returns right after.
            wave_image.Dispatcher.BeginInvoke(new Action(DrawFrame), System.Windows.Threading.DispatcherPriority.Input);
        }

        /// <summary>
        /// Replaces the finished WaveOut with a fresh one and flags audioChanged.
        /// </summary>
        private void Output_PlaybackStopped(object sender, StoppedEventArgs e)
        {
            if (reader != null)
            {
                reader.Flush();
                reader.Dispose();
            }
            output.Dispose();
            output = new WaveOut();
            audioChanged = true;
        }

        /// <summary>
        /// Creates the capture for the current option. Option -1 leaves without touching capture.
        /// </summary>
        private void AudioCapture()
        {
            switch (option)
            {
                case OptionID.System:
                    capture = new WasapiLoopbackCapture();
                    break;

                case -1:
                    return;

                case OptionID.Microphone:
                    try
                    {
                        capture = new WasapiCapture(WasapiCapture.GetDefaultCaptureDevice());
                        // The device's mix rate and channel count replace captureRate and
                        // channels, and the capture is set to 16-bit PCM at that rate, the layout
                        // Capture_DataAvailable decodes.
                        captureRate = WasapiCapture.GetDefaultCaptureDevice().AudioClient.MixFormat.SampleRate;
                        channels = (uint)WasapiCapture.GetDefaultCaptureDevice().AudioClient.MixFormat.Channels;
                        capture.WaveFormat = new WaveFormat(captureRate, (int)channels);
                        capture.ShareMode = AudioClientShareMode.Shared;
                        capture.DataAvailable += Capture_DataAvailable;
                    }
                    catch
                    {
                        MessageBox.Show("No default input device was detected. If this is error, connect one and restart this program");
                        // Releases GenerateImage's wait even though no buffer will ever arrive.
                        wait.Set();
                    }
                    break;
            }

            // Every source other than the microphone is stopped here, so only microphone capture
            // starts recording.
            if (option != OptionID.Microphone)
            {
                capture?.StopRecording();
                return;
            }

            capture?.StartRecording();
        }

        private float Lerp(float value, float weight) => value * weight;

        /// <summary>
        /// Runs on the capture thread for each delivered buffer. It measures the buffer's level,
        /// processes each 16-bit sample, writes it to the recording and monitor queue, and
        /// publishes the processed bytes as stream for DrawFrame.
        /// </summary>
        private void Capture_DataAvailable(object sender, WaveInEventArgs e)
        {
            byte[] buffer = e.Buffer;
            // Cleaning up buffer
            buffer = buffer.Take(e.BytesRecorded).ToArray();
            byte[] bufferGated = new byte[e.BytesRecorded];
            // Only its length is used, by GenerateImage.
            recordBuffer = new byte[e.Buffer.Length];
            // Sized in bytes, which is twice the sample count for 16-bit input; the read below
            // trims it to the samples actually produced.
            float[] bufferAsFloat = new float[e.BytesRecorded];
            using (var rawStream = new RawSourceWaveStream(buffer, 0, buffer.Length, capture.WaveFormat))
            {
                int samplesRead = rawStream.ToSampleProvider().Read(bufferAsFloat, 0, bufferAsFloat.Length);
                bufferAsFloat = bufferAsFloat.Take(samplesRead).ToArray();

                try
                {
                    // An empty buffer makes Min throw, and the catch then skips the whole buffer.
                    Trough = (float)Math.Round(bufferAsFloat.Min(), 3);
                    Peak = (float)Math.Round(bufferAsFloat.Max(), 3);
                    if (Peak > 1f)
                    {
                        Peak = 0.99f;
                    }
                    else if (Peak < -1f)
                    {
                        Peak = -0.99f;
                    }
                    else if (Peak == 0)
                    {
                        // A zero peak becomes 0.001, so the later division by Peak in
                        // normalization never divides by zero.
                        Peak = 0.001f;
                    }
                    else if (Peak == 0)
                    {
                        Peak = 0.001f;
                    }
                }
                catch (Exception) { return; }
                // Steps two bytes at a time; each pair is one little-endian 16-bit sample.
                for (int i = 0; i < buffer.Length; i += 2)
                {
                    // Bytes 0x00 and 0x40 form 16384, which becomes 0.5. With the gate on, the
                    // sample is also scaled by 1 minus the envelope output.
                    float sample = (((short)((buffer[i + 1] << 8) | buffer[i]) / 32768f) * (gate ? ((envelope.Process() * -1) + 1) : 1));
                    float processingSample = 0f;

                    // sample carries each filter's output forward, so the second equalizer works
                    // on the first one's result. Only channel 0 filters are used, and they are
                    // applied to every sample.
                    foreach (var Effect in EQs)
                    {
                        processingSample = sample;
                        for (int n = 0; n < Effect.filters.GetLength(1); n++)
                        {
                            if (Effect.filters[0, n] != null)
                            {
                                processingSample = Effect.filters[0, n].Transform(sample);
                                sample = processingSample;
                            }
                        }
                    }

                    // The plugin chain runs only when at least one slot is enabled; VSTProcess
                    // returns a single value.
                    if (!PluginEnabled.All(t => !t))
                    {
                        processingSample = VSTProcess(processingSample).Average();
                    }
                    // Peak becomes the buffer's largest magnitude: a Trough of -0.6 and Peak of
                    // 0.4 give 0.6. Repeating this for each sample keeps the same value.
                    Peak = new float[] { Peak, Math.Abs(Trough) }.Max();
                    if (ncFlag)
                    {
                        // Distance - 1 equals -Peak, so the sample is scaled by the buffer peak.
                        // At peak 0.2 it keeps a fifth of its level, so quiet buffers are pushed
                        // down most.
                        Distance = 1f - Math.Abs(Peak);
                        processingSample *= Math.Abs(Distance - 1);
                    }

                    if (Normalize)
                    {
                        // Each sample from a buffer louder than the threshold restarts the hold
                        // timer.
                        AutoNormalize = Peak > thresholdNormal;

                        if (AutoNormalize)
                        {
                            Release = Stopwatch.StartNew();
                        }
                    }

                    // The null-conditional comparison is false while Release is unset, and the
                    // result also colours the status label. The check does not read Normalize, so
                    // a running timer keeps normalizing until the hold runs out.
                    if (timeFlag = Release?.Elapsed.TotalMilliseconds <= NormalRelease && Release != null)
                    {
                        // Normalize
                        Distance = 1f - Math.Abs(Peak);
                        // The gain is sqrt((1 - Peak) / Peak): peak 0.5 leaves the sample alone,
                        // 0.2 doubles it and 0.8 halves it.
                        Percent = Distance / Peak;
                        float product = processingSample * (float)Math.Sqrt(Percent);
                        // Results beyond ±0.9 are pushed to full scale before the final clamp.
                        if (product >= 0.9f)
                        {
                            product = 1f;
                        }
                        if (product <= -0.9f)
                        {
                            product = -1f;
                        }
                        processingSample = product;
                    }

                    if (limiterFlag)
                    {
                        // Both polarities are scaled by 1 - Peak, so a buffer peaking at 0.9 keeps
                        // a tenth of its level.
                        Distance = Math.Abs(Peak - 1);
                        if (processingSample > 0f)
                        {
                            processingSample *= Distance;
                        }
                        else
                        {
                            processingSample *= Distance;
                        }
                    }
                    // end of normalizing

                    Clamp(-0.99f, 0.99f, ref processingSample);

                    // update buffers
                    lock (writerLock)
                    {
                        // The UI thread closes the writer when recording stops, hence the lock. A
                        // file is opened on the first sample after recording starts.
                        if (record && option == OptionID.Microphone)
                        {
                            if (writer == null)
                            {
                                InitWriter();
                            }
                            // WaveFileWriter.WriteSample converts the float to the writer's 16-bit
                            // format.
                            writer.WriteSample(processingSample);
                        }
                    }

                    // Scaling to Int32 and keeping bits 16–23 and 24–31 gives the low and high
                    // bytes of a 16-bit sample: 0.5 yields 0xFF, 0x3F, which is 16383.
                    byte[] values = new byte[]
                    {
                        (byte)(((int)(processingSample * Int32.MaxValue)) >> 16),
                        (byte)(((int)(processingSample * Int32.MaxValue)) >> 24),
                    };

                    // Processed bytes take the input's offsets, so stream keeps the capture
                    // layout.
                    bufferGated[i] = values[0];
                    bufferGated[i + 1] = values[1];

                    if (audioPlayback)
                    {
                        // Monitor samples are queued only while monitoring is on.
                        this.bufferGated.AddSamples(values, 0, values.Length);
                        this.bufferGated.BufferLength = 2;
                    }
                }

                bytesRecorded = e.BytesRecorded;
                // Clamped to 512..1536: 3840 bytes at scale 0.2 give 768, and the default scale of
                // 0 gives 512.
                length = (int)Math.Min(Math.Max(e.BytesRecorded * scale, 512), 1536);
                // Publishes this buffer for the next frame; the previous stream is simply
                // replaced.
                stream = new RawSourceWaveStream(bufferGated, 0, bufferGated.Length, capture.WaveFormat);
                // Only the first buffer releases GenerateImage; set keeps later buffers from
                // touching wait.
                if (!set)
                {
                    wait.Set();
                    set = true;
                }
            }
        }

        /// <summary>
        /// Limits sample to [floor, ceiling] in place; if floor is above ceiling, floor wins.
        /// </summary>
        private void Clamp(float floor, float ceiling, ref float sample)
        {
            if (sample > ceiling)
            {
                sample = ceiling;
            }
            if (sample < floor)
            {
                sample = floor;
            }
        }

        /// <summary>
        /// Returns 0 while the envelope is idle. Otherwise it reads from the current sample channel
        /// and scales each sample by the envelope's next output, advancing the envelope once per
        /// sample.
        /// </summary>
        private int Read(float[] buffer, int offset, int count)
        {
            if (envelope.State == EnvelopeGenerator.EnvelopeState.Idle)
            {
                return 0;
            }
            int samplesRead = sc.Read(buffer, offset, count);
            for (int n = 0; n < samplesRead; n++)
            {
                buffer[offset++] *= envelope.Process();
            }
            return samplesRead;
        }

        /// <summary>
        /// Builds a 44-byte RIFF/WAVE header followed by rawInput. The size and rate fields come
        /// from sampleRate and channels, not from rawInput: at 32000 Hz, 2 channels and
        /// bytesPerSample 1, the RIFF size is 64036, the byte rate 64000 and the data size 32000.
        /// </summary>
        private byte[] WavFormatBuffer(byte[] rawInput = null)
        {
            ushort bytesPerSample = 1;
            byte[] wavBuffer = new byte[44 + rawInput.Length];
            BinaryWriter wavWriter = new(new MemoryStream(wavBuffer, 0, wavBuffer.Length));
            wavWriter.Write(System.Text.Encoding.ASCII.GetBytes("RIFF"));
            wavWriter.Write(36u + sampleRate * channels * bytesPerSample);
            wavWriter.Write(System.Text.Encoding.ASCII.GetBytes("WAVE"));
            wavWriter.Write(System.Text.Encoding.ASCII.GetBytes("fmt "));
            wavWriter.Write(16);
            wavWriter.Write((ushort)1);
            wavWriter.Write((ushort)channels);
            wavWriter.Write(sampleRate);
            wavWriter.Write(sampleRate * bytesPerSample * channels);
            wavWriter.Write((ushort)4);
            wavWriter.Write((ushort)16);
            wavWriter.Write(System.Text.Encoding.ASCII.GetBytes("data"));
            wavWriter.Write(sampleRate * bytesPerSample);
            wavWriter.Write(rawInput);
            return wavBuffer;
        }

        /// <summary>
        /// True while the controls are shown; each click flips it.
        /// </summary>
        private bool visible;
        /// <summary>
        /// Makes capture, drawing and the settings load start on the first click only.
        /// </summary>
        private bool init;

        private void On_ChangeValue(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The 0.01 floor keeps scale above zero; length still has its own 512 minimum.
            scale = (float)Math.Max(0.01, e.NewValue);
        }

        private void On_MouseDown(object target, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Each click toggles the control overlay; plugin grids appear only when the global VST
            // option is on.
            rectangle_container.Fill = System.Windows.Media.Brushes.Black;
            visible = !visible;

            foreach (var grid in vstBox)
            {
                if (!visible)
                {
                    grid.Visibility = Visibility.Hidden;
                }
                else
                {
                    if (globalVstFlag)
                    {
                        grid.Visibility = Visibility.Visible;
                    }
                }
            }
            grid_copyright.Visibility = Visibility.Hidden;
            image_logo.Visibility = Visibility.Hidden;

            options_normalize.Visibility = visible ? Visibility.Visible : Visibility.Hidden;
            // Normalize options appear only while normalization is enabled.
            if (!Normalize)
            {
                options_normalize.Visibility = Visibility.Hidden;
            }
            text_info.Visibility = visible ? Visibility.Visible : Visibility.Hidden;
            slider.Visibility = visible ? Visibility.Visible : Visibility.Hidden;
            options.Visibility = visible ? Visibility.Visible : Visibility.Hidden;
            text_width.Visibility = visible ? Visibility.Visible : Visibility.Hidden;
            selection_width.Visibility = visible ? Visibility.Visible : Visibility.Hidden;
            text_gate.Visibility = visible ? Visibility.Visible : Visibility.Hidden;
            grid_bottom.Visibility = visible ? Visibility.Visible : Visibility.Hidden;
            text_click.Visibility = Visibility.Hidden;

            // AudioCapture must come first: GenerateImage blocks until capture delivers a buffer
            // or fails, and it reads the capture format.
            if (!init)
            {
                AudioCapture();
                GenerateImage();
                ProcessValues(true);
                init = true;
            }
        }

        private bool optionChanged;
        /// <summary>
        /// option is compared with OptionID values; oldOption is kept alongside it.
        /// </summary>
        private int option, oldOption;
        /// <summary>
        /// Forces DrawFrame to rebuild the monitor output.
        /// </summary>
        private bool changedGate;
        private bool gate;

        private void options_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Pen width comes from the item text after its first space, or the whole text if there is
        /// none; text that does not parse sets width to 0.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string size = selection_width.SelectedItem.ToString();
            _ = float.TryParse(size[(size.IndexOf(' ') + 1)..], out width);

            pen = new Pen(Color.White, width);
        }

        private void On_MonitorChecked(object sender, RoutedEventArgs e)
        {
            // Checking and unchecking both copy the box's current state.
            audioPlayback = playback_option.IsChecked.Value;
        }

        private void On_MonitorUnchecked(object sender, RoutedEventArgs e)
        {
            audioPlayback = playback_option.IsChecked.Value;
        }

        /// <summary>
        /// Mutes every active render endpoint whose string form matches currentDevice's.
        /// </summary>
        private void MuteOnEnabled()
        {
            MMDeviceEnumerator enumerator = new();
            foreach (MMDevice device in enumerator.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active))
            {
                if ($"{device}" == $"{currentDevice}")
                {
                    device.AudioEndpointVolume.Mute = true;
                }
            }
        }

        /// <summary>
        /// Toggled by the record button; the capture thread reads it under writerLock.
        /// </summary>
        private bool record;
        private string name;

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            record = !record;
            button_record.Content = record ? "Stop" : "Record";
            lock (writerLock)
            {
                // Closing under the lock keeps the capture thread from writing to a closed file;
                // the next recording starts a new file.
                if (!record && writer != null)
                {
                    writer.Flush();
                    writer.Close();
                    writer = null;
                }
            }
        }

        private void InitWriter()
        {
            DateTime dateTime = DateTime.Now;
            // Uses the local date and time with '/' and ':' replaced, since Windows file names
            // cannot contain them; the file lands in the working directory.
            name = "Recorded-on_" + $"{dateTime}".Replace('/', '-').Replace(':', '-') + ".wav";

            // Takes the capture format, so a capture must exist before recording.
            writer = new WaveFileWriter(name, capture.WaveFormat);
        }

        private void On_Closing(object target, EventArgs e)
        {
            // Saves the first equalizer's slider values before the audio is torn down.
            ProcessValues(false);

            if (capture != null)
            {
                capture.StopRecording();
                capture.Dispose();
            }
            // monitorOutput exists once GenerateImage has started.
            if (startedGenerate)
            {
                monitorOutput.Stop();
                monitorOutput.Dispose();
            }
            // Only an open recording needs closing here; stopping with the record button already
            // closed the writer.
            if (writer != null && record)
            {
                writer.Flush();
                writer.Dispose();
                writer = null;
            }
            Dispose();
        }

        private void button_reset_Click(object sender, RoutedEventArgs e)
        {
            // Zeroing the sliders is enough: on the next frame UpdateEQ retunes each band whose
            // gain was not 0 to 0 dB.
            foreach (var item in EQs)
            {
                for (int i1 = 0; i1 < item.eqControls.Length; i1++)
                {
                    item.eqControls[i1].Value = 0;
                }
            }
        }

        private bool updateDevice;

        /// <summary>
        /// updateDevice makes DrawFrame rebuild the monitor output on the newly chosen device.
        /// </summary>
        private void selection_devices_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            currentDevice = (MMDevice)selection_devices.SelectedItem;
            updateDevice = true;
        }

        private void window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Saves (load false) or restores (load true) the first equalizer's eight slider values in
        /// the "EQ" block of the "settings" store; the second equalizer is not stored. The store is
        /// written back on every call, loads included.
        /// </summary>
        private void ProcessValues(bool load = true)
        {
            DataStore settings = new("settings");
            bool created = !settings.BlockExists("EQ");
            Block eq;
            if (created)
            {
                eq = settings.NewBlock(new string[] { "eq1", "eq2", "eq3", "eq4", "eq5", "eq6", "eq7", "eq8" }, "EQ");
            }
            else
            {
                eq = settings.GetBlock("EQ");
            }

            if (!load)
            {
                Equalizer eq1 = EQs[0];
                eq.WriteValue("eq1", eq1.eqControls[0].Value.ToString());
                eq.WriteValue("eq2", eq1.eqControls[1].Value.ToString());
                eq.WriteValue("eq3", eq1.eqControls[2].Value.ToString());
                eq.WriteValue("eq4", eq1.eqControls[3].Value.ToString());
                eq.WriteValue("eq5", eq1.eqControls[4].Value.ToString());
                eq.WriteValue("eq6", eq1.eqControls[5].Value.ToString());
                eq.WriteValue("eq7", eq1.eqControls[6].Value.ToString());
                eq.WriteValue("eq8", eq1.eqControls[7].Value.ToString());
            }
            else
            {
                // Only a block that already existed is read back; one created just now is left for
                // the next save to fill.
                if (!created)
                {
                    Equalizer eq1 = EQs[0];
                    eq1.eqControls[0].Value = float.Parse(eq.GetValue("eq1"));
                    eq1.eqControls[1].Value = float.Parse(eq.GetValue("eq2"));
                    eq1.eqControls[2].Value = float.Parse(eq.GetValue("eq3"));
                    eq1.eqControls[3].Value = float.Parse(eq.GetValue("eq4"));
                    eq1.eqControls[4].Value = float.Parse(eq.GetValue("eq5"));
                    eq1.eqControls[5].Value = float.Parse(eq.GetValue("eq6"));
                    eq1.eqControls[6].Value = float.Parse(eq.GetValue("eq7"));
                    eq1.eqControls[7].Value = float.Parse(eq.GetValue("eq8"));
                }
            }

            settings.WriteToFile();
        }

        /// <summary>
        /// Runs one sample through each enabled slot in order. Each plugin receives the previous
        /// one's averaged output, and the result comes back as a one-element array.
        /// </summary>
        private float[] VSTProcess(float inSample)
        {
            float[] values = new float[2];

            var inBuffer = inSample;

            for (int index = 0; index < PluginContext.Length; index++)
            {
                var PluginContext = this.PluginContext[index];

                if (PluginContext != null)
                {
                    // Each loaded plugin, enabled or not, is switched on or off to match its
                    // checkbox on every sample.
                    PluginContext.PluginCommandStub.Commands.MainsChanged(PluginEnabled[index]);
                }

                if (PluginContext != null && PluginEnabled[index])
                {
                    try
                    {
                        // Plugins without replacing-process support are skipped with a warning,
                        // leaving the sample as it was.
                        if (PluginContext.PluginInfo != null && (PluginContext.PluginInfo.Flags & VstPluginFlags.CanReplacing) == 0)
                        {
                            MessageBox.Show(this, "This plugin does not process any audio.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                            continue;
                        }

                        int inCount = PluginContext.PluginInfo.AudioInputCount;
                        int outCount = PluginContext.PluginInfo.AudioOutputCount;

                        #region Buffer preparation + Processing Vst Plugin
                        // One-sample blocks; block size and sample rate are resent before every
                        // call.
                        int blockSize = 1;

                        using var inBufferManager = new VstAudioBufferManager(inCount, blockSize);
                        {
                            using var outBufferManager = new VstAudioBufferManager(outCount, blockSize);
                            {
                                // Every input channel receives the same sample.
                                foreach (var buffer in inBufferManager.Buffers)
                                {
                                    buffer.AsSpan()[0] = inBuffer;
                                }

                                PluginContext.PluginCommandStub.Commands.SetBlockSize(blockSize);
                                PluginContext.PluginCommandStub.Commands.SetSampleRate(captureRate);

                                var inVstBuffs = inBufferManager.Buffers.ToArray();
                                var outVstBuffs = outBufferManager.Buffers.ToArray();

                                PluginContext.PluginCommandStub.Commands.StartProcess();
                                PluginContext.PluginCommandStub.Commands.ProcessReplacing(inVstBuffs, outVstBuffs);
                                PluginContext.PluginCommandStub.Commands.StopProcess();

                                int i = 0;
                                values = new float[outCount];
                                // The average is recomputed as each output fills values, so after
                                // the last channel inBuffer is the mean of all outputs; for
                                // example 0.2 and 0.4 give 0.3. With no outputs the sample passes
                                // on unchanged.
                                foreach (VstAudioBuffer item in outBufferManager.Buffers)
                                {
                                    var outBuffer = item.AsSpan();
                                    values[i++] = outBuffer[0];
                                    inBuffer = values.Average();
                                }
                            }
                        }
                        #endregion
                    }
                    catch (Exception x)
                    {
                        // Answering No moves on to the next slot with the sample as it stood.
                        if (MessageBox.Show(x.ToString() + "\n\nClose program?", "Error", MessageBoxButton.YesNo, MessageBoxImage.Error) == MessageBoxResult.Yes)
                        {
                            // Close on the window's thread; rethrowing stops the capture thread
                            Dispatcher.BeginInvoke(new Action(Close));
                            throw;
                        }
                    }
                }
            }

            return new float[] { inBuffer };
        }

        /// <summary>
        /// Block version of the chain. For each enabled slot the bytes are decoded with the capture
        /// format into floats for every input channel and processed with the plugin switched on
        /// only for this call. The output is then re-encoded at two bytes per even output index,
        /// and later output channels overwrite earlier ones.
        /// </summary>
        private void VSTProcess(byte[] inBuffer, out byte[] outBuffer)
        {
            var modifiedBuffer = inBuffer;
            for (int index = 0; index < PluginContext.Length; index++)
            {
                var PluginContext = this.PluginContext[index];
                if (PluginContext != null && PluginEnabled[index])
                {
                    try
                    {
                        if (PluginContext.PluginInfo != null && (PluginContext.PluginInfo.Flags & VstPluginFlags.CanReplacing) == 0)
                        {
                            MessageBox.Show(this, "This plugin does not process any audio.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                            continue;
                        }

                        int inCount = PluginContext.PluginInfo.AudioInputCount;
                        int outCount = PluginContext.PluginInfo.AudioOutputCount;

                        #region Buffer preparation + Processing Vst Plugin
                        // Block length equals the byte count, which for 16-bit input is twice the
                        // number of decoded samples.
                        int blockSize = inBuffer.Length;

                        using var inBufferManager = new VstAudioBufferManager(inCount, blockSize);
                        {
                            using var outBufferManager = new VstAudioBufferManager(outCount, blockSize);
                            {
                                foreach (var buffer in inBufferManager.Buffers)
                                {
                                    var inBuffer2 = buffer.AsSpan();
                                    var processedBuffer = new float[inBuffer.Length];
                                    new RawSourceWaveStream(inBuffer, 0, inBuffer.Length, capture.WaveFormat).ToSampleProvider().Read(processedBuffer, 0, processedBuffer.Length);
                                    for (int i = 0; i < blockSize; i++)
                                    {
                                        inBuffer2[i] = processedBuffer[i];
                                    }
                                }

                                PluginContext.PluginCommandStub.Commands.SetBlockSize(blockSize);
                                PluginContext.PluginCommandStub.Commands.SetSampleRate(captureRate);

                                var inVstBuffs = inBufferManager.Buffers.ToArray();
                                var outVstBuffs = outBufferManager.Buffers.ToArray();

                                PluginContext.PluginCommandStub.Commands.MainsChanged(true);
                                PluginContext.PluginCommandStub.Commands.StartProcess();
                                PluginContext.PluginCommandStub.Commands.ProcessReplacing(inVstBuffs, outVstBuffs);
                                PluginContext.PluginCommandStub.Commands.StopProcess();
                                PluginContext.PluginCommandStub.Commands.MainsChanged(false);

                                modifiedBuffer = new byte[blockSize];
                                foreach (VstAudioBuffer item in outBufferManager.Buffers)
                                {
                                    var outSpan = item.AsSpan();
                                    // Only even indices are written, two bytes each, so every
                                    // other output float fills one 16-bit slot.
                                    for (int i = 0; i < blockSize - 1; i++)
                                    {
                                        byte[] values = new byte[]
                                        {
                                            (byte)((int)((outSpan[i]) * Int32.MaxValue) >> 16),
                                            (byte)((int)((outSpan[i]) * Int32.MaxValue) >> 24),
                                        };
                                        if (i % 2 == 0)
                                        {
                                            modifiedBuffer[i] = values[0];
                                            modifiedBuffer[i + 1] = values[1];
                                        }
                                    }
                                }

                                // The converted bytes feed the next slot only if some output
                                // sample differs from its input and is non-zero.
                                bool found = false;
                                for (int i = 0; i < inVstBuffs.Length && i < outVstBuffs.Length; i++)
                                {
                                    for (int n = 0; n < blockSize; n++)
                                    {
                                        if (inVstBuffs[i][n] != outVstBuffs[i][n] && outVstBuffs[i][n] != 0)
                                        {
                                            inBuffer = outBuffer = modifiedBuffer;
                                            found = true;
                                        }
                                        if (found)
                                        {
                                            break;
                                        }
                                    }
                                    if (found)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                        #endregion
                    }
                    catch (Exception x)
                    {
                        if (MessageBox.Show(x.ToString() + "\n\nClose program?", "Error", MessageBoxButton.YesNo, MessageBoxImage.Error) == MessageBoxResult.Yes)
                        {
                            // Close on the window's thread; rethrowing stops the capture thread
                            Dispatcher.BeginInvoke(new Action(Close));
                            throw;
                        }
                    }
                }
            }

            // If any plugin reached conversion, the last converted buffer is returned; otherwise
            // the input array itself.
            outBuffer = modifiedBuffer;
        }

        private void On_RemoveClick(object sender, RoutedEventArgs e)
        {
            // The slot is the 1-based number after the last '_' in the button name, so "_3" clears
            // index 2. A name without a number parses as 0 and is ignored.
            string name = ((Button)e.Source).Name;
            _ = int.TryParse(name[(name.LastIndexOf('_') + 1)..], out int index);
            index--;

            if (index >= 0 && index < PluginContext.Length)
            {
                if (PluginContext[index] != null)
                {
                    // Clears the slot and resets its checkbox and label; grids that adding plugins
                    // enabled stay enabled.
                    PluginEnabled[index] = false;
                    PluginContext[index] = null;
                    switch (index)
                    {
                        case 0:
                            check_1.IsChecked = false;
                            label_1.Content = "Plugin 1 (N/a)";
                            break;

                        case 1:
                            check_2.IsChecked = false;
                            label_2.Content = "Plugin 2 (N/a)";
                            break;

                        case 2:
                            check_3.IsChecked = false;
                            label_3.Content = "Plugin 3 (N/a)";
                            break;

                        case 3:
                            check_4.IsChecked = false;
                            label_4.Content = "Plugin 4 (N/a)";
                            break;

                        case 4:
                            check_5.IsChecked = false;
                            label_5.Content = "Plugin 5 (N/a)";
                            break;

                        case 5:
                            check_6.IsChecked = false;
                            label_6.Content = "Plugin 6 (N/a)";
                            break;

                        case 6:
                            check_7.IsChecked = false;
                            label_7.Content = "Plugin 7 (N/a)";
                            break;

                        case 7:
                            check_8.IsChecked = false;
                            label_8.Content = "Plugin 8 (N/a)";
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Opens the plugin's editor dialog only for a slot that is loaded and enabled; the slot is
        /// parsed from the button name as in On_RemoveClick.
        /// </summary>
        private void On_ConfigClick(object sender, RoutedEventArgs e)
        {
            string name = ((Button)e.Source).Name;
            _ = int.TryParse(name[(name.LastIndexOf('_') + 1)..], out int index);
            index--;

            if (index >= 0 && index < PluginContext.Length && PluginEnabled[index])
            {
                if (PluginContext[index] != null)
                {
                    new PluginForm()
                    {
                        PluginCommandStub = PluginContext[index].PluginCommandStub,
                    }.ShowDialog();
                }
            }
        }

        private void Button_AddPlugin(object sender, RoutedEventArgs e)
        {
            string pluginButtonName = ((Button)e.Source).Name;
            _ = int.TryParse(pluginButtonName[(pluginButtonName.LastIndexOf('_') + 1)..], out int index);
            index--;

            if (index >= 0 && index < PluginContext.Length)
            {
                string directory;
                // Starts in a VSTPlugins folder under Program Files when one exists, otherwise in
                // Program Files itself.
                if (!Directory.Exists(directory = Environment.GetEnvironmentVariable("PROGRAMFILES") + "\\VSTPlugins"))
                {
                    directory = Environment.GetEnvironmentVariable("PROGRAMFILES");
                }
                Microsoft.Win32.OpenFileDialog openFileDialog = new()
                {
                    InitialDirectory = directory,
                    Filter = "Plugins (*.dll)|*.dll",
                };
                openFileDialog.ShowDialog();
                // A cancelled dialog leaves FileName empty; anything shorter than four characters
                // counts as no choice.
                if (openFileDialog.FileName.Length < 4)
                {
                    e.Handled = true;
                    return;
                }

                string fileName = openFileDialog.FileName;
                var pluginCtx = this.OpenPlugin(fileName);

                if (pluginCtx != null)
                {
                    // Slots unlock in order: loading a plugin enables the next slot's grid, and
                    // slot 8 has no next slot.
                    PluginContext[index] = pluginCtx;
                    PluginEnabled[index] = true;

                    switch (index)
                    {
                        case 0:
                            check_1.IsChecked = true;
                            label_1.Content = PluginContext[index].PluginCommandStub.Commands.GetEffectName();
                            grid_plugin_2.IsEnabled = true;
                            break;

                        case 1:
                            check_2.IsChecked = true;
                            label_2.Content = PluginContext[index].PluginCommandStub.Commands.GetEffectName();
                            grid_plugin_3.IsEnabled = true;
                            break;

                        case 2:
                            check_3.IsChecked = true;
                            label_3.Content = PluginContext[index].PluginCommandStub.Commands.GetEffectName();
                            grid_plugin_4.IsEnabled = true;
                            break;

                        case 3:
                            check_4.IsChecked = true;
                            label_4.Content = PluginContext[index].PluginCommandStub.Commands.GetEffectName();
                            grid_plugin_5.IsEnabled = true;
                            break;

                        case 4:
                            check_5.IsChecked = true;
                            label_5.Content = PluginContext[index].PluginCommandStub.Commands.GetEffectName();
                            grid_plugin_6.IsEnabled = true;
                            break;

                        case 5:
                            check_6.IsChecked = true;
                            label_6.Content = PluginContext[index].PluginCommandStub.Commands.GetEffectName();
                            grid_plugin_7.IsEnabled = true;
                            break;

                        case 6:
                            check_7.IsChecked = true;
                            label_7.Content = PluginContext[index].PluginCommandStub.Commands.GetEffectName();
                            grid_plugin_8.IsEnabled = true;
                            break;

                        case 7:
                            check_8.IsChecked = true;
                            label_8.Content = PluginContext[index].PluginCommandStub.Commands.GetEffectName();
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Gives each plugin its own host stub and stores the path and stub on the context under
        /// "PluginPath" and "HostCmdStub". Open is called before the context is returned. Any
        /// failure is shown to the user and yields null.
        /// </summary>
        private VstPluginContext OpenPlugin(string pluginPath)
        {
            try
            {
                HostCommandStub hostCmdStub = new();

                VstPluginContext PluginCtx = VstPluginContext.Create(pluginPath, hostCmdStub);

                PluginCtx.Set("PluginPath", pluginPath);
                PluginCtx.Set("HostCmdStub", hostCmdStub);

                PluginCtx.PluginCommandStub.Commands.Open();

                return PluginCtx;
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            return null;
        }

        private void VST_CheckClick(object sender, RoutedEventArgs e)
        {
            var check = (CheckBox)e.Source;
            string name = check.Content.ToString();
            // The slot is the last space-separated word of the checkbox content, so content ending
            // " 3" maps to index 2; empty slots are ignored.
            _ = int.TryParse(name[(name.LastIndexOf(' ') + 1)..], out int index);
            index--;

            if (index >= 0 && index < PluginContext.Length)
            {
                if (PluginContext[index] != null)
                {
                    PluginEnabled[index] = check.IsChecked.Value;
                }
            }
        }

        private bool globalVstFlag;

        /// <summary>
        /// With the controls shown, turning the option off disables and unchecks every plugin and
        /// hides the grids; turning it on only shows them. While the controls are hidden only the
        /// flag changes, and On_MouseDown applies it at the next show.
        /// </summary>
        private void On_GlobalVST(object sender, RoutedEventArgs e)
        {
            var check = (CheckBox)e.Source;
            globalVstFlag = check.IsChecked.Value;

            foreach (var grid in vstBox)
            {
                if (visible)
                {
                    if (!globalVstFlag)
                    {
                        for (int i = 0; i < PluginEnabled.Length; i++)
                        {
                            PluginEnabled[i] = false;
                        }
                        for (int i1 = 0; i1 < enabledBox.Length; i1++)
                        {
                            enabledBox[i1].IsChecked = false;
                        }

                        grid.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        grid.Visibility = Visibility.Visible;
                    }
                }
            }
        }

        private void box_normalize_Click(object sender, RoutedEventArgs e)
        {
            var check = (CheckBox)e.Source;
            Normalize = check.IsChecked.Value;

            // The threshold and hold controls are shown only while normalization is on.
            options_normalize.Visibility = Normalize ? Visibility.Visible : Visibility.Hidden;
        }

        private void Threshold_value(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            thresholdNormal = (float)e.NewValue;

            // Shows the threshold rounded to three decimals.
            label_floor.Content = $"Floor ({Math.Round(thresholdNormal, 3)})";
        }

        private void box_noise_cancel_Click(object sender, RoutedEventArgs e)
        {
            var check = (CheckBox)e.Source;
            ncFlag = check.IsChecked.Value;
        }

        private void box_limiter_Click(object sender, RoutedEventArgs e)
        {
            var check = (CheckBox)e.Source;
            limiterFlag = check.IsChecked.Value;
        }

        private void slider_release_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Hold time in whole milliseconds, compared against the normalize stopwatch in
            // Capture_DataAvailable.
            NormalRelease = (int)e.NewValue;
            label_hold.Content = string.Format("Hold ({0}ms)", NormalRelease);
        }
    }
}
