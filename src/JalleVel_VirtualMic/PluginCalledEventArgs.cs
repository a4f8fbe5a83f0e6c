/*
 * Carries the text that HostCommandStub raises through PluginCalled for each plugin callback.
 */
using Jacobi.Vst.Core;
using Jacobi.Vst.Core.Host;
using System;

namespace Waveform
{
    class PluginCalledEventArgs : EventArgs
    {
        public PluginCalledEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }
}
