// Stand-in for VST.NET (Jacobi.Vst.Core.Plugin): the plug-in commands MicVS calls.
using System;

namespace Jacobi.Vst.Core.Plugin
{
    public interface IVstPluginCommands
    {
        void Open();
        string GetEffectName();
        void EditorOpen(IntPtr hwnd);
        void EditorClose();
        void SetBlockSize(int blockSize);
        void SetSampleRate(float sampleRate);
        void MainsChanged(bool onoff);
        void StartProcess();
        void StopProcess();
        void ProcessReplacing(VstAudioBuffer[] inputs, VstAudioBuffer[] outputs);
    }
}
