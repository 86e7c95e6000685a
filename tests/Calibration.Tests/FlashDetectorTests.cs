using DryFire;
using OpenCvSharp;
using Xunit;

namespace Calibration.Tests;

/// <summary>The rough detector's rules: a dot is a hit, the game's flash and a dot going dark are not.</summary>
public class FlashDetectorTests
{
    [Fact]
    public void FindsDotButNotFlashOrDarkening()
    {
        Config config = new Config();
        using Mat background = new Mat(120, 160, MatType.CV_8UC3, new Scalar(20, 20, 20));
        using Mat dot = background.Clone();
        Cv2.Rectangle(dot, new Rect(60, 30, 5, 3), new Scalar(20, 20, 220), -1);
        using Mat flash = new Mat(120, 160, MatType.CV_8UC3, new Scalar(200, 200, 200));

        Assert.True(FlashDetector.TryDetect(background, dot, config, out Point2d point, out double distance));
        Assert.Equal(62, point.X, 3);
        Assert.Equal(31, point.Y, 3);
        Assert.Equal(5, distance, 3);

        Assert.False(FlashDetector.TryDetect(background, flash, config, out _, out _));
        Assert.False(FlashDetector.TryDetect(dot, background, config, out _, out _));
    }
}
