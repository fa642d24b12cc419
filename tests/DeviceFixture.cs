using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Zallevia.CPX.CI;

namespace Zallevia.CPX.Tests
{
    /// <summary>
    /// Starts the device stand-in (CpxDevice.exe, copied beside the tests) with its terminal.txt on
    /// the given loopback address, waits until it answers, and kills it on Dispose. Every test class
    /// takes an address of its own (a subclass with a parameterless constructor for IClassFixture),
    /// so no state leaks between classes.
    /// </summary>
    public class DeviceFixture : IDisposable
    {
        readonly Process device;

        public string Address { get; private set; }

        public DeviceFixture(string address)
        {
            Address = address;
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CpxDevice.exe");
            device = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + address) { UseShellExecute = false });
            var connection = new UdpCIConnection(address);
            string result;
            for (int i = 0; i < 100 && !connection.Send("MC", out result); i++)
                Thread.Sleep(100);
        }

        public void Dispose()
        {
            if (!device.HasExited)
                device.Kill();
            device.WaitForExit();
            device.Dispose();
        }
    }
}
