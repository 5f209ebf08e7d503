/*
 * A lazily created single game object that builds the graphics, settings, input key map, storage,
 * player data, screen manager and projectile component in its private constructor, then drives the
 * flow between screens through event handlers. Every screen passes through AddScreenEvents before
 * being added. Its Opening and Closing events start shader fades, sound fades and gamepad muting.
 * Its Closed event picks the next screen from the closed screen's GameState. Update and Draw
 * rethrow any failure wrapped in an exception naming the phase. The camera is built in
 * LoadContent, which XNA runs inside base.Initialize, so it exists before the splash screen is
 * added.
 */
using System;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using NortaZo.Core;
using NortaZo.HexGrid;
using NortaZo.Graphics;

namespace TD
{
	class TDGame : Game
	{
		/// <summary>
		/// Holds the one instance, created on first read of Instance; the constructor is private,
		/// so that getter is the only way to obtain the game.
		/// </summary>
		static TDGame _instance = null;
		/// <summary>
		/// The constructor replaces this initial value with the settings loaded from settings.xml.
		/// </summary>
		private Settings _settings = new Settings();
		private bool _isDisposed = false;

		public static TDGame Instance
		{
			[DebuggerStepThrough]
			get
			{
				if (_instance == null)
					_instance = new TDGame();

				return _instance;
			}
		}

		bool _showDiagnostics;
		public bool ShowDiagnostics
		{
			[DebuggerStepThrough]
			get { return _showDiagnostics; }
			[DebuggerStepThrough]
			set { _showDiagnostics = value; }
		}

		bool _paused;
		public bool Paused
		{
			[DebuggerStepThrough]
			get
			{
				return _paused;
			}

			set
			{
				// Pausing mutes the active gamepad and unpausing unmutes it, but only when
				// XInputHelper has an active player; otherwise only the flag changes.
				_paused = value;
				if (_paused)
				{
					if (XInputHelper.ActivePlayer != null)
						XInputHelper.ActiveGamePad.Mute();
				}
				else
				{
					if (XInputHelper.ActivePlayer != null)
						XInputHelper.ActiveGamePad.UnMute();
				}
			}
		}

		private ScreenManager _screenManager;
		private SceneShader _shader;
		private GraphicsManager _graphicsManager;

		public GraphicsManager GraphicsManager
		{
			[DebuggerStepThrough]
			get
			{
				return _graphicsManager;
			}
		}

		/// <summary>
		/// Screen_Closed increments this before calling LoadLevel, which is why LoadLevel subtracts
		/// one when setting the player's stats.
		/// </summary>
		int _gameLevel;
		public int GameLevel
		{
			[DebuggerStepThrough]
			get { return _gameLevel; }
			[DebuggerStepThrough]
			set { _gameLevel = value; }
		}

		GameType _gameType;
		public GameType GameType
		{
			[DebuggerStepThrough]
			get { return _gameType; }
			[DebuggerStepThrough]
			set { _gameType = value; }
		}

		// The level file of the level editor (started as "edit FILE"), which it saves (S) and loads (L).
		string _levelEditFile;
		public string LevelEditFile
		{
			[DebuggerStepThrough]
			get { return _levelEditFile; }
			[DebuggerStepThrough]
			set { _levelEditFile = value; }
		}

		ArcBallCamera _camera;
		public ArcBallCamera Camera
		{
			[DebuggerStepThrough]
			get { return _camera; }
		}

		public Rectangle SafeArea
		{
			get
			{
				return GraphicsDevice.Viewport.TitleSafeArea;
			}
		}

		public Settings Settings
		{
			[DebuggerStepThrough]
			get
			{
				return _settings;
			}
		}

		IOStorageDevice _ioStorageDevice;
		public IOStorageDevice IOStorageDevice
		{
			get
			{
				return _ioStorageDevice;
			}
		}

		PlayerWrapper _playerWrapper;

		public PlayerWrapper PlayerWrapper
		{
			get
			{
				return _playerWrapper;
			}
		} 

		/// <summary>
		/// Delegates to the wrapper made in the constructor, so it is usable once construction
		/// finishes.
		/// </summary>
		public Player Player
		{
			[DebuggerStepThrough]
			get
			{
				return _playerWrapper.Player;
			}
		}

		public PlayerIndex? ActivePlayer
		{
			[DebuggerStepThrough]
			get
			{
				return _playerWrapper.PlayerIndex;
			}
			[DebuggerStepThrough]
			set
			{
				_playerWrapper.PlayerIndex = value;
			}
		}

		/// <summary>
		/// Reads the live pad state on every call and throws until a player index has been chosen.
		/// </summary>
		public GamePadState GamePadState
		{
			get
			{
				if( ActivePlayer == null )
				{
					throw new Exception("Player has not been selected yet.");
				}

				return GamePad.GetState( ActivePlayer.Value );
			}
		}

		ProjectileComponent _projectileComponent;
		public ProjectileComponent ProjectileComponent
		{
			get
			{
				return _projectileComponent;
			}
		}

		/// <summary>
		/// Order matters: the graphics manager is initialized with this game first, settings are
		/// loaded and the key map set before any component exists, and the PlayerWrapper needs the
		/// storage device created just before it.
		/// </summary>
		private TDGame()
		{
			_graphicsManager = GraphicsManager.Instance;
			_graphicsManager.Initialize( this );

			_settings = Settings.Load("settings.xml");
			// Passes every player-one binding from the loaded settings to XInputHelper in one
			// call.
			XInputHelper.SetKeyMap(_settings.Player1Start, _settings.Player1Back, _settings.Player1A, _settings.Player1B, _settings.Player1X, _settings.Player1Y,
				_settings.Player1ThumbstickLeft, _settings.Player1ThumbstickLeftXmin, _settings.Player1ThumbstickLeftXmax, _settings.Player1ThumbstickLeftYmin, _settings.Player1ThumbstickLeftYmax,
				_settings.Player1ThumbstickRight, _settings.Player1ThumbstickRightXmin, _settings.Player1ThumbstickRightXmax, _settings.Player1ThumbstickRightYmin, _settings.Player1ThumbstickRightYmax,
				_settings.Player1Left, _settings.Player1Right, _settings.Player1Down, _settings.Player1Up,
				_settings.Player1LeftTrigger, _settings.Player1RightTrigger, _settings.Player1LeftShoulder, _settings.Player1RightShoulder);

			Window.Title = _settings.WindowTitle;

			Components.Add( new GamerServicesComponent( this ) );

			_ioStorageDevice = new IOStorageDevice( this, _settings.WindowTitle );
			_ioStorageDevice.AutoPromptForDevice = true;
			Components.Add( _ioStorageDevice );

			_playerWrapper = new PlayerWrapper( _ioStorageDevice );

			_screenManager = new ScreenManager( this, _graphicsManager );
			// Any state change reported by the manager exits all of its screens; see
			// ScreenManager_StateChanged.
			_screenManager.StateChanged += new ScreenManager.StateChangeEventHandler(ScreenManager_StateChanged);
			Components.Add( _screenManager );

			_projectileComponent = new ProjectileComponent(this);
			Components.Add( _projectileComponent );

			// With a fixed time step, XNA calls Update at a constant target interval rather than
			// once per drawn frame.
			IsFixedTimeStep = true;
		}

		protected override void Initialize()
		{
			// Make certain that all Xna stuff is initialized
			base.Initialize();

			// Initialize the sound manager
			Sound.Initialize();

			// Move to title screen
			SplashScreen splashScreen = new SplashScreen();
			AddScreenEvents(splashScreen);
			_screenManager.AddScreen( splashScreen );
		}

		protected override void LoadContent()
		{
			// Make certain that all Xna stuff is loaded
			base.LoadContent();

			// Runs here, after the graphics device exists, because ResetCamera reads the viewport
			// size; the same camera object is then handed to the graphics manager.
			ResetCamera();
			_graphicsManager.Camera = _camera;
			_graphicsManager.LoadContent();
		}

		public void ResetCamera()
		{
			// Later calls reset the existing camera instead of replacing it, so the references
			// held by the graphics manager and the shader stay valid.
			if( _camera == null )
			{
				_camera = new ArcBallCamera( ArcBallCameraMode.Standard );
			}
			else
			{
				_camera.HardReset();
			}

			// Places the camera 65 units along +Z looking at the origin with Y up, then orbits it
			// right by -π/2.
			Vector3 cameraPosition = new Vector3( 0.0f, 0.0f, 65f );
			Vector3 targetPosition = new Vector3( 0.0f, 0.0f, 0.0f );
			Vector3 upVector = new Vector3( 0.0f, 1.0f, 0.0f );

			_camera.SetCamera( cameraPosition, targetPosition, upVector );
			_camera.OrbitRight( (float)(-1.0/2.0f * Math.PI) );

			float fov, aspectRatio;
			aspectRatio = (float)GraphicsDevice.Viewport.Width / (float)GraphicsDevice.Viewport.Height;
			// The field of view widens with the aspect ratio. At 4:3, aspect 1.333 × 0.75 gives
			// exactly π/4. At 1280×720, π/4 × 1.778 × 0.75 ≈ 1.047 rad. The clip planes are 0.1
			// and 500.
			fov = (float)(Math.PI / 4.0f) * aspectRatio * 0.75f;
			_camera.SetProjection( fov, aspectRatio, 0.1f, 500.0f );
		}

		protected override void Update(GameTime gameTime)
		{
			try
			{
				// Copied into locals because the shader takes them by ref, and C# cannot pass
				// properties by ref.
				TimeSpan totalGameTime = gameTime.TotalGameTime;
				TimeSpan elapsedGameTime = gameTime.ElapsedGameTime;

				// The shader stays null until the first screen opens or closes.
				if (_shader != null)
					_shader.Update( ref totalGameTime, ref elapsedGameTime );

				XInputHelper.Update(this);
				_camera.Update(gameTime);

				Sound.Update(gameTime);
			}
			catch (Exception exc)
			{
				// The finally block still runs base.Update, so components are updated before this
				// wrapped exception leaves the method.
				throw new Exception("An exception occurred while in updating.", exc);
			}
			finally
			{
				base.Update(gameTime);
			}
		}

		protected override void Draw(GameTime gameTime)
		{
			try
			{
				// Clears to black, lets base.Draw draw all components, and only then renders the
				// full-scene shader over the result when it is active.
				_screenManager.GraphicsDevice.Clear(Color.Black);

				base.Draw(gameTime);

				if( _shader != null && (_shader.Effect as ISupportFullScene).IsActive )
				{
					_shader.Render();
				}
			}
			catch (Exception exc)
			{
				throw new Exception("An exception occurred while in drawing.", exc);
			}
		}

		protected override void UnloadContent()
		{
			base.UnloadContent();
		}

		/// <summary>
		/// Lazily creates the bloom shader on first use. For the in-game, title, credits and
		/// tutorial screens, starts a one-second fade. Sound fades in over the screen's own
		/// TransitionOnTime. Any gamepad vibration is stopped and the pad unmuted.
		/// </summary>
		void Screen_Opening( GameScreen screen )
		{
			if (_shader == null)
			{
				_shader = new SceneShader( this, _camera, EffectType.Bloom );
			}

			if ((screen is InGameScreen) ||
				(screen is TitleScreen ) ||
				(screen is CreditsScreen ) ||
				(screen is TutorialScreen ))
			{
				( _shader.Effect as ISupportFade ).Duration = TimeSpan.FromMilliseconds(1000);
				( _shader.Effect as ISupportFade ).Direction = NortaZo.Graphics.FadeDirection.FadeOut;
				( _shader.Effect as ISupportFullScene ).Activate();
			}

			Sound.Fade( FadeDirection.In, screen.TransitionOnTime );

			if (XInputHelper.ActivePlayer != null)
			{
				XInputHelper.ActiveGamePad.SetVibration(0.0f, 0.0f);
				XInputHelper.ActiveGamePad.UnMute();
			}
		}

		void Screen_Opened( GameScreen screen )
		{
		}

		/// <summary>
		/// Mirrors Screen_Opening with the opposite fade and sound directions. The shader fade
		/// starts only if the screen was still Active, and the pad is muted rather than unmuted.
		/// </summary>
		void Screen_Closing( GameScreen screen )
		{
			if (_shader == null)
			{
				_shader = new SceneShader(this, _camera, EffectType.Bloom);
			}

			if ((screen is InGameScreen) ||
				(screen is TitleScreen ) ||
				(screen is CreditsScreen ) ||
				(screen is TutorialScreen ))
			{
				if (screen.ScreenState == ScreenState.Active)
				{
					(_shader.Effect as ISupportFade).Duration = TimeSpan.FromMilliseconds(1000);
					(_shader.Effect as ISupportFade).Direction = NortaZo.Graphics.FadeDirection.FadeIn;
					(_shader.Effect as ISupportFullScene).Activate();
				}
			}

			Sound.Fade( FadeDirection.Out, screen.TransitionOffTime );

			if (XInputHelper.ActivePlayer != null)
			{
				XInputHelper.ActiveGamePad.Mute();
			}
		}

		/// <summary>
		/// Unhooks the closed screen first so it no longer calls back here. It then maps the
		/// screen's GameState to the next screen. States not listed leave nextScreen null, so no
		/// screen is added.
		/// </summary>
		void Screen_Closed( GameScreen screen )
		{
			RemoveScreenEvents( screen );

			GameScreen nextScreen = null;

			if( screen.GameState == GameState.PickLevel )
			{
				nextScreen = new LevelEditScreen();
			}
			else if( screen.GameState == GameState.ConfirmLevel || screen.GameState == GameState.Loading || screen.GameState == GameState.TransitioningOff || screen.GameState == GameState.RestartLevel || screen.GameState == GameState.Reset )
			{
				// Without a defined safe area, the player is sent to SafeAreaScreen first.
				// Accepted sets ConfirmLevel, so its own close re-enters this branch. Cancelled
				// sets LevelQuit, which leads to the title screen.
				if( !Player.SafeAreaDefined )
				{
					nextScreen = new SafeAreaScreen();
					(nextScreen as SafeAreaScreen).Accepted += new EventHandler<PlayerIndexEventArgs>(SafeAreaScreen_Accepted);
					(nextScreen as SafeAreaScreen).Cancelled += new EventHandler<PlayerIndexEventArgs>(SafeAreaScreen_Cancelled);
				}
				else
				{
					nextScreen = LoadLevel(screen);
				}
			}
			else if( screen.GameState == GameState.NextLevel || screen.GameState == GameState.Credits || screen.GameState == GameState.Confirmed )
			{
				// Move to next level, play next level info, load next level
				_gameLevel = _gameLevel + 1;

				// Eternal games never end here. For other types, with five levels, the increment
				// from 4 to 5 reaches the count and ends the run: the campaign goes to credits
				// (false when closing from the title screen, true otherwise) and other types go to
				// the title screen.
				if( (GameType != GameType.EternalNormal) && 
					(_gameLevel >= Levels.LevelCount( GameType )) )
				{
					if (GameType == GameType.CampaignNormal)
					{
						if (screen is TitleScreen)
						{
							nextScreen = new CreditsScreen(false);
						}
						else
						{
							nextScreen = new CreditsScreen(true);
						}
					}
					else
					{
						nextScreen = new TitleScreen();
					}
				}
				else
				{
					nextScreen = LoadLevel(screen);
				}
			}
			else if( screen.GameState == GameState.LevelQuit || screen.GameState == GameState.ActiveIntro || screen.GameState == GameState.MainMenu || screen.GameState == GameState.Back || screen.GameState == GameState.Exiting || screen.GameState == GameState.Menu )
			{
				nextScreen = new TitleScreen();
			}

			if ( nextScreen != null)
			{
				AddScreenEvents(nextScreen);
				_screenManager.AddScreen( nextScreen );
			}
		}

		/// <summary>
		/// Works in two passes. A non-load screen yields a new LevelLoadScreen for the current
		/// level. When that load screen later closes through Screen_Closed, the InGameScreen it
		/// holds is returned instead.
		/// </summary>
		private GameScreen LoadLevel(GameScreen screen)
		{
			GameScreen nextScreen = null;

			if (screen is LevelLoadScreen)
			{
				nextScreen = (screen as LevelLoadScreen).InGameScreen;
			}
			else
			{
				Player.SetCurrentStats(GameType, GameLevel - 1); // Zero index the game level as we increment the level index prior to this step.

				float cx, cy;
				// Halves in integer arithmetic before converting to float, so an 801-pixel width
				// gives 400.
				cx = GraphicsManager.Instance.GraphicsDevice.Viewport.Width / 2;
				cy = GraphicsManager.Instance.GraphicsDevice.Viewport.Height / 2;
				Vector2 position = new Vector2( cx, cy );

				nextScreen = new LevelLoadScreen( Player, GameType, GameLevel )
				{
					Alignment = Justification.Center,
					TimerAlignment = TimerAlign.Left,
					Position = position,
				};

				LevelInfo levelInfo;
				// The level's name from Levels becomes the message shown on the load screen.
				Levels.GetLevelInfo(GameType, GameLevel, out levelInfo);

				(nextScreen as LevelLoadScreen).Message = levelInfo.LevelName;

				// Records the level as the last one played for campaign or eternal play only;
				// other game types leave both values unchanged.
				if (GameType == TD.GameType.CampaignNormal)
				{
					Instance.Player.LastPlayedCampaignLevel = Instance.GameLevel;
				}
				else if (GameType == TD.GameType.EternalNormal)
				{
					Instance.Player.LastPlayedEternalLevel = Instance.GameLevel;
				}

				//Update the internal player info when booting the level
				Instance.PlayerWrapper.Save();
			}

			return nextScreen;
		}

		/// <summary>
		/// Every screen handed to the screen manager in this class is wired through here first, so
		/// the transition logic above applies to it.
		/// </summary>
		public void AddScreenEvents( GameScreen screen )
		{
			screen.Opening += new GameScreen.StateChangeEventHandler( Screen_Opening ); 
			screen.Opened += new GameScreen.StateChangeEventHandler( Screen_Opened );
			screen.Closing += new GameScreen.StateChangeEventHandler( Screen_Closing );
			screen.Closed += new GameScreen.StateChangeEventHandler( Screen_Closed );
		}

		/// <summary>
		/// Removing a new delegate for the same method and target detaches the one added earlier,
		/// because delegates compare by target and method.
		/// </summary>
		public void RemoveScreenEvents( GameScreen screen )
		{
			screen.Opening -= new GameScreen.StateChangeEventHandler( Screen_Opening ); 
			screen.Opened -= new GameScreen.StateChangeEventHandler( Screen_Opened );
			screen.Closing -= new GameScreen.StateChangeEventHandler( Screen_Closing );
			screen.Closed -= new GameScreen.StateChangeEventHandler( Screen_Closed );
		}

		void ScreenManager_StateChanged(GameScreen screen)
		{
			// Exit all screens but the current screen
			_screenManager.ExitAllScreens();
		}

		/// <summary>
		/// Only sets the state; the screen's close then runs Screen_Closed with ConfirmLevel.
		/// </summary>
		void SafeAreaScreen_Accepted( object sender, PlayerIndexEventArgs e )
		{
			// SafeArea is accepted... load level 1
			( sender as SafeAreaScreen ).GameState = GameState.ConfirmLevel;
		}

		void SafeAreaScreen_Cancelled( object sender, PlayerIndexEventArgs e )
		{
			// SafeArea is rejected... return to Title Screen
			( sender as SafeAreaScreen ).GameState = GameState.LevelQuit;
		}

		/// <summary>
		/// The flag makes the managers disposed at most once, and the fields are nulled after
		/// disposal. base.Dispose runs on every call before the flag is set.
		/// </summary>
		protected override void Dispose( bool all )
		{
			if( !_isDisposed )
			{
				if( _screenManager != null )
				{
					_screenManager.Dispose();
					_screenManager = null;
				}

				if( _graphicsManager != null )
				{
					_graphicsManager.Dispose();
					_graphicsManager = null;
				}
			}

			base.Dispose( all );

			_isDisposed = true;
		}
	}
}
