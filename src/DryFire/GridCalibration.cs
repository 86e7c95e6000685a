using System;
using System.Linq;
using OpenCvSharp;

namespace DryFire;

/// <summary>
/// Lleva un punto de la cámara a la pantalla con la transformación de perspectiva que pasa por las
/// posiciones en la cámara de las cuatro esquinas de la pantalla.
/// </summary>
internal sealed class GridCalibration
{
    private readonly Point2f[] corners;

    /// <summary>
    /// <paramref name="grid"/>: las esquinas arriba a la izquierda, arriba a la derecha, abajo a la derecha y
    /// abajo a la izquierda, como pares [x, y]; null: las esquinas del cuadro, que muestra justo la pantalla.
    /// </summary>
    public GridCalibration(double[][]? grid, Size frameSize)
    {
        corners = grid == null
            ? Rectangle(frameSize)
            : grid.Select(static corner => new Point2f((float)corner[0], (float)corner[1])).ToArray();
    }

    /// <summary>El punto de la pantalla de tamaño <paramref name="screen"/> que ve la cámara en <paramref name="cameraPoint"/>.</summary>
    public Point Map(Point2d cameraPoint, Size screen)
    {
        using Mat transform = Cv2.GetPerspectiveTransform(corners, Rectangle(screen));
        Point2f mapped = Cv2.PerspectiveTransform(new[] { new Point2f((float)cameraPoint.X, (float)cameraPoint.Y) }, transform)[0];
        return new Point((int)Math.Round(mapped.X), (int)Math.Round(mapped.Y));
    }

    private static Point2f[] Rectangle(Size size) =>
        new[] { new Point2f(0, 0), new Point2f(size.Width, 0), new Point2f(size.Width, size.Height), new Point2f(0, size.Height) };
}
