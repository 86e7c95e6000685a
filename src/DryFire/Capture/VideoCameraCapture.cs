/*
 * Reads frames from an OpenCV VideoCapture and counts each non-empty one, so the delivery rate is
 * measured against a stopwatch started at construction.
 */
using System.Diagnostics;
using OpenCvSharp;

namespace DryFire.Capture;

/// <summary>Cámara sobre un <see cref="VideoCapture"/> de OpenCV.</summary>
internal sealed class VideoCameraCapture : ICameraCapture
{
    private readonly VideoCapture capture;
    private readonly Stopwatch clock = Stopwatch.StartNew();
    private int delivered;

    public VideoCameraCapture(VideoCapture capture)
    {
        this.capture = capture;
    }

    /// <summary>
    /// Averaged since construction: 300 frames after 10 s give 30.
    /// </summary>
    public double MeasuredFps => delivered / clock.Elapsed.TotalSeconds;

    public bool TryGetFrame(Mat frame)
    {
        if (!capture.Read(frame) || frame.Empty())
        {
            return false;
        }

        delivered++;
        return true;
    }

    public void Dispose() => capture.Dispose();
}
