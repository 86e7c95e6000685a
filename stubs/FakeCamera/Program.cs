// Stand-in for the trainer's camera, a device these machines lack: writes the video that a camera filming
// the screen would record, for config.json's Camera to name.
// FakeCamera OUT.avi SHOT...: 640x480 at 30 fps, a dark background with fresh noise in every frame; for each
// SHOT, after a second of background, "x,y" is a small bright red dot at that camera pixel for three frames
// and "flash" is the whole frame brightening for three frames (the game's own muzzle flash).
using System;
using OpenCvSharp;

if (args.Length == 0)
{
    Console.WriteLine("uso: FakeCamera OUT.avi [x,y | flash]...");
    return 1;
}

const int Fps = 30;
using VideoWriter writer = new VideoWriter(args[0], FourCC.MJPG, Fps, new Size(640, 480));
using Mat frame = new Mat(480, 640, MatType.CV_8UC3);

void Write(string? shot)
{
    Cv2.Randu(frame, new Scalar(15, 15, 15), new Scalar(30, 30, 30));
    if (shot == "flash")
        Cv2.Add(frame, new Scalar(90, 90, 90), frame);
    else if (shot != null)
    {
        string[] xy = shot.Split(',');
        Cv2.Circle(frame, new Point(int.Parse(xy[0]), int.Parse(xy[1])), 4, new Scalar(40, 40, 255), -1);
    }
    writer.Write(frame);
}

foreach (string shot in args[1..])
{
    for (int i = 0; i < Fps; i++)
        Write(null);
    for (int i = 0; i < 3; i++)
        Write(shot);
}
for (int i = 0; i < Fps; i++)
    Write(null);
return 0;
