/*
 * Adds the velvety shader's material settings on top of the inherited FXComposer matrix handling.
 * It selects the VertexSimple technique and exposes the fuzzy specular, surface and sub colors and
 * the roll-off as properties backed by effect parameters.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NortaZo.Core;
#endregion

namespace NortaZo.Graphics
{
    public class VelvetyEffectWrapper : FXComposerEffectWrapper, ISupportColor
    {
        #region Fields

        EffectParameter _specularColor;
        EffectParameter _surfaceColor;
        EffectParameter _subColor;
        EffectParameter _rolloff;

        #endregion

        #region Properties
        
        public Color SpecularColor
        {
            get { return new Color(_specularColor.GetValueVector3()); }
            set { _specularColor.SetValue(value.ToVector3()); }
        }
        public Color SurfaceColor
        {
            get { return new Color(_surfaceColor.GetValueVector3()); }
            set { _surfaceColor.SetValue(value.ToVector3()); }
        }
        public Color SubColor
        {
            get { return new Color(_subColor.GetValueVector3()); }
            set { _subColor.SetValue(value.ToVector3()); }
        }
        public float Rolloff
        {
            get { return _rolloff.GetValueSingle(); }
            set { _rolloff.SetValue(value); }
        }

        #endregion

        #region Constructor
        
        public VelvetyEffectWrapper()
            : base("Shaders/velvety")
        {
            // The technique is fixed at construction. The base constructor has already looked up
            // the matrix parameters.
            Effect.CurrentTechnique = Effect.Techniques["VertexSimple"];
            _specularColor = Effect.Parameters["gFuzzySpecColor"];
            _surfaceColor = Effect.Parameters["gSurfaceColor"];
            _subColor = Effect.Parameters["gSubColor"];
            _rolloff = Effect.Parameters["gRollOff"];
            
            // Only SubColor and Rolloff get defaults here. SpecularColor and SurfaceColor keep the
            // values the effect was loaded with.
            SubColor = Color.Black;
            Rolloff = 0.5f;
        }

        #endregion

        #region ISupportColor Members
        
        /// <summary>
        /// Code that uses ISupportColor sets the fuzzy specular color, not the surface color.
        /// </summary>
        public Color Color
        {
            get { return this.SpecularColor; }
            set { this.SpecularColor = value; }
        }

        #endregion
    }
}
