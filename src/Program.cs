/*
 * Either runs the flash probe or opens the training range, with the UI loop on the main thread and
 * a background thread turning camera frames into hits on the window; closing the window cancels
 * one token that ends both.
 */
using System;
using System.Threading;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Themes.Fluent;
using Avalonia.Threading;
using DryFire;
using DryFire.Capture;

namespace Calibration;

/// <summary>
/// The start: <c>--flash-stats [seconds]</c> runs FlashProbe; anything else opens the training range on the
/// screen numbered by the first argument (1 when missing).
/// </summary>
static class Program
{
    [STAThread]
    public static int Main(string[] args)
    {
        if (args.Length != 0 && args[0] == "--flash-stats")
            return FlashProbe.Run(args[1..]);

        AppBuilder.Configure<Application>()
            .UsePlatformDetect()
            .AfterSetup(static builder => builder.Instance!.Styles.Add(new FluentTheme()))
            .SetupWithoutStarting();

        Screens screens = new Window().Screens;
        foreach (ScreenInfo listed in ScreenInfo.GetScreens(screens))
            Console.WriteLine(listed);

        // The screen number from the first argument counts from 1, so "2" selects index 1; a
        // missing or non-numeric argument selects index 0.
        ScreenInfo screen = ScreenInfo.GetScreen(screens, args.Length != 0 && int.TryParse(args[0], out int number) ? number - 1 : 0);

        Config config = DryFire.Mac.Program.LoadConfig();
        using ICameraCapture? camera = DryFire.Mac.Program.OpenCamera(config);
        // Exit code 1 when the camera does not open; OpenCamera has already printed why.
        if (camera == null)
            return 1;

        using CancellationTokenSource closed = new CancellationTokenSource();
        TargetWindow window = new TargetWindow(screen);
        window.Closed += (_, _) => closed.Cancel();
        window.Show();

        Thread detector = new Thread(() => Detect(camera, config, screen, window, closed.Token)) { IsBackground = true, Name = "detector" };
        detector.Start();
        // Blocks until the window's Closed handler cancels the token; the join then waits for the
        // detector loop to see the same token.
        Dispatcher.UIThread.MainLoop(closed.Token);
        detector.Join();
        return 0;
    }

    // Detector thread: each frame against the one before it, a hit mapped through the grid onto the screen,
    // then onto the desktop.
    private static void Detect(ICameraCapture camera, Config config, ScreenInfo screen, TargetWindow window, CancellationToken closed)
    {
        using OpenCvSharp.Mat frame = new OpenCvSharp.Mat();
        using OpenCvSharp.Mat previous = new OpenCvSharp.Mat();
        GridCalibration? grid = null;

        while (!closed.IsCancellationRequested)
        {
            if (!camera.TryGetFrame(frame))
            {
                Thread.Sleep(10);
                continue;
            }

            // Built once, from the first frame's size, which is used only when the config has no
            // grid.
            grid ??= new GridCalibration(config.Grid, frame.Size());
            if (!previous.Empty() && FlashDetector.TryDetect(previous, frame, config, out OpenCvSharp.Point2d hit, out double distance))
                window.ShowHit(screen.OffsetPoint(grid.Map(hit, screen.Size)), distance);

            // The frame becomes the next comparison base whether or not a hit was found.
            frame.CopyTo(previous);
        }
    }
}
