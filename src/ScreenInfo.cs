using System;
using System.Collections.Generic;
using Avalonia.Controls;
using OpenCvSharp;

namespace Calibration;

/// <summary>
/// Pantalla del escritorio en coordenadas lógicas (límites divididos por el
/// escalado de la pantalla).
/// </summary>
internal readonly record struct ScreenInfo(int Index, string DisplayName, double OriginX, double OriginY, double Width, double Height)
{
    /// <summary>Tamaño redondeado a píxeles enteros.</summary>
    public Size Size => new((int)Math.Round(Width), (int)Math.Round(Height));

    /// <summary>Desplaza un punto relativo a la pantalla al origen de esta.</summary>
    public Point OffsetPoint(Point point)
    {
        // Each origin is rounded on its own, so the offset is in whole logical pixels; a point
        // (10, 20) on a screen at (1920, 0) becomes (1930, 20).
        return new Point(point.X + (int)Math.Round(OriginX), point.Y + (int)Math.Round(OriginY));
    }

    public override string ToString()
    {
        // The index is shown 1-based, and any screen whose origin is (0, 0) is labelled principal.
        return $"{Index + 1}: {DisplayName} ({Width:0}x{Height:0}{(OriginX == 0d && OriginY == 0d ? ", principal" : $" en {OriginX:0},{OriginY:0}")})";
    }

    /// <summary>Enumera las pantallas disponibles en el orden del sistema.</summary>
    public static IReadOnlyList<ScreenInfo> GetScreens(Screens screens)
    {
        var result = new List<ScreenInfo>();
        for (int i = 0; i < screens.ScreenCount; i++)
        {
            Avalonia.Platform.Screen screen = screens.All[i];
            // A scaling of zero or less is treated as 1 so the bounds are never divided by zero;
            // 3840 wide at scaling 2 gives 1920.
            double scaling = screen.Scaling <= 0d ? 1d : screen.Scaling;
            result.Add(new ScreenInfo(
                i,
                screen.DisplayName ?? (screen.IsPrimary ? "Pantalla principal" : $"Pantalla {i + 1}"),
                screen.Bounds.X / scaling,
                screen.Bounds.Y / scaling,
                screen.Bounds.Width / scaling,
                screen.Bounds.Height / scaling));
        }
        return result;
    }

    /// <summary>Devuelve la pantalla indicada, limitando el índice al rango válido.</summary>
    public static ScreenInfo GetScreen(Screens screens, int index)
    {
        IReadOnlyList<ScreenInfo> all = GetScreens(screens);
        // Requires at least one screen; out-of-range indices go to the nearest end, so -1 gives
        // the first screen and 5 with two screens gives the second.
        return all[Math.Clamp(index, 0, all.Count - 1)];
    }
}
