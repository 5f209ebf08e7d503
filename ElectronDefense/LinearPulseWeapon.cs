using NortaZo.Core;
using NortaZo.Graphics;

namespace TD
{
    // A pulse weapon firing along a line; LaserTower.Render emits the beam particles itself.
    public class LinearPulseWeapon : PulseWeapon
    {
        public LinearPulseWeapon(Tower tower, string name, int level, int cost, int damage, float rateOfFire, float range, ParticleSystem particleSystem)
            : base(tower, name, level, cost, damage, rateOfFire, range, particleSystem)
        {
        }

        // A deleted creep (paid out or escaped) is out of reach, as for the other weapons: the tower then lets it go.
        public override bool Collide(ISceneItem item)
        {
            // The Delete check runs first, so base.Collide never sees a deleted item.
            return !item.Delete && base.Collide(item);
        }
    }
}
