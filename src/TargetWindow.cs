/*
 * Shows a borderless full-screen window over one screen, with fixed ring targets, a single red
 * marker that moves to each reported hit, and a text line with the shot count, last score and
 * average. ShowHit turns a detection's absolute point and distance into a marker position and a
 * 0–100 score, and posts the update to the UI thread. shotCount and scoreSum change only inside
 * that posted callback, and UpdateScore reads them from there. Escape or the close button closes
 * the window.
 */
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Media;

namespace Calibration;

/// <summary>
/// The macOS training-range screen: target rings on five spots, a marker where each detected shot lands,
/// and a running score. Hits come in from the detector thread and are posted to the UI thread.
/// </summary>
sealed class TargetWindow : Window
{
    private readonly Canvas canvas;
    private readonly Ellipse hitMarker;
    private readonly TextBlock scoreText;
    private readonly ScreenInfo screen;
    private int shotCount;
    private double scoreSum;

    /// <summary>
    /// Covers <paramref name="screen"/> from its origin, without decorations, on a dark background.
    /// </summary>
    public TargetWindow(ScreenInfo screen)
    {
        this.screen = screen;
        Title = "Campo de tiro";
        SystemDecorations = SystemDecorations.None;
        WindowStartupLocation = WindowStartupLocation.Manual;
        // Screen origin values are truncated to whole pixels for the window position.
        Position = new Avalonia.PixelPoint((int)screen.OriginX, (int)screen.OriginY);
        Width = screen.Width;
        Height = screen.Height;
        Background = Brushes.Black;
        RequestedThemeVariant = Avalonia.Styling.ThemeVariant.Dark;

        canvas = new Canvas();
        // Ring centres come from Width and Height, so this must run after they are set; the rings
        // are laid out once and do not follow later resizes.
        DrawTargetRings();
        hitMarker = new Ellipse { Width = 16, Height = 16, Fill = Brushes.Red, IsVisible = false };
        // Added after all rings, so the marker draws on top of them.
        canvas.Children.Add(hitMarker);

        scoreText = new TextBlock { Foreground = Brushes.White, FontSize = 22, Margin = new Avalonia.Thickness(16) };
        UpdateScore();

        Button closeButton = new Button
        {
            Content = "Cerrar",
            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Right,
            VerticalAlignment = Avalonia.Layout.VerticalAlignment.Top,
            Margin = new Avalonia.Thickness(16)
        };
        closeButton.Click += OnCloseClicked;

        // Later children of the Panel draw above earlier ones, so the score text and button sit
        // over the canvas.
        Content = new Panel { Children = { canvas, scoreText, closeButton } };
        KeyDown += OnWindowKeyDown;
        Opened += OnWindowOpened;
    }

    // Three concentric ring guides on each of the five sample spots.
    private void DrawTargetRings()
    {
        double width = Width, height = Height;

        foreach ((double centerX, double centerY) in new[]
        {
            (width * 0.2, height * 0.25), (width * 0.8, height * 0.25), (width * 0.5, height * 0.5), (width * 0.2, height * 0.75), (width * 0.8, height * 0.75)
        })
        {
            // Rings go from largest to smallest (radii 78, 52, 26), so the filled innermost disc
            // is drawn last and stays visible.
            for (int ringIndex = 3; ringIndex >= 1; ringIndex--)
            {
                double radius = ringIndex * 26;

                Ellipse ring = new Ellipse
                {
                    Width = radius * 2,
                    Height = radius * 2,
                    Stroke = new SolidColorBrush(Color.FromRgb(60, 60, 60)),
                    StrokeThickness = 2,
                    Fill = ringIndex == 1 ? new SolidColorBrush(Color.FromRgb(60, 60, 60)) : Brushes.Transparent
                };

                Canvas.SetLeft(ring, centerX - radius);
                Canvas.SetTop(ring, centerY - radius);
                canvas.Children.Add(ring);
            }
        }
    }

    public void ShowHit(OpenCvSharp.Point point, double distance)
    {
        Avalonia.Threading.Dispatcher.UIThread
            .Post(() =>
            {
                // The point is absolute; subtracting the screen origin makes it window-relative,
                // and half the 16-pixel size centres the marker on it.
                Canvas.SetLeft(hitMarker, point.X - screen.OriginX - hitMarker.Width / 2);
                Canvas.SetTop(hitMarker, point.Y - screen.OriginY - hitMarker.Height / 2);
                hitMarker.IsVisible = true;

                // Distance 1 or below scores 0, 3.5 scores 50, and 6 or above scores 100,
                // truncated to an integer.
                int score = (int)System.Math.Clamp((distance - 1) / 5 * 100, 0, 100);

                shotCount++;
                scoreSum += score;
                UpdateScore(score);
            });
    }

    private void UpdateScore(int? lastScore = null)
    {
        // With no shots the average is 0 and the prompt text is shown instead of the statistics
        // line.
        double average = shotCount > 0 ? scoreSum / shotCount : 0;
        string rating = average >= 70 ? "robusto" : average >= 40 ? "justo" : "al límite";

        scoreText.Text = shotCount == 0
            ? "Dispará a los blancos…"
            : $"Tiros: {shotCount}   ·   último {lastScore ?? 0}/100   ·   promedio {average:0}/100 ({rating})";
    }

    private void OnCloseClicked(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => Close();

    private void OnWindowKeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
            Close();
    }

    private void OnWindowOpened(object? sender, System.EventArgs e)
    {
        MacWindowHelper.SetOverlayLevel(this, MacWindowHelper.DefaultWindowLevel);
    }
}
