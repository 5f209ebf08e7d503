/*
 * Keeps one stack of ModelWrappers per ModelType. Initialize pre-fills the stacks, GetModelWrapper
 * pops a wrapper or makes a new one when its stack is empty, and ReleaseModelWrapper pushes one
 * back for reuse. A type's stack is made the first time that type is used.
 */
using System;
using System.Collections.Generic;

namespace TD
{
    // Keeps the ModelWrappers of each ModelType so a released wrapper is handed out again.
    public static class ModelWrapperPool
    {
        private static Dictionary<ModelType, Stack<ModelWrapper>> _wrappers = new Dictionary<ModelType, Stack<ModelWrapper>>();

        // Same counts as TowerPool: as many models as towers the player could build
        public static void Initialize(int cash, int coinSpawnTileCount)
        {
            TowerInfo[] towers = { TowerBase.TowerInfo, GunTower.TowerInfo, FreezeTower.TowerInfo, LaserTower.TowerInfo,
                BurnTower.TowerInfo, TeleportTower.TowerInfo, BoostTower.TowerInfo };
            int bases = 0;

            foreach (TowerInfo tower in towers)
            {
                // Enough models for twice the cash spent on this tower, capped by the tile count:
                // cash 500 and cost 100 give 10, cut to 8 when there are 8 tiles. Every tower
                // needs a base, so the counts add up into bases, and a Base3Leg tower is left to
                // that combined fill.
                int count = Math.Min(cash * 2 / tower.Cost.Value, coinSpawnTileCount);
                bases += count;

                if (tower.ModelType != ModelType.Base3Leg)
                {
                    Fill(tower.ModelType, count);
                }
            }

            Fill(ModelType.Base3Leg, bases);
            Fill(ModelType.Coin, 1);
        }

        private static void Fill(ModelType type, int count)
        {
            Stack<ModelWrapper> wrappers = GetStack(type);

            // Only tops up to count, so calling Initialize again does not grow a stack past it.
            while (wrappers.Count < count)
            {
                wrappers.Push(new ModelWrapper(ModelName(type)));
            }
        }

        private static Stack<ModelWrapper> GetStack(ModelType type)
        {
            Stack<ModelWrapper> wrappers;

            if (!_wrappers.TryGetValue(type, out wrappers))
            {
                wrappers = new Stack<ModelWrapper>();
                _wrappers.Add(type, wrappers);
            }

            return wrappers;
        }

        private static string ModelName(ModelType type)
        {
            return "Models/" + type.ToString();
        }

        public static ModelWrapper GetModelWrapper(ModelType type)
        {
            Stack<ModelWrapper> wrappers = GetStack(type);

            if (wrappers.Count > 0)
            {
                return wrappers.Pop();
            }

            return new ModelWrapper(ModelName(type));
        }

        public static void ReleaseModelWrapper(ModelWrapper wrapper, ModelType type)
        {
            // The type given must be the one the wrapper was loaded for, or a later Get of that
            // type hands out the wrong model.
            GetStack(type).Push(wrapper);
        }
    }
}
