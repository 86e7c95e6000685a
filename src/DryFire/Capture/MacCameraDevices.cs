using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace DryFire.Capture;

/// <summary>Las cámaras de macOS, en el orden del sistema.</summary>
internal static class MacCameraDevices
{
    /// <summary>
    /// Los nombres que lista <c>system_profiler SPCameraDataType</c>, cada uno con su índice; en otros
    /// sistemas, ninguna.
    /// </summary>
    public static IReadOnlyList<CameraDevice> List()
    {
        List<CameraDevice> devices = new List<CameraDevice>();
        if (!OperatingSystem.IsMacOS())
        {
            return devices;
        }

        ProcessStartInfo start = new ProcessStartInfo("system_profiler", "SPCameraDataType") { RedirectStandardOutput = true };
        using Process? profiler = Process.Start(start);
        if (profiler == null)
        {
            return devices;
        }

        // Each camera is a line indented by four spaces that ends in a colon; its details are indented further.
        foreach (string line in profiler.StandardOutput.ReadToEnd().Split('\n'))
        {
            if (line.StartsWith("    ") && !line.StartsWith("     ") && line.TrimEnd().EndsWith(':'))
            {
                devices.Add(new CameraDevice(devices.Count, line.Trim().TrimEnd(':')));
            }
        }

        profiler.WaitForExit();
        return devices;
    }
}
