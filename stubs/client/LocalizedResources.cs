// Stand-in for the client's missing art resources: blank images made in code, one cached image a
// name, so that a control can compare the image it shows with the one a getter returns.
using System.Collections.Generic;
using System.Drawing;

public static class LocalizedResources
{
    static readonly Dictionary<int, Bitmap> bitmaps = new Dictionary<int, Bitmap>();
    static Icon icon;

    static Bitmap Blank(int number)
    {
        lock (bitmaps)
        {
            Bitmap bitmap;
            if (!bitmaps.TryGetValue(number, out bitmap))
            {
                bitmap = new Bitmap(16, 16);
                bitmaps[number] = bitmap;
            }
            return bitmap;
        }
    }

    public static Bitmap GetBitmap09() { return Blank(9); }
    public static Bitmap GetBitmap10() { return Blank(10); }
    public static Bitmap GetBitmap12() { return Blank(12); }
    public static Bitmap GetBitmap15() { return Blank(15); }
    public static Bitmap GetBitmap21() { return Blank(21); }
    public static Bitmap GetBitmap22() { return Blank(22); }
    public static Bitmap GetBitmap23() { return Blank(23); }
    public static Bitmap GetBitmap24() { return Blank(24); }
    public static Bitmap GetBitmap26() { return Blank(26); }
    public static Bitmap GetBitmap27() { return Blank(27); }
    public static Bitmap GetBitmap28() { return Blank(28); }
    public static Bitmap GetBitmap29() { return Blank(29); }
    public static Bitmap GetBitmap30() { return Blank(30); }
    public static Bitmap GetBitmap31() { return Blank(31); }
    public static Bitmap GetBitmap32() { return Blank(32); }
    public static Bitmap GetBitmap42() { return Blank(42); }
    public static Bitmap GetBitmap50() { return Blank(50); }
    public static Bitmap GetBitmap51() { return Blank(51); }
    public static Bitmap GetBitmap52() { return Blank(52); }
    public static Bitmap GetBitmap54() { return Blank(54); }
    public static Bitmap GetBitmap57() { return Blank(57); }
    public static Bitmap GetBitmap58() { return Blank(58); }
    public static Bitmap GetBitmap59() { return Blank(59); }
    public static Bitmap GetBitmap60() { return Blank(60); }
    public static Bitmap GetBitmap61() { return Blank(61); }
    public static Bitmap GetBitmap62() { return Blank(62); }
    public static Bitmap GetBitmap63() { return Blank(63); }

    public static Icon GetIcon()
    {
        if (icon == null)
        {
            icon = Icon.FromHandle(new Bitmap(16, 16).GetHicon());
        }
        return icon;
    }
}
