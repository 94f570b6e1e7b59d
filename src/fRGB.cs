/*
 * Converts an HSV triple given as strings into RGB components in 0..1. Hue is in degrees, while
 * saturation and value are on a 0 to 9 scale, and each is parsed with the current culture.
 */
using System;

namespace NFSSABooster
{
    class fRGB
    {
        public float R;
        public float G;
        public float B;
		
		public static fRGB FromStringHSV(string h, string s, string v)
		{
            fRGB result = new fRGB();
            float hue = Convert.ToSingle(h) / 360.0f;
            float saturation = Convert.ToSingle(s) / 9.0f;
            float value = Convert.ToSingle(v) / 9.0f;
            // i picks the 60-degree sector and f the position within it. Example '0,9,9': hue 0, s
            // 1 and v 1 give i 0, f 0, t 0 and p 0, so the result is pure red 1,0,0.
            int i = (int)Math.Floor(hue * 6.0f);
            float f = hue * 6.0f - i;
            float p = value * (1.0f - saturation);
            float q = value * (1.0f - f * saturation);
            float t = value * (1.0f - (1.0f - f) * saturation);
            // i % 6 folds hue 360, where i is 6, onto sector 0.
            switch (i % 6)
            {
                case 0:
                    result.R = value;
                    result.G = t;
                    result.B = p;
                    break;
                case 1:
                    result.R = q;
                    result.G = value;
                    result.B = p;
                    break;
                case 2:
                    result.R = p;
                    result.G = value;
                    result.B = t;
                    break;
                case 3:
                    result.R = p;
                    result.G = q;
                    result.B = value;
                    break;
                case 4:
                    result.R = t;
                    result.G = p;
                    result.B = value;
                    break;
                case 5:
                    result.R = value;
                    result.G = p;
                    result.B = q;
                    break;
            }
            return result;
		}
    }
}
