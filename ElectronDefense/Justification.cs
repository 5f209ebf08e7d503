/*
 * Lists text justification options: left, center and right.
 */
namespace TD
{
    public enum Justification
    {
        Left, Center, Right
    }
}
