/*
 * Runs one tower-defense level. The constructor takes the grid, creep and coin spawns and cursor
 * from the Level and seeds the player's cash and health. The public Init methods then warm up
 * effects, particle systems, pools and the build preview, and LoadContent adds the HUD and radial
 * menu screens and fits the camera to the grid. While not paused or covered, Update advances the
 * level, sends waves, drives the music state machine, routes input and colours the cursor from
 * CanBuildOnTile, then hands off to the game-over or summary screen once. Input mode, build index,
 * the tower collection's selected tower and the static path-check cache are shared across these
 * methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NortaZo.Core;
using NortaZo.Graphics;
using NortaZo.HexGrid;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Keys = Microsoft.Xna.Framework.Input.Keys;
using Button = Microsoft.Xna.Framework.Input.Buttons;

using Graphics = NortaZo.Graphics;
using Core = NortaZo.Core;

using Math = System.Math;

namespace TD
{
	public class InGameScreen : GameScreen
	{
		/// <summary>
		/// Static countdown shared by all instances. While it is non-zero and the cursor has not
		/// moved, CanBuildOnTile reuses _wasBlocked instead of searching paths again. Update drains
		/// it each frame, so the 500 ms set per search gives about 30 cached frames at 60 fps.
		/// </summary>
		private static TimeSpan _testDelay = TimeSpan.Zero;
		/// <summary>
		/// Filled by InitParticles. Update passes the camera matrices to each system and updates it
		/// every frame, and Draw renders each one.
		/// </summary>
		private List<NortaZo.Graphics.ParticleSystem> _particleSystems = new List<NortaZo.Graphics.ParticleSystem>();

		//settings
		private TDGame _tdGame;
		/// <summary>
		/// Created in InitOther, updated every unpaused frame even after defeat, and rendered after
		/// everything else in Draw.
		/// </summary>
		private BloomSceneItem _bloomer;
		//game items
		private CreepSpawn _creepSpawn;
		private CoinSpawn _coinSpawn;
		/// <summary>
		/// Accumulates elapsed game time only while the screen is unpaused, uncovered and the level
		/// is neither complete nor failed.
		/// </summary>
		private TimeSpan _totalTime = TimeSpan.Zero;
		/// <summary>
		/// Set to 400 ms when a wave is sent and counted down in active frames. While it is
		/// positive, JustSentCreeps blocks another left-stick send.
		/// </summary>
		private TimeSpan _sentCreepsTimer = TimeSpan.Zero;
		/// <summary>
		/// Incremented once per successful InputBuildTower.
		/// </summary>
		private int _towersBuilt;
		/// <summary>
		/// Player health after the level's starting health has been added, captured once in the
		/// constructor.
		/// </summary>
		private int _startingHealth;
		private Grid _grid;
		private GameCursor _cursor;
		private TowerRadialMenuScreen _radialMenuScreen;
		protected HUDScreen _hudScreen;
		private PauseScreen _pauseScreen;
		private GameOverScreen _gameOverScreen;
		private LevelSummaryScreen _levelSummaryScreen;
		/// <summary>
		/// Latched outcome flags. Once either is set, level updates stop, only the cursor is
		/// updated, and the matching end screen is never added a second time.
		/// </summary>
		protected bool _levelComplete = false;
		protected bool _levelFailed = false;
		/// <summary>
		/// Stays false until the first InputNextWave. After that CreepSpawn.Spawn runs every active
		/// frame, and nothing in this class sets it back.
		/// </summary>
		private bool _sendCreeps = false;

		//music states
		private enum GameProgress { Building, CreepStart, Defending, CreepEnd };
		/// <summary>
		/// Music cycles Building, then CreepStart (fade out on a wave send), then Defending
		/// (defense music once the fade ends), then CreepEnd (wave cleared, fade out), then
		/// Building again.
		/// </summary>
		private GameProgress _gameProgress = GameProgress.Building;
		/// <summary>
		/// Remaining fade time for the CreepStart and CreepEnd transitions, counted down by
		/// HandleMusic.
		/// </summary>
		private TimeSpan _musicFadeDuration;

		//UI State
		protected InputMode _inputMode = InputMode.Nothing;
		/// <summary>
		/// Index into _level.AvailableTowers for the tower to build. InputSelectBuildTower clamps
		/// it, and CanBuildOnTile, InputBuildTower and RenderBuild index with it.
		/// </summary>
		protected int _buildTowerIndex = 0;
		/// <summary>
		/// Translucent preview of the selected tower drawn at the cursor. InitOther creates it, and
		/// InputSelectBuildTower casts its ShapeItem, so InitOther must run first.
		/// </summary>
		private Core.BasicSceneItem _buildTower;

		//player
		private Player _player;

		//level
		private Level _level;

		//sound cues
		private const string SELECT_BUILD_TYPE = "Select Build Type";
		/// <summary>
		/// Cue names passed to Sound.Play and Sound.PlayMusic.
		/// </summary>
		private const string BUILD_FAILED = "Build Failed";
		private const string BUILD_TOWER = "Build Tower";
		private const string UPGRADE_TOWER = "Upgrade Tower";
		private const string SELECT_TOWER = "Select Tower";
		private const string DEFENSE_MUSIC = "Defense Music";
		private const string BUILD_MUSIC = "Build Music";

		public CreepSpawn CreepSpawn
		{
			get { return _creepSpawn; }
		}
		public CoinSpawn CoinSpawn
		{
			get { return _coinSpawn; }
		}
		public TimeSpan TotalTime
		{
			get { return _totalTime; }
		}
		public int TowersBuilt
		{
			get { return _towersBuilt; }
		}
		public int StartingHealth
		{
			get { return _startingHealth; }
		}
		public Grid Grid
		{
			get { return _grid; }
		}
		public GameCursor Cursor
		{
			get { return _cursor; }
		}
		public TowerRadialMenuScreen RadialMenu
		{
			get { return _radialMenuScreen; }
		}
		public HUDScreen HUD
		{
			get { return _hudScreen; }
		}
		/// <summary>
		/// True while the 400 ms wave-send debounce is still running.
		/// </summary>
		private bool JustSentCreeps
		{
			get { return _sentCreepsTimer > TimeSpan.Zero; }
		}
		public InputMode InputMode
		{
			get { return _inputMode; }
		}
		public IUpgrade BuildTower
		{
			get
			{
				// Null unless in Build mode with an in-range index. For example, with three
				// available towers an index of 3 yields null.
				if (_inputMode == InputMode.Build && _buildTowerIndex < _level.AvailableTowers.Count)
					return _level.AvailableTowers[_buildTowerIndex];
				else
					return null;
			}
		}
		public Tower SelectedTower
		{
			get
			{
				// The selection lives on the level's tower collection, so HandleInput, InputCancel
				// and the other input methods all see the same tower.
				return _level.TowerCollection.SelectedTower;
			}
		}
		public Player Player
		{
			get { return _player; }
		}
		public Level Level
		{
			get { return _level; }
		}

		//The level passes with the state
		public InGameScreen(Level level)
			: base(TDGame.Instance.Camera)
		{
			// Both screen transitions take one second.
			_tdGame = TDGame.Instance;
			TransitionOnTime = new TimeSpan(0, 0, 1);
			TransitionOffTime = new TimeSpan(0, 0, 1);

			//add all the game items to the state
			_level = level;

			_grid = _level.Grid;
			_creepSpawn = _level.CreepSpawn;
			_coinSpawn = _level.CoinSpawn;
			_cursor = _level.Cursor;

			_player = _tdGame.Player;
			// Puzzle mode zeroes cash and health so the level's own amounts are the whole budget;
			// other game types add to what the player already has. For example, 120 cash plus a
			// level's 50 gives 170 normally but 50 in PuzzleNormal.
			if (_tdGame.GameType == GameType.PuzzleNormal)
			{
				_player.Cash = 0;
				_player.Health = 0;
			}
			_player.Cash += _level.StartingCash;
			_player.Health += _level.StartingHealth;
			_startingHealth = _player.Health;

			//In-Game settings
			_tdGame.Camera.Distance = 35;
			// Sets the base distance of 35 and a tilt, then stores this as the default
			// orientation. SetCameraDistance later pulls the camera back from here.
			_tdGame.Camera.OrbitUp(-0.6f);

			_tdGame.Camera.SetCurrentOrientationAsDefault();
		}

		public void InitTiles()
		{
			// Each static effect is read into one throwaway local and never used, so the only
			// effect of this method is whatever those getters do when accessed.
			var effect = GridCursor.CursorEffect;
			effect = GameCursor.OffgridEffect;
			effect = GameCursor.OngridEffect;
			effect = NortaZo.HexGrid.GridTile.DefaultHighlightEffect;
			effect = NortaZo.HexGrid.GridTile.Effect;
			effect = NoBuildTile.NoBuildTileEffect;
			effect = SpawnTile.SpawnTileEffect;
			effect = ExitTile.ExitTileEffect;
			effect = BoostTower.BoostEffect;
			effect = TowerShape.BaseRingEffect;
			effect = Coin.DefaultEffect;

		}

		public void InitParticles()
		{
			//coin particles
			_particleSystems.Add(Coin.DeathParticleSystem);
			
			//creep particles
			_particleSystems.Add(Creep.TeleportParticleSystem);
			_particleSystems.Add(Creep.TeleportSplitParticleSystem);
			_particleSystems.Add(Creep.ExplosionParticleSystem);

			_particleSystems.Add(ImmuneCreep.ParticleSystem);
			_particleSystems.Add(ImmuneCreep.DeathParticleSystem);
			_particleSystems.Add(ImmuneBossCreep.BossParticleSystem);

			_particleSystems.Add(NormalCreep.ParticleSystem);
			_particleSystems.Add(NormalCreep.DeathParticleSystem);
			_particleSystems.Add(NormalBossCreep.BossParticleSystem);

			_particleSystems.Add(PhantomCreep.ParticleSystem);
			_particleSystems.Add(PhantomCreep.DeathParticleSystem);
			_particleSystems.Add(PhantomBossCreep.BossParticleSystem);

			_particleSystems.Add(RegenCreep.ParticleSystem);
			_particleSystems.Add(RegenCreep.DeathParticleSystem);
			_particleSystems.Add(RegenBossCreep.BossParticleSystem);

			_particleSystems.Add(ShieldedCreep.ParticleSystem);
			_particleSystems.Add(ShieldedCreep.DeathParticleSystem);
			_particleSystems.Add(ShieldedBossCreep.BossParticleSystem);

			_particleSystems.Add(SpeedyCreep.ParticleSystem);
			_particleSystems.Add(SpeedyCreep.DeathParticleSystem);
			_particleSystems.Add(SpeedyBossCreep.BossParticleSystem);

			_particleSystems.Add(StealthCreep.ParticleSystem);
			_particleSystems.Add(StealthCreep.DeathParticleSystem);
			_particleSystems.Add(StealthBossCreep.BossParticleSystem);

			_particleSystems.Add(ToughCreep.ParticleSystem);
			_particleSystems.Add(ToughCreep.DeathParticleSystem);
			_particleSystems.Add(ToughBossCreep.BossParticleSystem);

			_particleSystems.Add(QuantumCreep.ParticleSystem);
			_particleSystems.Add(QuantumCreep.DeathParticleSystem);
			_particleSystems.Add(QuantumBossCreep.BossParticleSystem);

			//tower particles and projectiles
			_particleSystems.Add(GunTower.GunTowerL1ParticleSystem);
			_particleSystems.Add(GunTower.GunTowerL2ParticleSystem);
			_particleSystems.Add(GunTower.GunTowerL3ParticleSystem);
			_particleSystems.Add(GunTower.GunTowerL4ParticleSystem);

			_particleSystems.Add(GunTower.GunTowerL1ExplosionParticleSystem);
			_particleSystems.Add(GunTower.GunTowerL2ExplosionParticleSystem);
			_particleSystems.Add(GunTower.GunTowerL3ExplosionParticleSystem);
			_particleSystems.Add(GunTower.GunTowerL4ExplosionParticleSystem);

			_particleSystems.Add(LaserTower.LaserTowerL1ParticleSystem);
			_particleSystems.Add(LaserTower.LaserTowerL2ParticleSystem);
			_particleSystems.Add(LaserTower.LaserTowerL3ParticleSystem);

			_particleSystems.Add(FreezeTower.FreezeTowerL1ParticleSystem);
			_particleSystems.Add(FreezeTower.FreezeTowerL1RingParticleSystem);

			_particleSystems.Add(BurnTower.BurnTowerL1ParticleSystem);
			_particleSystems.Add(BurnTower.BurnTowerL1RingParticleSystem);

			_particleSystems.Add(TeleportTower.MisfireParticleSystem);

			//other
			_particleSystems.Add(TeleportEntranceTile.TeleportEntranceParticleSystem);
			_particleSystems.Add(TeleportExitTile.TeleportExitParticleSystem);

			// Same pattern as InitTiles: the settings are read and discarded.
			var projSet = ProjectileSettings.DeathProjectileSettings;
			projSet = ProjectileSettings.CoinProjectileSettings;
		}

		public void InitTeleporter()
		{
			// Sizes the teleporter from this level's total creep count, so it needs the creep
			// spawn taken in the constructor.
			CreepTeleporter.Initialize(_creepSpawn.TotalCreepCount);
		}

		public void InitTowerBases()
		{
			// Each pool is sized from the player's current cash and the number of valid coin-spawn
			// tiles. These methods therefore belong after the constructor has applied the starting
			// cash.
			TowerPool.InitializeTowerBases(_player.Cash, _grid.ValidCoinSpawnTiles.Count);
		}
		public void InitGunTowers()
		{
			TowerPool.InitializeGunTowers(_player.Cash, _grid.ValidCoinSpawnTiles.Count);
		}
		public void InitFreezeTowers()
		{
			TowerPool.InitializeFreezeTowers(_player.Cash, _grid.ValidCoinSpawnTiles.Count);
		}
		public void InitLaserTowers()
		{
			TowerPool.InitializeLaserTowers(_player.Cash, _grid.ValidCoinSpawnTiles.Count);
		}
		public void InitBurnTowers()
		{
			TowerPool.InitializeBurnTowers(_player.Cash, _grid.ValidCoinSpawnTiles.Count);
		}
		public void InitTeleportTowers()
		{
			TowerPool.InitializeTeleportTowers(_player.Cash, _grid.ValidCoinSpawnTiles.Count);
		}
		public void InitBoostTowers()
		{
			TowerPool.InitializeBoostTowers(_player.Cash, _grid.ValidCoinSpawnTiles.Count);
		}
		public void InitModels()
		{
			ModelWrapperPool.Initialize(_player.Cash, _grid.ValidCoinSpawnTiles.Count);
		}

		public void InitOther()
		{
			_bloomer = new BloomSceneItem();
			// Picks entry 2 of the bloom presets.
			_bloomer.Settings = BloomSettings.PresetSettings[2];

			//create the build item
			TowerInfo info = _level.AvailableTowers[0];
			if (_buildTower == null)
			{
				TowerShape shape = new TowerShape(info);

				shape.Effect = Graphics.EffectFactory.Create(Graphics.EffectType.Basic);
				_buildTower = new HierarchicalSceneItem(_tdGame.Camera, shape, ref _cursor.GridPosition._worldPosition);
			}
			(_buildTower.ShapeItem as TowerShape).Alpha = 0.4f;
			(_buildTower.ShapeItem as TowerShape).BaseModelType = ModelType.Base3Leg;
			// BaseModelType already draws the three-leg base, so a tower whose own model is that
			// base gets ModelType.Nothing. InputSelectBuildTower repeats this rule when the
			// selection changes.
			if (info.ModelType != ModelType.Base3Leg)
			{
				(_buildTower.ShapeItem as TowerShape).ModelType = info.ModelType;
			}
			else
			{
				(_buildTower.ShapeItem as TowerShape).ModelType = ModelType.Nothing;
			}
		}

		public override void LoadContent()
		{
			// The radial menu and HUD are separate screens pushed onto the ScreenManager alongside
			// this one.
			base.LoadContent();

			//create the radial menu
			_radialMenuScreen = new TowerRadialMenuScreen(this, _cursor, _level.AvailableTowers);
			// SetCameraDistance reads HUD.SafeArea, so the HUD must be created before it runs.
			_hudScreen = new HUDScreen(this, _level);
			ScreenManager.AddScreen(_radialMenuScreen);
			ScreenManager.AddScreen(_hudScreen);

			//set the camera distance
			SetCameraDistance();

			//pause
			_pauseScreen = new PauseScreen(this, _cursor);
			// The pause screen's opening and closing handlers hide and restore the HUD and cursor.
			_pauseScreen.Opening += new StateChangeEventHandler(PauseScreen_Opening);
			_pauseScreen.Closing += new StateChangeEventHandler(PauseScreen_Closing);
			_pauseScreen.LoadContent(false);

			//game over
			_gameOverScreen = new GameOverScreen(this);
			_gameOverScreen.LoadContent();

			//level summary screen
			_levelSummaryScreen = new LevelSummaryScreen(this);

			//build music
			Sound.PlayMusic(BUILD_MUSIC);

			// Forces a garbage collection once loading is done, before play begins.
			GC.Collect();
		}

		public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			//only update if the user hasn't paused the game
			if (!_tdGame.Paused && !coveredByOtherScreen)
			{
				TimeSpan totalGameTime = gameTime.TotalGameTime;
				TimeSpan elapsed = gameTime.ElapsedGameTime;

				// Used to delay gridtile checks for tower placement
				if (_testDelay > TimeSpan.Zero)
				{
					_testDelay -= elapsed;
				}
				else
				{
					_testDelay = TimeSpan.Zero;
				}
				
				//unguarded gamer handlers
				foreach (var signedInGamer in SignedInGamer.SignedInGamers)
				{
					signedInGamer.Presence.PresenceMode = GamerPresenceMode.Level;
					signedInGamer.Presence.PresenceValue = _level.LevelNumber;
				}

				//update only if not finished with level
				if (!_levelComplete && !_levelFailed)
				{
					// The level is updated first so that its State reflects this frame before the
					// checks below.
					_level.Update(ref totalGameTime, ref elapsed);

					//track time
					_totalTime += gameTime.ElapsedGameTime;

					//if its time to spawn creeps, don't run game item updates
					if (_level.State == LevelState.Active)
					{
						if (_sendCreeps)
						{
							_creepSpawn.Spawn(gameTime.ElapsedGameTime);
						}

						if (JustSentCreeps)
						{
							_sentCreepsTimer -= gameTime.ElapsedGameTime;
						}

						//music
						HandleMusic(gameTime);

						//handle input
						HandleInput(gameTime);
						
						//deselect tower if we sold it
						if (_level.TowerCollection.SelectedTower != null && _level.TowerCollection.SelectedTower.Delete)
						{
							_level.TowerCollection.SelectedTower = null;
							_inputMode = InputMode.Nothing;
						}
						//always yellow if nothing was selected
						_cursor.CursorColor = Color.Yellow;

						if (_inputMode == InputMode.Build)
						{
							_cursor.CursorColor = Color.LimeGreen;
							if (!CanBuildOnTile(_cursor.GridPosition as GridTile))
							{
								_cursor.CursorColor = Color.Red;
							}

							//and render the tower we're going to build
							if (_buildTower != null)
							{
								(_buildTower.ShapeItem as TowerShape).Color = new Color(_cursor.CursorColor.ToVector3() / 2);
								// The preview follows the cursor's tile world position each frame.
								_buildTower.Position = _cursor.GridPosition._worldPosition;

								_buildTower.Update(ref totalGameTime, ref elapsed);
							}

						}

					}

					//hack to handle post-defeat updating
					if (_level.State == LevelState.Completing)
					{
						HandleInput(gameTime);
					}

					//handle level battle outcomes
					if (!_levelFailed && _level.State == LevelState.Failed)
					{
						_hudScreen.IsVisible = false;
						ScreenManager.AddScreen(_gameOverScreen);
						_levelFailed = true;
					}
					else if (!_levelComplete && _level.State == LevelState.Complete)
					{
						_hudScreen.IsVisible = false;
						ScreenManager.AddScreen(_levelSummaryScreen);
						_levelComplete = true;
					}
				}
				else
				{
					//update the cursor
					_cursor.Update(ref totalGameTime, ref elapsed);
				}

				//particle systems - update regardless of defeat
				Matrix view = _tdGame.Camera.View;
				// Every particle system gets the current view and projection before it updates.
				Matrix projection = _tdGame.Camera.Projection;
				foreach (NortaZo.Graphics.ParticleSystem sys in _particleSystems)
				{
					sys.SetCamera(ref view, ref projection);
					sys.Update(ref totalGameTime, ref elapsed);
				}

				//bloomer - update regardless of defeat
				_bloomer.Update(ref totalGameTime, ref elapsed);

				//misc - update regardless of defeat
				CreepTeleporter.Update(ref totalGameTime, ref elapsed);
			}

			//reset the game state when we're done with the screen
			base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
		}

		/// <summary>
		/// Called once per active frame. The CreepStart and CreepEnd branches wait out the
		/// one-second fade before switching tracks and fading the new one in over one second.
		/// Defending ends when the spawn is waiting for the next wave and no creeps are alive.
		/// </summary>
		public void HandleMusic(GameTime gameTime)
		{
			//If we just started a wave then transition in to defend music
			if (_gameProgress == GameProgress.CreepStart)
			{
				_musicFadeDuration -= gameTime.ElapsedGameTime;
				if (_musicFadeDuration <= TimeSpan.Zero)
				{
					_gameProgress = GameProgress.Defending;
					Sound.PlayMusic(DEFENSE_MUSIC);
					Sound.FadeMusic(FadeDirection.In, new TimeSpan(0, 0, 1));
				}
			}
			//if we just finished a wave, transition into build music
			else if (_gameProgress == GameProgress.CreepEnd)
			{
				_musicFadeDuration -= gameTime.ElapsedGameTime;
				if (_musicFadeDuration <= TimeSpan.Zero)
				{
					_gameProgress = GameProgress.Building;
					Sound.PlayMusic(BUILD_MUSIC);
					Sound.FadeMusic(FadeDirection.In, new TimeSpan(0, 0, 1));
				}
			}
			//if we're waiting to spawn the next wave, and there are no more creeps spawned, transition out defend music
			else if (_gameProgress == GameProgress.Defending)
			{
				if (_creepSpawn.WaitingToSpawn && _creepSpawn.SpawnedCreeps.Count == 0)
				{
					_gameProgress = GameProgress.CreepEnd;
					_musicFadeDuration = new TimeSpan(0, 0, 1);
					Sound.FadeMusic(FadeDirection.Out, _musicFadeDuration);
				}
			}
		}

		public void SetCameraDistance()
		{
			// Fits the grid to the screen. Each corner tile is moved inward by TileRadius in x and
			// y and projected to screen space. While any corner lies beyond the safe area, the
			// distance grows by 1 and all four corners are re-projected. One extra unit is added
			// at the end as margin. The loop ends only once all four corners fit.
			Viewport viewport = GraphicsManager.Instance.GraphicsDevice.Viewport;
			// The grid is indexed [row, column], so [0, Width - 1] is the upper-right tile and
			// [Height - 1, 0] the lower-left.
			NortaZo.HexGrid.GridTile upperLeftTile = _grid[0, 0];
			NortaZo.HexGrid.GridTile upperRightTile = _grid[0, _grid.Width - 1];
			NortaZo.HexGrid.GridTile lowerLeftTile = _grid[_grid.Height - 1, 0];
			NortaZo.HexGrid.GridTile lowerRightTile = _grid[_grid.Height - 1, _grid.Width - 1];

			Vector3 upperLeftWorld = upperLeftTile._worldPosition + new Vector3(Grid.TileRadius, Grid.TileRadius, 0);
			Vector3 upperRightWorld = upperRightTile._worldPosition + new Vector3(-Grid.TileRadius, Grid.TileRadius, 0);
			Vector3 lowerLeftWorld = lowerLeftTile._worldPosition + new Vector3(Grid.TileRadius, -Grid.TileRadius, 0);
			Vector3 lowerRightWorld = lowerRightTile._worldPosition + new Vector3(-Grid.TileRadius, -Grid.TileRadius, 0);

			Vector2 screenULWorld = new Vector2();
			_camera.WorldToScreen(ref upperLeftWorld, ref viewport, ref screenULWorld);

			Vector2 screenURWorld = new Vector2();
			_camera.WorldToScreen(ref upperRightWorld, ref viewport, ref screenURWorld);

			Vector2 screenLLWorld = new Vector2();
			_camera.WorldToScreen(ref lowerLeftWorld, ref viewport, ref screenLLWorld);

			Vector2 screenLRWorld = new Vector2();
			_camera.WorldToScreen(ref lowerRightWorld, ref viewport, ref screenLRWorld);

			float safeAreaLeft = Player.SafeAreaLeft;
			float safeAreaRight = Player.SafeAreaRight;
			// Left and right come from the player, while HUD.SafeArea supplies top in X and bottom
			// in Y.
			float safeAreaTop = HUD.SafeArea.X;
			float safeAreaBot = HUD.SafeArea.Y;

			while (screenULWorld.X < safeAreaLeft ||
				   screenLLWorld.X < safeAreaLeft ||
				   screenURWorld.X > safeAreaRight ||
				   screenLRWorld.X > safeAreaRight ||

				   screenULWorld.Y < safeAreaTop ||
				   screenURWorld.Y < safeAreaTop ||
				   screenLLWorld.Y > safeAreaBot ||
				   screenLRWorld.Y > safeAreaBot
				)
			{
				((_camera as ArcBallCamera).Distance) += 1;

				_camera.WorldToScreen(ref upperLeftWorld, ref viewport, ref screenULWorld);
				_camera.WorldToScreen(ref upperRightWorld, ref viewport, ref screenURWorld);
				_camera.WorldToScreen(ref lowerLeftWorld, ref viewport, ref screenLLWorld);
				_camera.WorldToScreen(ref lowerRightWorld, ref viewport, ref screenLRWorld);
			}
			_tdGame.Camera.Distance += 1;
		}

		/// <summary>
		/// Resets the distance to 35 and fits using tile centres with no inset. Only corners still
		/// outside are re-projected after each 1-unit step, and 4 units of margin are added at the
		/// end.
		/// </summary>
		public void AdjustCameraDistance()
		{
			(_camera as ArcBallCamera).Distance = 35;
			Viewport viewport = GraphicsManager.Instance.GraphicsDevice.Viewport;
			NortaZo.HexGrid.GridTile upperLeftTile = _grid[0, 0];
			NortaZo.HexGrid.GridTile upperRightTile = _grid[0, _grid.Width - 1];
			NortaZo.HexGrid.GridTile lowerLeftTile = _grid[_grid.Height - 1, 0];
			NortaZo.HexGrid.GridTile lowerRightTile = _grid[_grid.Height - 1, _grid.Width - 1];

			Vector2 screenULWorld = new Vector2();

			_camera.WorldToScreen(ref upperLeftTile._worldPosition, ref viewport, ref screenULWorld);

			Vector2 screenURWorld = new Vector2();

			_camera.WorldToScreen(ref upperRightTile._worldPosition, ref viewport, ref screenURWorld);

			Vector2 screenLLWorld = new Vector2();

			_camera.WorldToScreen(ref lowerLeftTile._worldPosition, ref viewport, ref screenLLWorld);

			Vector2 screenLRWorld = new Vector2();

			_camera.WorldToScreen(ref lowerRightTile._worldPosition, ref viewport, ref screenLRWorld);

			// Safe-area rectangle corners built from the same sources as in SetCameraDistance.
			Vector2 safeAreaUL = new Vector2(Player.SafeAreaLeft, HUD.SafeArea.X);
			Vector2 safeAreaLR = new Vector2(Player.SafeAreaRight, HUD.SafeArea.Y);

			bool isULInArea = IsInSafeArea(ref safeAreaUL, ref safeAreaLR, ref screenULWorld);
			bool isLLInArea = IsInSafeArea(ref safeAreaUL, ref safeAreaLR, ref screenLLWorld);
			bool isURInArea = IsInSafeArea(ref safeAreaUL, ref safeAreaLR, ref screenURWorld);
			bool isLRInArea = IsInSafeArea(ref safeAreaUL, ref safeAreaLR, ref screenLRWorld);

			while (!isULInArea ||
				   !isLLInArea ||
				   !isURInArea ||
				   !isLRInArea
				)
			{
				((_camera as ArcBallCamera).Distance) += 1;

				if (!isULInArea)
				{
					_camera.WorldToScreen(ref upperLeftTile._worldPosition, ref viewport, ref screenULWorld);
					isULInArea = IsInSafeArea(ref safeAreaUL, ref safeAreaLR, ref screenULWorld);
				}

				if (!isLLInArea)
				{
					_camera.WorldToScreen(ref lowerLeftTile._worldPosition, ref viewport, ref screenLLWorld);
					isLLInArea = IsInSafeArea(ref safeAreaUL, ref safeAreaLR, ref screenLLWorld);
				}

				if (!isURInArea)
				{
					_camera.WorldToScreen(ref upperRightTile._worldPosition, ref viewport, ref screenURWorld);
					isURInArea = IsInSafeArea(ref safeAreaUL, ref safeAreaLR, ref screenURWorld);
				}

				if (!isLRInArea)
				{
					_camera.WorldToScreen(ref lowerRightTile._worldPosition, ref viewport, ref screenLRWorld);
					isLRInArea = IsInSafeArea(ref safeAreaUL, ref safeAreaLR, ref screenLRWorld);
				}
			}

			(_camera as ArcBallCamera).Distance += 4;
		}

		/// <summary>
		/// Bounds are strict, so a point exactly on an edge counts as outside. For example, X equal
		/// to SafeAreaLeft fails.
		/// </summary>
		private bool IsInSafeArea(ref Vector2 upperLeftSafeArea, ref Vector2 lowerRightSafeArea, ref Vector2 point)
		{
			if ((point.X > upperLeftSafeArea.X) &&
				(point.X < lowerRightSafeArea.X) &&
				(point.Y > upperLeftSafeArea.Y) &&
				(point.Y < lowerRightSafeArea.Y))
				return true;

			return false;
		}

		/// <summary>
		/// Start toggles pause before anything else, and a showing tip blocks everything after it.
		/// Otherwise a single else-if chain allows at most one action per frame, in priority order:
		/// B, left stick, trigger release, trigger held, shoulders, number keys, X, then A. Y
		/// (sell) is checked outside the chain. The GameState read at entry is returned unchanged.
		/// </summary>
		protected virtual GameState HandleInput(GameTime gameTime)
		{			
			GameState result = GameState;

			//special settings
			TimeSpan totalGameTime = gameTime.TotalGameTime;
			TimeSpan elapsedTime = gameTime.ElapsedGameTime;

			if (XInputHelper.ActiveGamePad.StartPressed)
			{
				InputPause();
			}

			//don't allow any controls while the tip is showing
			if (HUD.TipIsShowing)
			{
				return result;
			}

			//AutoSelect towers
			if (_tdGame.Player.AutoSelectTower)
			{
				// With auto-select on, the tower under the cursor is selected whenever the player
				// is not building.
				if (_inputMode == InputMode.Nothing || _inputMode == InputMode.Selected)
				{

					InputSelectTower();
				}
			}


			if (XInputHelper.ActiveGamePad.BPressed)
			{
				InputCancel();
			}
			else if (XInputHelper.ActiveGamePad.LeftStickPressed && !JustSentCreeps)
			{
				InputNextWave(gameTime.TotalGameTime);
				_sentCreepsTimer = new TimeSpan(0, 0, 0, 0, 400);
			}
			else if (_radialMenuScreen.IsShowing && XInputHelper.ActiveGamePad.RightTrigger == 0)
			{
				_radialMenuScreen.CloseMenu();
				_cursor.Update(ref totalGameTime, ref elapsedTime);
				_inputMode = InputMode.Build;
				InputSelectBuildTower((int)_radialMenuScreen.SelectedType);
			}
			else if (XInputHelper.ActiveGamePad.RightTrigger > 0)
			{
				if (_radialMenuScreen.IsShowing)
				{
					_radialMenuScreen.HandleInput();
				}
				else
				{
					InputCancel();
					_radialMenuScreen.ShowMenu();
				}
			}			
			else if (XInputHelper.ActiveGamePad.LeftShoulderPressed)
			{
				// The shoulders step the index by one. From Nothing mode, the first press only
				// enters Build mode and keeps the previous index.
				InputSelectBuildTower(_buildTowerIndex - 1);
			}
			else if (XInputHelper.ActiveGamePad.RightShoulderPressed)
			{
				InputSelectBuildTower(_buildTowerIndex + 1);
			}
			else if (XInputHelper.ActiveGamePad.CheckPressed(Keys.D1))
			{
				_inputMode = InputMode.Build;
				InputSelectBuildTower(0);
			}
			else if (XInputHelper.ActiveGamePad.CheckPressed(Keys.D2))
			{
				_inputMode = InputMode.Build;
				InputSelectBuildTower(1);
			}
			else if (XInputHelper.ActiveGamePad.CheckPressed(Keys.D3))
			{
				_inputMode = InputMode.Build;
				InputSelectBuildTower(2);
			}
			else if (XInputHelper.ActiveGamePad.CheckPressed(Keys.D4))
			{
				_inputMode = InputMode.Build;
				InputSelectBuildTower(3);
			}
			else if (XInputHelper.ActiveGamePad.CheckPressed(Keys.D5))
			{
				_inputMode = InputMode.Build;
				InputSelectBuildTower(4);
			}
			else if (XInputHelper.ActiveGamePad.CheckPressed(Keys.D6))
			{
				_inputMode = InputMode.Build;
				InputSelectBuildTower(5);
			}
			else if (XInputHelper.ActiveGamePad.CheckPressed(Keys.D7))
			{
				_inputMode = InputMode.Build;
				InputSelectBuildTower(6);
			}
			else if (XInputHelper.ActiveGamePad.XPressed)
			{
				InputUpgrade();
			}
			else if (XInputHelper.ActiveGamePad.APressed)
			{
				GridTile gridTile = _cursor.GridPosition as GridTile;
				if (gridTile != null)
				{
					if (_inputMode == InputMode.Build &&
						(gridTile.Tower == null ||
						(gridTile.Tower is TowerBase && _level.AvailableTowers[_buildTowerIndex].TowerType != TowerType.Wall)))
					{
						//If trying to build on a block with coins, collect the coins instead
						if (gridTile.Coin != null)
						{
							InputCollectCoin();
						}
						//otherwise build
						else
						{
							InputBuildTower();
						}
					}
					else
					{
						//same reasoning as above
						if (gridTile.Coin != null)
						{
							InputCollectCoin();
						}
						else
						{
							InputSelectTower();
						}
					}
				}
			}

			// Outside the chain, so Y can sell in the same frame as another action.
			if (XInputHelper.ActiveGamePad.YPressed)
			{
				InputSell();
			}

			return result;
		}

		//builder
		protected void InputCancel()
		{
			if (_level.TowerCollection.SelectedTower != null)
			{
				_level.TowerCollection.SelectedTower.Deselect();
				_level.TowerCollection.SelectedTower = null;
			}

			if (_radialMenuScreen.IsActive)
			{
				_radialMenuScreen.CloseMenu();
			}
			_inputMode = InputMode.Nothing;
		}

		protected void InputPause()
		{
			// The pause screen is pushed only when pausing. Toggling back to unpaused here adds
			// nothing.
			_tdGame.Paused = !_tdGame.Paused;
			//add dialog directly to scene manager
			if (_tdGame.Paused)
			{
				ScreenManager.AddScreen(_pauseScreen);
			}
		}

		protected void InputNextWave(TimeSpan gameTime)
		{
			// Once set, spawning continues every active frame.
			_sendCreeps = true;
			// The music fade starts only from Building or CreepEnd. A send during CreepStart or
			// Defending leaves the music alone.
			if (_gameProgress == GameProgress.Building || _gameProgress == GameProgress.CreepEnd)
			{
				_gameProgress = GameProgress.CreepStart;
				_musicFadeDuration = new TimeSpan(0, 0, 1);
				Sound.FadeMusic(FadeDirection.Out, _musicFadeDuration);
			}

			// After forcing the wave, coin spawning is stopped if creeps are still waiting while
			// coins are running, and started in the opposite case.
			_creepSpawn.ForceNextWave(gameTime);
			if (CreepSpawn.IsWaitingToSpawn && !CoinSpawn.IsWaitingToSpawn)
			{
				_coinSpawn.Stop();
			}
			if (!CreepSpawn.IsWaitingToSpawn && CoinSpawn.IsWaitingToSpawn)
			{
				_coinSpawn.Start();
			}
		}

		/// <summary>
		/// Always drops the current tower selection first. In Build mode the index is clamped to
		/// the range 0 to Count - 1: with 5 towers, -1 becomes 0 and 7 becomes 4. Outside Build
		/// mode it only switches the mode and keeps the old index. Either way the preview model is
		/// refreshed and the select sound plays.
		/// </summary>
		protected void InputSelectBuildTower(int towerIndex)
		{
			if (_level.TowerCollection.SelectedTower != null)
			{
				_level.TowerCollection.SelectedTower.Deselect();
				_level.TowerCollection.SelectedTower = null;
			}

			if (_inputMode == InputMode.Build)
			{
				//The index of which tower we're building
				_buildTowerIndex = Math.Max(towerIndex, 0);
				_buildTowerIndex = Math.Min(_level.AvailableTowers.Count - 1, _buildTowerIndex);
			}
			else
			{
				_inputMode = InputMode.Build;
			}

			TowerInfo info = _level.AvailableTowers[_buildTowerIndex];
			if (info.ModelType != ModelType.Base3Leg)
			{
				(_buildTower.ShapeItem as TowerShape).ModelType = info.ModelType;
			}
			else
			{
				(_buildTower.ShapeItem as TowerShape).ModelType = ModelType.Nothing;
			}

			Sound.Play(SELECT_BUILD_TYPE);
		}

		protected void InputUpgrade()
		{
			// Only an Active selected tower can upgrade. Cash is checked before Upgrade and
			// debited only if Upgrade returns true. For example, cost 30 with 25 cash plays the
			// failure sound and changes nothing.
			if (_level.TowerCollection.SelectedTower != null &&
				_level.TowerCollection.SelectedTower.State == TowerState.Active)
			{
				int upgradeCost = _level.TowerCollection.SelectedTower.CostToUpgrade;

				if (_player.Cash >= upgradeCost)
				{
					if (_level.TowerCollection.SelectedTower.Upgrade())
					{
						_player.Cash -= upgradeCost;
						Sound.Play(UPGRADE_TOWER);
					}
					else
					{
						Sound.Play(BUILD_FAILED);
					}
				}
				else
				{
					Sound.Play(BUILD_FAILED);
				}
			}
		}

		protected void InputSelectTower()
		{
			// Clicking an empty tile clears all selections. If the tile's tower is already
			// selected, nothing happens.
			GridTile gridTile = _cursor.GridPosition as GridTile;
			if (gridTile != null)
			{
				//If we selected an empty tile, deselect
				if (gridTile.Tower == null)
				{
					ClearSelections();
					_inputMode = InputMode.Nothing;
					return;
				}
				if (_level.TowerCollection.SelectedTower != gridTile.Tower)
				{
					//autoselect
					if (!_tdGame.Player.AutoSelectTower || 
						_cursor.GridPosition != _cursor.PreviousPosition ||
						_inputMode == InputMode.Build || 
						_level.TowerCollection.SelectedTower == null)
					{
						//Don't play select audio if we're AutoSelecting towers
						if (!_tdGame.Player.AutoSelectTower || _level.TowerCollection.SelectedTower == null)
						{
							Sound.Play(SELECT_TOWER);
						}
						ClearSelections();

						_level.TowerCollection.SelectedTower = gridTile.Tower;
						if (_level.TowerCollection.SelectedTower != null)
						{
							_level.TowerCollection.SelectedTower.Select();
							_inputMode = InputMode.Selected;
						}
					}
				}
			}
		}

		protected void InputCollectCoin()
		{
			// Adds the coin's collected value to cash. Callers reach this only after checking the
			// tile holds a coin.
			int collectedMoney = (_cursor.GridPosition as GridTile).Coin.Collect();
			_player.Cash += collectedMoney;
		}

		protected void InputBuildTower()
		{
			// Clears selections before any outcome, so even a failed build deselects.
			ClearSelections();

			//determine if we can build
			GridTile gridTile = _cursor.GridPosition as GridTile;
			// A refused build on a missing tile returns silently. Any other refusal plays the
			// failure sound.
			if (!CanBuildOnTile(gridTile))
			{
				//if tile is missing and we didn't already build on it, 
				//leave now pointed to tile and don't make a sound
				if (gridTile.IsMissing)
					return;

				Sound.Play(BUILD_FAILED);
			}
			else //Let's build
			{
				//the initialization time is used to create the graphics when making a tower
				TimeSpan initTime = TimeSpan.Zero;

				//Return the towerbase money back, if there is one
				if (gridTile.Tower is TowerBase)
				{
					initTime = gridTile.Tower.InitialBuildTime;
					_player.Cash += gridTile.Tower.TotalCost;
					gridTile.Tower.State = TowerState.Sold;
				}

				//create the tower
				gridTile.Tower = Tower.Create(_level.AvailableTowers[_buildTowerIndex].TowerType, _creepSpawn, gridTile, _grid, ref initTime);
				_level.TowerCollection.Add(gridTile.Tower);

				//count it, debit the player, play sound
				_towersBuilt++;
				_player.Cash -= (int)_level.AvailableTowers[_buildTowerIndex].Cost;
				Sound.Play(BUILD_TOWER);
			}
		}

		//returns true if we can build a tower here
		static bool _wasBlocked = false;
		/// <summary>
		/// Reused list, with capacity 50, of tower tiles temporarily marked not clear during a path
		/// check.
		/// </summary>
		static List<GridTile> _building = new List<GridTile>(50);
		/// <summary>
		/// Cheap checks run first: an open tile, not missing, enough cash net of any base refund,
		/// no creeps, and no Wall over a base. Each failure records _wasBlocked. Then comes a path
		/// check, cached while the cursor stays put and _testDelay is non-zero. The check marks
		/// every Active or Upgrading tower tile not clear, blocks the candidate, and requires every
		/// spawn to reach an exit and every non-teleport exit to reach a spawn. All touched flags
		/// are restored afterwards.
		/// </summary>
		private bool CanBuildOnTile(GridTile currentGridTile)
		{
			//If tile is missing, don't build
			if (currentGridTile == null)
				return false;

			//We're not allowed to build if we have towers, creeps, no coins, or start/end tiles
			if (!currentGridTile.IsOpenForBuild)
			{
				_wasBlocked = true;
				return false;
			}

			//if there was previously a tower build here but it is now missing, don't build
			if (currentGridTile.IsMissing)
			{
				_wasBlocked = true;
				return false;
			}

			int refund = 0;
			if (currentGridTile.Tower is TowerBase)
			{
				refund = currentGridTile.Tower.TotalCost;
			}

			// For example, a cost of 25 over a base with a refund of 10 needs at least 15 cash.
			if (_player.Cash < (int)_level.AvailableTowers[_buildTowerIndex].Cost - refund)
			{
				_wasBlocked = true;
				return false;
			}

			//If there are creeps still here, don't allow the build either
			if (currentGridTile.HasCreeps(_creepSpawn.SpawnedCreeps))
			{
				_wasBlocked = true;
				return false;
			}

			//We're not allowed to build on other bases
			if (currentGridTile.Tower is TowerBase && _level.AvailableTowers[_buildTowerIndex].TowerType == TowerType.Wall)
			{
				_wasBlocked = true;
				return false;
			}

			//check for impassable
			bool isBlocked = false;

			//if we're in the same position as before, use cached value
			if (_cursor.GridPosition == _cursor.PreviousPosition && _testDelay != TimeSpan.Zero)
			{
				isBlocked = _wasBlocked;
			}
			else
			{
				//test delay
				_testDelay = TimeSpan.FromMilliseconds(500);

				//set unclear for each currently building tile
				_building.Clear();
				for (int i = 0; i < _level.TowerCollection.Children.Count; i++)
				{
					Tower tower = _level.TowerCollection.Children[i] as Tower;

					//clear all active and upgrading
					if (tower.State == TowerState.Active || tower.State == TowerState.Upgrading)
					{
						// Tower tiles are marked not clear so the pathing treats them as walls.
						// They are all set back to clear after the search.
						tower.GridTile.IsClear = false;
						_building.Add(tower.GridTile);
					}
				}

				//Is the map impassable - look forwards
				if (!isBlocked)
				{
					for (int i = 0; i < _level.Grid.SpawnTiles.Count; i++)
					{
						SpawnTile tile = _level.Grid.SpawnTiles[i];
						bool cachedClear = currentGridTile.IsClear;

						// The candidate is treated as built only for the duration of this query,
						// and its previous IsClear value is restored straight afterwards.
						currentGridTile.IsClear = false;
						isBlocked = !_level.Grid.HasValidExitTile(tile);
						currentGridTile.IsClear = cachedClear;

						if (isBlocked) break;
					}
				}

				//is the map impassable = look backwards, this time ignore the teleport entrance tile
				if (!isBlocked)
				{
					for (int i = 0; i < _level.Grid.ExitTiles.Count; i++)
					{
						ExitTile tile = _level.Grid.ExitTiles[i];

						//if we are the teleport tile allow due to exception
						if (tile is TeleportEntranceTile)
						{
							continue;
						}

						bool cachedClear = currentGridTile.IsClear;

						currentGridTile.IsClear = false;
						isBlocked = !_level.Grid.HasValidSpawnTile(tile);
						currentGridTile.IsClear = cachedClear;

						if (isBlocked) break;
					}
				}

				//return all to clear
				foreach (GridTile t in _building)
				{
					t.IsClear = true;
				}

				// Cached for reuse while the cursor stays on the same tile within the delay.
				_wasBlocked = isBlocked;
			}

			return !isBlocked;
		}

		/// <summary>
		/// Drops the tower selection and also clears the selected creep.
		/// </summary>
		private void ClearSelections()
		{
			if (_level.TowerCollection.SelectedTower != null)
			{
				_level.TowerCollection.SelectedTower.Deselect();
				_level.TowerCollection.SelectedTower = null;
			}

			_level.CreepSpawn.SpawnedCreeps.SelectedCreep = null;
		}

		protected void InputSell()
		{
			//boom!
			if (_level.TowerCollection.SelectedTower != null)
			{
				// The refund depends on the creep spawn's PercentComplete. Every living creep is
				// then flagged PathIsDirty because the tile's passability changes.
				_player.Cash += _level.TowerCollection.SelectedTower.Refund(_creepSpawn.PercentComplete);

				_level.TowerCollection.SelectedTower.Sell();
				foreach (Creep c in _creepSpawn.SpawnedCreeps)
				{
					c.PathIsDirty = true;
				}
			}
		}

		/// <summary>
		/// The four shared batches are opened so that the level and build preview can draw into
		/// them. Particle render states are set before the systems render, and the batches are
		/// closed before base.Draw. Bloom renders last, over everything.
		/// </summary>
		public override void Draw(GameTime gameTime)
		{
			GraphicsManager manager = GraphicsManager.Instance;

			manager.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Texture, SaveStateMode.None);
			manager.LineBatch.Begin();
			manager.TriangleBatchDepthEnabled.Begin();
			manager.TriangleBatchDepthDisabled.Begin();
			_level.Render();
			RenderBuild();

			NortaZo.Graphics.ParticleSystem.SetParticleRenderStates(manager.GraphicsDevice.RenderState);
			foreach (NortaZo.Graphics.ParticleSystem sys in _particleSystems)
			{
				sys.Render();
			}
			manager.SpriteBatch.End();
			manager.LineBatch.End();
			manager.TriangleBatchDepthEnabled.End();
			manager.TriangleBatchDepthDisabled.End();

			//game items
			base.Draw(gameTime);

			//render bloom last
			_bloomer.Render();
		}

		/// <summary>
		/// One 24-segment polygon is reused for every range circle.
		/// </summary>
		static VectorPolygon _rangeCircle = new VectorPolygon(24);
		/// <summary>
		/// Draws only in Build mode with a valid index, on a non-empty tile that is not missing, or
		/// that is an EmptyTile. The range outline is drawn first. The batch is then ended and
		/// restarted at alpha 0.25 for the filled disc, and its previous alpha is restored
		/// afterwards. The tower preview is drawn last.
		/// </summary>
		private void RenderBuild()
		{
			if (_inputMode == InputMode.Build
				&& _buildTowerIndex < _level.AvailableTowers.Count)
			{
				GraphicsManager gm = GraphicsManager.Instance;

				GridTile gridTile = _cursor.GridPosition as GridTile;

				//Don't render anything if we are on top of a tower
				if (gridTile != null &&
					!gridTile.IsEmpty)
				{
					//Also don't render if we're on top of a missing tile, unless we're empty
					//gridTile is EmptyTile to test beyond a Missing check
					if (!gridTile.IsMissing ||
						gridTile is EmptyTile)
					{
						float initialAlpha;

						#region Range Circle

						//Range circle
						Vector2 pos = new Vector2
						{
							X = gridTile._worldPosition.X,
							Y = gridTile._worldPosition.Y
						};

						//Used to have the circle filled and outlined with the opposite color
						var color = _cursor.CursorColor;

						// The circle's radius is the selected tower's Range and it is centred on
						// the cursor tile, with the same colour as the cursor.
						VectorPolygon.CreateCircle(ref pos, _level.AvailableTowers[_buildTowerIndex].Range, 24, ref _rangeCircle);

						TriangleBatch batch = gm.TriangleBatchDepthDisabled;

						batch.DrawPolygonOutline(ref _rangeCircle, .1f, ref color);

						batch.End();

						initialAlpha = batch.Alpha;
						batch.Alpha = .25f;
						batch.Begin();
						batch.DrawCircle(ref _rangeCircle, ref gridTile._worldPosition, _level.AvailableTowers[_buildTowerIndex].Range, ref color);

						batch.End();
						batch.Alpha = initialAlpha;

						#endregion

						if (_buildTower != null)
							_buildTower.Render();
					}
				}
			}
		}

		public override void ExitScreen(bool disposeWhenRemoving)
		{
			//if player beat the level, confirm it
			if (_levelComplete)
			{
				// A beaten level marks the state Confirmed before the base exit runs.
				GameState = GameState.Confirmed;
			}
			base.ExitScreen(disposeWhenRemoving);
		}

		protected override void Dispose(bool all)
		{
			// Disposes the spawn, grid, cursor and level. The menu, HUD and preview are only
			// dereferenced. base.Dispose runs on every call, and the flag is set afterwards.
			if (!_isDisposed)
			{
				//dispose of taken items
				if (_creepSpawn != null)
				{
					_creepSpawn.Dispose();
					_creepSpawn = null;
				}
				if (_grid != null)
				{
					_grid.Dispose();
					_grid = null;
				}
				if (_cursor != null)
				{
					_cursor.Dispose();
					_cursor = null;
				}
				if (_radialMenuScreen != null)
				{
					_radialMenuScreen = null;
				}
				if (_hudScreen != null)
				{
					_hudScreen = null;
				}
				if (_buildTower != null)
				{
					_buildTower = null;
				}
				if (_level != null)
				{
					_level.Dispose();
					_level = null;
				}
			}
			base.Dispose(all);
			_isDisposed = true;
		}

		#region Events

		void PauseScreen_Opening(GameScreen screen)
		{
			// Hides the HUD and freezes and hides the cursor while paused.
			_hudScreen.IsVisible = false;
			_cursor.FreezeGridCursor = true;
			_cursor.Visible = false;
		}

		void PauseScreen_Closing(GameScreen screen)
		{
			//update gamepad to remember that the user left with start
			XInputHelper.Update(_tdGame);

			// Restores the HUD and cursor hidden by the opening handler.
			_hudScreen.IsVisible = true;
			_cursor.FreezeGridCursor = false;
			_cursor.Visible = true;
		}

		/// <summary>
		/// Forgets the pause screen, marks this screen Back, hides the HUD and unpauses.
		/// </summary>
		public void PauseScreen_ExitAccepted(object sender, PlayerIndexEventArgs e)
		{
			(sender as GameScreen).GameState = GameState.Forgotten;

			this.GameState = GameState.Back;

			_hudScreen.IsVisible = false;

			//switch back to previous screen
			_tdGame.Paused = false;
		}

		/// <summary>
		/// Same as ExitAccepted, but marks this screen Reset so the level restarts.
		/// </summary>
		public void PauseScreen_RestartAccepted(object sender, PlayerIndexEventArgs e)
		{
			(sender as GameScreen).GameState = GameState.Forgotten;

			GameState = GameState.Reset;

			_hudScreen.IsVisible = false;

			//switch back to previous screen
			_tdGame.Paused = false;
		}

		public void PauseScreen_SubMenuCancelled(object sender, PlayerIndexEventArgs e)
		{
			// Returning from a sub-menu re-pushes the pause screen if the game is still paused.
			if (_tdGame.Paused)
			{
				ScreenManager.AddScreen(_pauseScreen);
			}

			//update gamepad to remember that the user left with start
			XInputHelper.Update(_tdGame);
		}

		#endregion
	}
}
