/*
 * Answers a loaded VST plugin's calls back to its host. The nested HostCommands object receives
 * each callback, passes a text of the call's name and arguments to the outer stub's PluginCalled
 * event, and then returns a fixed answer. Those answers include false for edit, file-selector,
 * window and event requests, null for the directory and time info, zero latencies, a 1024-sample
 * block size, and fixed product, vendor and version values. The outer class builds one
 * HostCommands bound to itself in its constructor and exposes it as Commands. PluginContext is
 * read only by GetCurrentPluginID.
 */
using System;
using Jacobi.Vst.Core;
using Jacobi.Vst.Core.Host;

namespace Waveform
{
    /// <summary>
    /// MainWindow.OpenPlugin makes one instance for each plugin it loads and passes it to
    /// VstPluginContext.Create, so each plugin's callbacks report through their own PluginCalled
    /// event.
    /// </summary>
    class HostCommandStub : IVstHostCommandStub
    {
        private class HostCommands : IVstHostCommands20
        {
            /// <summary>
            /// Back-reference used to raise the outer stub's event and to read its PluginContext.
            /// </summary>
            private readonly HostCommandStub _cmdStub;

            public HostCommands(HostCommandStub cmdStub)
            {
                _cmdStub = cmdStub;
            }

            public bool BeginEdit(int index)
            {
                _cmdStub.RaisePluginCalled("BeginEdit(" + index + ")");
                return false;
            }

            public VstCanDoResult CanDo(string cando)
            {
                _cmdStub.RaisePluginCalled("CanDo(" + cando + ")");
                return VstCanDoResult.Unknown;
            }

            public bool CloseFileSelector(VstFileSelect fileSelect)
            {
                _cmdStub.RaisePluginCalled("CloseFileSelector(" + fileSelect.Command.ToString() + ")");
                return false;
            }

            public bool EndEdit(int index)
            {
                _cmdStub.RaisePluginCalled("EndEdit(" + index + ")");
                return false;
            }

            public VstAutomationStates GetAutomationState()
            {
                _cmdStub.RaisePluginCalled("GetAutomationState()");
                return VstAutomationStates.Off;
            }

            public int GetBlockSize()
            {
                _cmdStub.RaisePluginCalled("GetBlockSize()");
                // Fixed answer that does not follow the block sizes MainWindow sends through
                // SetBlockSize: 1 sample, or a buffer's byte length.
                return 1024;
            }

            public string GetDirectory()
            {
                _cmdStub.RaisePluginCalled("GetDirectory()");
                return null;
            }

            public int GetInputLatency()
            {
                _cmdStub.RaisePluginCalled("GetInputLatency()");
                return 0;
            }

            public VstHostLanguage GetLanguage()
            {
                _cmdStub.RaisePluginCalled("GetLanguage()");
                return VstHostLanguage.NotSupported;
            }

            public int GetOutputLatency()
            {
                _cmdStub.RaisePluginCalled("GetOutputLatency()");
                return 0;
            }

            public VstProcessLevels GetProcessLevel()
            {
                _cmdStub.RaisePluginCalled("GetProcessLevel()");
                return VstProcessLevels.Unknown;
            }

            public string GetProductString()
            {
                _cmdStub.RaisePluginCalled("GetProductString()");
                return "VST.NET";
            }

            public float GetSampleRate()
            {
                _cmdStub.RaisePluginCalled("GetSampleRate()");
                // Fixed answer, independent of the capture rate that MainWindow passes to each
                // plugin through SetSampleRate.
                return 44.8f;
            }

            public VstTimeInfo GetTimeInfo(VstTimeInfoFlags filterFlags)
            {
                _cmdStub.RaisePluginCalled("GetTimeInfo(" + filterFlags + ")");
                // No transport information is offered; every filter combination gets null.
                return null;
            }

            public string GetVendorString()
            {
                _cmdStub.RaisePluginCalled("GetVendorString()");
                return "Jacobi Software";
            }

            public int GetVendorVersion()
            {
                _cmdStub.RaisePluginCalled("GetVendorVersion()");
                return 1000;
            }

            public bool IoChanged()
            {
                _cmdStub.RaisePluginCalled("IoChanged()");
                return false;
            }

            public bool OpenFileSelector(VstFileSelect fileSelect)
            {
                _cmdStub.RaisePluginCalled("OpenFileSelector(" + fileSelect.Command.ToString() + ")");
                return false;
            }

            public bool ProcessEvents(VstEvent[] events)
            {
                // Only the event count is reported; the events themselves go nowhere.
                _cmdStub.RaisePluginCalled("ProcessEvents(" + events.Length + ")");
                return false;
            }

            public bool SizeWindow(int width, int height)
            {
                _cmdStub.RaisePluginCalled("SizeWindow(" + width + ", " + height + ")");
                return false;
            }

            public bool UpdateDisplay()
            {
                _cmdStub.RaisePluginCalled("UpdateDisplay()");
                return false;
            }

            /// <summary>
            /// Any exception while reaching PluginContext.PluginInfo, such as PluginContext never
            /// having been set, is caught and reported as ID 0.
            /// </summary>
            public int GetCurrentPluginID()
            {
                try
                {
                    _cmdStub.RaisePluginCalled("GetCurrentPluginID()");
                    return _cmdStub.PluginContext.PluginInfo.PluginID;
                }
                catch (Exception)
                {
                    return 0;
                }
            }

            public int GetVersion()
            {
                _cmdStub.RaisePluginCalled("GetVersion()");
                return 1000;
            }

            public void ProcessIdle()
            {
                _cmdStub.RaisePluginCalled("ProcessIdle()");
            }

            public void SetParameterAutomated(int index, float value)
            {
                _cmdStub.RaisePluginCalled("SetParameterAutomated(" + index + ", " + value + ")");
            }
        }

        /// <summary>
        /// Commands is ready once the constructor returns, so the stub can be handed straight to
        /// VstPluginContext.Create.
        /// </summary>
        public HostCommandStub()
        {
            Commands = new HostCommands(this);
        }

        /// <summary>
        /// Raises the event synchronously on the plugin's calling thread; with no subscriber the
        /// message is dropped.
        /// </summary>
        private void RaisePluginCalled(string message)
        {
            if (PluginCalled != null)
            {
                PluginCalled(this, new PluginCalledEventArgs(message));
            }
        }

        public event EventHandler<PluginCalledEventArgs> PluginCalled;

        /// <summary>
        /// Set from outside; while it is null, GetCurrentPluginID answers 0.
        /// </summary>
        public IVstPluginContext PluginContext { get; set; }

        /// <summary>
        /// Assigned once by the constructor; the private setter keeps outside code from replacing
        /// it.
        /// </summary>
        public IVstHostCommands20 Commands { get; private set; }
    }
}
