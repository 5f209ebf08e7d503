/*
 * Keeps a stock of prebuilt creeps with one list per creep type, so duplicating a creep takes an
 * existing object instead of creating one. Initialize refills every list with COUNT new creeps.
 * Replicate takes a creep from the list matching the source creep's type, copies its health,
 * position and wave number, and registers it with the spawn. The lists are private and only
 * Initialize adds to them, so each type yields at most COUNT replicas between calls to Initialize,
 * after which Replicate returns null.
 */
using NortaZo.Core;
using System.Collections.Generic;

namespace TD
{
    public class CreepReplicationPool
    {
        /// <summary>
        /// Sixteen static lists, one per creep type, shared by the whole game. Each starts empty
        /// with capacity for COUNT entries.
        /// </summary>
        private static List<Creep> _normal = new List<Creep>(COUNT);
        private static List<Creep> _tough = new List<Creep>(COUNT);
        private static List<Creep> _speedy = new List<Creep>(COUNT);
        private static List<Creep> _stealth = new List<Creep>(COUNT);
        private static List<Creep> _shielded = new List<Creep>(COUNT);
        private static List<Creep> _immune = new List<Creep>(COUNT);
        private static List<Creep> _regen = new List<Creep>(COUNT);
        private static List<Creep> _phantom = new List<Creep>(COUNT);
        private static List<Creep> _bossNormal = new List<Creep>(COUNT);
        private static List<Creep> _bossTough = new List<Creep>(COUNT);
        private static List<Creep> _bossSpeedy = new List<Creep>(COUNT);
        private static List<Creep> _bossStealth = new List<Creep>(COUNT);
        private static List<Creep> _bossShielded = new List<Creep>(COUNT);
        private static List<Creep> _bossImmune = new List<Creep>(COUNT);
        private static List<Creep> _bossRegen = new List<Creep>(COUNT);
        private static List<Creep> _bossPhantom = new List<Creep>(COUNT);

        /// <summary>
        /// Because this is a const, the field initializers above can use its value even though it
        /// is declared after them.
        /// </summary>
        private const int COUNT = 25;

        /// <summary>
        /// Each list is cleared before filling. Repeated calls therefore drop any leftover creeps
        /// and leave exactly COUNT new creeps per type, each created against the given spawn and
        /// grid.
        /// </summary>
        public static void Initialize(CreepSpawn creepSpawn, Grid grid)
        {
            _normal.Clear();
            for (int i = 0; i < COUNT; i++)
            {
                _normal.Add(Creep.Create(creepSpawn, CreepType.Normal, grid));
            }

            _tough.Clear();
            for (int i = 0; i < COUNT; i++)
            {
                _tough.Add(Creep.Create(creepSpawn, CreepType.Tough, grid));
            }
                        
            _speedy.Clear();
            for (int i = 0; i < COUNT; i++)
            {
                _speedy.Add(Creep.Create(creepSpawn, CreepType.Speedy, grid));
            }

            _stealth.Clear();
            for (int i = 0; i < COUNT; i++)
            {
                _stealth.Add(Creep.Create(creepSpawn, CreepType.Stealth, grid));
            }

            _shielded.Clear();
            for (int i = 0; i < COUNT; i++)
            {
                _shielded.Add(Creep.Create(creepSpawn, CreepType.Shielded, grid));
            }

            _immune.Clear();
            for (int i = 0; i < COUNT; i++)
            {
                _immune.Add(Creep.Create(creepSpawn, CreepType.Immune, grid));
            }

            _regen.Clear();
            for (int i = 0; i < COUNT; i++)
            {
                _regen.Add(Creep.Create(creepSpawn, CreepType.Regen, grid));
            }

            _phantom.Clear();
            for (int i = 0; i < COUNT; i++)
            {
                _phantom.Add(Creep.Create(creepSpawn, CreepType.Phantom, grid));
            }
            
            _bossNormal.Clear();
            for (int i = 0; i < COUNT; i++)
            {
                _bossNormal.Add(Creep.Create(creepSpawn, CreepType.BossNormal, grid));
            }

            _bossTough.Clear();
            for (int i = 0; i < COUNT; i++)
            {
                _bossTough.Add(Creep.Create(creepSpawn, CreepType.BossTough, grid));
            }

            _bossSpeedy.Clear();
            for (int i = 0; i < COUNT; i++)
            {
                _bossSpeedy.Add(Creep.Create(creepSpawn, CreepType.BossSpeedy, grid));
            }

            _bossStealth.Clear();
            for (int i = 0; i < COUNT; i++)
            {
                _bossStealth.Add(Creep.Create(creepSpawn, CreepType.BossStealth, grid));
            }

            _bossShielded.Clear();
            for (int i = 0; i < COUNT; i++)
            {
                _bossShielded.Add(Creep.Create(creepSpawn, CreepType.BossShielded, grid));
            }

            _bossImmune.Clear();
            for (int i = 0; i < COUNT; i++)
            {
                _bossImmune.Add(Creep.Create(creepSpawn, CreepType.BossImmune, grid));
            }

            _bossRegen.Clear();
            for (int i = 0; i < COUNT; i++)
            {
                _bossRegen.Add(Creep.Create(creepSpawn, CreepType.BossRegen, grid));
            }

            _bossPhantom.Clear();
            for (int i = 0; i < COUNT; i++)
            {
                _bossPhantom.Add(Creep.Create(creepSpawn, CreepType.BossPhantom, grid));
            }
        }

        public static Creep Replicate(Creep creep, CreepSpawn spawn, Grid grid)
        {
            List<Creep> creeps = null;

            // Maps the source creep's type to its pool. The source creep is only read from and is
            // not taken from any pool.
            switch (creep.CreepType)
            {
                case CreepType.Normal:
                    creeps = _normal;
                    break;
                case CreepType.Tough:
                    creeps = _tough;
                    break;
                case CreepType.Speedy:
                    creeps = _speedy;
                    break;
                case CreepType.Immune:
                    creeps = _immune;
                    break;
                case CreepType.Stealth:
                    creeps = _stealth;
                    break;
                case CreepType.Shielded:
                    creeps = _shielded;
                    break;
                case CreepType.Regen:
                    creeps = _regen;
                    break;
                case CreepType.Phantom:
                    creeps = _phantom;
                    break;
                case CreepType.BossNormal:
                    creeps = _bossNormal;
                    break;
                case CreepType.BossTough:
                    creeps = _bossTough;
                    break;
                case CreepType.BossSpeedy:
                    creeps = _bossSpeedy;
                    break;
                case CreepType.BossImmune:
                    creeps = _bossImmune;
                    break;
                case CreepType.BossStealth:
                    creeps = _bossStealth;
                    break;
                case CreepType.BossShielded:
                    creeps = _bossShielded;
                    break;
                case CreepType.BossRegen:
                    creeps = _bossRegen;
                    break;
                case CreepType.BossPhantom:
                    creeps = _bossPhantom;
                    break;                
            }

            Creep replica = null;
            // An empty pool makes the method return null without changing anything, so callers
            // must handle a missing replica.
            if (creeps.Count != 0)
            {
                // Takes the last pooled creep and removes it from the pool, so it cannot be handed
                // out twice.
                replica = creeps[creeps.Count - 1];
                creeps.Remove(replica);

                // Both health values are copied, so a source at 40 of 100 gives a replica at 40 of
                // 100. The position is copied component by component into the replica's own
                // Position.
                replica.InitialHealth = creep.InitialHealth;
                replica.Health = creep.Health;
                replica.Position.X = creep.Position.X;
                replica.Position.Y = creep.Position.Y;
                replica.Position.Z = creep.Position.Z;
                replica.WaveNumber = creep.WaveNumber;

                // Adding the replica to SpawnedCreeps and raising TotalCreepCount makes it count
                // as a spawned creep like any other.
                spawn.SpawnedCreeps.Add(replica);
                spawn.TotalCreepCount++;
            }

            return replica;
        }
    }
}
