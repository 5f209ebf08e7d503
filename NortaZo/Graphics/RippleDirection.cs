/*
 * Direction choices for a ripple effect; Outward is the enum default.
 */
namespace NortaZo.Graphics
{
    public enum RippleDirection
    {
        Outward,
        Inward,
        RightLeft,
        TopToBottom
    }
}
