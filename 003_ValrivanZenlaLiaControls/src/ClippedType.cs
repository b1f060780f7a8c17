/*
 * Declares a public enum whose only member, Eclipse, has value 0.
 */
namespace Valrivan.ZenlaLia.Controls
{
    public enum ClippedType
    {
        Eclipse,
    }
}
