// Stand-in for the HTMLEngine rich-text package for NGUI (HtEngine, HtColor, HtDevice, the NGUI device
// and the NGUIHTML component). The notice HTML is shown as plain text: tags are dropped, <br> and </p>
// end a line and entities are decoded, on the UILabel of the NGUIHTML's GameObject.
using System.Net;
using System.Text.RegularExpressions;
using UnityEngine;

namespace HTMLEngine
{
    public struct HtColor
    {
        public byte R, G, B, A;

        /// <summary>Reads "#RRGGBB" or "#RRGGBBAA".</summary>
        public static HtColor Parse(string s)
        {
            string hex = s.TrimStart('#');
            HtColor c = new HtColor();
            c.R = System.Convert.ToByte(hex.Substring(0, 2), 16);
            c.G = System.Convert.ToByte(hex.Substring(2, 2), 16);
            c.B = System.Convert.ToByte(hex.Substring(4, 2), 16);
            c.A = hex.Length >= 8 ? System.Convert.ToByte(hex.Substring(6, 2), 16) : (byte)255;
            return c;
        }
    }

    public abstract class HtDevice { }

    public static class HtEngine
    {
        public static HtColor LinkHoverColor { get; set; }

        public static HtDevice Device { get; private set; }

        public static void RegisterDevice(HtDevice device) { Device = device; }
    }
}

namespace HTMLEngine.NGUI
{
    public class NGUIDevice : HtDevice { }
}

public class NGUIHTML : MonoBehaviour
{
    string m_Html;

    public string html
    {
        get { return m_Html; }
        set
        {
            m_Html = value;
            UILabel label = GetComponent<UILabel>();
            if (label == null) label = gameObject.AddComponent<UILabel>();
            label.text = ToPlainText(value ?? "");
        }
    }

    static string ToPlainText(string html)
    {
        string text = Regex.Replace(html, @"\r?\n", "");
        text = Regex.Replace(text, @"<\s*(br|/p)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
        text = Regex.Replace(text, @"<[^>]*>", "");
        return WebUtility.HtmlDecode(text).Trim();
    }
}
