/*
 * Checks that HostCommandStub's Commands give default answers and raise PluginCalled once per
 * call, in call order. Each message is the method name followed by its arguments in parentheses.
 */
using System.Collections.Generic;
using Jacobi.Vst.Core;
using Waveform;
using Xunit;

namespace MicVS.Tests
{
    public class HostCommandStubTests
    {
        [Fact]
        public void PluginCallsAreAnsweredAndReported()
        {
            var stub = new HostCommandStub();
            var messages = new List<string>();
            stub.PluginCalled += (sender, e) => messages.Add(e.Message);

            Assert.Equal(VstCanDoResult.Unknown, stub.Commands.CanDo("sendVstEvents"));
            Assert.False(stub.Commands.SizeWindow(640, 480));
            Assert.Equal(0, stub.Commands.GetCurrentPluginID());

            Assert.Equal(new[] { "CanDo(sendVstEvents)", "SizeWindow(640, 480)", "GetCurrentPluginID()" }, messages);
        }
    }
}
