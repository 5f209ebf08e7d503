/*
 * Draws a shape through a pooled model wrapper chosen by its ModelType, and forwards alpha and
 * color to its effect wrapper when that effect supports them. Setting ModelType hands the old
 * wrapper back to ModelWrapperPool and fetches a new one, which is initialized with the current
 * position and effect. Because of that, Effect should be assigned before ModelType if the wrapper
 * is to receive it. Render draws the base shape first, then updates and draws the wrapper.
 */
using System;
using Microsoft.Xna.Framework;
using NortaZo.Core;
using NortaZo.Graphics;
using Microsoft.Xna.Framework.Graphics;

namespace TD
{
  public class CoinShape : Shape
  {
    #region Constructors
    
    public CoinShape() : base(TDGame.Instance, TDGame.Instance.Camera)
    {
    }
    
    #endregion
    
    #region Public Methods
    
    /// <summary>
    /// The world matrix and camera are pushed into the wrapper only when it supports
    /// world-view-projection updates. When ModelType is Nothing there is no wrapper, and only the
    /// base shape is drawn.
    /// </summary>
    public override void Render()
    {
      base.Render();
      if (_modelWrapper != null)
      {
        if (_modelWrapper is ISupportWorldViewProjection)
        {
          ((ISupportWorldViewProjection)_modelWrapper).Update(ref _world, _camera);
        }
        _modelWrapper.Render();
      }
    }
    #endregion
    
    #region Public Properties
    
    public ModelWrapper ModelWrapper
    {
      get { return _modelWrapper; }
    }
    
    public ModelType ModelType
    {
      get
      {
        return _modelType;
      }
      set
      {
        // Assigning the type the shape already has does nothing, so the wrapper is neither
        // released nor re-fetched.
        if (_modelType != value)
        {
          // Release the existing ModelWrapper back to the pool
          if (_modelWrapper != null)
          {
            // The release happens before _modelType is overwritten, so the wrapper returns to the
            // pool under the type it was fetched for.
            ModelWrapperPool.ReleaseModelWrapper(_modelWrapper, _modelType);
          }
          
          _modelType = value;
          
          // Remove the ModelWrapper if there is no ModelType
          if (_modelType == ModelType.Nothing)
          {
            _modelWrapper = null;
          }
          else  // Otherwise get a new one and initilaize it
          {
            _modelWrapper = ModelWrapperPool.GetModelWrapper(_modelType);
            // Initialize receives the position by reference and whatever effect is held at this
            // moment; changing Effect later does not re-initialize the wrapper.
            _modelWrapper.Initialize(ref _position, _effect);
          }
        }
      }
    }
    
    public IEffectWrapper Effect
    {
      get { return _effect; }
      internal set { _effect = value; }
    }
    
    public float Alpha
    {
      get
      {
        // An effect that is null or lacks alpha support reads as 1.0, and the setter then ignores
        // the value.
        if (_effect is ISupportAlpha)
        {
          return (_effect as ISupportAlpha).Alpha;
        }
        else
        {
          return 1.0f;
        }
      }
      set
      {
        if (_effect is ISupportAlpha)
        {
          (_effect as ISupportAlpha).Alpha = value;
        }
      }
    }
    
    public Color Color
    {
      get
      {
        // Without color support on the effect, the getter reports Color.Black and the setter
        // discards the value.
        if (_effect is ISupportColor)
        {
          return (_effect as ISupportColor).Color;
        }
        else
        {
          return Color.Black;
        }
      }
      set
      {
        if (_effect is ISupportColor)
        {
          (_effect as ISupportColor).Color = value;
        }
      }
    }
    
    #endregion
    
    #region Protected Methods
    
    protected override void Dispose(Boolean all)
    {
      base.Dispose(all);
      _isDisposed = true;
    }
    
    #endregion

    #region Private Variables
    private ModelWrapper _modelWrapper;
    private ModelType _modelType;
    IEffectWrapper _effect = null;
    #endregion
  }
}
