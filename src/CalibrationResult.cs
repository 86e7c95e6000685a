using DryFire;

namespace Calibration;

/// <summary>Resultado de la calibración, incluida la rejilla.</summary>
internal readonly record struct CalibrationResult(
    bool Success,
    string Message,
    GridCalibration Grid,
    double LightP90,
    int Level,
    double SimBlack,
    double Redness,
    double Fps,
    int Falses,
    int Shots,
    double LaserWeak);
