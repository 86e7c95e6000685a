/*
 * Drives a TargetWindow on a screen whose origin is (1920, 100) on the desktop, checking that hits
 * given in desktop pixels move into window coordinates, that the score follows them, and that
 * Escape closes it.
 */
using System.Linq;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Xunit;

namespace Calibration.Tests;

/// <summary>The training-range screen on a screen that does not start at the desktop's origin.</summary>
public class TargetWindowTests
{
    [AvaloniaFact]
    public void ShowsHitsAndScoreAndClosesOnEscape()
    {
        TargetWindow window = new TargetWindow(new ScreenInfo(1, "Segunda", 1920, 100, 1280, 720));
        bool closed = false;
        window.Closed += (_, _) => closed = true;
        window.Show();

        Ellipse[] ellipses = window.GetLogicalDescendants().OfType<Ellipse>().ToArray();
        TextBlock score = window.GetLogicalDescendants().OfType<TextBlock>().First(text => text.Text!.StartsWith("Dispará"));
        // Takes the marker to be the last of the window's ellipses.
        Ellipse marker = ellipses[^1];
        Assert.Equal(16, ellipses.Length);
        Assert.False(marker.IsVisible);

        window.ShowHit(new OpenCvSharp.Point(2020, 400), 3.5);
        window.ShowHit(new OpenCvSharp.Point(2220, 500), 6);
        // Runs queued UI work so the assertions see the effect of both hits.
        Dispatcher.UIThread.RunJobs();

        Assert.True(marker.IsVisible);
        // Desktop x 2220 minus the screen's left 1920 and 8 gives 292; the y check below gives 500
        // − 100 − 8 = 392.
        Assert.Equal(2220 - 1920 - 8, Canvas.GetLeft(marker));
        Assert.Equal(500 - 100 - 8, Canvas.GetTop(marker));
        Assert.Equal("Tiros: 2   ·   último 100/100   ·   promedio 75/100 (robusto)", score.Text);

        window.KeyPressQwerty(PhysicalKey.Escape, RawInputModifiers.None);
        Assert.True(closed);
    }
}
