/*
 * Extension helpers used across the game. Rich-text wrappers add Unity colour, bold, italic and
 * size tags. String utilities handle tab alignment, cleanup, quote-aware replacement and numeric
 * suffixes. GetRTF turns brace markup into those tags through ApplyReachText2 and the colours in
 * SpecialModifiersGUI.Context. Further helpers shuffle collections, pick weighted random indexes,
 * test enum flags, fill or grey-scale textures, deep-copy objects, destroy children, parse GUIDs
 * and pack dates into ints.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using System;
using System.Text.RegularExpressions;
using UnityEngine;
using Object = UnityEngine.Object;

public static class SystemClassExtension {
    private static Dictionary<string, int> pc;

    public static string SetColor(this string str, string color) {
        return "<color=" + color + ">" + str + "</color>";
    }

    public static string SetPositiveColor(this string str) {
        return str.SetColor(UIHelper.clrPositiveDarkBG);
    }

    public static string SetNegativeColor(this string str) {
        return str.SetColor(UIHelper.clrNegativeDarkBG);
    }

    public static string SetColor(this string str, Color color) {
        // A colour equal to default, with all channels zero, leaves the string unwrapped.
        // Otherwise ToHtmlStringRGBA gives eight hex digits, so opaque red becomes #FF0000FF.
        if (color == default(Color)) {
            return str;
        }
        return str.SetColor("#" + ColorUtility.ToHtmlStringRGBA(color));
    }

    public static string SetBold(this string str) {
        return "<b>" + str + "</b>";
    }

    public static string SetItalic(this string str) {
        return "<i>" + str + "</i>";
    }

    public static string SetSize(this string str, int size) {
        return "<size=" + size + ">" + str + "</size>";
    }

    public static string BoldGreen(this string str) {
        return str.SetBold().SetColor(UIHelper.clrDarkGreen2);
    }

    public static string Localize(this string str, ELCategory category = ELCategory.Default) {
        return LocalizationHelper.Get(str, category);
    }

    /*
	 * Вырезаем теги, чтобы посчитать длину строки без них,
	 * Добавляем табы в конец строки пока это число не будет равно num*tabSize
	 */

    public static string TabToPos(this string str, int num, int tabSize = 8) {
        // numTabs is the visible column once tags are stripped. A tab jumps to the next multiple
        // of tabSize and any other character adds one, so a, b, a tab and c end at column 9 with
        // tabSize 8.
        int numTabs = 0;
        Regex tagRegex = new Regex("<[^>]*>");
        string copyStr = tagRegex.Replace(str, string.Empty);
        for (int i = 0; i < copyStr.Length; ++i) {
            if (copyStr[i] == '\t') {
                numTabs += tabSize - (numTabs % tabSize);
            } else {
                numTabs += 1;
            }
        }
        if (numTabs < num*tabSize) {
            // This adds at least one tab, e.g. width 10, num 3, tabSize 8: 3 - 10/8 = 2 tabs.
            int n = num - numTabs/tabSize;
            for (int i = 0; i < n; ++i) {
                str += "\t";
            }
        }
        return str;
    }

    public static string Refine(this string str) {
        if (str == null) {
            return null;
        }
        // Trim runs first. Real carriage returns, real tabs and the two-character sequence
        // backslash-r are then removed, and backslash-n becomes a real newline, so a, tab, b,
        // backslash-n, c yields ab, a newline, then c.
        string s = str.Trim();
        s = s.Replace("\r", string.Empty);
        s = s.Replace(@"\r", string.Empty);
        s = s.Replace("\t", string.Empty);
		s = s.Replace(@"\n", "\n");
        return s;
    }

    public static string SmartReplace(this string str, string src, string dst) {
        if (str == null) {
            return null;
        }
        // Splitting on double quotes makes the odd pieces the quoted spans. The replacement runs
        // in every piece and the quotes are put back around the odd ones, so x "x" x with x
        // replaced by y gives y "y" y.
        string[] pdas = str.Split("\"".ToCharArray());
        string res = string.Empty;
        for (int i = 0; i < pdas.Length; ++i) {
            if (i % 2 == 0) {
                pdas[i] = pdas[i].Replace(src, dst);
            } else {
                pdas[i] = "\"" + pdas[i].Replace(src, dst) + "\"";
            }
            res += pdas[i];
        }
        return res;
    }

    public static string Increment(this string str) {
        if (str == null) {
            return null;
        }
        string s = str.Trim();
        int index;
        // Scans back over the trailing digits. Incremented afterwards, index points at the first
        // of them, or at 0 when the string is all digits.
        for (index = s.Length - 1; index >= 0; --index) {
            if (!char.IsDigit(s[index])) {
                break;
            }
        }
        ++index;
        string first = s.Substring(0, index);
        string last = s.Substring(index);
        int n;
        // E.g. Item9 gives Item10, Item gives Item1 (empty suffix) and 007 gives 8. A suffix too
        // large for int fails TryParse and is replaced by 1.
        if (int.TryParse(last, NumberStyles.Integer, CultureInfo.InvariantCulture, out n)) {
            ++n;
        } else {
            n = 1;
        }
        return first + n;
    }

    public static string GetRTF(this string str) {
        if (string.IsNullOrEmpty(str)) {
            return str;
        }
        var res = str;
        try {
            // Markup is {mods#text}, e.g. {c2b#Hello} is bold, coloured with the third colour. The
            // text ends at the first closing brace that no opening brace inside it pairs with.
            var regex = new Regex(@"{(\s*[cibsCIBS]+\d*\s*)#((?:[^{}\n]|{[^{}\n]*})+)}");
            res = regex.Replace(res, ApplyReachText2);
        } catch (ArgumentException) {
            Debug.LogError("Syntax error in the regular expression: " + str);
        }
        return res;
    }

    private static string ApplyReachText2(Match m) {
        // Group 1 is the modifier run and group 2 the text; with this pattern a match always has 3
        // groups.
        if (m.Groups.Count != 3) {
            return m.ToString();
        }
        var modifs = m.Groups[1].Value.Refine().ToLower();
        var li = modifs.Length;
        int c = modifs.IndexOf('c');
        // The digits right after the first c form the colour index. For bc2, c is at 1, textEnd
        // stops at 3 and the index is 2; a bare c gives index 0.
        int textEnd = c + 1;
        while (textEnd < li && char.IsDigit(modifs[textEnd])) {
            ++textEnd;
        }
        int colorIndex = ((c != -1) && (textEnd > (c + 1))) ? int.Parse(modifs.Substring(c + 1, textEnd - c - 1)) : 0;
        var i = modifs.IndexOf('i') != -1;
        var b = modifs.IndexOf('b') != -1;
        // Only i, b and c change the output. Italic wraps first, then bold, with the colour tag
        // outermost.
        var text = m.Groups[2].Value.Trim();
        if (i) {
            text = text.SetItalic();
        }
        if (b) {
            text = text.SetBold();
        }
        if (c != -1) {

            SpecialModifiersGUIContext ctx = SpecialModifiersGUI.Context;
            Color[] colors = {
                ctx.rtfColorC,
                ctx.rtfColorC1,
                ctx.rtfColorC2,
                ctx.rtfColorC3,
                ctx.rtfColorC4,
                ctx.rtfColorC5
            };

            // Indexes above 5 clamp to rtfColorC5. A context colour left at default leaves the
            // text uncoloured.
            colorIndex = Mathf.Clamp(colorIndex, 0, colors.Length - 1);
            text = text.SetColor(colors[colorIndex]);
        }
        return text;
    }

    private static string ApplyReachText(Match m) {
        if (m.Groups.Count == 0) {
            return string.Empty;
        }
        string s = m.Groups[0].Value;
        if (s.Length <= 2) {
            return s;
        }
        string inner = m.Groups[0].Value;
        if ((inner[0] != '{') || (inner[inner.Length - 1] != '}')) {
            return s;
        }
        inner = inner.Substring(1, inner.Length - 2);
        var s1 = inner.Split(new[] {'#'});
        if (s1.Length < 2) {
            return s;
        }
        var modifs = s1[0];
        var text = s1[1].Trim().Localize(ELCategory.Name);
        
        string[] parts = modifs.Split(new[] {','});
        if (parts.Length == 0) {
            return string.Empty;
        }
        for (int i = 0, len2 = parts.Length; i < len2; ++i) {
            parts[i] = parts[i].Trim().ToUpper();
        }

        bool exerpted = true;

        SpecialModifiersGUIContext ctx = SpecialModifiersGUI.Context;
        foreach (string part in parts) {
            switch (part) {
                    case "B":
                        exerpted = true;
                        text = text.SetBold();
                        break;
                    case "C":
                        exerpted = true;
                        text = text.SetColor(ctx.rtfColorC);
                        break;
                    case "C1":
                        exerpted = true;
                        text = text.SetColor(ctx.rtfColorC1);
                        break;
                    case "C2":
                        exerpted = true;
                        text = text.SetColor(ctx.rtfColorC2);
                        break;
                    case "C3":
                        exerpted = true;
                        text = text.SetColor(ctx.rtfColorC3);
                        break;
                    case "C4":
                        exerpted = true;
                        text = text.SetColor(ctx.rtfColorC4);
                        break;
                    case "C5":
                        exerpted = true;
                        text = text.SetColor(ctx.rtfColorC5);
                        break;
                    case "I":
                        exerpted = true;
                        text = text.SetItalic();
                        break;
                    default:
                        exerpted = false;
                        break;
            }
        }
        return exerpted ? text : s;
    }

    public static DateTime Set0h0m0s0ms(this DateTime dt) {
        // Keeps only the date part; the constructor gives the result DateTimeKind.Unspecified
        // whatever the input's Kind.
        return new DateTime(dt.Year, dt.Month, dt.Day);
    }

    public static DateTime Set0m0s0ms(this DateTime dt) {
        return new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, 0, 0);
    }

    public static DateTime Set0s0ms(this DateTime dt) {
        return new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, 0);
    }

    public static void Randomize<T>(this List<T> list) {
        var copy = new List<T>();
        while (list.Count > 0) {
            // Each round draws a uniform index among the remaining elements, since the int
            // overload's upper bound is exclusive. The drawn elements are collected in order, then
            // the emptied list is refilled.
            var index = UnityEngine.Random.Range(0, list.Count);
            copy.Add(list[index]);
            list.RemoveAt(index);
        }
        foreach (T t in copy) {
            list.Add(t);
        }
    }

    public static void Randomize<T>(this T[] array) {
        int count = 0;
        // Draws from a copy and writes the elements back into the array in draw order.
        var list = array.ToList();
        while (list.Count > 0) {
            var index = UnityEngine.Random.Range(0, list.Count);
            array[count++] = list[index];
            list.RemoveAt(index);
        }
    }

    public static int ProbsRandom(this IEnumerable<float> list) {
        int goodIndex = -1;

        if (list == null) {
            return goodIndex;
        }

        // The weights need not add to 1, because each is divided by the sum. With weights 1 and 3
        // and a roll of 0.5, subtracting 0.25 leaves 0.25, then subtracting 0.75 goes below zero,
        // so index 1 is returned.
        float sum=0;
        foreach (var probability in list) {
            sum+=probability;
        }

        var prob = Game.random.Value;
        int index = 0;
        foreach (var probability in list) {
            prob -= probability/sum;
            if (prob <= 0) {
                goodIndex = index;
                break;
            }
            index++;
        }

        // Stays -1 for a null sequence, or when no weight brings the roll to zero or below, for
        // example an empty sequence. The sequence is enumerated twice.
        return goodIndex;
    }

    public static bool IsSet(this Enum input, Enum matchTo) {
        // True when any bit is shared, e.g. 0b0110 against 0b0100.
        return (Convert.ToInt32(input) & Convert.ToInt32(matchTo)) != 0;
    }

    public static bool HasAll(this Enum input, Enum matchTo) {
        // True only when every bit of matchTo is set; 0b0110 against 0b0101 gives false.
        return (Convert.ToInt32(input) & Convert.ToInt32(matchTo)) == Convert.ToInt32(matchTo);
    }

    public static int TurnOffFlag(this Enum input, int val, int flag) {
        // Returns val with the bits of flag cleared, so 7 with flag 2 gives 5.
        return val = val & ~flag;
    }

    public static void SetColor(this Texture2D texture, Color color) {
        int width = texture.width;
        int height = texture.height;
        for (int i = 0; i < width; ++i) {
            for (int j = 0; j < height; ++j) {
                texture.SetPixel(i, j, color);
            }
        }
        texture.Apply();
    }

    /// <summary>
    /// Reads rows of the atlas texture starting at sprite.rect.x and at row rect.y. The texture
    /// must be readable.
    /// </summary>
    public static Sprite GrayScaled(this Sprite sprite) {
        Texture2D tex = sprite.texture;
        var w = Mathf.RoundToInt(sprite.rect.width);
        var h = Mathf.RoundToInt(sprite.rect.height);
        var texg = new Texture2D(w, h, TextureFormat.RGBA32, false);
        texg.Apply();
        // Reads the whole atlas once. pixg starts as w*h pixels and is filled row by row from the
        // bottom row of the sprite rectangle.
        Color32[] pixs = tex.GetPixels32();
        Color32[] pixg = texg.GetPixels32();
        int count = 0;

        for (int y = 0, height = h; y != height; ++y) {
            // Index in the atlas of the first sprite pixel in row y. With rect x 10 and y 4, atlas
            // width 256 and y 0, pbase is 4*256+10 = 1034.
            int pbase = (y + (int) sprite.rect.y)*tex.width + (int) sprite.rect.x;

            for (int x = 0, width = w; x != width; ++x) {
                Color32 t = pixs[pbase];
                // Plain integer mean of the three channels, e.g. 200, 100 and 50 give 116; alpha
                // is kept.
                var avg = (byte) ((t.r + t.g + t.b)/3);
                pixg[count].r = avg;
                pixg[count].g = avg;
                pixg[count].b = avg;
                pixg[count].a = t.a;
                ++pbase;
                ++count;
            }
        }

        // Apply uploads the new pixels to the GPU copy.
        texg.SetPixels32(pixg);
        texg.Apply();
        Sprite ng = Sprite.Create(texg, new Rect(0, 0, w, h), new Vector2(0.5f, 0.5f));
        return ng;
    }

    public static int Size(Type type) {
        return type.IsEnum ? Enum.GetNames(type).Length : 0;
    }

    [Obsolete("DON'T USE THIS METHOD", false)]
    public static T Clone<T>(this T source) where T : class, new() {
        // The serializable check runs before the null check, so a null of a non-serializable type
        // still throws.
        if (!typeof (T).IsSerializable) {
            throw new ArgumentException("The type must be Serializable.", "source");
        }

        // Don't serialize a null object, simply return the default for that object
        if (ReferenceEquals(source, null)) {
            return default(T);
        }

        // Makes a deep copy by a round trip through the save-game formatter in memory. The stream
        // is rewound before reading back.
        var formatter = SaveGameProvider.DataFormatter;
        using (var stream = new MemoryStream()) {
            formatter.Serialize(stream, source);
            stream.Seek(0, SeekOrigin.Begin);
            return (T) formatter.Deserialize(stream);
        }
    }

    public static void DeleteAllChildren(this Transform transform, int startIndex = 0) {
        // Destroy is deferred to the end of the frame, so children keep their indices during the
        // loop and the count read up front stays valid.
        var childCount = transform.childCount;
        for (int i = startIndex; i < childCount; ++i) {
            Object.Destroy(transform.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Accepts 32 bare hex digits, the hyphenated 8-4-4-4-12 form optionally wrapped in braces or
    /// parentheses, or the braced hexadecimal list form.
    /// </summary>
    private static readonly Regex guidRegEx = new Regex(@"^[A-Fa-f0-9]{32}$|^({|\()?[A-Fa-f0-9]{8}-([A-Fa-f0-9]{4}-){3}[A-Fa-f0-9]{12}(}|\))?$|^({)?[0xA-Fa-f0-9]{3,10}(, {0,1}[0xA-Fa-f0-9]{3,6}){2}, {0,1}({)([0xA-Fa-f0-9]{3,4}, {0,1}){7}[0xA-Fa-f0-9]{3,4}(}})$", RegexOptions.Compiled);
    public static Guid GetGuid(this string str) {
        // Null, empty or unmatched strings give Guid.Empty instead of throwing.
        return !string.IsNullOrEmpty(str) && guidRegEx.IsMatch(str) ? new Guid(str) : new Guid();
    }

    #region DateTime

    public static bool IsLastDayInMonth(this DateTime date) {
        int last = DateTime.DaysInMonth(date.Year, date.Month);
        return date.Day == last;
    }

    public static bool IsFirstDayInMonth(this DateTime date) {
        return date.Day == 1;
    }

    public static int ToInt(this DateTime date) {
        // Packs minutes into bits 0-5, hours into 6-10, day into 11-15, month into 16-19 and year
        // from bit 20 up. Hour 3 and minute 5 give 197 in the low bits. Years from 2048 reach the
        // sign bit.
        int res = date.Minute;
        res += date.Hour << 6;
        res += date.Day << 11;
        res += date.Month << 16;
        res += date.Year << 20;
        return res;
    }

    public static DateTime ToDate(this int intDate) {
        // Unpacks with the same masks. Seconds and finer parts are lost, and the result has
        // DateTimeKind.Unspecified.
        int year = intDate >> 20;
        int month = (intDate >> 16) & 0xF;
        int day = (intDate >> 11) & 0x1F;
        int hours = (intDate >> 6) & 0x1F;
        int minutes = intDate & 0x3F;
        return new DateTime(year, month, day, hours, minutes, 0);
    }

    public static bool IsTheSameDay(this DateTime date, DateTime otherDate) {
        return (date.Year == otherDate.Year &&
        date.Month == otherDate.Month &&
        date.Day == otherDate.Day);
    }
    #endregion
}
