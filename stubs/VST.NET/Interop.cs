// Stand-in for VST.NET (Jacobi.Vst.Host.Interop). Native VST 2 plug-ins can't be loaded here:
// a context opened on an existing file holds a plug-in that passes its audio through unchanged.
using System;
using System.Collections.Generic;
using System.IO;
using Jacobi.Vst.Core;
using Jacobi.Vst.Core.Host;
using Jacobi.Vst.Core.Plugin;

namespace Jacobi.Vst.Host.Interop
{
    public class VstPluginContext : IVstPluginContext
    {
        private readonly Dictionary<string, object> _properties = new();

        private VstPluginContext(string pluginPath)
        {
            PluginCommandStub = new PassThroughPlugin(Path.GetFileNameWithoutExtension(pluginPath));
            // In this stub these values are fixed for every file: two inputs, two outputs and
            // replacing, whereas VST.NET reads them from the loaded plug-in.
            PluginInfo = new VstPluginInfo { Flags = VstPluginFlags.CanReplacing, AudioInputCount = 2, AudioOutputCount = 2 };
        }

        public static VstPluginContext Create(string pluginPath, IVstHostCommandStub hostCmdStub)
        {
            if (!File.Exists(pluginPath))
            {
                throw new FileNotFoundException("VST plug-in not found.", pluginPath);
            }
            var context = new VstPluginContext(pluginPath);
            hostCmdStub.PluginContext = context;
            return context;
        }

        public IVstPluginCommandStub PluginCommandStub { get; }

        public VstPluginInfo PluginInfo { get; }

        public void Set(string name, object value)
        {
            _properties[name] = value;
        }

        private class PassThroughPlugin : IVstPluginCommandStub, IVstPluginCommands
        {
            private readonly string _name;

            public PassThroughPlugin(string name)
            {
                _name = name;
            }

            public IVstPluginCommands Commands => this;

            /// <summary>
            /// In this stub this gives the file name without its extension, not the name the
            /// plug-in reports.
            /// </summary>
            public string GetEffectName() => _name;

            public void ProcessReplacing(VstAudioBuffer[] inputs, VstAudioBuffer[] outputs)
            {
                for (int i = 0; i < inputs.Length && i < outputs.Length; i++)
                {
                    inputs[i].AsSpan().CopyTo(outputs[i].AsSpan());
                }
            }

            public void Open() { }
            public void EditorOpen(IntPtr hwnd) { }
            public void EditorClose() { }
            public void SetBlockSize(int blockSize) { }
            public void SetSampleRate(float sampleRate) { }
            public void MainsChanged(bool onoff) { }
            public void StartProcess() { }
            public void StopProcess() { }
        }
    }

    public class VstAudioBufferManager : IDisposable
    {
        public VstAudioBufferManager(int count, int size)
        {
            Buffers = new VstAudioBuffer[count];
            for (int i = 0; i < count; i++)
            {
                Buffers[i] = new VstAudioBuffer(size);
            }
        }

        public VstAudioBuffer[] Buffers { get; }

        /// <summary>
        /// Frees nothing in this stub; VST.NET's manager releases the buffers' native memory here.
        /// </summary>
        public void Dispose() { }
    }
}
