/*
 * Mutable struct of watermark settings: title, text, angle, font size, distance, colour, and
 * whether the watermark is enabled.
 */
namespace Zenralix.Interfaces.Presenters.PresenterItems.Beans;

public struct WatermarkArgs
{
    public string Title { get; set; }
    public string Text { get; set; }

    public float Angle { get; set; }
    public float FontSize { get; set; }
    public float Distance { get; set; }
    public string Color { get; set; }

    public bool Enabled { get; set; }
}
