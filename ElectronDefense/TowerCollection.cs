/*
 * Holds towers as child scene items and tracks which one is selected. Update runs the base update
 * first, then returns sold towers to TowerPool, drops a sold selection and finally removes sold
 * towers from the children. The release happens before the removal so that every sold tower
 * reaches the pool. Render draws range circles: all of them when nothing is selected, otherwise
 * only those of the selected tower's type. It then flushes the line batch, sets alpha-blend states
 * and runs the base render.
 */
using System;
using NortaZo.Core;
using NortaZo.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TD
{
    public class TowerCollection : HierarchicalSceneItem
    {
        private Tower _selectedTower;
        public Tower SelectedTower
        {
            get { return _selectedTower; }
            set { _selectedTower = value; }
        }

        public TowerCollection()
            : base(TDGame.Instance.Camera)
        {
        }

        public override void Update(ref TimeSpan time, ref TimeSpan elapsedTime)
        {
            // The base update runs first, so a tower that becomes Sold during its own update is
            // released and removed in the same frame.
            base.Update(ref time, ref elapsedTime);

            // remove released towers
            foreach (Tower tower in _children)
                if (tower.State == TowerState.Sold) TowerPool.ReleaseTower(tower);

            // remove null references for selected tower
            if (_selectedTower != null)
                if (_selectedTower.State == TowerState.Sold)
                    _selectedTower = null;

            // remove sold towers
            _children.RemoveAll(i => (i as Tower).State == TowerState.Sold);
        }

        public override void Render()
        {
            foreach (Tower tower in _children)
            {
                if (_selectedTower == null)
                {
                    tower.RenderRangeCircle();
                }
                else if (tower.TowerType == _selectedTower.TowerType)
                {
                    tower.RenderRangeCircle();
                }
            }

            // Ending and restarting the line batch flushes the queued range circles before the
            // render states change.
            GraphicsManager.Instance.LineBatch.End();
            GraphicsManager.Instance.LineBatch.Begin();
            
            RenderState renderState = GraphicsManager.Instance.GraphicsDevice.RenderState;
            renderState.DepthBufferWriteEnable = false;
            renderState.AlphaBlendEnable = true;//we need this in order to make the range indicator transparent
            renderState.DepthBufferEnable = true;
            renderState.SourceBlend = Blend.SourceAlpha;
            renderState.DestinationBlend = Blend.InverseSourceAlpha;
            renderState.CullMode = CullMode.None;
            renderState.PointSpriteEnable = false;
            renderState.PointSizeMax = 64.0f;
            renderState.AlphaBlendOperation = BlendFunction.Add;
            renderState.AlphaTestEnable = false;
            renderState.AlphaFunction = CompareFunction.Always;

            base.Render();
        }

        protected override void Dispose(bool all)
        {
            if (!_isDisposed)
            {
                // Only the selection reference is cleared here. The guard limits this to the first
                // call.
                if (_selectedTower != null)
                    _selectedTower = null;
            }

            base.Dispose(all);
            _isDisposed = true;
        }
    }
}
