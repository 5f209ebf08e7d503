/*
 * Runs creep teleports as timed three-phase moves, kept in one shared static list. Teleport
 * records the creep's start, the two portal positions, the destination tile's world position and
 * the phase times. Update, called each frame, advances every entry, sets the creep's state and
 * position for the current phase and emits a particle there. It drops the entry on arrival. A
 * creep can be in only one teleport at a time.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using NortaZo.Graphics;

namespace TD
{
    // Moves creeps from where they are to a destination tile: out to outPosition,
    // held for the cast time, then in from inPosition to the destination.
    public static class CreepTeleporter
    {
        /// <summary>
        /// One running teleport; Elapsed is the time since it was added and picks the phase.
        /// </summary>
        private class Teleportation
        {
            public Creep Creep;
            public Vector3 Start;
            public Vector3 OutPosition;
            public Vector3 InPosition;
            public Vector3 Destination;
            public TimeSpan OutTime;
            public TimeSpan CastTime;
            public TimeSpan InTime;
            public TimeSpan Elapsed;
            public bool IsSplit;
        }

        private static TimeSpan _defaultOutTime = TimeSpan.FromMilliseconds(500);
        private static TimeSpan _defaultCastTime = TimeSpan.FromMilliseconds(250);
        private static TimeSpan _defaultInTime = TimeSpan.FromMilliseconds(500);

        private static List<Teleportation> _teleportations = new List<Teleportation>();

        public static void Initialize(int maxCreeps)
        {
            // Replaces the list with one sized for maxCreeps, so any teleport still running is
            // dropped.
            _teleportations = new List<Teleportation>(maxCreeps);
        }

        // A creep on a teleport entrance goes to the exit tile it was given
        public static bool Teleport(Creep creep, Grid grid, GridTile destination, ref Vector3 outPosition, ref Vector3 inPosition)
        {
            // Passes the default 500, 250 and 500 ms phase times; they go by ref but are only
            // copied into the new entry.
            return Teleport(creep, grid, destination, ref outPosition, ref inPosition, ref _defaultOutTime, ref _defaultCastTime, ref _defaultInTime, false);
        }

        public static bool Teleport(Creep creep, Grid grid, GridTile destination, ref Vector3 outPosition, ref Vector3 inPosition, ref TimeSpan outTime, ref TimeSpan castTime, ref TimeSpan inTime, bool isSplit)
        {
            if (creep == null || destination == null)
            {
                return false;
            }

            // A creep already being teleported is refused, so a second trigger can neither restart
            // its move nor double it.
            foreach (Teleportation t in _teleportations)
            {
                if (t.Creep == creep)
                {
                    return false;
                }
            }

            _teleportations.Add(new Teleportation()
            {
                Creep = creep,
                Start = creep.Position,
                OutPosition = outPosition,
                InPosition = inPosition,
                Destination = destination._worldPosition,
                OutTime = outTime,
                CastTime = castTime,
                InTime = inTime,
                IsSplit = isSplit
            });
            creep.State = CreepState.TeleportingOut;

            return true;
        }

        public static void Update(ref TimeSpan totalTime, ref TimeSpan elapsedTime)
        {
            // Walking backwards lets RemoveAt take out the current entry without skipping the next
            // one.
            for (int i = _teleportations.Count - 1; i >= 0; i--)
            {
                Teleportation t = _teleportations[i];
                Creep creep = t.Creep;
                t.Elapsed += elapsedTime;

                // With the default times, the creep moves out below 500 ms, is held from 500 to
                // 750 ms, moves in from 750 to 1250 ms, and arrives after that. At 1000 ms the
                // in-phase fraction is (1000 - 500 - 250) / 500 = 0.5, halfway from InPosition to
                // Destination. A phase time of zero is never entered, so its division never runs.
                if (t.Elapsed < t.OutTime)
                {
                    creep.State = CreepState.TeleportingOut;
                    Vector3.Lerp(ref t.Start, ref t.OutPosition, (float)(t.Elapsed.TotalSeconds / t.OutTime.TotalSeconds), out creep.Position);
                }
                else if (t.Elapsed < t.OutTime + t.CastTime)
                {
                    creep.State = CreepState.TeleportingHold;
                    // The creep jumps from OutPosition to InPosition and waits there; continue
                    // skips the particle.
                    creep.Position = t.InPosition;
                    continue;
                }
                else if (t.Elapsed < t.OutTime + t.CastTime + t.InTime)
                {
                    creep.State = CreepState.TeleportingIn;
                    TimeSpan elapsed = t.Elapsed - t.OutTime - t.CastTime;
                    Vector3.Lerp(ref t.InPosition, ref t.Destination, (float)(elapsed.TotalSeconds / t.InTime.TotalSeconds), out creep.Position);
                }
                else
                {
                    // Arrived: find a new way to an exit from here
                    creep.SetPosition(ref t.Destination);
                    // Clearing Target and setting Alive hands the creep back to normal movement;
                    // continue skips the particle on this last frame.
                    creep.Target = Vector3.Zero;
                    creep.State = CreepState.Alive;
                    _teleportations.RemoveAt(i);
                    continue;
                }

                // Particles mark the creep's path in the out and in phases; split teleports use
                // their own system.
                ParticleSystem particleSystem = t.IsSplit ? Creep.TeleportSplitParticleSystem : Creep.TeleportParticleSystem;
                Vector3 velocity = Vector3.Zero;
                particleSystem.AddParticle(ref creep.Position, ref velocity);
            }
        }
    }
}
