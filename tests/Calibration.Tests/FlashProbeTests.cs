/*
 * Writes a 36-frame video and runs FlashProbe.Run twice, first with config.json naming that video
 * and then with it naming a file that does not exist, and checks the exit codes and the captured
 * console text. The current directory and Console.Out are shared by the whole process, so the test
 * swaps both and puts them back afterwards.
 */
using System;
using System.IO;
using OpenCvSharp;
using Xunit;

namespace Calibration.Tests;

/// <summary>The <c>--flash-stats</c> job through the real config loading and camera opening.</summary>
public class FlashProbeTests
{
    [Fact]
    public void ReportsFramesAndRejectsTheFlashAndFailsWithoutCamera()
    {
        string folder = Directory.CreateTempSubdirectory().FullName;
        string original = Directory.GetCurrentDirectory();
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();

        // 10 background frames, 3 with a dot, 10 background, 3 flashed, 10 background.
        using (VideoWriter writer = new VideoWriter(Path.Combine(folder, "camera.avi"), FourCC.MJPG, 30, new Size(320, 240)))
        {
            for (int i = 0; i < 36; i++)
            {
                using Mat frame = new Mat(240, 320, MatType.CV_8UC3, new Scalar(20, 20, 20));
                if (i is >= 10 and < 13)
                    Cv2.Circle(frame, new Point(100, 80), 4, new Scalar(40, 40, 255), -1);
                if (i is >= 23 and < 26)
                    frame.SetTo(new Scalar(120, 120, 120));
                writer.Write(frame);
            }
        }

        try
        {
            // LoadConfig reads config.json relative to the current directory, and the relative
            // "camera.avi" resolves here too.
            Directory.SetCurrentDirectory(folder);
            Console.SetOut(output);
            File.WriteAllText("config.json", "{ \"Camera\": \"camera.avi\" }");
            Assert.Equal(0, FlashProbe.Run(new[] { "0.5" }));

            File.WriteAllText("config.json", "{ \"Camera\": \"missing.avi\" }");
            Assert.Equal(1, FlashProbe.Run(new[] { "0.5" }));
        }
        finally
        {
            // This runs even when an assertion fails, so later tests get the real console and
            // directory; the recursive delete removes the video and config.json.
            Console.SetOut(console);
            Directory.SetCurrentDirectory(original);
            Directory.Delete(folder, true);
        }

        // The flash's onset and its end each jump over the whole frame; the dot stays under the limit.
        Assert.Contains("frames 36 in", output.ToString());
        Assert.Contains("frames over FlashMaxMaskPixels=2000: 2/36 ", output.ToString());
        Assert.Contains("missing.avi", output.ToString());
    }
}
