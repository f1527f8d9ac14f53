/*
 * String helpers for splitting on separators, parsing points and colours, and converting between
 * "h:m:s" text and milliseconds. The separator searches lower-case both strings, so matching
 * ignores letter case while the returned pieces keep their original text. When the separator is
 * absent, SubstringBefore and SubstringAfterLast return the whole input, and SubstringBeforeLast
 * and SubstringAfter return "".
 */
using System;

using System.IO;

using System.Drawing;

using System.Globalization;


namespace App.Utilities
{
    public class PathHelper
    {
        public static string EnsureExtension(string filename, string ext)
        {
            // A name that already has an extension is returned unchanged. Otherwise "route" with
            // ".x" becomes "route.x".
            if (Path.HasExtension(filename)) return filename;
            return filename + ext;
        }
        
        public static string SubstringBefore(string str,string separator)
        {
            int k = str.ToLower().IndexOf(separator.ToLower());
            if (k == -1) return str;
            return str.Substring(0, k);
        
        }

        public static string SubstringBeforeLast(string str, string separator)
        {
            int k = str.ToLower().LastIndexOf(separator.ToLower());
            if (k == -1) return "";
            return str.Substring(0, k);

        }

        public static string SubstringAfter(string str, string separator)
        {
            int k = str.ToLower().IndexOf(separator.ToLower());
            if (k == -1) return "";
            return str.Substring(k+separator.Length);

        }

        public static string SubstringAfterLast(string str, string separator)
        {
            int k = str.ToLower().LastIndexOf(separator.ToLower());
            if (k == -1) return str;
            return str.Substring(k+separator.Length);

        }

        public static string TrimBefore(string str)
        {
            return TrimBefore(str, ";");
        }

        public static string TrimBefore(string str,string separator)
        {
            return SubstringBefore(str, separator).Trim();
        }

        /// <summary>
        /// The key is lower-cased and right-trimmed, while the value keeps its case: "Speed = 80"
        /// gives key "speed" and value "80".
        /// </summary>
        public static void SplitKeyValue(string str, ref string key, ref string value,string separator)
        {
            key     = SubstringBefore(str, separator).TrimEnd().ToLower();
            

            value   = SubstringAfter(str, separator).TrimStart();
        }

        public static void SplitKeyValue(string str, ref string key, ref string value)
        {
            SplitKeyValue(str, ref key, ref value, "=");
        }

        public static int CountOccurrences(string str, string occurrence)
        {
            // Starting at minus the length makes the first search begin at 0. Each later search
            // resumes after the previous match, so overlaps are not counted: "aaaa" with "aa"
            // gives 2.
            int p = -occurrence.Length, c = 0;
            while (true)
            {
                p = str.IndexOf(occurrence, p + occurrence.Length);
                if (p == -1) break;
                c++;
            }
            return c;
        }


        public static System.Drawing.Point ParsePoint(string str)
        {
            // Splits into at most two parts, and float.Parse below uses the current culture.
            string[] v = str.Split(",".ToCharArray(), 2);
            return new Point(int.Parse(v[0]), int.Parse(v[1]));
        }

        public static System.Drawing.PointF ParsePointF(string str)
        {
            string[] v = str.Split(",".ToCharArray(), 2);
            return new PointF(float.Parse(v[0]), float.Parse(v[1]));
        }

        public static string ColorToHex(System.Drawing.Color color)
        {
            // Opaque colours get six digits, like "#FF0000". Otherwise alpha leads as eight
            // digits, a form ParseColor reads back.
            if (color.A >= 255)
                return "#" + color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2");
            return "#" + color.A.ToString("X2") + color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2"); ;
        }

        public static System.Drawing.Color ParseColor(string str)
        {
            if (str[0] == '#')
            {
                uint col = uint.Parse(str.Substring(1), NumberStyles.AllowHexSpecifier);
                // Six hex digits give no alpha, so the colour is made opaque: "#FF0000" becomes
                // 0xFFFF0000. Eight digits keep their alpha, 00 included.
                if (str.Length <= 7) col |= 0xFF000000u;
                return Color.FromArgb((int)col);
            }
            if (str.IndexOf(',') >= 0)
            {
                string[] v = str.Split(',');
                // With four parts the first is alpha: "128,255,0,0" is half-transparent red.
                if (v.Length >= 4)
                    return Color.FromArgb(int.Parse(v[0]), int.Parse(v[1]), int.Parse(v[2]), int.Parse(v[3]));
                return Color.FromArgb(int.Parse(v[0]), int.Parse(v[1]), int.Parse(v[2]));
            }
            // A plain integer is taken as packed ARGB, so "255" is blue with alpha 0.
            return Color.FromArgb(int.Parse(str));
        }

        public static int ParseTimeToMilliseconds(string str)
        {
            // Empty gives -1, which StationListWriter writes back as an empty field.
            if (str == string.Empty) return -1;

            // Supplies seconds for "h:m" input: "10:30" becomes "10:30:00", which is 37,800,000
            // ms. With "10:30:15" the appended part is ignored.
            str = str + ":00";

            string[] components = str.Split(':');
            return 
              3600000 * int.Parse(components[0]) +
                60000 * int.Parse(components[1]) +
                 1000 * int.Parse(components[2]);

        }

        public static string FormatTime(int value)
        {
            int remaining, s, m, h;
            // Milliseconds are truncated to whole seconds and hours wrap at 24, so 90,000,000 ms
            // (25 hours) gives "01:00:00".
            remaining = value / 1000;

            s = remaining % 60;
            remaining = remaining / 60;

            m = remaining % 60;
            remaining = remaining / 60;

            h = remaining % 24;

            return String.Format("{0}:{1}:{2}", h.ToString("00"), m.ToString("00"), s.ToString("00"));
        }
    }
}
