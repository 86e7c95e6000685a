/*
 * Checks that the four configured camera corners of a skewed screen land on the screen's corners
 * after mapping, and that with no grid the frame's center maps to the screen's center.
 */
using DryFire;
using OpenCvSharp;
using Xunit;

namespace Calibration.Tests;

/// <summary>The grid's mapping from camera pixels onto the screen.</summary>
public class GridCalibrationTests
{
    [Fact]
    public void MapsSkewedCornersOntoScreenCorners()
    {
        // Listed top-left, top-right, bottom-right, bottom-left, the order GridCalibration pairs
        // with the screen rectangle.
        double[][] corners = { new double[] { 100, 50 }, new double[] { 540, 80 }, new double[] { 600, 420 }, new double[] { 60, 400 } };
        GridCalibration grid = new GridCalibration(corners, new Size(640, 480));
        Size screen = new Size(1920, 1080);

        Assert.Equal(new Point(0, 0), grid.Map(new Point2d(100, 50), screen));
        Assert.Equal(new Point(1920, 0), grid.Map(new Point2d(540, 80), screen));
        Assert.Equal(new Point(1920, 1080), grid.Map(new Point2d(600, 420), screen));
        Assert.Equal(new Point(0, 1080), grid.Map(new Point2d(60, 400), screen));

        // Without a grid the frame shows exactly the screen.
        Assert.Equal(new Point(960, 540), new GridCalibration(null, new Size(640, 480)).Map(new Point2d(320, 240), screen));
    }
}
