/*
 * Checks towers from TowerPool, a radial pulse weapon and the creep teleporter. Each test first
 * initializes the pool or teleporter it uses.
 */
using System;
using Microsoft.Xna.Framework;
using TD;
using Xunit;

[Collection("Game")]
public class TowerTests
{
    [Fact]
    public void BoostTowerCostUpgradeAndRefundComeFromItsTowerInfos()
    {
        // The boost towers must be initialized in the pool before GetTower can hand one out.
        TowerPool.InitializeBoostTowers(100, 1);
        Tower tower = TowerPool.GetTower(TowerType.Boost);

        Assert.Equal(50, tower.TotalCost);
        Assert.Equal(75, tower.CostToUpgrade);
        Assert.Equal(TimeSpan.FromSeconds(4), tower.GetNextUpgrade().TimeToUpgrade);
        // The expected numbers follow the boost tower's infos. A refund fraction of 0.1 returns
        // 45, and a fraction of 1 returns only 5.
        Assert.Equal(45, tower.Refund(0.1f));
        Assert.Equal(5, tower.Refund(1f));
    }

    [Fact]
    public void TowerBaseHasOneLevelAndRefundsAtLeastOne()
    {
        TowerPool.InitializeTowerBases(1, 1);
        Tower tower = TowerPool.GetTower(TowerType.Wall);

        Assert.True(tower.IsMaxLevel);
        // A tower already at its top level reports int.MaxValue as its upgrade cost.
        Assert.Equal(int.MaxValue, tower.CostToUpgrade);
        Assert.Equal(1, tower.Refund(1f));
    }

    // The ring's particle system is optional (the constructor takes none): a weapon without it pulses.
    [Fact]
    public void RadialPulseWeaponWithoutRingParticlesPulses()
    {
        TowerPool.InitializeFreezeTowers(100, 1);
        // Null as the last argument leaves the ring particles out. The test passes if the two
        // updates run without throwing.
        RadialPulseWeapon weapon = new RadialPulseWeapon(TowerPool.GetTower(TowerType.Freeze), "Freeze Tower", 1, 25, 0, 0.5f, 6.5f,
            FreezeTower.FreezeTowerL1ParticleSystem, null);
        Vector3 position = Vector3.Zero;
        weapon.Initialize(ref position);
        TimeSpan time = TimeSpan.Zero, elapsed = TimeSpan.FromMilliseconds(100);

        weapon.Update(ref time, ref elapsed);
        weapon.Update(ref time, ref elapsed);
    }

    [Fact]
    public void CreepTeleporterDeliversCreepToTheExit()
    {
        Grid grid = new Grid(2, 1);
        TeleportEntranceTile entrance = new TeleportEntranceTile(0, 0);
        entrance.SetWorldPosition(1, 2, 0);
        TeleportExitTile exit = new TeleportExitTile(0, 1);
        exit.SetWorldPosition(5, 6, 0);
        Creep creep = new NormalCreep(null, entrance, entrance, grid, 10, 1);

        CreepTeleporter.Initialize(1);
        Vector3 outPosition = new Vector3(1, 2, -50);
        Vector3 inPosition = new Vector3(5, 6, -50);
        // The first teleport of the creep is taken. A second call for the same creep returns
        // false.
        Assert.True(CreepTeleporter.Teleport(creep, grid, exit, ref outPosition, ref inPosition));
        Assert.False(CreepTeleporter.Teleport(creep, grid, exit, ref outPosition, ref inPosition));

        TimeSpan total = TimeSpan.Zero;
        TimeSpan elapsed = TimeSpan.FromMilliseconds(100);
        // Twenty 100 ms updates, two seconds in all, are enough for the creep to reach the exit's
        // world position and stay alive.
        for (int i = 0; i < 20; i++)
        {
            CreepTeleporter.Update(ref total, ref elapsed);
        }

        Assert.Equal(exit._worldPosition, creep.Position);
        Assert.Equal(CreepState.Alive, creep.State);
    }
}
