/*
 * Measures, over a timed window, how strongly the watched screen's own brightness changes between
 * consecutive camera frames, as a baseline with no shot fired. Each captured frame is split into
 * three channels for level averages. Once a same-sized previous frame exists, the absolute frame
 * difference is also split, and its per-channel mean and peak are collected. The configured flash
 * channel of that difference is thresholded at FlashJump, and the lit area counts the frame as
 * rejected when it exceeds FlashMaxMaskPixels. The report then prints these aggregates next to the
 * config values.
 */
using System.Linq;
using DryFire.Capture;

namespace Calibration;

/// <summary>
/// <c>--flash-stats &lt;seconds&gt;</c>: with the rough detector's jump threshold, how much is ambient noise
/// from the game's own flashes? Per colour channel — brightness, the frame-to-frame jump mean/p95/p99/max, and the
/// jumped area over the threshold — over a measured window. That decides whether a detection
/// margin is meaningful or if the game's flash always rejects the frame first. The screen keeps the game
/// running; the camera just watches. macOS-only.
/// </summary>
static class FlashProbe
{
    public static int Run(string[] args)
    {
        // A missing or unparsable first argument falls back to a 20-second window.
        double seconds = args.Length != 0 && double.TryParse(args[0], out double parsed) ? parsed : 20;

        DryFire.Config config = DryFire.Mac.Program.LoadConfig();

        foreach (CameraDevice device in MacCameraDevices.List())
            System.Console.WriteLine("  cámara [" + (device.Index < 0 ? "—" : device.Index.ToString()) + "] " + device.Name);

        using ICameraCapture? camera = DryFire.Mac.Program.OpenCamera(config);
        // No usable camera ends the run with exit code 1 before any measuring.
        if (camera == null)
            return 1;

        System.Console.WriteLine($"measuring {seconds:0.#} s — put the CAMERA on the screen and let the game/video run,");
        System.Console.WriteLine("do NOT fire yet: this is the background, the negative case.");
        System.Console.WriteLine();

        string[] channelNames = { "B", "G", "R" };

        SampleStats[] levels = new SampleStats[3], jumpMeans = new SampleStats[3], jumpMaxes = new SampleStats[3];

        for (int c = 0; c < 3; c++)
        {
            levels[c] = new SampleStats();
            jumpMeans[c] = new SampleStats();
            jumpMaxes[c] = new SampleStats();
        }

        using OpenCvSharp.Mat frame = new OpenCvSharp.Mat();
        using OpenCvSharp.Mat previous = new OpenCvSharp.Mat();
        using OpenCvSharp.Mat diff = new OpenCvSharp.Mat();

        OpenCvSharp.Mat[] channels = new OpenCvSharp.Mat[3];

        int frames = 0, rejected = 0;

        SampleStats jumpedArea = new SampleStats();

        System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();

        // A failed frame read just loops again, so the loop polls until the time runs out; frames
        // counts only successful reads.
        while (clock.Elapsed.TotalSeconds < seconds)
        {
            if (!camera.TryGetFrame(frame))
                continue;

            frames++;

            // Absdiff needs equal sizes, so the very first frame, or one after a size change, adds
            // to levels but not to jump statistics.
            if (!previous.Empty() && previous.Size() == frame.Size())
            {
                OpenCvSharp.Cv2.Absdiff(frame, previous, diff);
                OpenCvSharp.Cv2.Split(diff, out channels);

                try
                {
                    for (int c = 0; c < 3 && c < channels.Length; c++)
                    {
                        OpenCvSharp.Cv2.MinMaxLoc(channels[c], out _, out double max);

                        jumpMeans[c].Add(OpenCvSharp.Cv2.Mean(channels[c]).Val0);
                        jumpMaxes[c].Add(max);
                    }


                    int flashChannel = config.FlashChannel;
                    // An out-of-range FlashChannel falls back to index 2, the channel labelled R.
                    // Binary thresholding sets only pixels strictly above FlashJump to 255, so
                    // CountNonZero gives the jumped area in pixels.
                    OpenCvSharp.Mat mask = channels[flashChannel >= 0 && flashChannel <= 2 ? flashChannel : 2]
                        .Threshold(config.FlashJump, 255, OpenCvSharp.ThresholdTypes.Binary);

                    try
                    {
                        int area = OpenCvSharp.Cv2.CountNonZero(mask);

                        jumpedArea.Add(area);

                        if (area > config.FlashMaxMaskPixels)
                            rejected++;
                    }
                    finally { mask.Dispose(); }
                }
                finally
                {
                    // Each Split allocates new Mats into channels, so they are disposed here
                    // before the next Split overwrites the array.
                    foreach (OpenCvSharp.Mat channel in channels)
                        channel.Dispose();
                }
            }


            OpenCvSharp.Cv2.Split(frame, out channels);

            try
            {
                for (int c = 0; c < 3 && c < channels.Length; c++)
                    levels[c].Add(OpenCvSharp.Cv2.Mean(channels[c]).Val0);
            }
            finally
            {
                foreach (OpenCvSharp.Mat channel in channels)
                    channel.Dispose();
            }

            // The copy comes after both uses of frame, so the next iteration diffs against exactly
            // this frame.
            frame.CopyTo(previous);
        }

        System.Console.WriteLine($"frames {frames} in {clock.Elapsed.TotalSeconds:0.0} s => {frames / clock.Elapsed.TotalSeconds:0.0} fps " + $"(capture reports {camera.MeasuredFps:0.0})");
        System.Console.WriteLine();
        System.Console.WriteLine("  chan   level(mean)   jump mean    jump p95   jump p99   jump MAX");

        // The p95 and p99 columns are percentiles of the per-frame maximum jump, not of the
        // per-frame mean.
        for (int c = 0; c < 3; c++)
            System.Console.WriteLine($"  {channelNames[c],-5} {levels[c].Average(),10:0.0}   {jumpMeans[c].Average(),9:0.00}   {jumpMaxes[c].Percentile(95),9:0.0}  {jumpMaxes[c].Percentile(99),9:0.0}  {jumpMaxes[c].Max(),9:0.0}");

        System.Console.WriteLine();
        System.Console.WriteLine($"  jumped area over FlashJump={config.FlashJump} on channel {config.FlashChannel}: " + $"mean {jumpedArea.Average():0} px, p99 {jumpedArea.Percentile(99):0} px, max {jumpedArea.Max():0} px");
        // The share divides by all read frames, the first frame included, and is reported as 0%
        // when nothing was read.
        System.Console.WriteLine($"  frames over FlashMaxMaskPixels={config.FlashMaxMaskPixels}: {rejected}/{frames} " + $"({(frames > 0 ? 100.0 * rejected / frames : 0):0.0}%) — these get REJECTED outright");
        System.Console.WriteLine();
        System.Console.WriteLine("  read it like this: the laser must clear 'jump MAX' on its channel to be");
        System.Console.WriteLine("  separable, and the rejected-frames share must stay near zero.");

        return 0;
    }

    // A series of samples, with the aggregates the report needs (mean, max and a plain percentile).
    private sealed class SampleStats
    {
        private readonly System.Collections.Generic.List<double> samples = new System.Collections.Generic.List<double>();

        public void Add(double value) => samples.Add(value);

        public double Average() => samples.Count == 0 ? 0 : samples.Average();

        public double Max() => samples.Count == 0 ? 0 : samples.Max();

        /// <summary>
        /// Nearest-rank by rounding over the sorted copy: with 100 samples, p95 gives round(0.95 ×
        /// 99 = 94.05) = 94, so sorted[94] is returned. Each call sorts the whole list again.
        /// </summary>
        public double Percentile(double percent)
        {
            if (samples.Count == 0)
                return 0;

            double[] sorted = samples.OrderBy(static v => v).ToArray();

            int index = (int)System.Math.Clamp(System.Math.Round(percent / 100 * (sorted.Length - 1)), 0, sorted.Length - 1);

            return sorted[index];
        }
    }
}
