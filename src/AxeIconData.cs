/*
 * Joins base64 text pieces in order and decodes them to bytes.
 */
namespace DualWeapons;

internal static partial class AxeIconData
{
    internal const int Size = 128;

    internal static byte[] Pixels()
    {
        // Decodes once, after concatenation.
        return System.Convert.FromBase64String(string.Concat(Chunks));
    }
}
