// Stand-in for VST.NET (Jacobi.Vst.Core): only the types and members MicVS uses.
using System;

namespace Jacobi.Vst.Core
{
    /// <summary>
    /// Only Unknown exists in this stub, while VST.NET's VstCanDoResult also defines Yes and No.
    /// </summary>
    public enum VstCanDoResult { Unknown }

    public enum VstAutomationStates { Off }

    public enum VstHostLanguage { NotSupported }

    public enum VstProcessLevels { Unknown }

    [Flags]
    public enum VstTimeInfoFlags { }

    [Flags]
    public enum VstPluginFlags { CanReplacing = 1 }

    public class VstFileSelect
    {
        public int Command { get; set; }
    }

    public class VstTimeInfo { }

    public class VstEvent { }

    public class VstPluginInfo
    {
        public VstPluginFlags Flags { get; set; }
        public int AudioInputCount { get; set; }
        public int AudioOutputCount { get; set; }
        public int PluginID { get; set; }
    }

    public class VstAudioBuffer
    {
        private readonly float[] _samples;

        public VstAudioBuffer(int size)
        {
            _samples = new float[size];
        }

        public float this[int index]
        {
            get => _samples[index];
            set => _samples[index] = value;
        }

        public Span<float> AsSpan() => _samples;
    }
}
