/*
 * Builds a three-layer horizontal backdrop from the textures backdrop_<set>_1, backdrop_<set>_2
 * and backdrop_<set>_3. Each texture is centred in the viewport and becomes a child
 * ScrollingBackground with its own horizontal speed derived from speed. Render sets device render
 * state, lets the children draw through the shared SpriteBatch, then ends and restarts that batch
 * in immediate alpha-blend mode for whatever draws next.
 */
using NortaZo.Core;
using NortaZo.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace TD
{
    public class ScrollingBackdrop : HierarchicalSceneItem
    {
        public ScrollingBackdrop(string textureSet, int speed) 
            : base(TDGame.Instance.Camera)
        {
            int screenWidth = TDGame.Instance.GraphicsDevice.Viewport.Width;
            int screenHeight = TDGame.Instance.GraphicsDevice.Viewport.Height;

            // Centring example: a 1280-wide viewport and a 2048-wide texture give X = 640 - 1024 =
            // -384.
            int halfWidth = screenWidth / 2;
            int halfHeight = screenHeight / 2;

            string nameB = string.Format("textures\\backdrops\\backdrop_{0}_1", textureSet);
            string nameM = string.Format("textures\\backdrops\\backdrop_{0}_2", textureSet);
            string nameF = string.Format("textures\\backdrops\\backdrop_{0}_3", textureSet);


            Texture2D backgroundB = GraphicsManager.Instance.Content.Load<Texture2D>(nameB);
            Texture2D backgroundM = GraphicsManager.Instance.Content.Load<Texture2D>(nameM);
            Texture2D backgroundF = GraphicsManager.Instance.Content.Load<Texture2D>(nameF);

            Vector2 positionB = Vector2.Zero;
            positionB.X = halfWidth - (backgroundB.Width / 2);
            positionB.Y = halfHeight - (backgroundB.Height / 2);


            Vector2 positionM = Vector2.Zero;
            positionM.X = halfWidth - (backgroundM.Width / 2);
            positionM.Y = halfHeight - (backgroundM.Height / 2);


            Vector2 positionF = Vector2.Zero;
            positionF.X = halfWidth - (backgroundF.Width / 2);
            positionF.Y = halfHeight - (backgroundF.Height / 2);

            // Float division keeps fractions. With speed 60, the three velocities are 10, 30 and
            // 120 pixels per second. With speed 5, the first is about 0.83.
            Vector2 velB = Vector2.Zero;
            velB.X = speed / 6f;
            velB.Y = 0;
            Vector2 velM = Vector2.Zero;
            velM.X = speed / 2f;
            velM.Y = 0;
            Vector2 velF = Vector2.Zero;
            velF.X = speed * 2f;
            velF.Y = 0;

            this.Add(new ScrollingBackground(ref positionF, ref velB, backgroundF));
            this.Add(new ScrollingBackground(ref positionM, ref velM, backgroundM));
            this.Add(new ScrollingBackground(ref positionB, ref velF, backgroundB));
        }

        public override void Render()
        {
            // Assignments go directly to the device's render state, which stays changed after this
            // method. Blend One with Zero overwrites the destination with the source colour.
            RenderState mode = GraphicsManager.Instance.GraphicsDevice.RenderState;

            mode.AlphaBlendEnable = true;
            mode.SourceBlend = Blend.One;
            mode.DestinationBlend = Blend.Zero;
            mode.CullMode = CullMode.CullCounterClockwiseFace;
            mode.PointSpriteEnable = false;
            mode.PointSizeMax = 64;
            mode.AlphaBlendOperation = BlendFunction.Add;

            mode.AlphaTestEnable = false;
            mode.AlphaFunction = CompareFunction.Always;

            base.Render();

            // Ending the batch flushes the children's draws, so a batch must already be begun by
            // the caller. Restarting it leaves a batch open for later items.
            GraphicsManager.Instance.SpriteBatch.End();
            GraphicsManager.Instance.SpriteBatch.Begin(
                SpriteBlendMode.AlphaBlend,
                SpriteSortMode.Immediate,
                SaveStateMode.None
                );
        }

        /// <summary>
        /// Marks the item disposed only after the base dispose has run.
        /// </summary>
        protected override void Dispose(bool all)
        {
            base.Dispose(all);
            _isDisposed = true;
        }
    }
}
