/*
 * Defines the plain tower base, built from one shared TowerInfo and one shared edge-fuzz effect,
 * each created on first use. Its build, sell and upgrade hooks do nothing.
 */
#region

using System;

#endregion

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NortaZo.Graphics;

namespace TD
{
    public class TowerBase : Tower
    {
        #region Static Variables

        private static IEffectWrapper _effect;
        public static Color DefaultColor = Color.LightSteelBlue;

        #endregion

        #region Construction

        internal TowerBase() : base(TowerInfo.Clone())
        {
            var thisShape = _shape as TowerShape;
            // Every base shares the same effect instance, so changing its settings changes all
            // bases at once.
            thisShape.Effect = Effect;
            // a little weird, but we fake out Towershape for base
            // because it calls for the base array when initializing other towers.
            thisShape.BaseModelType = ModelType.Base3Leg;

            // Upgrades gets a separate Clone of the shared info, apart from the one given to the
            // base constructor.
            this.Upgrades.Add(TowerInfo.Clone());

            // Building a base takes one second.
            _initialBuildTime = TimeSpan.FromMilliseconds(1000);
        }

        #endregion

        #region Static Funcs & Props

        /// <summary>
        /// The edge color is copied from DefaultColor only when the effect is first created, so
        /// changing DefaultColor later does not update it.
        /// </summary>
        private static IEffectWrapper Effect
        {
            get
            {
                if (_effect == null)
                {
                    _effect = EffectFactory.Create(EffectType.EdgeFuzz);
                    var edge = _effect as EdgeFuzzEffectWrapper;
                    edge.EdgeColor = DefaultColor;
                }

                return _effect;
            }
        }

        internal static TowerInfo TowerInfo
        {
            get
            {
                if (_towerInfo == null)
                {
                    _towerInfo = new TowerInfo(TowerType.Wall, 1, 0, 0, "Tower Base", ModelType.Base3Leg, 2.5f, 1, 1);
                }
                return _towerInfo;
            }
        }

        private static TowerInfo _towerInfo;

        #endregion

        #region Functions

        protected override void BuildMe()
        {
        }

        protected override void SellMe()
        {
        }

        protected override void UpgradeMe()
        {   
        }

        #endregion
    }
}
