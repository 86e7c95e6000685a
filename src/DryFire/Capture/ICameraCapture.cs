using System;
using OpenCvSharp;

namespace DryFire.Capture;

/// <summary>Una cámara abierta que entrega cuadros.</summary>
internal interface ICameraCapture : IDisposable
{
    /// <summary>Cuadros entregados por segundo desde que se abrió.</summary>
    double MeasuredFps { get; }

    /// <summary>Lee el siguiente cuadro en <paramref name="frame"/>; false si no llegó ninguno.</summary>
    bool TryGetFrame(Mat frame);
}
