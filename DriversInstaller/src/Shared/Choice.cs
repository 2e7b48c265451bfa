/*
 * Names four options by position, numbered from zero to three.
 */
namespace Shared
{
    internal enum Choice
    {
        First = 0,
        Second = 1,
        Third = 2,
        Fourth = 3
    }
}
