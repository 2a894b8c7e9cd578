/*
 * Converts between RGB System.Drawing.Color values and hue, saturation and value, with hue in
 * degrees and saturation and value as 0–100 percentages. ToColor scales the percentages to 0..1,
 * finds which 60-degree hue sector the color falls in and blends the channels within it. FromColor
 * works the other way: it scales the bytes to 0..1, takes the largest and smallest channel, and
 * derives hue from which channel is largest. The overloads that take a Color or an HsvColor only
 * unpack the values and forward them, and no state is shared between calls.
 */
using System;
using System.Drawing;

namespace ColorConversion
{
    public sealed class HsvColor
    {
        public HsvColor(double hue, double saturation, double value)
        {
            Hue = hue;
            Saturation = saturation;
            Value = value;
        }

        /// <summary>
        /// In degrees
        /// </summary>
        public double Hue { get; set; }
        /// <summary>
        /// In percent
        /// </summary>
        public double Saturation { get; set; }
        /// <summary>
        /// In percent
        /// </summary>
        public double Value { get; set; }

        public static Color ToColor(double hue, double saturation, double value)
        {
            var r = 0d;
            var g = 0d;
            var b = 0d;

            // Taking the remainder maps a hue of 360 to 0, so hues from 0 to 360 land in sectors 0
            // through 5.
            var wrappedHue = hue % 360;
            var s = saturation / 100;
            var v = value / 100;

            // With zero saturation the result is a gray whose channels all equal v, and hue has no
            // effect.
            if (s == 0)
            {
                r = v;
                g = v;
                b = v;
            }
            else
            {
                // sectorPosition picks one of six 60-degree sectors (i) and the position within it (f).
                // Example: hue 90 gives sectorPosition 1.5, i 1, f 0.5.
                var sectorPosition = wrappedHue / 60;
                var i = (int)Math.Floor(sectorPosition);
                var f = sectorPosition - i;

                // c is the smallest channel, d falls from v to c as f grows, and e rises from c to
                // v. Example: hue 90 with s and v at 100 gives f 0.5, c 0, d 0.5 and e 0.5, so
                // case 1 yields r 0.5, g 1 and b 0.
                var c = v * (1 - s);
                var d = v * (1 - (s * f));
                var e = v * (1 - (s * (1 - f)));

                switch (i)
                {
                    case 0:
                        r = v;
                        g = e;
                        b = c;
                        break;
                    case 1:
                        r = d;
                        g = v;
                        b = c;
                        break;
                    case 2:
                        r = c;
                        g = v;
                        b = e;
                        break;
                    case 3:
                        r = c;
                        g = d;
                        b = v;
                        break;
                    case 4:
                        r = e;
                        g = c;
                        b = v;
                        break;
                    case 5:
                        r = v;
                        g = c;
                        b = d;
                        break;
                }
            }

            // The byte cast truncates, so 0.5 * 255 = 127.5 becomes 127. The three-argument
            // FromArgb gives a fully opaque color.
            return Color.FromArgb((byte)(r * 255), (byte)(g * 255), (byte)(b * 255));
        }

        public static Color ToColor(HsvColor c)
        {
            return ToColor(c.Hue, c.Saturation, c.Value);
        }

        public static HsvColor FromColor(byte red, byte green, byte blue)
        {
            double r = red / 255d;
            double g = green / 255d;
            double b = blue / 255d;

            var min = Math.Min(Math.Min(r, g), b);
            var max = Math.Max(Math.Max(r, g), b);

            var v = max;
            var delta = max - min;

            double s, h;

            // Black (max 0) and grays (delta 0) have no defined hue, so saturation and hue are
            // both reported as 0.
            if (max == 0 || delta == 0)
            {
                s = 0;
                h = 0;
            }
            else
            {
                s = delta / max;

                // The largest channel picks the sector base (0, 2 or 4, in units of 60 degrees),
                // and the other two channels give the offset. Example: (255, 128, 0) gives h of
                // about 0.502, which becomes 30 degrees.
                if (r == max)
                {
                    h = (g - b) / delta;
                }
                else if (g == max)
                {
                    h = 2 + (b - r) / delta;
                }
                else
                {
                    h = 4 + (r - g) / delta;
                }
            }

            h *= 60;
            // Hue comes out negative when red is largest and blue exceeds green. Example: (255, 0,
            // 128) gives about -30.1, which wraps to 329.9.
            if (h < 0)
            {
                h += 360;
            }

            // The int casts truncate all three values, so converting to a Color and back can drift
            // by one unit.
            return new HsvColor((int)h, (int)(s * 100), (int)(v * 100));
        }

        public static HsvColor FromColor(Color c)
        {
            return FromColor(c.R, c.G, c.B);
        }
    }
}
