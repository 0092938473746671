/*
 * Extension that returns the hue-opposite color with the same saturation and value.
 */
using UnityEngine;

namespace Common.Warehouse
{
    public static class UtilityMethods
    {
        public static Color GetNegativeColor(this Color color)
        {
            Color.RGBToHSV(color, out var H, out var S, out var V);
            // Hue 0.8 becomes 1.3, which wraps to 0.3.
            return Color.HSVToRGB((H + 0.5f) % 1, S, V);
        }
    }
}
