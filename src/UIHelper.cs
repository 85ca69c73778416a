using System.Text;
using System.Text.RegularExpressions;

/// <summary>
/// 界面辅助
/// </summary>
public static partial class UIHelper
{
    public static string Success(this object text)
    {
        return Paint(text, "lime");
    }

    public static string Warning(this object text)
    {
        return Paint(text, "orange");
    }

    public static string Danger(this object text)
    {
        return Paint(text, "red");
    }

    static string Paint(object text, string color)
    {
        return "<color=" + color + ">" + text + "</color>";
    }

    /// <summary>
    /// A property value: 90 and above in lime, below 30 in red, otherwise plain.
    /// </summary>
    public static string FormatProperty(this int value)
    {
        return value >= 90 ? Success(value) : value < 30 ? Danger(value) : value.ToString();
    }

    /// <summary>
    /// A property value in a typed message, where MessageController colours the character after
    /// '*' lime and after '$' red.
    /// </summary>
    public static string FormatPropertyForMessage(int value)
    {
        string marker = value >= 90 ? "*" : value < 30 ? "$" : string.Empty;
        var sb = new StringBuilder();
        foreach (char c in value.ToString())
            sb.Append(marker).Append(c);
        return sb.ToString();
    }

    /// <summary>
    /// "current/max", the current stamina red at a third or less, orange below full.
    /// </summary>
    public static string FormatStamina(int current, int max)
    {
        string cur = current * 3 <= max ? Danger(current) : current < max ? Warning(current) : Success(current);
        return cur + "/" + max;
    }

    /// <summary>
    /// Turns the message markers into rich text: '*', '#', '$' colour the next character lime,
    /// orange or red, and '|' breaks the line.
    /// </summary>
    public static string FormatTextToRich(string text)
    {
        if (string.IsNullOrEmpty(text))
            return text;
        var sb = new StringBuilder();
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if ((c == '*' || c == '#' || c == '$') && i + 1 < text.Length)
                sb.Append(Paint(text[++i], c == '*' ? "lime" : c == '#' ? "orange" : "red"));
            else
                sb.Append(c == '|' ? '\n' : c);
        }
        return sb.ToString();
    }

    /// <summary>
    /// Seconds as h:mm:ss.
    /// </summary>
    public static string FormatTime(int seconds)
    {
        return string.Format("{0}:{1:D2}:{2:D2}", seconds / 3600, seconds / 60 % 60, seconds % 60);
    }

    /// <summary>
    /// The characters a message shows: rich-text tags and the markers '*', '#', '$', '|' do not
    /// count.
    /// </summary>
    public static int CountText(string text)
    {
        if (string.IsNullOrEmpty(text))
            return 0;
        return Regex.Replace(Regex.Replace(text, "<[^>]*>", string.Empty), @"[*#$|]", string.Empty).Length;
    }

    /// <summary>
    /// True when every character is a Chinese one.
    /// </summary>
    public static bool IsChinaString(string text)
    {
        return !string.IsNullOrEmpty(text) && Regex.IsMatch(text, @"^[\u4e00-\u9fa5]+$");
    }
}
