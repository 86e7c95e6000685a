using System;
using System.IO;
using System.Text.Json;
using DryFire.Capture;
using OpenCvSharp;

namespace DryFire.Mac;

/// <summary>
/// Carga de la configuración y apertura de la cámara, compartidas por las herramientas.
/// </summary>
internal static class Program
{
    /// <summary>Lee <c>config.json</c> del directorio actual; sin él, los valores por defecto.</summary>
    public static Config LoadConfig()
    {
        if (!File.Exists("config.json"))
        {
            return new Config();
        }

        JsonSerializerOptions options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
        return JsonSerializer.Deserialize<Config>(File.ReadAllText("config.json"), options) ?? new Config();
    }

    /// <summary>
    /// Abre <see cref="Config.Camera"/>: un número como índice de dispositivo, cualquier otra cosa como
    /// archivo o flujo. Si no se abre, lo dice en la consola y devuelve null.
    /// </summary>
    public static ICameraCapture? OpenCamera(Config config)
    {
        VideoCapture capture = int.TryParse(config.Camera, out int index)
            ? new VideoCapture(index, OperatingSystem.IsMacOS() ? VideoCaptureAPIs.AVFOUNDATION : VideoCaptureAPIs.ANY)
            : new VideoCapture(config.Camera);

        if (capture.IsOpened())
        {
            return new VideoCameraCapture(capture);
        }

        capture.Dispose();
        Console.WriteLine($"no se pudo abrir la cámara «{config.Camera}»");
        return null;
    }
}
