/*
 * Encodes fade direction as a sign: In is 1, None 0, Out -1.
 */
namespace TD
{
    public enum Fading
    {
        In = 1,
        None = 0, 
        Out = -1
    }
}
