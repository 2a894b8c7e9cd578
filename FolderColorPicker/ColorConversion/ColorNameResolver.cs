using System;
using System.Drawing;

namespace ColorConversion
{
    /// <summary>
    /// Names a colour: its palette name, else the name of the known colour with the same value,
    /// else its hex code.
    /// </summary>
    public sealed class ColorNameResolver
    {
        public string GetColorName(Color color)
        {
            foreach (var colorData in ColorCollection.Collection)
            {
                if (colorData.AssignedColor.ToArgb() == color.ToArgb())
                    return colorData.Name;
            }

            foreach (KnownColor knownColor in Enum.GetValues(typeof(KnownColor)))
            {
                var known = Color.FromKnownColor(knownColor);
                if (!known.IsSystemColor && known.ToArgb() == color.ToArgb())
                    return known.Name;
            }

            return string.Format("#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
        }
    }
}
