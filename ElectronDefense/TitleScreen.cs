/*
 * Runs the game's front end. LoadContent builds every menu, popup, instructions screen and
 * background layer once, and LoadPlayerStats then fills the campaign and eternal menus from the
 * active player's saved results. Update is a state machine keyed on _currentWindow: each frame it
 * updates only that window's menu, and when the menu reports a selection or a back request after
 * its fade has finished, it switches window and fades the next menu in or hands off to another
 * GameState such as Loading or Credits. Draw reads the same _currentWindow to choose what to
 * render over the shared background layers, while UpdateTrialModeInfo adds or removes the
 * trial-only items every frame. LoadContent must run before Update or Draw, since every menu field
 * is null until then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using NortaZo.Core;
using NortaZo.Graphics;
using NortaZo.HexGrid;

namespace TD
{
	public partial class TitleScreen : GameScreen
	{
		private enum ShowControlType
		{
			GamePad = 0,
			MouseKeyboard = 1,
			None = 2,
		}

#region Internal Enumerations

		/// <summary>
		/// Selects which menu or instructions screen Update drives and Draw renders. Update has
		/// cases for ControllerSelect, Main, GameTypes, Campaign, Eternal, Instructions and the six
		/// Instructions* values, and Draw also has Puzzle. Options, Controls and EditLevel have no
		/// case in either switch, so while one of them is current only the background layers draw
		/// and no menu here takes input.
		/// </summary>
		public enum WindowType
		{
			ControllerSelect,
			Main,
			GameTypes,
			Campaign,
			Eternal,
			Puzzle,
			Controls,
			Options,
			EditLevel,
			Instructions,
			InstructionsControls,
			InstructionsBasics,
			InstructionsGameTypes,
			InstructionsTowers,
			InstructionsParticles,
			InstructionsGridTiles

		}

		#endregion

		/// <summary>
		/// Every FadeIn call on a menu in this class passes the negation of this flag.
		/// </summary>
		bool		_showMouseCursor;

		// Menus
		ControllerSelectMenu		_controllerSelectMenu;
		/// <summary>
		/// The main and game types menus are matched by item Name in Update and
		/// UpdateTrialModeInfo, so an item's display text and its case label must stay identical or
		/// the selection is silently ignored.
		/// </summary>
		StandardMenu				_mainMenu;
		StandardMenu				_gameTypesMenu;

		/// <summary>
		/// Horizontal spinbox of thirty numbered campaign levels laid out by hand in LoadContent;
		/// each item's Name is its bare level number, which Update parses to choose GameLevel.
		/// </summary>
		SpinboxMenu					_campaignMenu;

		/// <summary>
		/// Built empty in LoadContent and filled by LoadPlayerStats with one "Eternal N" item per
		/// recorded eternal level plus one more.
		/// </summary>
		SpinboxMenu					_eternalMenu;

		/// <summary>
		/// Holds one "Puzzle N" item per puzzle level, built in LoadContent; Draw renders it for
		/// the Puzzle window.
		/// </summary>
		SpinboxMenu					_puzzleMenu;

		StandardMenu				_instructionsMenu;
		
		// Instructions
		InstructionsScreen			_instructionsControls;
		/// <summary>
		/// Each instructions screen is updated and drawn directly by this screen rather than
		/// through the ScreenManager, and is reset to its first page and to Unloaded whenever the
		/// player leaves it.
		/// </summary>
		InstructionsScreen			_instructionsBasics;
		InstructionsScreen			_instructionsGameTypes;
		InstructionsScreen			_instructionsTowers;
		InstructionsScreen			_instructionsParticles;
		InstructionsScreen			_instructionsGridTiles;

		/// <summary>
		/// A new options screen is created for each visit from the main menu; its Closed and
		/// DataReset events call back into this screen.
		/// </summary>
		OptionsScreen				_options								= null;
		/// <summary>
		/// Non-null only while a load-save screen added by Update is pending; Update uses the
		/// change back from non-null to detect that loading has finished and reload player stats.
		/// </summary>
		LoadSaveScreen				_loadSaveScreen							= null;
		
		/// <summary>
		/// Background layers updated every frame in Update and drawn under every window in Draw:
		/// the overlay first, then the blurred hex strip, then the sharp hex strip on top.
		/// </summary>
		ScrollingBackground			_hexBackground							= null;
		ScrollingBackground			_hexBackgroundBlur						= null;
		ShiftingBackground			_backgroundOverlay						= null;
		Menu						_activeMenu;
		/// <summary>
		/// Assigning a menu hides only the main and campaign menus, marks the new one visible and
		/// starts its fade when its Fade flag is set. The window switch in Update sets
		/// _currentWindow directly and uses this property only in the main menu's default case.
		/// </summary>
		public Menu ActiveMenu
		{
			get
			{ 
				return _activeMenu;
			}
			set
			{
				// Hide all the other menus.
				_mainMenu.Visible = false;
				_campaignMenu.Visible = false;

				_activeMenu = value;
				_activeMenu.Visible = true;
				if (_activeMenu.Fade)
				{
					_activeMenu.FadeIn(!_showMouseCursor);
				}
			}
		}
		/// <summary>
		/// The shared state of the front end: Update reads it to decide which menu receives input
		/// and Draw reads it to decide what to render, so every transition sets it together with a
		/// FadeIn on the target menu.
		/// </summary>
		WindowType					_currentWindow;

		/// <summary>
		/// Screen centre in pixels, computed in LoadContent; almost every menu, title and
		/// background position is an offset from it.
		/// </summary>
		Vector2						_center;
		Vector2						_menuItemTextOffset						= Vector2.Zero;
		Color						_textColor								= new Color(6, 77, 123);
		Color						_highlightColor							= new Color(155, 239, 255);
		Color						_unavailableColor						= new Color(62, 97, 150);
		Color						_headerColor							= new Color(0, 30, 80);
		Color						_subtextColor							= new Color(43, 97, 183);
		Texture2D					_menuItemBackground;
		Texture2D					_menuItemHighlight;
		Texture2D					_menuItemLocked;
		Texture2D					_menuItemOutline;
		SpriteFont					_menuItemFont;

		Texture2D					_background;
		Texture2D					_title;
		Vector2						_titlePosition;
		Texture2D					_copyright;
		Vector2						_copyrightPosition;
		Texture2D					_buttons;
		Vector2						_buttonPosition;

		/// <summary>
		/// Starts on the given window rather than ControllerSelect, but LoadContent switches to
		/// Main whenever XInputHelper reports an active player, which replaces the value set here.
		/// </summary>
		public TitleScreen(WindowType startScreen)
			: this()
		{
			_currentWindow = startScreen;
		}
		
		/// <summary>
		/// Both transitions last one second; the window stays ControllerSelect, the first
		/// WindowType member, unless the other constructor or LoadContent changes it.
		/// </summary>
		public TitleScreen()
			: base(TDGame.Instance.Camera)
		{
			this.TransitionOnTime = new TimeSpan(0, 0, 1);
			this.TransitionOffTime = new TimeSpan(0, 0, 1);
		}
		
		#region Graphics Handling

		/// <summary>
		/// Builds everything the screen draws, in an order that matters: textures and fonts first,
		/// then each menu, whose positions depend on _center and on loaded texture sizes, then the
		/// backgrounds, and only then the window choice and LoadPlayerStats, which writes popups
		/// and tags onto the already-built campaign items.
		/// </summary>
		public override void LoadContent()
		{
			base.LoadContent();
			// X comes from the GraphicsManager device and Y from the ScreenManager device, each
			// halved with integer division, so a 1280 by 720 viewport gives (640, 360).
			_center.X = GraphicsManager.Instance.GraphicsDevice.Viewport.Width / 2;
			_center.Y = base.ScreenManager.GraphicsDevice.Viewport.Height / 2;
			
			int screenWidth = GraphicsManager.Instance.GraphicsDevice.Viewport.Width;
			
			_menuItemBackground = GraphicsManager.Instance.Content.Load<Texture2D>("textures\\menu\\menu_item_background");
			_menuItemHighlight = GraphicsManager.Instance.Content.Load<Texture2D>("textures\\menu\\menu_item_highlight");
			_menuItemLocked = GraphicsManager.Instance.Content.Load<Texture2D>("textures\\menu\\menu_item_locked");
			_menuItemOutline = GraphicsManager.Instance.Content.Load<Texture2D>("textures\\menu\\menu_item_outline");

			Texture2D spinboxUpArrow = GraphicsManager.Instance.Content.Load<Texture2D>("textures\\menu\\menu_spinbox_up_arrow");
			Texture2D spinboxUpArrowHighlighted = GraphicsManager.Instance.Content.Load<Texture2D>("textures\\menu\\menu_spinbox_up_arrow_hl");
			Texture2D spinboxDownArrow = GraphicsManager.Instance.Content.Load<Texture2D>("textures\\menu\\menu_spinbox_down_arrow");
			Texture2D spinboxDownArrowHighlighted = GraphicsManager.Instance.Content.Load<Texture2D>("textures\\menu\\menu_spinbox_down_arrow_hl");

			_menuItemFont = GraphicsManager.Instance.Content.Load<SpriteFont>("fonts\\hud_zorque_large");
			
			Color outline;
			Colors.TitleTextColor(out outline);
			Color highlight;
			Colors.TitleHighlightTextColor(out highlight);

			_background = GraphicsManager.Instance.Content.Load<Texture2D>("textures\\menu\\menu_bg_darkblue");

			_title = GraphicsManager.Instance.Content.Load<Texture2D>("textures\\menu\\menu_title_alt");
			_titlePosition.X = GraphicsManager.Instance.GraphicsDevice.Viewport.Width / 2 - _title.Width / 2;
			_titlePosition.Y = -12;

			_copyright = GraphicsManager.Instance.Content.Load<Texture2D>("textures\\copyright");
			_copyrightPosition.X = GraphicsManager.Instance.GraphicsDevice.Viewport.Width / 2 - _copyright.Width / 2;
			_copyrightPosition.Y = GraphicsManager.Instance.GraphicsDevice.Viewport.Height - _copyright.Height - 10;

			_buttons = GraphicsManager.Instance.Content.Load<Texture2D>("textures\\menu\\menu_buttons");
			_buttonPosition.X = TDGame.Instance.SafeArea.Right - _buttons.Width - 5;
			_buttonPosition.Y = TDGame.Instance.SafeArea.Bottom - _buttons.Height - 5;

			// Workaround for the .2f visual offset
			_menuItemTextOffset.X = 0;
			_menuItemTextOffset.Y = 2;

			// Build the controller selection menu
			_controllerSelectMenu = new ControllerSelectMenu(ref _center, MenuOrientation.Vertical, MenuBackgroundType.Individual);
			// Single-item menu for the first window; it is highlighted without sound and faded in
			// at once, because ControllerSelect is the window this screen normally opens on.
			_controllerSelectMenu.Fade = true;
			_controllerSelectMenu.IsTopMenu = true;
			Color startButtonColor;
			Colors.TitleStartTextColor(out startButtonColor);
			_controllerSelectMenu.Items.Add(new MenuItem("Press Start", Vector2.Zero,
				_menuItemOutline, _menuItemHighlight, _menuItemLocked, _menuItemFont, startButtonColor, outline));
			_controllerSelectMenu.CenterItems(ref _center, 0, ref _menuItemTextOffset);
			_controllerSelectMenu.ActiveIndex = 0;
			_controllerSelectMenu.SilentHighlight(true);
			_controllerSelectMenu.FadeIn(!_showMouseCursor);

			// Build the main menu
			_mainMenu = new StandardMenu(ref _center, MenuOrientation.Vertical, MenuBackgroundType.Individual);
			_mainMenu.Fade = true;
			_mainMenu.IsTopMenu = true;
			_mainMenu.Items.Add(new MenuItem("Play", Vector2.Zero,
				_menuItemBackground, _menuItemHighlight, _menuItemLocked, _menuItemFont, outline, highlight));
			_mainMenu.Items.Add(new MenuItem("Instructions", Vector2.Zero,
				_menuItemBackground, _menuItemHighlight, _menuItemLocked, _menuItemFont, outline, highlight));
			_mainMenu.Items.Add(new MenuItem("Options", Vector2.Zero,
				_menuItemBackground, _menuItemHighlight, _menuItemLocked, _menuItemFont, outline, highlight));
			_mainMenu.Items.Add(new MenuItem("Credits", Vector2.Zero,
				_menuItemBackground, _menuItemHighlight, _menuItemLocked, _menuItemFont, outline, highlight));
			_mainMenu.Items.Add(new MenuItem("Quit Game", Vector2.Zero,
				_menuItemBackground, _menuItemHighlight, _menuItemLocked, _menuItemFont, outline, highlight));
			Vector2 mainPosition = Vector2.Zero;
			mainPosition.X = _center.X;
			// The main menu column is centred 59 pixels below the screen centre;
			// UpdateTrialModeInfo recentres on the same point after adding or removing Purchase
			// Game, so the two offsets must stay equal.
			mainPosition.Y = _center.Y + 59;
			_mainMenu.CenterItems(ref mainPosition, 0, ref _menuItemTextOffset);
			_mainMenu.ActiveIndex = 0;
			// Marks Play highlighted directly so it shows as the current item the first time the
			// menu appears.
			_mainMenu.Items[_mainMenu.ActiveIndex].Highlighted = true;
			

			// Build the game types menu
			_gameTypesMenu = new StandardMenu(ref _center, MenuOrientation.Vertical, MenuBackgroundType.Individual);
			_gameTypesMenu.Fade = true;

			// The three items are kept in locals so their popups can be attached after CenterItems
			// has placed them, because each popup is positioned relative to its item.
			MenuItem campaignMenuItem = new MenuItem("Campaign", Vector2.Zero,
				_menuItemBackground, _menuItemHighlight, _menuItemLocked, _menuItemFont,
				outline, highlight);
			_gameTypesMenu.Items.Add(campaignMenuItem);
			MenuItem eternalMenuItem = new MenuItem("Eternal", Vector2.Zero,
				_menuItemBackground, _menuItemHighlight, _menuItemLocked, _menuItemFont,
				outline, highlight);
			_gameTypesMenu.Items.Add(eternalMenuItem);
			MenuItem tutorialMenuItem = new MenuItem("Tutorial", Vector2.Zero,
				_menuItemBackground, _menuItemHighlight, _menuItemLocked, _menuItemFont,
				outline, highlight);
			_gameTypesMenu.Items.Add(tutorialMenuItem);
			
			mainPosition.X = _center.X;
			mainPosition.Y = _center.Y + 30;
			// Centred 30 pixels below the screen centre, the same point UpdateTrialModeInfo uses
			// when it inserts or removes Trial Level.
			_gameTypesMenu.CenterItems(ref mainPosition, 0, ref _menuItemTextOffset);
			
			// Wire up the popups
			campaignMenuItem.Popup = new MenuPopup(PositionType.Relative, campaignMenuItem,
				new Vector2(campaignMenuItem.BackgroundTexture.Width - 33, campaignMenuItem.BackgroundTexture.Height - 33),
				"menu_gametype_popup_campaign", true);
			// Eternal's popup takes a negative X offset and so opens to the left of its item,
			// while the campaign and tutorial popups are offset right by the item background's
			// width less 33 pixels.
			eternalMenuItem.Popup = new MenuPopup(PositionType.Relative, eternalMenuItem,
				new Vector2(-291, eternalMenuItem.BackgroundTexture.Height - 33),
				"menu_gametype_popup_eternal", true);
			tutorialMenuItem.Popup = new MenuPopup(PositionType.Relative, tutorialMenuItem,
				new Vector2(tutorialMenuItem.BackgroundTexture.Width - 33, tutorialMenuItem.BackgroundTexture.Height - 33),
				"menu_gametype_popup_tutorial", true);

			// Add the menu title
			Texture2D gameTypesTitle = GraphicsManager.Instance.Content.Load<Texture2D>("textures\\menu\\menu_gametypes_title");
			mainPosition = Vector2.Zero;
			// Every menu title is centred horizontally on _center and placed 50 pixels from the
			// top of the screen.
			mainPosition.X = _center.X - gameTypesTitle.Width/2;
			mainPosition.Y = 50;
			_gameTypesMenu.Title(gameTypesTitle, ref mainPosition);

			// Build the campaign screen
			Texture2D campaignItemBackground = GraphicsManager.Instance.Content.Load<Texture2D>("textures\\menu\\menu_campaign_item_bg");
			Texture2D campaignItemText = GraphicsManager.Instance.Content.Load<Texture2D>("textures\\menu\\menu_campaign_item_text");
			Texture2D campaignItemHL = GraphicsManager.Instance.Content.Load<Texture2D>("textures\\menu\\menu_campaign_item_hl");
			Texture2D campaignItemLocked = GraphicsManager.Instance.Content.Load<Texture2D>("textures\\menu\\menu_campaign_item_locked");
			SpriteFont campaignItemFont = GraphicsManager.Instance.Content.Load<SpriteFont>("fonts\\hud_zorque_XL");
			
			const int CAMPAIGN_VISIBLE_ITEMS = 11;
			// Neighbouring campaign items overlap: each column advances by the item background's
			// width less 36 pixels, and each vertical step is its height less 56 pixels.
			float campaignOffsetX = campaignItemBackground.Width - 36;
			float campaignOffsetY = campaignItemBackground.Height - 56;
			// Caps the visible column count by what fits on screen. With a 1280-pixel screen and a
			// 136-pixel item background, campaignOffsetX is 100 and (1280 - 60 + 36) / 100 = 12,
			// so Math.Min(11, 12) gives 11; on an 800-pixel screen the same item gives 776 / 100 =
			// 7.
			int visibleItems = Math.Min(CAMPAIGN_VISIBLE_ITEMS, (screenWidth - 60 + 36) / (int)campaignOffsetX);
			mainPosition.X = _center.X;
			mainPosition.Y = _center.Y - 145;
			_campaignMenu = new SpinboxMenu(ref mainPosition, MenuOrientation.Horizontal, visibleItems, 0);
			// Centres the whole strip, including NumberOfAlphaLevels extra columns on each side
			// and a 36-pixel overlap allowance, on _center.X, replacing the position passed to the
			// constructor. With 11 visible items, 2 alpha levels and a 100-pixel step the strip is
			// 100 * 15 + 36 = 1536 pixels wide, so on a 1280-wide screen Position.X is 640 - 768 =
			// -128.
			_campaignMenu.Position = new Vector3(_center.X - ((campaignOffsetX * (visibleItems + _campaignMenu.NumberOfAlphaLevels * 2)) + 36)/2, _center.Y - 340, 0);
			_campaignMenu.Fade = true;
			// Each scroll step of the campaign spinbox takes 80 milliseconds.
			_campaignMenu.ScrollSpeed = new TimeSpan(0, 0, 0, 0, 80);

			// The first item starts NumberOfAlphaLevels * 2 columns right of the strip's left edge
			// and 220 pixels below its top.
			float offsetX = _campaignMenu.Position.X + (campaignOffsetX * _campaignMenu.NumberOfAlphaLevels * 2);
			float offsetY = _campaignMenu.Position.Y + 220;
			float textOffsetY = 34;
			MenuItem newMenuItem = new MenuItem("1", new Vector2(offsetX, offsetY), campaignItemBackground, campaignItemText, campaignItemHL, campaignItemLocked, campaignItemFont, outline, highlight);
			// Width is set to the column step instead of the texture width, so the menu measures
			// each item by its overlapped spacing.
			newMenuItem.Width = (int)campaignOffsetX;
			// The label is centred on a point 18 pixels right of the item's centre using the
			// font's measured width, and sits 34 pixels below the item's top; a 40-pixel-wide
			// label starts at Center.X + 18 - 20 = Center.X - 2.
			newMenuItem.TextPosition = new Vector2(newMenuItem.Center.X + 18 - (newMenuItem.TextFont.MeasureString(newMenuItem.Name).X / 2), newMenuItem.Position.Y + textOffsetY);
			_campaignMenu.Items.Add(newMenuItem);

			// Each following item moves one column right and steps up or down by campaignOffsetY;
			// the sign is chosen per item, so the thirty levels trace a fixed up-and-down path
			// rather than a regular zigzag.
			offsetX += campaignOffsetX;
			offsetY -= campaignOffsetY;
			newMenuItem = new MenuItem("2", new Vector2(offsetX, offsetY), campaignItemBackground, campaignItemText, campaignItemHL, campaignItemLocked, campaignItemFont, outline, highlight);
			newMenuItem.Width = (int)campaignOffsetX;
			newMenuItem.TextPosition = new Vector2(newMenuItem.Center.X + 18 - (newMenuItem.TextFont.MeasureString(newMenuItem.Name).X / 2), newMenuItem.Position.Y + textOffsetY);
			_campaignMenu.Items.Add(newMenuItem);

			offsetX += campaignOffsetX;
			offsetY -= campaignOffsetY;
			newMenuItem = new MenuItem("3", new Vector2(offsetX, offsetY), campaignItemBackground, campaignItemText, campaignItemHL, campaignItemLocked, campaignItemFont, outline, highlight);
			newMenuItem.Width = (int)campaignOffsetX;
			newMenuItem.TextPosition = new Vector2(newMenuItem.Center.X + 18 - (newMenuItem.TextFont.MeasureString(newMenuItem.Name).X / 2), newMenuItem.Position.Y + textOffsetY);
			_campaignMenu.Items.Add(newMenuItem);

			offsetX += campaignOffsetX;
			offsetY += campaignOffsetY;
			newMenuItem = new MenuItem("4", new Vector2(offsetX, offsetY), campaignItemBackground, campaignItemText, campaignItemHL, campaignItemLocked, campaignItemFont, outline, highlight);
			newMenuItem.Width = (int)campaignOffsetX;
			newMenuItem.TextPosition = new Vector2(newMenuItem.Center.X + 18 - (newMenuItem.TextFont.MeasureString(newMenuItem.Name).X / 2), newMenuItem.Position.Y + textOffsetY);
			_campaignMenu.Items.Add(newMenuItem);

			offsetX += campaignOffsetX;
			offsetY += campaignOffsetY;
			newMenuItem = new MenuItem("5", new Vector2(offsetX, offsetY), campaignItemBackground, campaignItemText, campaignItemHL, campaignItemLocked, campaignItemFont, outline, highlight);
			newMenuItem.Width = (int)campaignOffsetX;
			newMenuItem.TextPosition = new Vector2(newMenuItem.Center.X + 18 - (newMenuItem.TextFont.MeasureString(newMenuItem.Name).X / 2), newMenuItem.Position.Y + textOffsetY);
			_campaignMenu.Items.Add(newMenuItem);

			offsetX += campaignOffsetX;
			offsetY -= campaignOffsetY;
			newMenuItem = new MenuItem("6", new Vector2(offsetX, offsetY), campaignItemBackground, campaignItemText, campaignItemHL, campaignItemLocked, campaignItemFont, outline, highlight);
			newMenuItem.Width = (int)campaignOffsetX;
			newMenuItem.TextPosition = new Vector2(newMenuItem.Center.X + 18 - (newMenuItem.TextFont.MeasureString(newMenuItem.Name).X / 2), newMenuItem.Position.Y + textOffsetY);
			_campaignMenu.Items.Add(newMenuItem);

			offsetX += campaignOffsetX;
			offsetY += campaignOffsetY;
			newMenuItem = new MenuItem("7", new Vector2(offsetX, offsetY), campaignItemBackground, campaignItemText, campaignItemHL, campaignItemLocked, campaignItemFont, outline, highlight);
			newMenuItem.Width = (int)campaignOffsetX;
			newMenuItem.TextPosition = new Vector2(newMenuItem.Center.X + 18 - (newMenuItem.TextFont.MeasureString(newMenuItem.Name).X / 2), newMenuItem.Position.Y + textOffsetY);
			_campaignMenu.Items.Add(newMenuItem);

			offsetX += campaignOffsetX;
			offsetY += campaignOffsetY;
			newMenuItem = new MenuItem("8", new Vector2(offsetX, offsetY), campaignItemBackground, campaignItemText, campaignItemHL, campaignItemLocked, campaignItemFont, outline, highlight);
			newMenuItem.Width = (int)campaignOffsetX;
			newMenuItem.TextPosition = new Vector2(newMenuItem.Center.X + 18 - (newMenuItem.TextFont.MeasureString(newMenuItem.Name).X / 2), newMenuItem.Position.Y + textOffsetY);
			_campaignMenu.Items.Add(newMenuItem);

			offsetX += campaignOffsetX;
			offsetY += campaignOffsetY;
			newMenuItem = new MenuItem("9", new Vector2(offsetX, offsetY), campaignItemBackground, campaignItemText, campaignItemHL, campaignItemLocked, campaignItemFont, outline, highlight);
			newMenuItem.Width = (int)campaignOffsetX;
			newMenuItem.TextPosition = new Vector2(newMenuItem.Center.X + 18 - (newMenuItem.TextFont.MeasureString(newMenuItem.Name).X / 2), newMenuItem.Position.Y + textOffsetY);
			_campaignMenu.Items.Add(newMenuItem);

			offsetX += campaignOffsetX;
			offsetY -= campaignOffsetY;
			newMenuItem = new MenuItem("10", new Vector2(offsetX, offsetY), campaignItemBackground, campaignItemText, campaignItemHL, campaignItemLocked, campaignItemFont, outline, highlight);
			newMenuItem.Width = (int)campaignOffsetX;
			newMenuItem.TextPosition = new Vector2(newMenuItem.Center.X + 18 - (newMenuItem.TextFont.MeasureString(newMenuItem.Name).X / 2), newMenuItem.Position.Y + textOffsetY);
			_campaignMenu.Items.Add(newMenuItem);

			offsetX += campaignOffsetX;
			offsetY -= campaignOffsetY;
			newMenuItem = new MenuItem("11", new Vector2(offsetX, offsetY), campaignItemBackground, campaignItemText, campaignItemHL, campaignItemLocked, campaignItemFont, outline, highlight);
			newMenuItem.Width = (int)campaignOffsetX;
			newMenuItem.TextPosition = new Vector2(newMenuItem.Center.X + 18 - (newMenuItem.TextFont.MeasureString(newMenuItem.Name).X / 2), newMenuItem.Position.Y + textOffsetY);
			_campaignMenu.Items.Add(newMenuItem);

			offsetX += campaignOffsetX;
			offsetY += campaignOffsetY;
			newMenuItem = new MenuItem("12", new Vector2(offsetX, offsetY), campaignItemBackground, campaignItemText, campaignItemHL, campaignItemLocked, campaignItemFont, outline, highlight);
			newMenuItem.Width = (int)campaignOffsetX;
			newMenuItem.TextPosition = new Vector2(newMenuItem.Center.X + 18 - (newMenuItem.TextFont.MeasureString(newMenuItem.Name).X / 2), newMenuItem.Position.Y + textOffsetY);
			_campaignMenu.Items.Add(newMenuItem);

			offsetX += campaignOffsetX;
			offsetY -= campaignOffsetY;
			newMenuItem = new MenuItem("13", new Vector2(offsetX, offsetY), campaignItemBackground, campaignItemText, campaignItemHL, campaignItemLocked, campaignItemFont, outline, highlight);
			newMenuItem.Width = (int)campaignOffsetX;
			newMenuItem.TextPosition = new Vector2(newMenuItem.Center.X + 18 - (newMenuItem.TextFont.MeasureString(newMenuItem.Name).X / 2), newMenuItem.Position.Y + textOffsetY);
			_campaignMenu.Items.Add(newMenuItem);

			offsetX += campaignOffsetX;
			offsetY += campaignOffsetY;
			newMenuItem = new MenuItem("14", new Vector2(offsetX, offsetY), campaignItemBackground, campaignItemText, campaignItemHL, campaignItemLocked, campaignItemFont, outline, highlight);
			newMenuItem.Width = (int)campaignOffsetX;
			newMenuItem.TextPosition = new Vector2(newMenuItem.Center.X + 18 - (newMenuItem.TextFont.MeasureString(newMenuItem.Name).X / 2), newMenuItem.Position.Y + textOffsetY);
			_campaignMenu.Items.Add(newMenuItem);

			offsetX += campaignOffsetX;
			offsetY += campaignOffsetY;
			newMenuItem = new MenuItem("15", new Vector2(offsetX, offsetY), campaignItemBackground, campaignItemText, campaignItemHL, campaignItemLocked, campaignItemFont, outline, highlight);
			newMenuItem.Width = (int)campaignOffsetX;
			newMenuItem.TextPosition = new Vector2(newMenuItem.Center.X + 18 - (newMenuItem.TextFont.MeasureString(newMenuItem.Name).X / 2), newMenuItem.Position.Y + textOffsetY);
			_campaignMenu.Items.Add(newMenuItem);

			offsetX += campaignOffsetX;
			offsetY -= campaignOffsetY;
			newMenuItem = new MenuItem("16", new Vector2(offsetX, offsetY), campaignItemBackground, campaignItemText, campaignItemHL, campaignItemLocked, campaignItemFont, outline, highlight);
			newMenuItem.Width = (int)campaignOffsetX;
			newMenuItem.TextPosition = new Vector2(newMenuItem.Center.X + 18 - (newMenuItem.TextFont.MeasureString(newMenuItem.Name).X / 2), newMenuItem.Position.Y + textOffsetY);
			_campaignMenu.Items.Add(newMenuItem);

			offsetX += campaignOffsetX;
			offsetY -= campaignOffsetY;
			newMenuItem = new MenuItem("17", new Vector2(offsetX, offsetY), campaignItemBackground, campaignItemText, campaignItemHL, campaignItemLocked, campaignItemFont, outline, highlight);
			newMenuItem.Width = (int)campaignOffsetX;
			newMenuItem.TextPosition = new Vector2(newMenuItem.Center.X + 18 - (newMenuItem.TextFont.MeasureString(newMenuItem.Name).X / 2), newMenuItem.Position.Y + textOffsetY);
			_campaignMenu.Items.Add(newMenuItem);

			offsetX += campaignOffsetX;
			offsetY -= campaignOffsetY;
			newMenuItem = new MenuItem("18", new Vector2(offsetX, offsetY), campaignItemBackground, campaignItemText, campaignItemHL, campaignItemLocked, campaignItemFont, outline, highlight);
			newMenuItem.Width = (int)campaignOffsetX;
			newMenuItem.TextPosition = new Vector2(newMenuItem.Center.X + 18 - (newMenuItem.TextFont.MeasureString(newMenuItem.Name).X / 2), newMenuItem.Position.Y + textOffsetY);
			_campaignMenu.Items.Add(newMenuItem);

			offsetX += campaignOffsetX;
			offsetY += campaignOffsetY;
			newMenuItem = new MenuItem("19", new Vector2(offsetX, offsetY), campaignItemBackground, campaignItemText, campaignItemHL, campaignItemLocked, campaignItemFont, outline, highlight);
			newMenuItem.Width = (int)campaignOffsetX;
			newMenuItem.TextPosition = new Vector2(newMenuItem.Center.X + 18 - (newMenuItem.TextFont.MeasureString(newMenuItem.Name).X / 2), newMenuItem.Position.Y + textOffsetY);
			_campaignMenu.Items.Add(newMenuItem);

			offsetX += campaignOffsetX;
			offsetY -= campaignOffsetY;
			newMenuItem = new MenuItem("20", new Vector2(offsetX, offsetY), campaignItemBackground, campaignItemText, campaignItemHL, campaignItemLocked, campaignItemFont, outline, highlight);
			newMenuItem.Width = (int)campaignOffsetX;
			newMenuItem.TextPosition = new Vector2(newMenuItem.Center.X + 18 - (newMenuItem.TextFont.MeasureString(newMenuItem.Name).X / 2), newMenuItem.Position.Y + textOffsetY);
			_campaignMenu.Items.Add(newMenuItem);

			offsetX += campaignOffsetX;
			offsetY -= campaignOffsetY;
			newMenuItem = new MenuItem("21", new Vector2(offsetX, offsetY), campaignItemBackground, campaignItemText, campaignItemHL, campaignItemLocked, campaignItemFont, outline, highlight);
			newMenuItem.Width = (int)campaignOffsetX;
			newMenuItem.TextPosition = new Vector2(newMenuItem.Center.X + 18 - (newMenuItem.TextFont.MeasureString(newMenuItem.Name).X / 2), newMenuItem.Position.Y + textOffsetY);
			_campaignMenu.Items.Add(newMenuItem);

			_campaignMenu.SetAlphaLevels();

			offsetX += campaignOffsetX;
			offsetY += campaignOffsetY;
			newMenuItem = new MenuItem("22", new Vector2(offsetX, offsetY), campaignItemBackground, campaignItemText, campaignItemHL, campaignItemLocked, campaignItemFont, outline, highlight);
			newMenuItem.Width = (int)campaignOffsetX;
			newMenuItem.TextPosition = new Vector2(newMenuItem.Center.X + 18 - (newMenuItem.TextFont.MeasureString(newMenuItem.Name).X / 2), newMenuItem.Position.Y + textOffsetY);
			_campaignMenu.Items.Add(newMenuItem);

			offsetX += campaignOffsetX;
			offsetY -= campaignOffsetY;
			newMenuItem = new MenuItem("23", new Vector2(offsetX, offsetY), campaignItemBackground, campaignItemText, campaignItemHL, campaignItemLocked, campaignItemFont, outline, highlight);
			newMenuItem.Width = (int)campaignOffsetX;
			newMenuItem.TextPosition = new Vector2(newMenuItem.Center.X + 18 - (newMenuItem.TextFont.MeasureString(newMenuItem.Name).X / 2), newMenuItem.Position.Y + textOffsetY);
			_campaignMenu.Items.Add(newMenuItem);

			_campaignMenu.SetAlphaLevels();

			offsetX += campaignOffsetX;
			offsetY += campaignOffsetY;
			newMenuItem = new MenuItem("24", new Vector2(offsetX, offsetY), campaignItemBackground, campaignItemText, campaignItemHL, campaignItemLocked, campaignItemFont, outline, highlight);
			newMenuItem.Width = (int)campaignOffsetX;
			newMenuItem.TextPosition = new Vector2(newMenuItem.Center.X + 18 - (newMenuItem.TextFont.MeasureString(newMenuItem.Name).X / 2), newMenuItem.Position.Y + textOffsetY);
			_campaignMenu.Items.Add(newMenuItem);

			offsetX += campaignOffsetX;
			offsetY += campaignOffsetY;
			newMenuItem = new MenuItem("25", new Vector2(offsetX, offsetY), campaignItemBackground, campaignItemText, campaignItemHL, campaignItemLocked, campaignItemFont, outline, highlight);
			newMenuItem.Width = (int)campaignOffsetX;
			newMenuItem.TextPosition = new Vector2(newMenuItem.Center.X + 18 - (newMenuItem.TextFont.MeasureString(newMenuItem.Name).X / 2), newMenuItem.Position.Y + textOffsetY);
			_campaignMenu.Items.Add(newMenuItem);

			_campaignMenu.SetAlphaLevels();

			offsetX += campaignOffsetX;
			offsetY += campaignOffsetY;
			newMenuItem = new MenuItem("26", new Vector2(offsetX, offsetY), campaignItemBackground, campaignItemText, campaignItemHL, campaignItemLocked, campaignItemFont, outline, highlight);
			newMenuItem.Width = (int)campaignOffsetX;
			newMenuItem.TextPosition = new Vector2(newMenuItem.Center.X + 18 - (newMenuItem.TextFont.MeasureString(newMenuItem.Name).X / 2), newMenuItem.Position.Y + textOffsetY);
			_campaignMenu.Items.Add(newMenuItem);

			offsetX += campaignOffsetX;
			offsetY -= campaignOffsetY;
			newMenuItem = new MenuItem("27", new Vector2(offsetX, offsetY), campaignItemBackground, campaignItemText, campaignItemHL, campaignItemLocked, campaignItemFont, outline, highlight);
			newMenuItem.Width = (int)campaignOffsetX;
			newMenuItem.TextPosition = new Vector2(newMenuItem.Center.X + 18 - (newMenuItem.TextFont.MeasureString(newMenuItem.Name).X / 2), newMenuItem.Position.Y + textOffsetY);
			_campaignMenu.Items.Add(newMenuItem);

			_campaignMenu.SetAlphaLevels();

			offsetX += campaignOffsetX;
			offsetY += campaignOffsetY;
			newMenuItem = new MenuItem("28", new Vector2(offsetX, offsetY), campaignItemBackground, campaignItemText, campaignItemHL, campaignItemLocked, campaignItemFont, outline, highlight);
			newMenuItem.Width = (int)campaignOffsetX;
			newMenuItem.TextPosition = new Vector2(newMenuItem.Center.X + 18 - (newMenuItem.TextFont.MeasureString(newMenuItem.Name).X / 2), newMenuItem.Position.Y + textOffsetY);
			_campaignMenu.Items.Add(newMenuItem);

			offsetX += campaignOffsetX;
			offsetY += campaignOffsetY;
			newMenuItem = new MenuItem("29", new Vector2(offsetX, offsetY), campaignItemBackground, campaignItemText, campaignItemHL, campaignItemLocked, campaignItemFont, outline, highlight);
			newMenuItem.Width = (int)campaignOffsetX;
			newMenuItem.TextPosition = new Vector2(newMenuItem.Center.X + 18 - (newMenuItem.TextFont.MeasureString(newMenuItem.Name).X / 2), newMenuItem.Position.Y + textOffsetY);
			_campaignMenu.Items.Add(newMenuItem);

			offsetX += campaignOffsetX;
			offsetY -= campaignOffsetY;
			newMenuItem = new MenuItem("30", new Vector2(offsetX, offsetY), campaignItemBackground, campaignItemText, campaignItemHL, campaignItemLocked, campaignItemFont, outline, highlight);
			newMenuItem.Width = (int)campaignOffsetX;
			newMenuItem.TextPosition = new Vector2(newMenuItem.Center.X + 18 - (newMenuItem.TextFont.MeasureString(newMenuItem.Name).X / 2), newMenuItem.Position.Y + textOffsetY);
			_campaignMenu.Items.Add(newMenuItem);

			_campaignMenu.SetAlphaLevels();

			// Add the menu arrow buttons
			Texture2D leftArrowTexture = GraphicsManager.Instance.Content.Load<Texture2D>("textures\\Instructions\\help_left_arrow");
			Texture2D leftArrowTextureHL = GraphicsManager.Instance.Content.Load<Texture2D>("textures\\Instructions\\help_left_arrow_hl");
			// The arrows sit 25 pixels outside the strip's left and right edges and 40 pixels
			// below its centre, with no label text or font.
			mainPosition.X = _campaignMenu.Position.X - leftArrowTexture.Width - 25;
			mainPosition.Y = _campaignMenu.Center.Y + 40;
			_campaignMenu.PreviousArrow = new MenuItem("Previous", mainPosition, leftArrowTexture, null, leftArrowTextureHL, null);

			Texture2D rightArrowTexture = GraphicsManager.Instance.Content.Load<Texture2D>("textures\\Instructions\\help_right_arrow");
			Texture2D rightArrowTextureHL = GraphicsManager.Instance.Content.Load<Texture2D>("textures\\Instructions\\help_right_arrow_hl");
			mainPosition.X = _campaignMenu.Position.X + _campaignMenu.Width + 25;
			mainPosition.Y = _campaignMenu.Center.Y + 40;
			_campaignMenu.NextArrow = new MenuItem("Next", mainPosition, rightArrowTexture, null, rightArrowTextureHL, null);
			
			// Add the menu title
			Texture2D campaignTitle = GraphicsManager.Instance.Content.Load<Texture2D>("textures\\menu\\menu_campaign_title");
			mainPosition.X = _center.X - campaignTitle.Width/2;
			mainPosition.Y = 50;
			_campaignMenu.Title(campaignTitle, ref mainPosition);
			
			// Build the eternal screen
			_eternalMenu = new SpinboxMenu(ref _center, MenuOrientation.Vertical, 3, 2);
			// Until LoadPlayerStats runs this menu has no items, no arrows and nothing to scroll.
			_eternalMenu.Fade = true;

			// Add the menu title
			Texture2D eternalTitle = GraphicsManager.Instance.Content.Load<Texture2D>("textures\\menu\\menu_eternal_title");
			mainPosition.X = _center.X - eternalTitle.Width/2;
			mainPosition.Y = 50F;
			_eternalMenu.Title(eternalTitle, ref mainPosition);

			// Build the puzzle screen
			_puzzleMenu = new SpinboxMenu(ref _center, MenuOrientation.Vertical, 3, 2);
			_puzzleMenu.Fade = true;

			// One item per puzzle level, named "Puzzle 1" upward, using the same textures and
			// colours as the main menu items.
			for (int i = 0; i < Levels.LevelCount(GameType.PuzzleNormal); ++i)
			{
				string levelString = string.Format("Puzzle {0}", i + 1);
				MenuItem levelItem = new MenuItem(levelString,
				Vector2.Zero,
				_menuItemBackground, _menuItemHighlight, _menuItemLocked, _menuItemFont,
				outline, highlight);
				_puzzleMenu.Items.Add(levelItem);
			}
			mainPosition.X = _center.X;
			mainPosition.Y = _center.Y + 40;
			_puzzleMenu.CenterItems(ref mainPosition, 0, ref _menuItemTextOffset);

			// Add the menu arrow buttons
			_puzzleMenu.PreviousArrow = new MenuItem("Previous", Vector2.Zero, spinboxUpArrow, null, spinboxUpArrowHighlighted, null);
			_puzzleMenu.NextArrow = new MenuItem("Next", Vector2.Zero, spinboxDownArrow, null, spinboxDownArrowHighlighted, null);
			_puzzleMenu.CenterArrows(5);
			
			// Add the menu title
			Texture2D puzzleTitle = GraphicsManager.Instance.Content.Load<Texture2D>("textures\\menu\\menu_puzzle_title");
			mainPosition.X = _center.X - puzzleTitle.Width/2;
			mainPosition.Y = 50;
			_puzzleMenu.Title(puzzleTitle, ref mainPosition);

			// Build the instructions menu
			_instructionsMenu = new StandardMenu(ref _center, MenuOrientation.Vertical, MenuBackgroundType.Individual);
			_instructionsMenu.Fade = true;
			_instructionsMenu.Items.Add(new MenuItem("Controls", Vector2.Zero,
				_menuItemBackground, _menuItemHighlight, _menuItemLocked, _menuItemFont, outline, highlight));
			_instructionsMenu.Items.Add(new MenuItem("Basics", Vector2.Zero,
				_menuItemBackground, _menuItemHighlight, _menuItemLocked, _menuItemFont, outline, highlight));
			_instructionsMenu.Items.Add(new MenuItem("Game Types", Vector2.Zero,
				_menuItemBackground, _menuItemHighlight, _menuItemLocked, _menuItemFont, outline, highlight));
			_instructionsMenu.Items.Add(new MenuItem("Towers", Vector2.Zero,
				_menuItemBackground, _menuItemHighlight, _menuItemLocked, _menuItemFont, outline, highlight));
			_instructionsMenu.Items.Add(new MenuItem("Particles", Vector2.Zero,
				_menuItemBackground, _menuItemHighlight, _menuItemLocked, _menuItemFont, outline, highlight));
			_instructionsMenu.Items.Add(new MenuItem("Grid Tiles", Vector2.Zero,
				_menuItemBackground, _menuItemHighlight, _menuItemLocked, _menuItemFont, outline, highlight));
			mainPosition.X = _center.X;
			mainPosition.Y = _center.Y + 30;
			_instructionsMenu.CenterItems(ref mainPosition, 0, ref _menuItemTextOffset);

			// Add the menu title
			Texture2D instructionsTitle = GraphicsManager.Instance.Content.Load<Texture2D>("textures\\menu\\menu_instructions_title");
			mainPosition = Vector2.Zero;
			mainPosition.X = _center.X - instructionsTitle.Width/2;
			mainPosition.Y = 50;
			_instructionsMenu.Title(instructionsTitle, ref mainPosition);

			// Controls List
			List<Texture2D> controlTextures = new List<Texture2D>();
			controlTextures.Add(GraphicsManager.Instance.Content.Load<Texture2D>("textures\\controls"));
			_instructionsControls = new InstructionsScreen(true, "Controls", controlTextures);

			// Basics
			List<Texture2D> basicTextures = new List<Texture2D>();
			basicTextures.Add(GraphicsManager.Instance.Content.Load<Texture2D>("textures\\Instructions\\help_basics_1"));
			basicTextures.Add(GraphicsManager.Instance.Content.Load<Texture2D>("textures\\Instructions\\help_basics_2"));
			basicTextures.Add(GraphicsManager.Instance.Content.Load<Texture2D>("textures\\Instructions\\help_basics_3"));
			basicTextures.Add(GraphicsManager.Instance.Content.Load<Texture2D>("textures\\Instructions\\help_basics_4"));
			_instructionsBasics = new InstructionsScreen(true, "The Basics", basicTextures);

			// Game Types
			List<Texture2D> gametypesTextures = new List<Texture2D>();
			gametypesTextures.Add(GraphicsManager.Instance.Content.Load<Texture2D>("textures\\Instructions\\help_gametypes_1"));
			gametypesTextures.Add(GraphicsManager.Instance.Content.Load<Texture2D>("textures\\Instructions\\help_gametypes_2"));
			gametypesTextures.Add(GraphicsManager.Instance.Content.Load<Texture2D>("textures\\Instructions\\help_gametypes_3"));
			gametypesTextures.Add(GraphicsManager.Instance.Content.Load<Texture2D>("textures\\Instructions\\help_gametypes_4"));
			_instructionsGameTypes = new InstructionsScreen(true, "Game Types", gametypesTextures);

			// Towers
			List<Texture2D> towersTextures = new List<Texture2D>();
			towersTextures.Add(GraphicsManager.Instance.Content.Load<Texture2D>("textures\\Instructions\\help_towers_1"));
			towersTextures.Add(GraphicsManager.Instance.Content.Load<Texture2D>("textures\\Instructions\\help_towers_2"));
			towersTextures.Add(GraphicsManager.Instance.Content.Load<Texture2D>("textures\\Instructions\\help_towers_3"));
			towersTextures.Add(GraphicsManager.Instance.Content.Load<Texture2D>("textures\\Instructions\\help_towers_4"));
			towersTextures.Add(GraphicsManager.Instance.Content.Load<Texture2D>("textures\\Instructions\\help_towers_5"));
			towersTextures.Add(GraphicsManager.Instance.Content.Load<Texture2D>("textures\\Instructions\\help_towers_6"));
			towersTextures.Add(GraphicsManager.Instance.Content.Load<Texture2D>("textures\\Instructions\\help_towers_7"));
			_instructionsTowers = new InstructionsScreen(true, "Towers", towersTextures);

			// Particles
			List<Texture2D> particlesTextures = new List<Texture2D>();
			particlesTextures.Add(GraphicsManager.Instance.Content.Load<Texture2D>("textures\\Instructions\\help_particles_1"));
			particlesTextures.Add(GraphicsManager.Instance.Content.Load<Texture2D>("textures\\Instructions\\help_particles_2"));
			particlesTextures.Add(GraphicsManager.Instance.Content.Load<Texture2D>("textures\\Instructions\\help_particles_3"));
			particlesTextures.Add(GraphicsManager.Instance.Content.Load<Texture2D>("textures\\Instructions\\help_particles_4"));
			_instructionsParticles = new InstructionsScreen(true, "Particles", particlesTextures);

			// Grid tiles
			List<Texture2D> gridtilesTextures = new List<Texture2D>();
			gridtilesTextures.Add(GraphicsManager.Instance.Content.Load<Texture2D>("textures\\Instructions\\help_gridtiles_1"));
			gridtilesTextures.Add(GraphicsManager.Instance.Content.Load<Texture2D>("textures\\Instructions\\help_gridtiles_2"));
			gridtilesTextures.Add(GraphicsManager.Instance.Content.Load<Texture2D>("textures\\Instructions\\help_gridtiles_3"));
			_instructionsGridTiles = new InstructionsScreen(true, "Grid Tiles", gridtilesTextures);
			
			Texture2D backgroundTextures = GraphicsManager.Instance.Content.Load<Texture2D>("textures\\hex_background");
			Vector2 position = Vector2.Zero;
			position.X = 0;
			// The sharp hex strip is centred vertically 20 pixels below the screen centre and
			// scrolls along X only.
			position.Y = _center.Y - (backgroundTextures.Height / 2f) + 20;
			Vector2 speed = Vector2.Zero;
			speed.X = 20;
			speed.Y = 0;
			_hexBackground = new ScrollingBackground(ref position, ref speed, backgroundTextures);

			Texture2D backgroundTexturesBlur = GraphicsManager.Instance.Content.Load<Texture2D>("textures\\hex_background_blur");
			position.X = 0;
			// The blurred strip sits 30 pixels above the sharp one, both measured from the sharp
			// texture's height, and moves at a quarter of its speed, 5 against 20.
			position.Y = _center.Y - (backgroundTextures.Height / 2f) - 10;
			speed.X = 5;
			speed.Y = 0;
			_hexBackgroundBlur = new ScrollingBackground(ref position, ref speed, backgroundTexturesBlur);

			Texture2D backdrop = GraphicsManager.Instance.Content.Load<Texture2D>("textures\\menu\\menu_bg_overlay");

			// The overlay starts 9 pixels left of and 5 above the origin and is given four-pixel
			// movements left, down and up besides its constructor speed.
			position.X = -9;
			position.Y = -5;
			speed.X = 4f;
			speed.Y = 0;
			_backgroundOverlay = new ShiftingBackground(ref position, 2, ref speed, backdrop);
			_backgroundOverlay.HomeBetweenMovements = true;
			_backgroundOverlay.Movements.Add(new Vector2(-4, 0));
			_backgroundOverlay.Movements.Add(new Vector2(0, 4));
			_backgroundOverlay.Movements.Add(new Vector2(0, -4));

			// Initialize the levels
			Levels.InitializeLevels();

			// Are we on the controller selection screen?
			if (NortaZo.Core.XInputHelper.ActivePlayer.HasValue)
			{
				// With an active controller already recorded, the controller selection step is
				// skipped; this overrides the window chosen by either constructor.
				_currentWindow = WindowType.Main;
			}

			// Load the player's stats
			if (TDGame.Instance.ActivePlayer.HasValue)
			{
				// Player stats load only when a player is active; otherwise the campaign items
				// have no popups and the eternal menu stays empty until a later LoadPlayerStats
				// call.
				LoadPlayerStats();
			}

			// Play the music again
			Sound.PlayMusic("Menu Music");
		}

		/// <summary>
		/// Rebuilds everything that depends on the active player's saved results: each campaign
		/// item's popup, medal tag and lock, the campaign scroll position and the whole eternal
		/// menu. It runs from LoadContent, after a load-save screen closes and after an options
		/// data reset, so each step must work on menus that were built before. The scroll target is
		/// clamped to the last campaign index, so a LastPlayedCampaignLevel of 40 with 30 levels
		/// scrolls to index 29.
		/// </summary>
		public void LoadPlayerStats()
		{
			// Position of the information labels under the campaign menu
			Vector2 labelPosition = Vector2.Zero;
			// All campaign popups share one anchor, 260 pixels below the campaign strip's centre.
			labelPosition.X = _campaignMenu.Center.X;
			labelPosition.Y = _campaignMenu.Center.Y + 260;

			// Campaign medal
			Texture2D medalTexture = GraphicsManager.Instance.Content.Load<Texture2D>("textures\\menu\\menu_campaign_medal");
			Vector2 medalOffset = Vector2.Zero;
			medalOffset.X = 20;
			medalOffset.Y = -2;

			// Campaign Up/Down arrows
			Texture2D upArrow = GraphicsManager.Instance.Content.Load<Texture2D>("textures\\menu\\menu_spinbox_up_arrow");
			Texture2D upArrowHighlighted = GraphicsManager.Instance.Content.Load<Texture2D>("textures\\menu\\menu_spinbox_up_arrow_hl");
			Texture2D downArrow = GraphicsManager.Instance.Content.Load<Texture2D>("textures\\menu\\menu_spinbox_down_arrow");
			Texture2D downArrowHighlighted = GraphicsManager.Instance.Content.Load<Texture2D>("textures\\menu\\menu_spinbox_down_arrow_hl");

			// Get campaign information
			List<PlayerStat> campaign = TDGame.Instance.Player[GameType.CampaignNormal];

			// First level info
			LevelInfo levelInfo;
			// Level 1 is always unlocked, so its popup is built before the loop with no previous
			// target, banked cash or extra health.
			Levels.GetLevelInfo(GameType.CampaignNormal, 0, out levelInfo);
			// A medal shows only when the player has a record for that level; an empty record list
			// gives none.
			bool medal = (campaign.Count > 0 ? campaign[0].Medal : false);
			_campaignMenu.Items[0].Popup = new CampaignMenuPopup(labelPosition, 1, ref levelInfo, 0, 0, 0, medal);
			_campaignMenu.Items[0].SetTag(medal ? medalTexture : null, ref medalOffset);

			// Set up level information
			for (int i = 1; i < Math.Min(campaign.Count + 1, Levels.LevelCount(GameType.CampaignNormal)); ++i)
			{
				// Unlocks every level the player has a record for plus the next, capped at the
				// level count: with 3 records and 30 levels i runs 1 to 3, so index 3 is playable
				// but has no medal. levelInfo still holds the previous level at the start of each
				// pass, which is how lastLevel supplies that level's TargetBank.
				LevelInfo lastLevel = levelInfo;
				Levels.GetLevelInfo(GameType.CampaignNormal, i, out levelInfo);
				medal = (i < campaign.Count ? campaign[i].Medal : false);
				// The cash shown is the amount banked on the previous level; i - 1 is always below
				// campaign.Count because the loop bound never lets i exceed campaign.Count.
				int bankedCash = campaign[i - 1].Cash;
				int extraHealth = TDGame.Instance.Player.GetAdditionalHealth(GameType.CampaignNormal, i);
				_campaignMenu.Items[i].Popup = new CampaignMenuPopup(labelPosition, i + 1, ref levelInfo, lastLevel.TargetBank, bankedCash, extraHealth, medal);
				_campaignMenu.Items[i].SetTag(medal ? medalTexture : null, ref medalOffset);
			}
			
			//Go to the next playable campaign level
			_campaignMenu.ScrollToIndex(Math.Min(TDGame.Instance.Player.LastPlayedCampaignLevel, Levels.LevelCount(GameType.CampaignNormal) - 1));

			// These levels haven't been played yet
			Color greyColor = new Color(18, 41, 57);
			// Every remaining item is disabled and greyed out but still gets a popup with its
			// level info and the previous level's target. With no records the first loop does
			// nothing and this one starts at index 1, leaving only level 1 open; levelInfo carries
			// over from the earlier loop, so lastLevel is right across the boundary.
			for (int i = Math.Min(campaign.Count + 1, Levels.LevelCount(GameType.CampaignNormal)); i < _campaignMenu.Items.Count; ++i)
			{
				LevelInfo lastLevel = levelInfo;
				Levels.GetLevelInfo(GameType.CampaignNormal, i, out levelInfo);
				_campaignMenu.Items[i].Popup = new CampaignMenuPopup(labelPosition, i + 1, ref levelInfo, lastLevel.TargetBank, 0, 0, false);
				_campaignMenu.Items[i].IsDisabled = true;
				_campaignMenu.Items[i].TextColor = greyColor;
				_campaignMenu.Items[i].SetTag(null, ref medalOffset);
			}

			// Set up eternal levels
			campaign = TDGame.Instance.Player[GameType.EternalNormal];
			Color outline;
			Colors.TitleTextColor(out outline);
			Color highlight;
			Colors.TitleHighlightTextColor(out highlight);
			// The eternal items are rebuilt from scratch on every call, so repeated calls never
			// stack duplicate items.
			_eternalMenu.Items.Clear();
			// Runs to campaign.Count inclusive, giving one item per recorded eternal level plus
			// one for the next: 2 records produce "Eternal 1" to "Eternal 3", and only the first
			// two can carry a medal.
			for (int i = 0; i <= campaign.Count; ++i)
			{
				string levelString = string.Format("Eternal {0}", i + 1);
				MenuItem levelItem = new MenuItem(levelString,
				Vector2.Zero,
				_menuItemBackground, _menuItemHighlight, _menuItemLocked, _menuItemFont,
				outline, highlight);
				if (i < campaign.Count && campaign[i].Medal)
				{
					levelItem.SetTag(medalTexture, ref medalOffset);
				}
				_eternalMenu.Items.Add(levelItem);
			}
			Vector2 menuCenter = Vector2.Zero;
			menuCenter.X = _center.X;
			menuCenter.Y = _center.Y + 40;
			// Items are centred 40 pixels below the screen centre before the arrows are added and
			// centred, so the arrows follow the final item layout.
			_eternalMenu.CenterItems(ref menuCenter, 0, ref _menuItemTextOffset);

			// Add the menu arrow buttons
			_eternalMenu.PreviousArrow = new MenuItem("Previous", Vector2.Zero, upArrow, null, upArrowHighlighted, null);
			_eternalMenu.NextArrow = new MenuItem("Next", Vector2.Zero, downArrow, null, downArrowHighlighted, null);
			_eternalMenu.CenterArrows(5);
		}

		/// <summary>
		/// Runs once per frame: refreshes presence, pause and trial-mode state, advances the
		/// background layers, then either waits on a pending player load or lets the current
		/// window's menu handle input. A window change waits for the active menu's Fading to reach
		/// None, so a choice made during a fade is acted on once the fade has finished.
		/// </summary>
		public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			try
			{
				// Let people see that they are playing the game
				SignedInGamer gamer;
				// Sets every signed-in gamer's presence to AtMenu on each frame this screen
				// updates.
				foreach (SignedInGamer g in Gamer.SignedInGamers)
				{
					g.Presence.PresenceMode = GamerPresenceMode.AtMenu;
				}
				
				// Unpause the game if it's been paused.
				TDGame.Instance.Paused = false;

				// Make sure the menu reflects the Trial mode flag
				UpdateTrialModeInfo();

				TimeSpan time = gameTime.TotalGameTime;
				TimeSpan elapsed = gameTime.ElapsedGameTime;
				
				// Backgrounds advance before the loading check, so they keep moving while a
				// load-save screen is showing.
				_backgroundOverlay.Update(ref time, ref elapsed);
				_hexBackground.Update(ref time, ref elapsed);
				_hexBackgroundBlur.Update(ref time, ref elapsed);
				
				// If the user has attached or removed a controller the load save will show.
				if (TDGame.Instance.PlayerWrapper.IsLoading)
				{
					// IsLoading stays true across many frames, so the null check makes sure the
					// load-save screen is created and added only once per load; no menu is updated
					// until loading ends.
					if (_loadSaveScreen == null)
					{
						Vector2 loadPosition = new Vector2(_center.X, TDGame.Instance.SafeArea.Bottom - 50);
						_loadSaveScreen = new LoadSaveScreen("Loading", ref loadPosition, Justification.Center);
						
						// When the screen is closed we need to reload all the player data.
						base.ScreenManager.AddScreen(_loadSaveScreen);
					}
				}
				else
				{
					// Clearing the reference before reloading means the stats reload on exactly
					// one frame after each load.
					if (_loadSaveScreen != null) // If the loadsave screen is gone then we need to reload the player stats
					{
						_loadSaveScreen = null;
						LoadPlayerStats();
					}
					switch (_currentWindow)
					{
						case WindowType.ControllerSelect:
							{
								// ControllerSelect -- Nothing happens/get out of game until a controller is selected.
								_controllerSelectMenu.Update(ref time, ref elapsed);

								// The window changes only once an item is selected and the menu
								// has finished fading; the main menu's alpha is reset to fully
								// opaque before it fades in.
								if (_controllerSelectMenu.SelectedItem != null && _controllerSelectMenu.Fading == Fading.None)
								{
									_currentWindow = WindowType.Main;
									_mainMenu.AlphaColor = Color.White.ToVector4();
									_mainMenu.FadeIn(!_showMouseCursor);
								}
							}
							break;

						case WindowType.Main:
							// Update main menu
							{
								_mainMenu.Update(ref time, ref elapsed);

								if (_mainMenu.SelectedItem != null && _mainMenu.Fading == Fading.None)
								{
									// Cases match item Name strings, including "Purchase Game",
									// which exists only while UpdateTrialModeInfo has inserted it;
									// a name with no case falls to default, which makes the main
									// menu active again.
									switch (_mainMenu.SelectedItem.Name)
									{
										case "Play":
											// Play -- Choose Campaign, Eternal, or Puzzle
											_currentWindow = WindowType.GameTypes;
											_gameTypesMenu.FadeIn(!_showMouseCursor);
											break;

										case "Instructions":
											// Show instructions
											_currentWindow = WindowType.Instructions;
											_instructionsMenu.FadeIn(!_showMouseCursor);
											break;

										case "Options":
											// Show the options menu.
											_currentWindow = WindowType.Options;
											// A fresh options screen is added for each visit;
											// while _currentWindow is Options neither switch here
											// handles it, so this screen draws only its
											// backgrounds until OptionsScreen_Closed returns to
											// Main.
											_options = new OptionsScreen(false, false);
											_options.Closed += OptionsScreen_Closed;
											_options.DataReset += OptionsScreen_DataReset;
											ScreenManager.AddScreen(_options);
											break;

										case "Credits":
											TDGame.Instance.GameType = GameType.CampaignNormal;
											// Credits start from campaign level 30; game type and
											// level are set before GameState changes so that both
											// are in place when the state switches.
											TDGame.Instance.GameLevel = 30; // Start at the end of the game.
											GameState = NortaZo.Graphics.GameState.Credits;
											break;

										case "Purchase Game":
											// Start the purchase process
											if (Guide.IsTrialMode && TDGame.Instance.ActivePlayer.HasValue)
											{
												// Looks up the gamer signed in on the active
												// player's index; a null entry means nobody is
												// signed in there, so the sign-in guide is opened
												// instead.
												gamer = Gamer.SignedInGamers[TDGame.Instance.ActivePlayer.Value];
												if (gamer != null)
												{
													if (gamer.IsSignedInToLive)
													{
														Guide.ShowMarketplace(TDGame.Instance.ActivePlayer.Value);
													}
													else
													{
														MessageBoxScreen newMB = new MessageBoxScreen(
															string.Format("{0} must be signed into Xbox Live\nto purchase this game.", gamer.Gamertag),
															null, true);
														ScreenManager.AddScreen(newMB);
													}
												}
												else
												{
													Guide.ShowSignIn(1, false);
												}
												// The main menu is faded back in after every
												// purchase outcome, because the window stays Main
												// and the selection is cleared below.
												_mainMenu.FadeIn(!_showMouseCursor);
											}
											break;

										case "Quit Game":
											// Quit
											MessageBoxScreen messageBox = new MessageBoxScreen("Are you sure you want to quit?", null);
											messageBox.Accepted += ExitGame_Accepted;
											messageBox.Cancelled += ExitGame_Cancelled;
											base.ScreenManager.AddScreen(messageBox);
											break;

										default:
											ActiveMenu = _mainMenu;
											break;
									}

									// Clearing the selection keeps the same choice from being
									// handled again on the next frame.
									_mainMenu.ClearSelection();
								}

								// Handle XBox debugging to quit the app
								KeyboardState state = Keyboard.GetState();
								// Exits once per key press, because the current keyboard state
								// must show Escape down and the previous one must show it up.
								if (XInputHelper.CurrentKeyState.IsKeyDown(Keys.Escape) && XInputHelper.PreviousKeyState.IsKeyUp(Keys.Escape))
								{
									TDGame.Instance.Exit();
								}
							}
							break;

						case WindowType.GameTypes:
							// Update game types menu
							{
								// GoBack is checked before Update, so once the fade has finished a
								// back request returns to Main without the menu handling input on
								// that frame; the other submenus follow the same order.
								if (_gameTypesMenu.GoBack && _gameTypesMenu.Fading == Fading.None)
								{
									_gameTypesMenu.ClearSelection();
									_currentWindow = WindowType.Main;
									_mainMenu.FadeIn(!_showMouseCursor);
								}
								else
								{
									_gameTypesMenu.Update(ref time, ref elapsed);

									if (_gameTypesMenu.SelectedItem != null && _gameTypesMenu.Fading == Fading.None)
									{
										switch (_gameTypesMenu.SelectedItem.Name)
										{
											case "Campaign":
												_currentWindow = WindowType.Campaign;
												_campaignMenu.FadeIn(!_showMouseCursor);
												break;

											case "Eternal":
												_currentWindow = WindowType.Eternal;
												_eternalMenu.FadeIn(!_showMouseCursor);
												break;

											case "Puzzle":
												_currentWindow = WindowType.Puzzle;
												_puzzleMenu.FadeIn(!_showMouseCursor);
												break;

											case "Tutorial":
												// Tutorial and Trial Level both start at level 0 and
												// move this screen to Loading; Trial Level is
												// present only while UpdateTrialModeInfo has
												// inserted it.
												TDGame.Instance.GameType = GameType.Tutorial;
												TDGame.Instance.GameLevel = 0;
												GameState = NortaZo.Graphics.GameState.Loading;
												break;

											case "Trial Level":
                                                TDGame.Instance.GameType = GameType.Trial;
                                                TDGame.Instance.GameLevel = 0;
												GameState = NortaZo.Graphics.GameState.Loading;
												break;
										}
										_gameTypesMenu.ClearSelection();
									}
								}
							}
							break;

						case WindowType.Campaign:
							// Update campaign menu
							{
								if (_campaignMenu.GoBack && _campaignMenu.Fading == Fading.None)
								{
									_campaignMenu.ClearSelection();
									_currentWindow = WindowType.GameTypes;
									_gameTypesMenu.FadeIn(!_showMouseCursor);
								}
								else
								{
									_campaignMenu.Update(ref time, ref elapsed);

									if (_campaignMenu.SelectedItem != null && _campaignMenu.Fading == Fading.None)
									{
										TDGame.Instance.GameType = GameType.CampaignNormal;
										int nextLevel;
										// Campaign item Names are bare level numbers, so "7"
										// parses to 7 and GameLevel becomes 6; if parsing fails
										// GameLevel keeps its old value and Loading still starts.
										if (Int32.TryParse(_campaignMenu.SelectedItem.Name, out nextLevel))
										{
											TDGame.Instance.GameLevel = nextLevel - 1;
										}
										GameState = NortaZo.Graphics.GameState.Loading;
									}
								}
							}
							break;

						case WindowType.Eternal:
							// Update eternal menu
							{
								if (_eternalMenu.GoBack && _eternalMenu.Fading == Fading.None)
								{
									_eternalMenu.ClearSelection();
									_currentWindow = WindowType.GameTypes;
									_gameTypesMenu.FadeIn(!_showMouseCursor);
								}
								else
								{
									_eternalMenu.Update(ref time, ref elapsed);

									if (_eternalMenu.SelectedItem != null && _eternalMenu.Fading == Fading.None)
									{
										TDGame.Instance.GameType = GameType.EternalNormal;
										int nextLevel;
										// Eternal item Names are "Eternal N", and Substring(8)
										// drops the eight characters of "Eternal " so "Eternal 12"
										// parses to 12 and GameLevel becomes 11.
										if (Int32.TryParse(_eternalMenu.SelectedItem.Name.Substring(8), out nextLevel))
										{
											TDGame.Instance.GameLevel = nextLevel - 1;
										}
										GameState = NortaZo.Graphics.GameState.Loading;
									}
								}
							}
							break;

						case WindowType.Instructions:
							// Update instructions menu
							{
								if (_instructionsMenu.GoBack && _instructionsMenu.Fading == Fading.None)
								{
									_instructionsMenu.ClearSelection();
									_currentWindow = WindowType.Main;
									_mainMenu.FadeIn(!_showMouseCursor);
								}
								else
								{
									_instructionsMenu.Update(ref time, ref elapsed);

									// Each entry switches to its own instructions window and fades
									// that screen in; the selection is cleared whichever entry was
									// chosen.
									if (_instructionsMenu.SelectedItem != null && _instructionsMenu.Fading == Fading.None)
									{
										switch (_instructionsMenu.SelectedItem.Name)
										{
											case "Controls":
												_currentWindow = WindowType.InstructionsControls;
												_instructionsControls.FadeIn();
												break;

											case "Basics":
												_currentWindow = WindowType.InstructionsBasics;
												_instructionsBasics.FadeIn();
												break;

											case "Game Types":
												_currentWindow = WindowType.InstructionsGameTypes;
												_instructionsGameTypes.FadeIn();
												break;

											case "Towers":
												_currentWindow = WindowType.InstructionsTowers;
												_instructionsTowers.FadeIn();
												break;

											case "Particles":
												_currentWindow = WindowType.InstructionsParticles;
												_instructionsParticles.FadeIn();
												break;

											case "Grid Tiles":
												_currentWindow = WindowType.InstructionsGridTiles;
												_instructionsGridTiles.FadeIn();
												break;
										}
										_instructionsMenu.ClearSelection();
									}
								}
							}
							break;

						case WindowType.InstructionsControls:
							// Update instructions (Controls)
							{
								_instructionsControls.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

								// When the player has finished with the pages and the fade is
								// done, the screen goes back to page 0 and to Unloaded, so the
								// next visit starts at the first page instead of returning at
								// once; the other instruction windows repeat this pattern.
								if (_instructionsControls.GameState == NortaZo.Graphics.GameState.Completed && _instructionsControls.Fading == Fading.None)
								{
									_instructionsControls.CurrentPage = 0;
									_instructionsControls.GameState = NortaZo.Graphics.GameState.Unloaded;
									_currentWindow = WindowType.Instructions;
									_instructionsMenu.FadeIn(!_showMouseCursor);
								}
							}
							break;

						case WindowType.InstructionsBasics:
							// Update instructions (Basics)
							{
								_instructionsBasics.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

								if (_instructionsBasics.GameState == NortaZo.Graphics.GameState.Completed && _instructionsBasics.Fading == Fading.None)
								{
									_instructionsBasics.CurrentPage = 0;
									_instructionsBasics.GameState = NortaZo.Graphics.GameState.Unloaded;
									_currentWindow = WindowType.Instructions;
									_instructionsMenu.FadeIn(!_showMouseCursor);
								}
							}
							break;

						case WindowType.InstructionsGameTypes:
							// Update instructions (game types)
							{
								_instructionsGameTypes.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

								if (_instructionsGameTypes.GameState == NortaZo.Graphics.GameState.Completed && _instructionsGameTypes.Fading == Fading.None)
								{
									_instructionsGameTypes.CurrentPage = 0;
									_instructionsGameTypes.GameState = NortaZo.Graphics.GameState.Unloaded;
									_currentWindow = WindowType.Instructions;
									_instructionsMenu.FadeIn(!_showMouseCursor);
								}
							}
							break;

						case WindowType.InstructionsTowers:
							// Update instructions (Towers)
							{
								_instructionsTowers.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

								if (_instructionsTowers.GameState == NortaZo.Graphics.GameState.Completed && _instructionsTowers.Fading == Fading.None)
								{
									_instructionsTowers.CurrentPage = 0;
									_instructionsTowers.GameState = NortaZo.Graphics.GameState.Unloaded;
									_currentWindow = WindowType.Instructions;
									_instructionsMenu.FadeIn(!_showMouseCursor);
								}
							}
							break;

						case WindowType.InstructionsParticles:
							// Update instructions (Particles)
							{
								_instructionsParticles.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

								if (_instructionsParticles.GameState == NortaZo.Graphics.GameState.Completed && _instructionsParticles.Fading == Fading.None)
								{
									_instructionsParticles.CurrentPage = 0;
									_instructionsParticles.GameState = NortaZo.Graphics.GameState.Unloaded;
									_currentWindow = WindowType.Instructions;
									_instructionsMenu.FadeIn(!_showMouseCursor);
								}
							}
							break;

						case WindowType.InstructionsGridTiles:
							// Update instructions (Grid Tiles)
							{
								_instructionsGridTiles.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

								if (_instructionsGridTiles.GameState == NortaZo.Graphics.GameState.Completed && _instructionsGridTiles.Fading == Fading.None)
								{
									_instructionsGridTiles.CurrentPage = 0;
									_instructionsGridTiles.GameState = NortaZo.Graphics.GameState.Unloaded;
									_currentWindow = WindowType.Instructions;
									_instructionsMenu.FadeIn(!_showMouseCursor);
								}
							}
							break;
					}
				}
				// The base update runs every frame, including while a load is pending.
				base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}
    
        #region Local Methods
        
        /// <summary>
        /// Called every frame, so it must be idempotent: it inserts Purchase Game and Trial Level
        /// only when they are missing, and removes them only when they are present and trial mode
        /// has ended. Each insertion or removal changes the item count, so the affected menu is
        /// recentred on the same point LoadContent used.
        /// </summary>
        private void UpdateTrialModeInfo()
        {
            MenuItem purchaseMenuItem = _mainMenu.Items.FirstOrDefault(i => i.Name == "Purchase Game");
			MenuItem trialMenuItem = _gameTypesMenu.Items.FirstOrDefault(i => i.Name == "Trial Level");
			Vector2 temp = Vector2.Zero;
            if (Guide.IsTrialMode)
            {
                // Make sure we have in trial mode menus
                Color unavailableTextColor = new Color(8, 53, 83);
                Color unavailableBGColor = new Color(18, 41, 57);
                Color highlight = new Color(98, 194, 255);

                int insertPos;
                MenuItem quitMenuItem;
                if (purchaseMenuItem == null)
                {
                    quitMenuItem = _mainMenu.Items.FirstOrDefault(i => i.Name == "Quit Game");
                    // The insert index is one below Quit Game's: with Play, Instructions, Options,
                    // Credits and Quit Game, Quit is at index 4, so Purchase Game goes to index 3,
                    // between Options and Credits.
                    insertPos = _mainMenu.Items.IndexOf(quitMenuItem) - 1;
                    _mainMenu.Items.Insert(insertPos, new MenuItem("Purchase Game", Vector2.Zero,
				      _menuItemBackground, _menuItemHighlight, _menuItemLocked, _menuItemFont, unavailableTextColor, highlight));
                    temp.X = _center.X;
			        temp.Y = _center.Y + 59;
			        _mainMenu.CenterItems(ref temp, 0, ref _menuItemTextOffset); 
                }
				if (trialMenuItem == null)
				{
					trialMenuItem = new MenuItem("Trial Level", Vector2.Zero,
					  _menuItemBackground, _menuItemHighlight, _menuItemLocked, _menuItemFont, unavailableTextColor, highlight);
					// Trial Level goes first in the game types menu and gets a popup offset to its
					// left.
					_gameTypesMenu.Items.Insert(0, trialMenuItem);
                    temp.X = _center.X;
			        temp.Y = _center.Y + 30;
			        _gameTypesMenu.CenterItems(ref temp, 0, ref _menuItemTextOffset); 

					// Wire up the popup
					trialMenuItem.Popup = new MenuPopup(PositionType.Relative, trialMenuItem,
						new Vector2(-301, trialMenuItem.BackgroundTexture.Height - 33),
						"menu_gametype_popup_trial", true);
				}

                // In trial mode Campaign and Eternal are disabled and recoloured on every frame;
                // FirstOrDefault finds them because LoadContent always adds both.
                MenuItem menuItem = _gameTypesMenu.Items.FirstOrDefault(i => i.Name == "Campaign");
                menuItem.IsDisabled = true;
                menuItem.TextColor = unavailableBGColor;
                menuItem = _gameTypesMenu.Items.FirstOrDefault(i => i.Name == "Eternal");
                menuItem.IsDisabled = true;
                menuItem.TextColor = unavailableBGColor;
            }
            else if (!Guide.IsTrialMode && purchaseMenuItem != null)
            {
                Color availableColor = new Color(8, 53, 83);
                if (purchaseMenuItem != null)
                {
                    // This branch runs only while Purchase Game is still present, so it happens on
                    // the first frame after trial mode ends: it removes both trial items,
                    // recentres the menus and re-enables Campaign and Eternal.
                    _mainMenu.Items.RemoveAt(_mainMenu.Items.IndexOf(purchaseMenuItem));
					temp.X = _center.X;
					temp.Y = _center.Y + 59;
					_mainMenu.CenterItems(ref temp, 0, ref _menuItemTextOffset); 
				}
				if (trialMenuItem != null)
				{
					_gameTypesMenu.Items.RemoveAt(_gameTypesMenu.Items.IndexOf(trialMenuItem));
					temp.X = _center.X;
					temp.Y = _center.Y + 30;
					_gameTypesMenu.CenterItems(ref temp, 0, ref _menuItemTextOffset); 
				}

                MenuItem menuItem = _gameTypesMenu.Items.FirstOrDefault(i => i.Name == "Campaign");
                menuItem.IsDisabled = false;
                menuItem.TextColor = availableColor;
                menuItem = _gameTypesMenu.Items.FirstOrDefault(i => i.Name == "Eternal");
                menuItem.IsDisabled = false;
                menuItem.TextColor = availableColor;

                _gameTypesMenu.Items.FirstOrDefault(i => i.Name == "Campaign").IsDisabled = false;
                _gameTypesMenu.Items.FirstOrDefault(i => i.Name == "Eternal").IsDisabled = false;
            }
        }
        /// <summary>
        /// The options screen raises Closed when it finishes; this handler is the only code here
        /// that moves _currentWindow out of Options.
        /// </summary>
        private void OptionsScreen_Closed(GameScreen screen)
        {
            _currentWindow = WindowType.Main;
            _mainMenu.FadeIn(!_showMouseCursor);
        }
		/// <summary>
		/// A data reset changes the saved records, so campaign popups, locks and eternal items are
		/// rebuilt from them.
		/// </summary>
		private void OptionsScreen_DataReset(object sender, PlayerIndexEventArgs e)
		{
			LoadPlayerStats();
		}

		private void BadPlayer_Accepted(object sender, PlayerIndexEventArgs e)
		{
			_mainMenu.FadeIn(!_showMouseCursor);
		}
		
		/// <summary>
		/// The window is still Main when the quit box is cancelled, so only the fade-in is needed.
		/// </summary>
		private void ExitGame_Cancelled(object sender, PlayerIndexEventArgs e)
		{
			_mainMenu.FadeIn(!_showMouseCursor);
		}
   
		private void ExitGame_Accepted(object sender, PlayerIndexEventArgs e)
		{
			TDGame.Instance.Exit();
		}
		
        #endregion

        #region Rendering
		
		/// <summary>
		/// Draws inside one SpriteBatch pass: the stretched background, the overlay and both hex
		/// layers first, then whatever _currentWindow selects on top. Menu windows also draw the
		/// button strip tinted with the menu's own AlphaColor, so the strip fades together with the
		/// menu.
		/// </summary>
		public override void Draw(GameTime gameTime)
		{
			// Start game drawing by enabling the spritebatch.
			GraphicsManager.Instance.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.None);
			GraphicsDevice device = GraphicsManager.Instance.GraphicsDevice;
			// These render states are set after Begin; with SpriteSortMode.Immediate each sprite
			// is submitted as it is drawn, so the settings apply to the draws that follow.
			RenderState rs = device.RenderState;
			rs.DepthBufferWriteEnable = false;
			rs.AlphaBlendEnable = true;
			rs.DepthBufferEnable = false;
			rs.SourceBlend = Blend.One;
			rs.DestinationBlend = Blend.Zero;
			rs.CullMode = CullMode.CullCounterClockwiseFace;
			rs.PointSpriteEnable = false;
			rs.PointSizeMax = 64.0f;
			rs.AlphaBlendOperation = BlendFunction.Add;
			rs.AlphaTestEnable = false;
			rs.AlphaFunction = CompareFunction.Always;
			// The background texture is stretched over the whole viewport.
			GraphicsManager.Instance.SpriteBatch.Draw(_background, new Rectangle(0, 0, device.Viewport.Width, device.Viewport.Height), Color.White);
			
			// Draw background overlay.
			_backgroundOverlay.Render();
			
			// Draw the various background layers
			_hexBackgroundBlur.Render();
			// Draw order sets the layering: the blurred strip is drawn first and so sits under the
			// sharp one.
			_hexBackground.Render();

			Color alphaColor;
			switch (_currentWindow)
			{
				case WindowType.ControllerSelect:
					_controllerSelectMenu.Render();

					// In case the user needs to go between pages mid-transition, we force it to be full color.
					alphaColor = _controllerSelectMenu.Fading == Fading.Out ? Color.White : new Color(_controllerSelectMenu.AlphaColor);
					GraphicsManager.Instance.SpriteBatch.Draw(_title, _titlePosition, alphaColor);
					break;

				case WindowType.Main:
					_mainMenu.Render();

					// In case the user needs to go between pages mid-transition, we force it to be full color.
					alphaColor = _mainMenu.Fading == Fading.In ? Color.White : new Color(_mainMenu.AlphaColor);
					GraphicsManager.Instance.SpriteBatch.Draw(_title, _titlePosition, alphaColor);
					// On the main menu only a 107 by 33 region of the button strip is drawn, 33
					// pixels lower; the other menu windows draw the whole strip at
					// _buttonPosition.
					GraphicsManager.Instance.SpriteBatch.Draw(_buttons, new Vector2(_buttonPosition.X, _buttonPosition.Y + 33), new Rectangle(0, 0, 107, 33), alphaColor);
					break;

				case WindowType.GameTypes:
					_gameTypesMenu.Render();
					GraphicsManager.Instance.SpriteBatch.Draw(_buttons, _buttonPosition, new Color(_gameTypesMenu.AlphaColor));
					break;

				case WindowType.Campaign:
					_campaignMenu.Render();
					GraphicsManager.Instance.SpriteBatch.Draw(_buttons, _buttonPosition, new Color(_campaignMenu.AlphaColor));
					break;

				case WindowType.Eternal:
					_eternalMenu.Render();
					GraphicsManager.Instance.SpriteBatch.Draw(_buttons, _buttonPosition, new Color(_eternalMenu.AlphaColor));
					break;

				case WindowType.Puzzle:
					_puzzleMenu.Render();
					GraphicsManager.Instance.SpriteBatch.Draw(_buttons, _buttonPosition, new Color(_puzzleMenu.AlphaColor));
					break;

				case WindowType.Instructions:
					_instructionsMenu.Render();
					GraphicsManager.Instance.SpriteBatch.Draw(_buttons, _buttonPosition, new Color(_instructionsMenu.AlphaColor));
					break;

				case WindowType.InstructionsControls:
					// Instruction windows draw only their instructions screen over the
					// backgrounds, with no title or button strip.
					_instructionsControls.Draw(gameTime);
					break;

				case WindowType.InstructionsBasics:
					_instructionsBasics.Draw(gameTime);
					break;

				case WindowType.InstructionsGameTypes:
					_instructionsGameTypes.Draw(gameTime);
					break;
				
				case WindowType.InstructionsTowers:
					_instructionsTowers.Draw(gameTime);
					break;

				case WindowType.InstructionsParticles:
					_instructionsParticles.Draw(gameTime);
					break;

				case WindowType.InstructionsGridTiles:
					_instructionsGridTiles.Draw(gameTime);
					break;
			}
			
			// Depth writes, switched off at the start of Draw, are switched back on before the
			// batch ends.
			device.RenderState.DepthBufferWriteEnable = true;

			GraphicsManager.Instance.SpriteBatch.End();
			base.Draw(gameTime);
		}
		
		#endregion
		#endregion

		#region Protected/Private Methods

		/// <summary>
		/// Disposes each owned menu and background once, guarded by _isDisposed, and nulls their
		/// references; _background and _title are only dropped, not disposed. base.Dispose runs on
		/// every call, and the flag is set after it.
		/// </summary>
		protected override void Dispose(bool all)
		{
			if (!_isDisposed)
			{
				// Don't leave any dangling references
				if (_controllerSelectMenu != null)
				{
					_controllerSelectMenu.Dispose();
					_controllerSelectMenu = null;
				}
				if(_mainMenu != null)
				{
					_mainMenu.Dispose();
					_mainMenu = null;
				}
				if(_gameTypesMenu != null)
				{
					_gameTypesMenu.Dispose();
					_gameTypesMenu = null;
				}
				if (_campaignMenu != null)
				{
					_campaignMenu.Dispose();
					_campaignMenu = null;
				}
				if (_eternalMenu != null)
				{
					_eternalMenu.Dispose();
					_eternalMenu = null;
				}
				if (_puzzleMenu != null)
				{
					_puzzleMenu.Dispose();
					_puzzleMenu = null;
				}
				if (_instructionsMenu != null)
				{
					_instructionsMenu.Dispose();
					_instructionsMenu = null;
				}
				if (_loadSaveScreen != null)
				{
					// The load-save screen was handed to the ScreenManager, so here only the
					// reference is dropped.
					_loadSaveScreen = null;
				}
				if (_hexBackground != null)
				{
					_hexBackground.Dispose();
					_hexBackground = null;
				}
				if (_hexBackgroundBlur != null)
				{
					_hexBackgroundBlur.Dispose();
					_hexBackgroundBlur = null;
				}
				if (_backgroundOverlay != null)
				{
					_backgroundOverlay.Dispose();
					_backgroundOverlay = null;
				}
				if (_background != null)
				{
					_background = null;
				}
				if (_title != null)
				{
					_title = null;
				}
			}
			base.Dispose(all);
			_isDisposed = true;
		}

		public override void Dispose()
		{
			// Runs the full cleanup and tells the garbage collector that no finalizer call is
			// needed for this object.
			Dispose(true);
			GC.SuppressFinalize(this);
		}

        #endregion

	}
}
