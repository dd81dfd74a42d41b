/*
 * Serializable record for one item's top and left position, size, brush indexes and flip state;
 * the constructor defaults Opacity to fully opaque 1.0.
 */
using System;

namespace seltemex.messschieber;

[Serializable]
public class ConfigItem
{
    public ConfigItem() => Opacity = 1.0;
    public int Index { get; set; }
    public int SizeBrushIndex { get; set; }
    public int MoveBrushIndex { get; set; }
    public int Top { get; set; }
    public int Left { get; set; }
    public int WidthOrHeight { get; set; }
    public bool IsFlipped { get; set; }
    public double Opacity { get; set; }
}
