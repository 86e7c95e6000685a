namespace DryFire;

/// <summary>
/// Ajustes de la cámara y del detector aproximado, leídos de <c>config.json</c>.
/// </summary>
internal sealed class Config
{
    /// <summary>Canal en el que se mide el salto: 0..2 = B, G, R.</summary>
    public int FlashChannel { get; set; } = 2;

    /// <summary>Umbral de salto del detector aproximado, en niveles de píxel.</summary>
    public int FlashJump { get; set; } = 40;

    /// <summary>Con más píxeles que estos sobre el umbral, el cuadro es el fogonazo del juego.</summary>
    public int FlashMaxMaskPixels { get; set; } = 2000;

    /// <summary>Índice de la cámara tal como se lista, o un archivo de vídeo o flujo que abre OpenCV.</summary>
    public string Camera { get; set; } = "0";

    /// <summary>
    /// Posición en píxeles de cámara de las esquinas de la pantalla (arriba a la izquierda, arriba a la
    /// derecha, abajo a la derecha, abajo a la izquierda), cuatro pares [x, y]; null: las del cuadro.
    /// </summary>
    public double[][]? Grid { get; set; }
}
