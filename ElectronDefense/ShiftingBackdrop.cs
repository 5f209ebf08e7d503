/*
 * Draws a layered background as one flat rectangle textured by a shifting-backdrop effect. The
 * constructor builds everything through Create: a six-vertex quad, three textures chosen by the
 * backdrop name, and the effect that holds them. Update passes game time on to the effect when it
 * supports that. Render turns on alpha blending and turns off depth before drawing the quad with
 * the effect's first pass.
 */
using System;
using NortaZo.Core;
using Microsoft.Xna.Framework.Graphics;

using NortaZo.Graphics;

namespace TD
{
    public class ShiftingBackdrop : Shape
    {
        #region Constants

        const int xCount = 1;
        const int yCount = 1;

        #endregion

        #region Fields

        private string _name;
        private IEffectWrapper _effect;

        #endregion

        public ShiftingBackdrop(string name)
            : base(TDGame.Instance, TDGame.Instance.Camera, false)
        {
            _name = name;
            // A null or empty name falls back to "black", so the texture paths built in Create
            // always have a name part.
            if (string.IsNullOrEmpty(_name))
            {
                _name = "black";
            }
            // Create runs from the constructor and reads _name, so the name has to be set before
            // this call.
            Create();
        }

        public override void Create()
        {
            _buffer = new VertexBuffer(TDGame.Instance.GraphicsDevice, typeof(VertexPositionColor), 6, BufferUsage.WriteOnly);
            VertexPositionColor[] data = new VertexPositionColor[6];

            // Vertices 0–2 and 3–5 form two triangles that share the (0,0)–(1280,720) diagonal and
            // together cover the rectangle between those corners.
            data[0] = new VertexPositionColor(new Microsoft.Xna.Framework.Vector3(0f, 0, 0), Color.White);
            data[1] = new VertexPositionColor(new Microsoft.Xna.Framework.Vector3(1280f, 0, 0), Color.White);
            data[2] = new VertexPositionColor(new Microsoft.Xna.Framework.Vector3(1280f, 720, 0), Color.White);
            data[3] = new VertexPositionColor(new Microsoft.Xna.Framework.Vector3(0f, 0, 0), Color.White);
            data[4] = new VertexPositionColor(new Microsoft.Xna.Framework.Vector3(1280f, 720, 0), Color.White);
            data[5] = new VertexPositionColor(new Microsoft.Xna.Framework.Vector3(0, 720, 0), Color.White);

            _buffer.SetData(data);

            // For the name "black" the first path is textures\backdrops\backdrop_black_1; the
            // three layer paths differ only in the trailing number.
            string texName1 = string.Format(@"textures\backdrops\backdrop_{0}_1", _name);
            string texName2 = string.Format(@"textures\backdrops\backdrop_{0}_2", _name);
            string texName3 = string.Format(@"textures\backdrops\backdrop_{0}_3", _name);

            Texture2D texture1 = GraphicsManager.Instance.Content.Load<Texture2D>(texName1);
            Texture2D texture2 = GraphicsManager.Instance.Content.Load<Texture2D>(texName2);
            Texture2D texture3 = GraphicsManager.Instance.Content.Load<Texture2D>(texName3);

            // The factory's result is cast to the shifting-backdrop wrapper so the three loaded
            // textures can be assigned to its layers.
            _effect = EffectFactory.Create(EffectType.ShiftingBackdrop);
            (_effect as ShiftingBackdropEffectWrapper).Layer1Texture = texture1;
            (_effect as ShiftingBackdropEffectWrapper).Layer2Texture = texture2;
            (_effect as ShiftingBackdropEffectWrapper).Layer3Texture = texture3;

            _vertexDeclaration = VertexPositionColor.VertexDeclaration;
        }

        public override void Update(ref TimeSpan time, ref TimeSpan elapsedTime)
        {
            base.Update(ref time, ref elapsedTime);
            // Only effects that implement ISupportFullScene receive the time, so other effect
            // types are never advanced.
            if (_effect is ISupportFullScene)
            {
                (_effect as ISupportFullScene).Update(ref time, ref elapsedTime);
            }
        }

        public override void Render()
        {
            RenderState renderState = GraphicsManager.Instance.GraphicsDevice.RenderState;

            // Depth reads and writes are off, so the backdrop never hides later geometry. Blending
            // is source alpha over inverse source alpha: an output with alpha 0.25 adds a quarter
            // of its colour to three quarters of what is already drawn.
            renderState.DepthBufferWriteEnable = false;
            renderState.AlphaBlendEnable = true;
            renderState.DepthBufferEnable = false;
            renderState.SourceBlend = Blend.SourceAlpha;
            renderState.DestinationBlend = Blend.InverseSourceAlpha;
            renderState.CullMode = CullMode.None;
            renderState.PointSpriteEnable = false;
            renderState.PointSizeMax = 64f;
            renderState.AlphaBlendOperation = BlendFunction.Add;
            renderState.AlphaTestEnable = false;
            renderState.AlphaFunction = CompareFunction.Always;

            TDGame.Instance.GraphicsDevice.VertexDeclaration = _vertexDeclaration;
            // The stride is the VertexPositionColor size, matching the six vertices written in
            // Create.
            TDGame.Instance.GraphicsDevice.Vertices[0].SetSource(_buffer, 0, VertexPositionColor.SizeInBytes);

            Effect effect = _effect.Effect;
            effect.Begin();
            effect.Techniques[0].Passes[0].Begin();
            // A triangle list of two primitives uses exactly vertices 0 through 5.
            GraphicsManager.Instance.GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleList, 0, 2);
            effect.Techniques[0].Passes[0].End();
            effect.End();
        }

        protected override void Dispose(bool all)
        {
            if (!_isDisposed)
            {
                if (_effect != null)
                {
                    _effect = null;
                }
            }

            base.Dispose(all);
            _isDisposed = true;
        }
    }
}
