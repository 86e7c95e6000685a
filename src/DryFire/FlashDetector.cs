using OpenCvSharp;

namespace DryFire;

/// <summary>
/// El detector aproximado: un disparo es un punto que se ilumina de golpe entre dos cuadros, y un
/// fogonazo que ilumina demasiados píxeles es el del juego y se rechaza.
/// </summary>
internal static class FlashDetector
{
    /// <summary>
    /// Busca un disparo entre <paramref name="previous"/> y <paramref name="current"/>: su centroide en
    /// píxeles de cámara y la distancia, el mayor salto dividido por <see cref="Config.FlashJump"/>.
    /// </summary>
    public static bool TryDetect(Mat previous, Mat current, Config config, out Point2d point, out double distance)
    {
        int channel = config.FlashChannel >= 0 && config.FlashChannel <= 2 ? config.FlashChannel : 2;
        point = default;
        distance = 0;

        using Mat before = previous.ExtractChannel(channel);
        using Mat after = current.ExtractChannel(channel);
        using Mat rise = new Mat();
        // The subtraction saturates at zero, so a pixel going dark does not count.
        Cv2.Subtract(after, before, rise);

        using Mat mask = rise.Threshold(config.FlashJump, 255, ThresholdTypes.Binary);
        int area = Cv2.CountNonZero(mask);
        if (area == 0 || area > config.FlashMaxMaskPixels)
        {
            return false;
        }

        Moments moments = Cv2.Moments(mask, true);
        point = new Point2d(moments.M10 / moments.M00, moments.M01 / moments.M00);
        Cv2.MinMaxLoc(rise, out _, out double largest);
        distance = largest / config.FlashJump;
        return true;
    }
}
