/*
 * Tests three parts of the core library without a running game. The ArcBallCamera's screen
 * projection and cursor ray must agree. A HierarchicalSceneItem must hand a child shape the world
 * composed from its parent's scale and position. XInputHelper must turn mapped keyboard keys into
 * gamepad input whose presses fire only on the update where a button goes from up to down.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NortaZo.Core;
using Xunit;

namespace Tests
{
    public class CoreTests
    {
        // Records the world its scene node hands it when rendered.
        class RecordingShape : Shape
        {
            public Matrix RenderedWorld;

            public override void Render()
            {
                RenderedWorld = _world;
            }
        }

        [Fact]
        public void CursorRayFromProjectedPointPassesThroughIt()
        {
            // Placed as TDGame.ResetCamera and InGameScreen place it.
            ArcBallCamera camera = new ArcBallCamera(ArcBallCameraMode.Standard);
            camera.SetCamera(new Vector3(0, 0, 65), Vector3.Zero, Vector3.Up);
            camera.OrbitRight(-MathHelper.PiOver2);
            camera.Distance = 35;
            camera.OrbitUp(-0.6f);
            // The field of view works out to π/4 × 16/9 × 0.75 = π/3, about 60 degrees, with a
            // 16:9 aspect to match the 1280×720 viewport.
            camera.SetProjection(MathHelper.PiOver4 * 16f / 9f * 0.75f, 16f / 9f, 0.1f, 500f);
            Viewport viewport = new Viewport(0, 0, 1280, 720);

            Vector3 world = new Vector3(3, -2, 1);
            Vector2 screen = Vector2.Zero;
            camera.WorldToScreen(ref world, ref viewport, ref screen);
            Ray ray;
            camera.CalculateCursorRay(ref screen, ref viewport, out ray);

            // Treats Direction as unit length, so along is the distance down the ray and closest
            // is the point on it nearest the world point.
            float along = Vector3.Dot(world - ray.Position, ray.Direction);
            Vector3 closest = ray.Position + ray.Direction * along;
            // A positive distance puts the point in front of the ray's origin, not behind it.
            Assert.True(along > 0);
            Assert.True(Vector3.Distance(closest, world) < 1e-3f);
        }

        [Fact]
        public void ChildIsRenderedInItsParentsFrame()
        {
            Camera camera = new Camera();
            HierarchicalSceneItem parent = new HierarchicalSceneItem(camera);
            parent.Scale = new Vector3(2, 2, 2);
            parent.Position = new Vector3(10, 0, 0);
            RecordingShape shape = new RecordingShape();
            Vector3 position = new Vector3(1, 2, 3);
            parent.Add(new HierarchicalSceneItem(camera, shape, ref position));

            TimeSpan time = TimeSpan.Zero;
            parent.Update(ref time, ref time);
            parent.Render();

            // The child's (1, 2, 3) is scaled by 2 to (2, 4, 6), then moved by the parent's (10,
            // 0, 0) to (12, 4, 6), so scale applies before translation.
            Assert.Equal(new Vector3(12, 4, 6), shape.RenderedWorld.Translation);
        }

        [Fact]
        public void KeysActAsThePadAndPressesAreRisingEdges()
        {
            TD.Settings s = TD.Settings.Load("settings.xml");
            XInputHelper.SetKeyMap(s.Player1Start, s.Player1Back, s.Player1A, s.Player1B, s.Player1X, s.Player1Y,
                s.Player1ThumbstickLeft, s.Player1ThumbstickLeftXmin, s.Player1ThumbstickLeftXmax, s.Player1ThumbstickLeftYmin, s.Player1ThumbstickLeftYmax,
                s.Player1ThumbstickRight, s.Player1ThumbstickRightXmin, s.Player1ThumbstickRightXmax, s.Player1ThumbstickRightYmin, s.Player1ThumbstickRightYmax,
                s.Player1Left, s.Player1Right, s.Player1Down, s.Player1Up,
                s.Player1LeftTrigger, s.Player1RightTrigger, s.Player1LeftShoulder, s.Player1RightShoulder);
            XInputGamePad pad = XInputHelper.ActiveGamePad;
            KeyboardState none = new KeyboardState();
            KeyboardState enter = new KeyboardState(Keys.Enter);
            GamePadState noPad = new GamePadState();
            GamePadState padA = new GamePadState(new GamePadThumbSticks(), new GamePadTriggers(), new GamePadButtons(Buttons.A), new GamePadDPad());

            // An empty first update leaves every button up, so the Enter on the next update is a
            // rising edge; under settings.xml's map, Enter acts as A.
            XInputHelper.Update(none, noPad);
            XInputHelper.Update(enter, noPad);
            Assert.True(pad.APressed);
            XInputHelper.Update(enter, noPad);
            Assert.False(pad.APressed);
            // Keyboard and pad feed the same A: while either holds it down no new press is seen,
            // and pad A counts again only after both are released.
            XInputHelper.Update(enter, padA);
            Assert.False(pad.APressed);
            XInputHelper.Update(none, padA);
            Assert.False(pad.APressed);
            XInputHelper.Update(none, noPad);
            XInputHelper.Update(none, padA);
            Assert.True(pad.APressed);

            // With D and LeftControl held, the mapped keys set the left stick's X to its maximum
            // and report Right and Start as pressed, while CheckPressed still answers for the raw
            // key.
            XInputHelper.Update(new KeyboardState(Keys.D, Keys.LeftControl), noPad);
            Assert.Equal(1.0f, pad.ThumbStickLeftX);
            Assert.True(pad.RightPressed);
            Assert.True(pad.StartPressed);
            Assert.True(pad.CheckPressed(Keys.D));
            // No vertical key is held, so the stick's Y stays at zero.
            Assert.Equal(0.0f, pad.ThumbStickLeftY);
        }
    }
}
