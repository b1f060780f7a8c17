/*
 * Declares two internal enums: roll message kinds Current, Next and Previous, and four roll
 * directions numbered 0 to 3.
 */
namespace Valrivan.ZenlaLia.Controls
{
    internal enum RollMessageType
    {
        Current  = 0,
        Next = 1,
        Previous = 2
    }
    
    internal enum RollDirection 
    {
        Up = 0,
        Down = Up + 1,
        Left = Up + 2,
        Right = Up + 3
    }

}
