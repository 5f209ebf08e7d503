/*
 * Extends a HUD label with separate label and value components and an adjustable value offset.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TD
{
    public interface IHUDLabelValue : IHUDLabel
    {
        IHUDComponent Label { get; }
        IHUDComponent Value { get; }
        float ValueOffset { get; set; }
    }
}
