namespace DryFire.Capture;

/// <summary>Una cámara del sistema con el índice con el que la abre VideoCapture (-1: desconocido).</summary>
internal readonly record struct CameraDevice(int Index, string Name);
