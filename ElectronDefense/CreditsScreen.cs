/*
 * Shows a slideshow of credit images over a fixed background and ends the screen after the last
 * image or when Start is pressed. A Fader fades each image in, holds it, and fades it out.
 * LoadContent builds the queue of images, putting two extra leading images in front when
 * showVictory is set. Each time the fader enters its fading-in state, Update drops the head of the
 * queue and picks the next hold time from _currentIndex. CurrentCredit is always the head of the
 * list, so the list itself serves as the playback position. Draw tints the current image with the
 * fader's color at the centered position computed when that image became current.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using NortaZo.Graphics;
using NortaZo.Core;

namespace TD
{
  public class CreditsScreen : GameScreen
  {
    /// <summary>
    /// The head of this list is the image being shown, and Update removes images from the front.
    /// </summary>
    private List<Texture2D> _credits = new List<Texture2D>();
    /// <summary>
    /// This tracks the number in the asset name of the current head: 3 matches credits_03 when
    /// there is no victory, and LoadContent sets it to 1 for credits_01.
    /// </summary>
    private Int32 _currentIndex = 3;
    private Texture2D _background;
    private Vector2 _currentPosition = Vector2.Zero;
    private Vector2 _center = Vector2.Zero;
    private bool _showVictory = true;
    private Cursor _cursor;
    private Fader _fader;
    
    public Texture2D CurrentCredit
    {
      get
      {
        if (_credits.Count <= 0)
        {
          return null;
        }
        return _credits[0];
      }
    }
    
    public CreditsScreen(bool showVictory) : base(TDGame.Instance.Camera)
    {
      _showVictory = showVictory;
      
	    // Every signed-in gamer's presence is set to in-menus while the credits run.
	    foreach (SignedInGamer gamer in Gamer.SignedInGamers)
	    {
	      gamer.Presence.PresenceMode = GamerPresenceMode.InGameplayMenus;
	    }

      TransitionOnTime = new TimeSpan(0, 0, 1);
      TransitionOffTime = new TimeSpan(0, 0, 1);
    }
    
    public override void LoadContent()
    {
      base.LoadContent();
      
      _background = GraphicsManager.Instance.Content.Load<Texture2D>(@"textures\credits\credits_background");
      _cursor = new Cursor(TDGame.Instance, TDGame.Instance.Camera);
      
      // With victory, credits_01 and credits_02 are queued ahead of the shared images, and the
      // index starts at 1 to match.
      if (_showVictory)
      {
        _currentIndex = 1;
        _credits.Add(GraphicsManager.Instance.Content.Load<Texture2D>(@"textures\credits\credits_01"));
        _credits.Add(GraphicsManager.Instance.Content.Load<Texture2D>(@"textures\credits\credits_02"));
      }
      _credits.Add(GraphicsManager.Instance.Content.Load<Texture2D>(@"textures\credits\credits_03"));
      _credits.Add(GraphicsManager.Instance.Content.Load<Texture2D>(@"textures\credits\credits_04"));
      _credits.Add(GraphicsManager.Instance.Content.Load<Texture2D>(@"textures\credits\credits_05"));
      _credits.Add(GraphicsManager.Instance.Content.Load<Texture2D>(@"textures\credits\credits_06"));
      _credits.Add(GraphicsManager.Instance.Content.Load<Texture2D>(@"textures\credits\credits_07"));
      
      // Integer division gives the viewport center; for an 800x600 viewport it is (400, 300).
      _center = new Vector2(ScreenManager.Game.GraphicsDevice.Viewport.Width / 2,
                            ScreenManager.Game.GraphicsDevice.Viewport.Height / 2);
      
      Vector2 bottomLeft = new Vector2(TDGame.Instance.SafeArea.Center.X / 2, TDGame.Instance.SafeArea.Bottom);
      ScreenToWorld(ref bottomLeft);
     
      Vector2 bottomRight = new Vector2(TDGame.Instance.SafeArea.Center.X + TDGame.Instance.SafeArea.Center.X / 2, TDGame.Instance.SafeArea.Bottom);
      ScreenToWorld(ref bottomRight);
      
      TimeSpan fadeInTime = new TimeSpan(0, 0, 0, 1, 0);
      TimeSpan onTime;
      if (_showVictory)
      {
        onTime = new TimeSpan(0, 0, 3);
      }
      else
      {
        onTime = new TimeSpan(0, 0, 6);
      }
      TimeSpan fadeOutTime = new TimeSpan(0, 0, 0, 1, 0);
      // onTime applies only to the first image (3 s with victory, 6 s without); every later image
      // gets its hold time from the switch in Update.
      _fader = new Fader(onTime, fadeOutTime, fadeInTime, Color.White, false, true);
      
      if (CurrentCredit != null)
      {
        // The image's top-left corner is offset by half its size, so a 400x200 image at center
        // (400, 300) is drawn at (200, 200).
        _currentPosition = new Vector2(_center.X - (CurrentCredit.Width / 2),
                                       _center.Y - (CurrentCredit.Height / 2));
      }
    }

    public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
    {
      base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
      
      _fader.Update(gameTime);
      
      // StateJustChanged limits this block to the single frame the fade-in begins, so exactly one
      // image is dropped per cycle.
      if (_fader.FadeState == FadeState.FadingIn && _fader.StateJustChanged)
      {
        if (_credits.Count > 0)
        {
          _credits.RemoveAt(0);
          ++_currentIndex;
        }
        // Without victory, the first removal leaves credits_04 at index 4 with a 5 s hold. Later
        // holds are 6 s for index 5, 10 s for index 6 and 6 s for index 7.
        switch (_currentIndex)
        {
          case 1: _fader.OnTime = new TimeSpan(0, 0, 4); break;
          case 4: _fader.OnTime = new TimeSpan(0, 0, 5); break;
          case 6: _fader.OnTime = new TimeSpan(0, 0, 10); break;
          default: _fader.OnTime = new TimeSpan(0, 0, 6); break;
        }
        
        // Once the last image has been removed the queue is empty, and the screen begins exiting
        // instead of repositioning.
        if (CurrentCredit == null)
        {
          GameState = GameState.Exiting;
        }
        else
        {
          _currentPosition = new Vector2(_center.X - (CurrentCredit.Width / 2),
                                         _center.Y - (CurrentCredit.Height / 2));
        }
      }
      
      // Start ends the credits at once, whichever image is showing.
      if (XInputHelper.ActiveGamePad.StartPressed)
      {
        GameState = GameState.Exiting;
      }
      
      // The cursor takes its times by reference, so the GameTime values are copied into locals
      // first.
      TimeSpan totalTime = gameTime.TotalGameTime;
      TimeSpan elapsedTime = gameTime.ElapsedGameTime;
      _cursor.Update(ref totalTime, ref elapsedTime);
    }

    public override void Draw(GameTime gameTime)
    {
      // Everything is drawn inside one sprite batch, in this order: background, current credit,
      // cursor.
      GraphicsManager.Instance.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
      
      GraphicsManager.Instance.SpriteBatch.Draw(_background, Vector2.Zero, Color.White);
      if (CurrentCredit != null)
      {
        GraphicsManager.Instance.SpriteBatch.Draw(CurrentCredit, _currentPosition, _fader.Color);
      }
      _cursor.Render();
      
      GraphicsManager.Instance.SpriteBatch.End();
      
      base.Draw(gameTime);
    }
    
    /// <summary>
    /// A ray is cast from the camera through the screen point and intersected with the plane z = 0
    /// (normal +Z, distance 0). When the ray misses the plane, Vector3.Zero is returned.
    /// </summary>
    private Vector3 ScreenToWorld(ref Vector2 screenCoordinate)
    {
      Viewport viewport = GraphicsManager.Instance.GraphicsDevice.Viewport;
      Ray cursorRay;
      _camera.CalculateCursorRay(ref screenCoordinate, ref viewport, out cursorRay);
      float? intersection = cursorRay.Intersects(new Plane(0, 0, 1, 0));
      if (intersection != null)
      {
        return cursorRay.Position + (cursorRay.Direction * (float)intersection);
      }
      return Vector3.Zero;
    }
    
    /// <summary>
    /// Only references are dropped here; the textures came from the content manager, which owns
    /// them.
    /// </summary>
    protected override void Dispose(Boolean all)
    {
      if (!_isDisposed)
      {
        if (_background != null)
        {
          _background = null;
        }
        
        for (Int32 i = 0; i < _credits.Count; ++i)
        {
          if (_credits[i] != null)
          {
            _credits[i] = null;
          }
        }
      }
      base.Dispose(all);
      _isDisposed = true;
    }
  }
}
