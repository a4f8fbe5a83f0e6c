// Stand-in for VST.NET (Jacobi.Vst.Core.Host): the host and plug-in contracts MicVS uses.
using Jacobi.Vst.Core.Plugin;

namespace Jacobi.Vst.Core.Host
{
    public interface IVstHostCommandStub
    {
        IVstPluginContext PluginContext { get; set; }
        IVstHostCommands20 Commands { get; }
    }

    public interface IVstPluginContext
    {
        VstPluginInfo PluginInfo { get; }
    }

    public interface IVstPluginCommandStub
    {
        IVstPluginCommands Commands { get; }
    }

    public interface IVstHostCommands20
    {
        bool BeginEdit(int index);
        VstCanDoResult CanDo(string cando);
        bool CloseFileSelector(VstFileSelect fileSelect);
        bool EndEdit(int index);
        VstAutomationStates GetAutomationState();
        int GetBlockSize();
        string GetDirectory();
        int GetInputLatency();
        VstHostLanguage GetLanguage();
        int GetOutputLatency();
        VstProcessLevels GetProcessLevel();
        string GetProductString();
        float GetSampleRate();
        VstTimeInfo GetTimeInfo(VstTimeInfoFlags filterFlags);
        string GetVendorString();
        int GetVendorVersion();
        bool IoChanged();
        bool OpenFileSelector(VstFileSelect fileSelect);
        bool ProcessEvents(VstEvent[] events);
        bool SizeWindow(int width, int height);
        bool UpdateDisplay();
        int GetCurrentPluginID();
        int GetVersion();
        void ProcessIdle();
        void SetParameterAutomated(int index, float value);
    }
}
