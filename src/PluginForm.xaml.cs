/*
 * Hosts a VST plugin's editor in a modal WPF window. The caller sets PluginCommandStub first;
 * ShowDialog uses it to title the window with the effect name and give the plugin this window's
 * native handle. Closing the window closes the editor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Jacobi.Vst.Core.Host;

namespace MicVS
{
    public partial class PluginForm : Window
    {
        public PluginForm()
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            InitializeComponent();
            Closed += new EventHandler(PluginForm_Closed);
        }

        void PluginForm_Closed(object sender, EventArgs e)
        {
            PluginCommandStub.Commands.EditorClose();
        }

        public IVstPluginCommandStub PluginCommandStub { get; set; }

        public void ShowDialog()
        {
            Title = PluginCommandStub.Commands.GetEffectName();

            WindowInteropHelper hwnd = new WindowInteropHelper(this);
            // Creates the native window before it is shown, so EditorOpen gets a real handle.
            hwnd.EnsureHandle();
            PluginCommandStub.Commands.EditorOpen(hwnd.Handle);

            base.ShowDialog();
        }
    }
}
