/*
 * Supplies fixed UI colors and color arithmetic on UniColor. The fixed colors are getters that
 * build a fresh value on each call, while the four properties at the end are settable shared
 * values. Brightness, saturation and hue changes go through RGB_to_HSL, alter one component
 * (clamped to 0..1 by the HSL setters) and come back through HSL_to_RGB, which always sets alpha
 * to 255. ModifyBrightness instead scales the RGB channels directly and keeps alpha. GetGradients
 * and MergeColors interpolate channels in integers, and the answer helpers index the seven-entry
 * Qx button scheme.
 */
using CYTEVIO.DataTypes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CYTEVIO.Client.Shared.Helpers
{
public static class ColorHelper
    {
        public static UniColor CorrectColor
        {
            get { return UniColor.FromRgba(125, 194, 66, 255); }
        }

        public static UniColor IncorrectColor
        {
            get { return UniColor.FromRgba(232, 35, 47, 255); }
        }

        public static UniColor DisabledButtonColor
        {
            get { return UniColor.FromRgba(128, 128, 128, 255); }
        }

        public static UniColor NormalButtonColor
        {
            get { return UniColor.FromRgba(26, 149, 253, 255); }
        }

        public static UniColor SpecialButtonColor
        {
            get { return UniColor.FromRgba(249, 146, 20, 255); }
        }

        public static UniColor ShadowButtonColor
        {
            get { return UniColor.FromRgba(18, 114, 254, 255); }
        }

        public static UniColor Gold
        {
            get{ return UniColor.FromRgba(254, 200, 48, 255);  }
        }

        public static UniColor Silver
        {
            get { return UniColor.FromRgba(160, 192, 191, 255); }
        }

        public static UniColor Bronze
        {
            get { return UniColor.FromRgba(233, 130, 89, 255); }
        }

        public static UniColor SoundFolder
        {
            get { return UniColor.FromRgba(45, 46, 48, 255); }
        }

        public static UniColor SoundFile
        {
            get { return UniColor.FromRgba(33, 150, 243, 255); }
        }

        public static UniColor EvveNixBarTintColor
        {
            get { return UniColor.FromRgba(86, 190, 201, 255); }
        }

        public static UniColor EvveNixAccentColor
        {
            get { return UniColor.FromRgba(204, 205, 51, 255); }
        }

        public static UniColor EvveNixShadowButtonColor
        {
            get { return UniColor.FromRgba(38, 124, 135, 255); }
        }

        public static UniColor NormalColor
        {
            // Uses the float overload, so 0.94 is a fraction of full intensity on each channel
            // rather than a 0..255 value.
            get { return UniColor.FromRgba(0.94f, 0.94f, 0.94f, 1f); }
        }

        public static UniColor SelectedColor
        {
            get { return UniColor.FromRgba(255, 204, 0, 255); }
        }

        public static UniColor SelectedRowColor
        {
            get { return UniColor.FromRgba(187, 222, 251, 255); }
        }

        /// <summary>
        /// Returns exactly steps colors running from start to end inclusive; steps is raised to at
        /// least 2 so the divisor steps - 1 is never zero.
        /// </summary>
        public static List<UniColor> GetGradients(UniColor start, UniColor end, int steps)
        {
            steps = Math.Max(2, steps);
            List<UniColor> result = new List<UniColor>();
            int rDelta = end.R - start.R;
            int gDelta = end.G - start.G;
            int bDelta = end.B - start.B;
            for (int step = 0; step < steps; step++)
            {
                // Multiplying before dividing keeps precision, and integer division truncates:
                // start R 0, end R 255, steps 3 gives 0, 127, 255.
                int r = start.R + (rDelta) * step / (steps - 1);
                int g = start.G + (gDelta) * step / (steps - 1);
                int b = start.B + (bDelta) * step / (steps - 1);
                result.Add(UniColor.FromRgba(r, g, b, 1.0f));
            }
            return result;
        }

        /// <summary>
        /// Turns a percentage into a factor: 20 becomes 1.2 before ModifyBrightness scales the
        /// channels.
        /// </summary>
        public static UniColor Lighter(UniColor Input, float fPercentage)
        {
            return ModifyBrightness(Input, 1 + fPercentage / 100.0f);
        }

        public static UniColor Darker(UniColor Input, float fPercentage)
        {
            // Negates the percentage, so Darker by 20 passes factor 0.8.
            return Lighter(Input, -fPercentage);
        }

        public static UniColor SetBrightness(UniColor c, double brightness)
        {
            HSL hsl = RGB_to_HSL(c);
            hsl.L = brightness;
            return HSL_to_RGB(hsl);
        }

        /// <summary>
        /// Channels are normalized to 0..1, multiplied and capped at 1 from above only: R 200 at
        /// factor 1.2 gives 0.941, while R 250 would give 1.176 and is capped to 1.
        /// </summary>
        public static UniColor ModifyBrightness(UniColor c, double brightness)
        {
            float r = c.R / 255.0f;
            float g = c.G / 255.0f;
            float b = c.B / 255.0f;
            float a = c.A / 255.0f;

            r = (float)Math.Min(r * brightness, 1);
            g = (float)Math.Min(g * brightness, 1);
            b = (float)Math.Min(b * brightness, 1);
            return UniColor.FromRgba(r, g, b, a);
        }

        /// <summary>
        /// Hue, saturation and lightness are each kept in 0..1; hue is a fraction of the full
        /// circle rather than degrees.
        /// </summary>
        public class HSL
        {
            private double m_dH = 0;
            private double m_dS = 0;
            private double m_dL = 0;

            public HSL()
            {
                m_dH = 0.0;
                m_dS = 0.0;
                m_dL = 0.0;
            }

            public double H
            {
                get { return m_dH; }
                set
                {
                    m_dH = value;
                    // Any value outside 0..1 is clamped, so 1.4 is stored as 1 and -0.2 as 0; S
                    // and L below follow the same rule.
                    m_dH = (m_dH > 1) ? 1 : ((m_dH < 0) ? 0 : m_dH);
                }
            }

            public double S
            {
                get { return m_dS; }
                set
                {
                    m_dS = value;
                    m_dS = (m_dS > 1) ? 1 : ((m_dS < 0) ? 0 : m_dS);
                }
            }

            public double L
            {
                get { return m_dL; }
                set
                {
                    m_dL = value;
                    m_dL = (m_dL > 1) ? 1 : ((m_dL < 0) ? 0 : m_dL);
                }
            }

        }

        /// <summary>
        /// Replaces saturation outright, unlike ModifySaturation, which scales the current value.
        /// </summary>
        public static UniColor SetSaturation(UniColor c, double Saturation)
        {
            HSL hsl = RGB_to_HSL(c);
            hsl.S = Saturation;
            return HSL_to_RGB(hsl);
        }

        // Factor 0.0..1.0
        public static UniColor ModifySaturation(UniColor c, double Saturation)
        {
            HSL hsl = RGB_to_HSL(c);
            // Scales the existing saturation: 0.8 times factor 0.5 gives 0.4.
            hsl.S = hsl.S * Saturation;
            return HSL_to_RGB(hsl);
        }

        public static UniColor SetHue(UniColor c, double Hue)
        {
            HSL hsl = RGB_to_HSL(c);
            hsl.H = Hue;
            return HSL_to_RGB(hsl);
        }

        // Factor 0.0..1.0
        public static UniColor ModifyHue(UniColor c, double Hue)
        {
            HSL hsl = RGB_to_HSL(c);
            // Scales hue rather than rotating it: hue 0.5 times 0.5 becomes 0.25.
            hsl.H = hsl.H * Hue;
            return HSL_to_RGB(hsl);
        }

        /// <summary>
        /// Weighted blend where mergeFactor 255 returns c1 and 0 returns c2; c1 200, c2 100, factor
        /// 51 gives 200*0.2 + 100*0.8 = 120. Factors outside 0..255 extrapolate rather than clamp.
        /// </summary>
        public static int GetNewColor(int c1, int c2, int mergeFactor)
        {
            return (int)Math.Round((double)c1 * mergeFactor / 255.0 + c2 * (1 - mergeFactor / 255.0));
        }

        /// <summary>
        /// Blends each channel with GetNewColor, with begin weighted by mergeFactor/255, and
        /// returns a fully opaque color.
        /// </summary>
        public static UniColor MergeColors(UniColor begin, UniColor end, int mergeFactor)
        {
            byte ra = begin.R;
            int ga = begin.G;
            int ba = begin.B;

            int rb = end.R;
            int gb = end.G;
            int bb = end.B;

            int r = GetNewColor(ra, rb, mergeFactor);
            int g = GetNewColor(ga, gb, mergeFactor);
            int b = GetNewColor(ba, bb, mergeFactor);

            return UniColor.FromRgba(r, g, b, 1f);
        }

        /// <summary>
        /// Builds a new seven-entry array on each call, so indices 0..6 are valid and callers may
        /// modify the result without affecting others.
        /// </summary>
        public static UniColor[] GetQxButtonColorScheme()
        {
            return new UniColor[] 
            {
                new UniColor(0x00, 0xAD, 0xEE, 0xFF),
                new UniColor(0xF4, 0x79, 0x22, 0xFF),
                new UniColor(0x7D, 0xC2, 0x42, 0xFF),
                new UniColor(0xF4, 0xEC, 0x14, 0xFF),
                new UniColor(0x82, 0x47, 0x82, 0xFF),
                new UniColor(0xE8, 0x23, 0x2F, 0xFF),
                UniColor.Gray
            };
        }

        public static UniColor QXBlue
        {
            get
            {
                return new UniColor(0x01, 0x53, 0x9F, 0xFF);
            }
        }

        public static UniColor LoginGradienStart
        {
            get
            {
                return new UniColor(0x04, 0xC2, 0xFC, 0xFF);
            }
        }

        public static UniColor LoginGradientEnd
        {
            get
            {
                return new UniColor(0x18, 0x3A, 0xEA, 0xFF);
            }
        }

        public static UniColor[] GetBingoHeaderColorScheme()
        {
            return new UniColor[]
            {
                new UniColor(0x21, 0xAC, 0xFD, 0xFF),
                new UniColor(0xF4, 0x79, 0x22, 0xFF),
                new UniColor(0x7D, 0xC2, 0x42, 0xFF),
                new UniColor(0xF4, 0xEC, 0x14, 0xFF),
                new UniColor(0x70, 0x1E, 0xB1, 0xFF)
            };
        }

        public static UniColor GetColorFromAnswer(int answer)
        {
            // Only the upper bound is checked; a negative answer passes this test and fails at the
            // array index instead.
            if (answer > 6)
            {
                throw new ArgumentException();
            }

            return GetQxButtonColorScheme()[answer];
        }

        public static UniColor GetColorFromAnswer(string answer)
        {
            // Letters A to G, in any case, map to scheme indices 0..6; "RED" and every other
            // string fall back to UniColor.Red, and a null answer throws at ToUpper.
            switch (answer.ToUpper())
            {
                case "A":
                    return GetQxButtonColorScheme()[0];
                case "B":
                    return GetQxButtonColorScheme()[1];
                case "C":
                    return GetQxButtonColorScheme()[2];
                case "D":
                    return GetQxButtonColorScheme()[3];
                case "E":
                    return GetQxButtonColorScheme()[4];
                case "F":
                    return GetQxButtonColorScheme()[5];
                case "G":
                    return GetQxButtonColorScheme()[6];
                case "RED":
                    return UniColor.Red;
                default:
                    return UniColor.Red;
            }
        }

        public static bool IsTransparent(UniColor color)
        {
            // Only fully transparent white counts, so transparent black (0,0,0,0) returns false.
            return color.A == 0 && color.R == 0xFF && color.G == 0xFF && color.B == 0xFF;
        }

        /// <summary>
        /// Converts with every component in 0..1 and always returns alpha 255, so any input alpha
        /// is lost on a round trip through HSL.
        /// </summary>
        public static UniColor HSL_to_RGB(HSL hsl)
        {
            //Range: H,S,L = [0,1]
            byte r, g, b;
            double temp1, temp2;
            double tempr, tempg, tempb;
            double h = hsl.H;
            double sl = hsl.S;
            double l = hsl.L;
            // Zero saturation is pure gray: every channel is the lightness times 255, and hue is
            // ignored.
            if (sl == 0)
            {
                r = (byte)Math.Round(l * 255.0);
                g = (byte)Math.Round(l * 255.0);
                b = (byte)Math.Round(l * 255.0);
            }
            else
            {
                if (l < 0.5)
                {
                    temp2 = l * (1 + sl);
                }
                else
                {
                    temp2 = (l + sl) - (l * sl);
                }
                // Each channel then samples the same piecewise curve at a hue shifted by +1/3, 0
                // and -1/3. For H 0, S 1, L 0.5: temp2 = 1 and temp1 = 0, red samples 1/3 and gets
                // 1, green samples 0 and gets 0, and blue samples 2/3 after wrapping and gets 0,
                // giving (255,0,0).
                temp1 = 2.0 * l - temp2;
                tempr = h + 1.0 / 3.0;
                tempg = h;
                tempb = h - 1.0 / 3.0;
                tempr = ColorCalc(tempr, temp1, temp2);
                tempg = ColorCalc(tempg, temp1, temp2);
                tempb = ColorCalc(tempb, temp1, temp2);

                r = (byte)Math.Round(tempr * 255.0);
                g = (byte)Math.Round(tempg * 255.0);
                b = (byte)Math.Round(tempb * 255.0);
            }

            return UniColor.FromRgba(r, g, b, 255);
        }

        /// <summary>
        /// Wraps c back into 0..1 once, then ramps from t1 to t2 over the first sixth, holds t2
        /// until one half, ramps back down until two thirds and stays at t1 after that.
        /// </summary>
        private static double ColorCalc(double c, double t1, double t2)
        {
            if (c < 0) c += 1;
            if (c > 1) c -= 1;
            if (6.0 * c < 1.0) return t1 + (t2 - t1) * 6.0 * c;
            if (2.0 * c < 1.0) return t2;
            if (3.0 * c < 2.0) return t1 + (t2 - t1) * ((2.0 / 3.0) - c) * 6.0;
            return t1;
        }

        /// <summary>
        /// Alpha is ignored here; only RGB feeds the result.
        /// </summary>
        public static HSL RGB_to_HSL(UniColor c)
        {
            HSL hsl = new HSL();
            float r = c.R / 255.0f;
            float g = c.G / 255.0f;
            float b = c.B / 255.0f;

            float v;
            float m;
            float vm;

            float h = 0; // default to black
            float s = 0;
            float l = 0;

            v = Math.Max(r, g);
            v = Math.Max(v, b);
            m = Math.Min(r, g);
            m = Math.Min(m, b);
            vm = v - m;
            // Colors whose max minus min channel is 0.1 or less keep hue and saturation at 0. For
            // example (200,190,180) gives a spread of about 0.078, so it is treated as gray with L
            // about 0.745, and a round trip through SetBrightness drops its tint.
            var radius = 0.1f;
            l = (m + v) / 2.0f;
            if (Math.Abs(vm) > radius)
            {
                if (l < 0.5f)
                    s = vm / (v + m);
                else
                    s = vm / (2.0f - v - m);
                // The 0.001 tolerance picks the channel equal to the maximum. Red wins ties, then
                // green.
                if (Math.Abs(r - v) < 0.001f)
                    h = (g - b) / vm;
                else if (Math.Abs(g - v) < 0.001f)
                    h = 2.0f + (b - r) / vm;
                else if (Math.Abs(b - v) < 0.001f)
                    h = 4.0f + (r - g) / vm;
            }
            // The sector value ranges from -1 to 5; negatives are shifted by 6 before dividing, so
            // pure red (255,0,0) yields H 0, S 1, L 0.5.
            hsl.H = (h < 0 ? h + 6.0f : h) / 6.0f;
            hsl.L = l;
            hsl.S = s;

            return hsl;
        }

        /// <summary>
        /// Unlike the getters above, these four are single shared values set once at startup, and
        /// any assignment changes them for every caller.
        /// </summary>
        public static UniColor OrderIndicator { get; set; } = UniColor.FromRgba(0xFF, 0xFF, 0xFF, 0xFF);
        public static UniColor PictureOrderIndicator { get; set; } = UniColor.FromRgba(0x67, 0x3A, 0xB7, 0xFF);

        public static UniColor PrimaryColor { get; set; } = UniColor.FromRgba(0x1d, 0x7a, 0xfc, 0xFF);
        public static UniColor AccentColor { get; set; } = UniColor.FromRgba(0xe5, 0x69, 0x10, 0xFF);
    }
}
