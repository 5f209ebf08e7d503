/*
 * Lists creep kinds: eight base types numbered 0 to 7, their boss forms 8 to 15 (each base value
 * plus 8), plus Quantum at -1 and BossQuantum at 16.
 */
namespace TD
{
    public enum CreepType
    {
        Normal = 0,
        Tough = 1,
        Speedy = 2,
        Immune = 3,
        Stealth = 4,
        Shielded = 5,
        Regen = 6,
        Phantom = 7,

        BossNormal = 8,
        BossTough = 9,
        BossSpeedy = 10,
        BossImmune = 11,
        BossStealth = 12,
        BossShielded = 13,
        BossRegen = 14,
        BossPhantom = 15,

        Quantum = -1,
        BossQuantum = 16,
    }
}
