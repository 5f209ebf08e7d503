/*
 * Keeps projectiles in a fixed ring of 1000 slots and updates each active one every frame.
 * AddProjectile copies the given projectile into the next slot, overwriting whatever was there,
 * and returns that slot's index. The overload that takes settings first adds a random velocity and
 * sets lifetime and gravity from a ProjectileSettings preset. Two presets are built lazily as
 * shared static instances. Draw does nothing beyond the base call.
 */
using System;
using Microsoft.Xna.Framework;
using NortaZo.Graphics;
using NortaZo.Core;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace TD
{
  public class ProjectileSettings
  {
    /// <summary>
    /// Each min/max pair is the range for MathHelper.Lerp with a random factor in [0, 1).
    /// </summary>
    public float MinHorizontalVelocity { get; set; }
    public float MaxHorizontalVelocity { get; set; }
    public float MinVerticalVelocity { get; set; }
    public float MaxVerticalVelocity { get; set; }
    public TimeSpan Lifetime { get; set; }
    public Vector3 Gravity { get; set; }
    
    static ProjectileSettings _deathProjectileSettings;
    static ProjectileSettings _coinProjectileSettings;
    
    /// <summary>
    /// The preset is created on first access and shared afterwards, so changing its properties
    /// affects every later caller.
    /// </summary>
    public static ProjectileSettings DeathProjectileSettings
    {
      get
      {
        if (_deathProjectileSettings == null)
        {
          _deathProjectileSettings = new ProjectileSettings();
          _deathProjectileSettings.MinHorizontalVelocity = -26.25f;
          _deathProjectileSettings.MaxHorizontalVelocity = 26.55f;
          _deathProjectileSettings.MinVerticalVelocity = -26.25f;
          _deathProjectileSettings.MaxVerticalVelocity = 26.55f;
          _deathProjectileSettings.Gravity = new Vector3(0,0,0);
          _deathProjectileSettings.Lifetime = TimeSpan.FromMilliseconds(150);
        }
        
        return _deathProjectileSettings;
      }
    }
    
    public static ProjectileSettings CoinProjectileSettings
    {
      get
      {
        if (_coinProjectileSettings == null)
        {
          _coinProjectileSettings = new ProjectileSettings();
          _coinProjectileSettings.MinHorizontalVelocity = -12f;
          _coinProjectileSettings.MaxHorizontalVelocity = 12;
          _coinProjectileSettings.MinVerticalVelocity = -2;
          _coinProjectileSettings.MaxVerticalVelocity = 2;
          _coinProjectileSettings.Gravity = new Vector3(0, 0, 1);
          _coinProjectileSettings.Lifetime = TimeSpan.FromMilliseconds(125);
        }
        
        return _coinProjectileSettings;
      }
    }
  }
  
	public class ProjectileComponent : DrawableGameComponent
	{
	  
	  /// <summary>
	  /// One Random is shared by all components, so the velocities of different components come
	  /// from the same sequence.
	  /// </summary>
	  private static Random _random = new Random();
	  /// <summary>
	  /// This is the slot the next added projectile goes into; it wraps from 999 back to 0.
	  /// </summary>
	  private int _index;
	  
	  public Projectile[] Projectiles
	  {
	    get { return _projectiles; }
	  }
	  
		Projectile[] _projectiles = new Projectile[1000];
 
		public ProjectileComponent(Game game)
			: base(game)
		{ }
 
		public override void Initialize()
		{
			base.Initialize();
		}
 
		public override void Draw(GameTime gameTime)
		{
			base.Draw(gameTime);
		}
 
		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);
			
			TimeSpan totalTime = gameTime.TotalGameTime;
			TimeSpan elapsedTime = gameTime.ElapsedGameTime;
			
			// All 1000 slots are scanned every frame, and only the active ones are updated.
			for (int i = (_projectiles.GetLength(0) - 1); i >= 0; --i)
			{
				if (_projectiles[i].Active)
				{
				  _projectiles[i].Update(ref totalTime, ref elapsedTime);
				}
			}
			
		}
		
		public int AddProjectile(ref Projectile projectile)
		{
			Projectile p;
			// The slot receives the result of Copy with Active forced to true, whatever the
			// caller's projectile had.
			projectile.Copy(out p);
			
			p.Active = true;
		  
		  int retVal = _index;
			_projectiles[_index] = p;
			// The 1000th add uses slot 999 and resets _index to 0, so the next add overwrites slot
			// 0 even if that projectile is still active.
			_index = (_index + 1) % 1000;
			return retVal;
		}
		
		/// <summary>
		/// The random velocity is added to the projectile's existing velocity, and the caller's
		/// projectile is changed because it is passed by reference. For the coin preset with a
		/// factor of 0.75, the horizontal speed is Lerp(-12, 12, 0.75) = 6, split between X and Z
		/// by a random angle. Y gains Lerp(-2, 2, t) for a separate random factor t.
		/// </summary>
		public int AddProjectile(ref Projectile projectile, ProjectileSettings settings)
		{
		  // Determine horizontal velocity component.
      float horizontalVelocity = MathHelper.Lerp(settings.MinHorizontalVelocity,
                                                 settings.MaxHorizontalVelocity,
                                                 (float)_random.NextDouble());

      // Choose a random direction for the horizontal velocity.
      double horizontalAngle = _random.NextDouble() * MathHelper.TwoPi;

      // Add the horizontal and verical velocity components.
      projectile.Velocity.X += horizontalVelocity * (float)Math.Cos(horizontalAngle);
      // A negative horizontal speed simply points the projectile opposite to the random angle.
      projectile.Velocity.Z += horizontalVelocity * (float)Math.Sin(horizontalAngle);
      projectile.Velocity.Y += MathHelper.Lerp(settings.MinVerticalVelocity,
                                               settings.MaxVerticalVelocity,
                                               (float)_random.NextDouble());
      projectile.Lifetime = settings.Lifetime;
      projectile.Gravity = settings.Gravity;
      
      return AddProjectile(ref projectile);
		}
	}
}
