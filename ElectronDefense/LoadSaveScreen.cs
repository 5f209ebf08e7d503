/*
 * Holds three game types. TargettingProjectile wraps a particle projectile and, when its weapon
 * has a target, re-aims the starting velocity at it. TeleportEntranceTile is an exit tile that
 * saves and loads a versioned list of exit cells, resolves them into TeleportExitTile objects once
 * the grid exists, and feeds a shared spark particle system from its position. LoadSaveScreen is a
 * popup that loops a six-frame timer beside a message while the player wrapper loads or saves.
 * After a half-second wait it closes itself and raises Finished.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NortaZo.Graphics;
using NortaZo.HexGrid;


namespace TD
{
    /// <summary>
    /// Projectile whose direction is fixed at creation toward its weapon's current target. The
    /// target is captured once, in the constructor.
    /// </summary>
    public struct TargettingProjectile
    {
        private static Random _random = new Random();
        ParticleProjectile _baseProjectile;
        ProjectileWeapon _weapon;
        NortaZo.Core.ITargetable _target;

        public TargettingProjectile(
            ref Microsoft.Xna.Framework.Vector3 position,
            ref Microsoft.Xna.Framework.Vector3 velocity,
            ref Microsoft.Xna.Framework.Vector3 acceleration,
            float damage,
            ProjectileWeapon weapon)
        {
            _baseProjectile = new ParticleProjectile(ref position, ref velocity, ref acceleration, damage);
            _weapon = weapon;
            // With no target, the velocity passed in is kept as given.
            _target = _weapon.CurrentTarget;
            if (_target != null)
            {
                Vector3 targetPosition;
                _target.GetPosition(out targetPosition);
                // The velocity becomes the unit direction from the projectile to the target, times
                // the weapon's ProjectileVelocity. For example, from (0, 0, 0) toward a target at
                // (3, 4, 0) with speed 10 the result is (6, 8, 0). The velocity argument therefore
                // only matters when there is no target.
                Vector3.Subtract(ref targetPosition, ref _baseProjectile._baseProjectile.Position, out _baseProjectile._baseProjectile.Velocity);
				_baseProjectile._baseProjectile.Velocity.Normalize();
				Vector3.Multiply(ref _baseProjectile._baseProjectile.Velocity, weapon.ProjectileVelocity, out _baseProjectile._baseProjectile.Velocity);
            }
        }
    }
    /// <summary>
    /// Exit tile that keeps two lists: the exit cells read from a save, and the TeleportExitTile
    /// objects those cells resolve to.
    /// </summary>
    public class TeleportEntranceTile : ExitTile
    {
		private const string CONTENT_TEXTURE_TELE_IN_PATH = "Textures/Grid/grid_normal";

        private delegate void DeserializeDelegate(TeleportEntranceTile tile, System.IO.BinaryReader reader);
        private delegate void SerializeDelegate(TeleportEntranceTile tile, System.IO.BinaryWriter writer);

        /// <summary>
        /// Version tag written as an Int32 ahead of each tile's data. Each value needs an entry in
        /// both method tables below.
        /// </summary>
        public enum Version
        {
            v1,
        }
        private static Version _currentVersion = Version.v1;
        private static Dictionary<Version, DeserializeDelegate> _deserializationMethods = new Dictionary<Version, DeserializeDelegate>
        {
            { Version.v1, DeserializeV1 },
        };

        private static Dictionary<Version, SerializeDelegate> _serializationMethods = new Dictionary<Version, SerializeDelegate>
        {
            { Version.v1, SerializeV1 },
        };

        protected DiscParticleEmitter _particleEmitter;

        /// <summary>
        /// Creates an empty tile and fills it from the stream.
        /// </summary>
        public static TeleportEntranceTile Deserialize(BinaryReader reader)
        {
            TeleportEntranceTile tile = new TeleportEntranceTile();
            Deserialize(tile, reader);
            return tile;
        }

        public static void Deserialize(TeleportEntranceTile tile, BinaryReader reader)
        {
            // The leading Int32 picks the reader. A value with no registered method throws
            // IndexOutOfRangeException before any tile data is read.
            Version version = (Version)reader.ReadInt32();
            DeserializeDelegate method = null;
            if (!_deserializationMethods.TryGetValue(version, out method))
            {
                throw new IndexOutOfRangeException("Unrecognized TeleportEntranceTile version");
            }
            method(tile, reader);
        }

        public static void Serialize(TeleportEntranceTile tile, System.IO.BinaryWriter writer)
        {
            Serialize(tile, writer, _currentVersion);
        }

        public static void Serialize(TeleportEntranceTile tile, System.IO.BinaryWriter writer, Version version)
        {
            writer.Write((Int32)version);
            SerializeDelegate method = null;
            if (!_serializationMethods.TryGetValue(version, out method))
            {
                throw new IndexOutOfRangeException("Unrecognized TeleportEntranceTile version");
            }
            method(tile, writer);
        }

        /// <summary>
        /// Layout is the base ExitTile data, then an Int32 count, then one row and column pair per
        /// resolved exit.
        /// </summary>
        private static void SerializeV1(TeleportEntranceTile tile, System.IO.BinaryWriter writer)
        {
            ExitTile.Serialize(tile, writer);
            // Reading the property first creates the list if needed, so the loop below sees a
            // non-null field and a tile with no exits writes a count of 0. Exits come from the
            // resolved list, so cells loaded but not yet passed through SetupTeleportExits are not
            // written.
            writer.Write(tile.ValidTeleportExits.Count);
            for (Int32 i = 0; i < tile._validTeleportExits.Count; i++)
            {
                writer.Write(tile._validTeleportExits[i].Row);
                writer.Write(tile._validTeleportExits[i].Column);
            }
        }

        /// <summary>
        /// Fills only the cell list; SetupTeleportExits must then be called with the grid to turn
        /// these cells into tiles. Cells are appended, so a tile that already holds cells keeps the
        /// old ones.
        /// </summary>
        private static void DeserializeV1(TeleportEntranceTile tile, System.IO.BinaryReader reader)
        {
            ExitTile.Deserialize(tile, reader);
            Int32 count = reader.ReadInt32();
            for (Int32 i = 0; i < count; i++)
            {
                Int32 row = reader.ReadInt32();
                Int32 column = reader.ReadInt32();
                tile.ValidTeleportExitLocations.Add(new NortaZo.HexGrid.Cell(row, column));
            }
        }

        /// <summary>
        /// Shared by every entrance tile and created on first use.
        /// </summary>
        private static IEffectWrapper _teleportEntranceTileEffect = null;
        private static IEffectWrapper TeleportEntranceTileEffect
        {
            get
            {
                if (_teleportEntranceTileEffect == null)
                {
                    _teleportEntranceTileEffect = EffectFactory.Create(EffectType.GridTile);
                    GridTileEffectWrapper effect = _teleportEntranceTileEffect as GridTileEffectWrapper;
					effect.TexturePath = CONTENT_TEXTURE_TELE_IN_PATH;
                }
                return _teleportEntranceTileEffect;
            }
        }

		private const string CONTENT_TEXTURE_PARTICLE = "Textures/Particles/creep_particle_sparks";
		/// <summary>
		/// Particle look shared by all entrance tiles. Particles have no gravity or spin and a
		/// fixed 0.4 s lifetime. They grow from 0.35–0.45 to 0.55–0.65 in size and range from dark
		/// blue to aquamarine. Blending is additive (SourceAlpha onto One), so overlapping sparks
		/// brighten.
		/// </summary>
		private static ParticleSettings _teleportEntranceParticleSettings = null;
		public static ParticleSettings TeleportEntranceParticleSettings 
		{
			get
			{
				if (_teleportEntranceParticleSettings == null)
				{
					_teleportEntranceParticleSettings = new ParticleSettings();
					_teleportEntranceParticleSettings.TextureName = CONTENT_TEXTURE_PARTICLE;
					_teleportEntranceParticleSettings.MaxParticles = 4000;
					_teleportEntranceParticleSettings.Duration = TimeSpan.FromSeconds(0.4);
					_teleportEntranceParticleSettings.DurationRandomness = 0.0f;
					_teleportEntranceParticleSettings.EmitterVelocitySensitivity = 0.0f;
					_teleportEntranceParticleSettings.Gravity = new Vector3(0, 0, 00);
					_teleportEntranceParticleSettings.MinColor = Color.DarkBlue;
					_teleportEntranceParticleSettings.MaxColor = Color.Aquamarine;
					_teleportEntranceParticleSettings.MinRotateSpeed = 0;
					_teleportEntranceParticleSettings.MaxRotateSpeed = 0;
					_teleportEntranceParticleSettings.MinStartSize = 0.35f;
					_teleportEntranceParticleSettings.MaxStartSize = 0.45f;
					_teleportEntranceParticleSettings.MinEndSize = 0.55f;
					_teleportEntranceParticleSettings.MaxEndSize = 0.65f;
					_teleportEntranceParticleSettings.SourceBlend = Blend.SourceAlpha;
					_teleportEntranceParticleSettings.DestinationBlend = Blend.One;
				}
				return _teleportEntranceParticleSettings;
			}
		}

		/// <summary>
		/// One particle system for all entrance tiles, built on first read from TDGame.Instance.
		/// The game, its camera and its content must therefore already exist. Each tile feeds it
		/// through its own emitter.
		/// </summary>
		private static ParticleSystem _teleportEntranceParticleSystem = null;
		public static ParticleSystem TeleportEntranceParticleSystem 
		{
			get
			{
				if (_teleportEntranceParticleSystem == null)
				{
					_teleportEntranceParticleSystem = new ParticleSystem(TDGame.Instance, TDGame.Instance.Camera, TDGame.Instance.GraphicsManager.Content, TeleportEntranceParticleSettings);
				}
				return _teleportEntranceParticleSystem;
			}
		}

        /// <summary>
        /// Cells read from a save. The list is created lazily, so a tile that never touches its
        /// exits never allocates it.
        /// </summary>
        private List<NortaZo.HexGrid.Cell> _validTeleportExitLocations;
        public List<NortaZo.HexGrid.Cell> ValidTeleportExitLocations
        {
            get
            {
                if (_validTeleportExitLocations == null)
                {
                    _validTeleportExitLocations = new List<NortaZo.HexGrid.Cell>();
                }
                return _validTeleportExitLocations;
            }
        }

        /// <summary>
        /// Resolved exit tiles. SetupTeleportExits fills this list, and it is what gets written
        /// when saving.
        /// </summary>
        private List<TeleportExitTile> _validTeleportExits;
        public List<TeleportExitTile> ValidTeleportExits
        {
            get
            {
                if (_validTeleportExits == null)
                {
                    _validTeleportExits = new List<TeleportExitTile>();
                }
                return _validTeleportExits;
            }
        }
        public TeleportEntranceTile()
            :base()
        {
        }

        public TeleportEntranceTile(NortaZo.HexGrid.Cell cell)
            :base(cell.Row, cell.Col)
        {
        }

        public TeleportEntranceTile(Int32 row, Int32 column)
            :base(row, column)
        {
        }

        /// <summary>
        /// Takes the shared effect and places a 200-per-second emitter at the tile's world
        /// position. Update uses this emitter, so Initialize has to run first.
        /// </summary>
        protected override void Initialize()
        {
            _camera = TDGame.Instance.Camera;
            _effect = TeleportEntranceTileEffect;
            _particleEmitter = new DiscParticleEmitter(TeleportEntranceParticleSystem);
			_particleEmitter.ParticlesPerSecond = 200;
			_particleEmitter.Position.X = _worldPosition.X;
			_particleEmitter.Position.Y = _worldPosition.Y;
			_particleEmitter.Position.Z = _worldPosition.Z;
       }

        public void SetupTeleportExits(Grid grid)
        {
            // Each stored cell must hold a TeleportExitTile; any other tile, or no tile, throws.
            // Resolved tiles are appended without clearing, so running this twice lists each exit
            // twice.
            foreach (NortaZo.HexGrid.Cell cell in ValidTeleportExitLocations)
            {
                NortaZo.HexGrid.GridTile tile = grid.GetGridTile(cell.Row, cell.Col);
                if (!(tile is TeleportExitTile))
                {
                    throw new Exception("Bad TeleportExitTile Location");
                }
                ValidTeleportExits.Add(tile as TeleportExitTile);
            }
        }

        public override void Update(ref TimeSpan time, ref TimeSpan elapsedTime)
        {
            base.Update(ref time, ref elapsedTime);
			// The emitter follows _worldPosition each frame and is given TileRadius scaled by
			// 0.825.
			_particleEmitter.Update(
				ref elapsedTime, 
				ref _worldPosition, 
				TD.Grid.TileRadius * 0.825f);
		}

        public override string ToString()
        {
            return String.Format("(r:{0}, c:{1}) - TeleportEntranceTile", Row, Column);
        }

        /// <summary>
        /// Clears only the resolved exit list before the base dispose; the cell list and the
        /// emitter are left as they are.
        /// </summary>
        protected override void Dispose(bool all)
        {
            if (!_isDisposed)
            {
                if (_validTeleportExits != null)
                {
                    _validTeleportExits = null;
                }
            }
            base.Dispose(all);
            _isDisposed = true;
        }
        /// <summary>
        /// The public dispose runs the full path and suppresses finalization.
        /// </summary>
        public override void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

    }

	public class LoadSaveScreen : GameScreen
	{
		private const string CONTENT_MED_FONT = @"fonts\hud_zorque_medium";
		private const string CONTENT_LRG_FONT = @"fonts\hud_zorque_large";
		private const string CONTENT_TIMER = @"textures\loading_timer";

		private static Color _color_Blue = new Color(7, 117, 186);
		private static Color _color_LightBlue = new Color(139, 210, 255);

		private TDGame _tdGame;
		private SpriteFont _font;
		private String _message;
		private Justification _alignment;
		private TimerAlign _timerAlignment;
		private Vector2 _position;
		/// <summary>
		/// null means the countdown has not started; a positive value means it is counting down.
		/// TimeSpan.MinValue means finished, which blocks both a second countdown and a restart.
		/// </summary>
		private TimeSpan? _stateTime = null;
		/// <summary>
		/// Time left before the next timer frame; frames advance every 100 ms.
		/// </summary>
		private TimeSpan _nextFrameTime = new TimeSpan(0, 0, 0, 0, 100);
		private Rectangle _positionRect;
		private Vector2 _textPosition;
		private Int32 _frameIndex = 0;
		private Rectangle _frameRect;
		private Texture2D _timerStrip = null;
		/// <summary>
		/// Size of one frame in the timer strip; frame n is taken from x = 51 * n.
		/// </summary>
		private Point _frameSize;
		private Boolean _largeFont = false;
		/// <summary>
		/// Uses the medium font with the timer left of the text, and fades in and out over half a
		/// second.
		/// </summary>
		public LoadSaveScreen(String message, ref Vector2 position, Justification alignment)
			:base(TDGame.Instance.Camera)
		{
			_tdGame = TDGame.Instance;
			_message = message;
			_position = position;
			_alignment = alignment;
			_timerAlignment = TimerAlign.Left;
			_frameSize = new Point(51, 46);
			_frameRect = new Rectangle(0, 0, _frameSize.X, _frameSize.Y);
			IsPopup = true;
			TransitionOnTime = new TimeSpan(0,0,0,0,500);
			TransitionOffTime = new TimeSpan(0, 0, 0, 0, 500);
		}

		/// <summary>
		/// Same as above, but the caller chooses timer placement and font size.
		/// </summary>
		public LoadSaveScreen(String message, ref Vector2 position, Justification alignment, TimerAlign timerAlignment, Boolean largeFont)
			:base(TDGame.Instance.Camera)
		{
			_tdGame = TDGame.Instance;
			_message = message;
			_position = position;
			_alignment = alignment;
			_timerAlignment = timerAlignment;
			_largeFont = largeFont;
			_frameSize = new Point(51, 46);
			_frameRect = new Rectangle(0, 0, _frameSize.X, _frameSize.Y);
			IsPopup = true;
			TransitionOnTime = new TimeSpan(0, 0, 0, 0, 500);
			TransitionOffTime = new TimeSpan(0, 0, 0, 0, 500);
		}
        /// <summary>
        /// Notification that the loading is complete
        /// and payers have been assigned
        /// </summary>
        public event EventHandler<PlayerIndexEventArgs> Finished;


		#region Virtual Functions
		public override void LoadContent()
		{
			base.LoadContent();
			_font = GraphicsManager.Instance.Content.Load<SpriteFont>(_largeFont ? CONTENT_LRG_FONT : CONTENT_MED_FONT);
			_timerStrip = GraphicsManager.Instance.Content.Load<Texture2D>(CONTENT_TIMER);
			Vector2 textSize = _font.MeasureString(_message);
			// The large font draws the timer frame at its full 51x46 size; the medium font draws
			// it at 26x23.
			Vector2 timerSize = _largeFont ? new Vector2(51f, 46f) : new Vector2(26f, 23f);
			// Keeps the caller's point, the centre of the block, because the cases below overwrite
			// _position.
			Vector2 outerpos = _position;

			switch(_alignment)
			{
				case Justification.Left:
					{
						switch (_timerAlignment)
						{
							case TimerAlign.Left:
								break;
							case TimerAlign.Right:
								break;
							case TimerAlign.Top:
								break;
							case TimerAlign.Bottom:
								break;
							default:
								break;
						}
					}
					break;
				case Justification.Right:
					{
						switch (_timerAlignment)
						{
							case TimerAlign.Left:
								break;
							case TimerAlign.Right:
								break;
							case TimerAlign.Top:
								break;
							case TimerAlign.Bottom:
								break;
							default:
								break;
						}
					}
					break;
				case Justification.Center:
					{
						switch (_timerAlignment)
						{
							case TimerAlign.Left:
								{
									// Places the timer and text side by side with a 5-pixel gap,
									// the pair centred on the point. For (640, 360), a 26x23 timer
									// and 100x20 text, the timer goes to (574.5, 348.5) and the
									// text to (605.5, 350).
									_position -= new Vector2(timerSize.X + textSize.X + 5, timerSize.Y) / 2;
									_textPosition = _position + new Vector2(timerSize.X + 5, (timerSize.Y - textSize.Y) / 2);
								}
								break;
							case TimerAlign.Right:
								break;
							case TimerAlign.Top:
								{
									// Stacks the timer above the text with a 5-pixel gap, both
									// centred horizontally. With the same sizes, the timer lands
									// at (627, 336) and the text at (590, 364).
									_position -= new Vector2(timerSize.X, timerSize.Y + textSize.Y + 5) / 2;
									_textPosition = new Vector2(outerpos.X - (textSize.X / 2), _position.Y + timerSize.Y + 5);
								}
								break;
							case TimerAlign.Bottom:
								{
									// Places the text first and the timer 5 pixels below it, with
									// the stack centred on the point. With the same sizes, the
									// text lands at (590, 336) and the timer at (627, 361).
									_textPosition = new Vector2(outerpos.X - (textSize.X / 2), _position.Y - (timerSize.Y + textSize.Y + 5) / 2);
									_position = new Vector2(outerpos.X - (timerSize.X / 2), _textPosition.Y + textSize.Y + 5);
								}
								break;
							default:
								break;
						}
					}
					break;
				default:
					break;
			}
			
			// Coordinates are truncated to whole pixels, so 574.5 becomes 574. The strip frame is
			// scaled into this rectangle when drawn.
			_positionRect = new Rectangle((int)_position.X, (int)_position.Y, (int)timerSize.X, (int)timerSize.Y);
		}

		public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			// Every tenth of a second
			_nextFrameTime -= gameTime.ElapsedGameTime;
			if (_nextFrameTime <= TimeSpan.Zero)
			{
				// The frame index wraps through 0 to 5. The wait restarts at a full 100 ms, so any
				// time past zero is dropped.
				++_frameIndex;
				_frameIndex %= 6;
				_frameRect = new Rectangle(_frameSize.X * _frameIndex, 0, _frameSize.X, _frameSize.Y);
				_nextFrameTime = new TimeSpan(0, 0, 0, 0, 100);
			}
			
			// Counts down only once started. MinValue fails the >= Zero test, so the finish below
			// fires once.
			if (_stateTime.HasValue && _stateTime >= TimeSpan.Zero)
			{
				_stateTime -= gameTime.ElapsedGameTime;
				if (_stateTime <= TimeSpan.Zero)
				{
					_stateTime = TimeSpan.MinValue;
					ExitScreen(false);
					// Reads PlayerIndex.Value, so the player wrapper must hold a player index by
					// the time the countdown ends.
					OnFinished(_tdGame.PlayerWrapper.PlayerIndex.Value);
				}
			}
			// A 500 ms wait begins once the player wrapper is neither loading nor saving and the
			// screen is Active. This check comes after the countdown above, so the first decrement
			// happens on the next frame.
			if (!_tdGame.PlayerWrapper.IsLoading && !_tdGame.PlayerWrapper.IsSaving && ScreenState == ScreenState.Active && !_stateTime.HasValue)
			{
				_stateTime = TimeSpan.FromMilliseconds(500);
			}

			base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
		}

		public override void Draw(GameTime gameTime)
		{
			// Any exception raised while drawing is caught and discarded.
			try
			{
				Color backColor = _color_Blue;
				// During either transition the text takes TransitionAlpha, and the timer copies
				// that alpha below so both fade together.
				if (ScreenState == ScreenState.TransitionOn && TransitionPosition > 0.0f)
				{
					backColor.A = TransitionAlpha;
				}
				if (ScreenState == ScreenState.TransitionOff && TransitionPosition > 0.0f)
				{
					backColor.A = TransitionAlpha;
				}
				Color timerColor = Color.White;
				timerColor.A = backColor.A;
				SpriteBatch sb = GraphicsManager.Instance.SpriteBatch;
				sb.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.None);
				// Draws the current strip frame into _positionRect, then the message in blue at
				// _textPosition.
				sb.Draw(_timerStrip, _positionRect, _frameRect, timerColor);
				sb.DrawString(
					_font,
					_message,
					_textPosition,
					backColor);

				sb.End();

			}
#pragma warning disable 168
			catch(Exception ex)
#pragma warning restore 168
			{
			}
		}

		/// <summary>
		/// Notifies when loading is done
		/// </summary>
		private void OnFinished(PlayerIndex playerIndex)
		{
			// Raised only when something has subscribed.
			if (Finished != null)
				Finished(this, new PlayerIndexEventArgs(playerIndex));
		}
		#endregion
	}
}
