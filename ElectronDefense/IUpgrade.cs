/*
 * Describes one tower upgrade: cost, damage and DPS with their base values, range, name, model and
 * tower type, special and power text, upgrade time, level and maximum level.
 */
using System;
using Microsoft.Xna.Framework;

namespace TD
{
    public interface IUpgrade
    {
        StringableValue<int> Cost { get; }
        float Damage { get; }
        float DPS { get; }
        string Name { get; }
        ModelType ModelType { get; }
        float Range { get; }
        string Special { get;  }
        string SpecialValue { get;  }
        string Power { get;  }
        TimeSpan TimeToUpgrade { get; }
        TowerType TowerType { get; }
        int UpgradeLevel { get; }
        float BaseDamage { get; }
        float BaseDPS { get; }
        int MaxLevel { get; }
    }
}
