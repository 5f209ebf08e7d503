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
    }
}
