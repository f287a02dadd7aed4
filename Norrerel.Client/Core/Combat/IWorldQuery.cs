using System.Collections.Generic;
using Norrerel.Shared;
using Vector2 = UnityEngine.Vector2;

namespace Norrerel.Client.Core.Combat
{
    /// What the fight reads from and asks of the world it runs in: the own
    /// ship as simulated and as drawn, the hostiles by index and the other
    /// pilots by id.
    public interface IWorldQuery
    {
        /// <summary>
        /// The simulated state, which runs ahead of the drawn pose by up to one tick.
        /// </summary>
        ShipState OwnState { get; }
        Vector2 OwnDrawn { get; }
        float OwnDrawnYaw { get; }
        ShipConfig OwnHull { get; }
        /// <summary>
        /// Returns false, with both coordinates zero, when there is no muzzle to flash.
        /// </summary>
        bool FlashOwnMuzzle(out float x, out float z);
        void Halt();
        void FlyTo(float x, float z);
        /// Draws the own ship pulled into a gate; returns the swallow share.
        float SetOwnSwallow(float amount, float gateX, float gateZ, float dt);
        void SetOwnCloaked(bool cloaked);

        /// <summary>
        /// Hostile indices run from 0 to HostileCount - 1. They hold only until ApplyDrill or
        /// ApplyPlans rebuilds the fleet.
        /// </summary>
        int HostileCount { get; }
        bool TryHostile(int index, out HostileView view);
        void FlashHostile(int index);
        void HostileDied(int index, bool onScreen);
        void HostileRespawned(int index);
        /// Rebuilds the hostiles for a drill or a spawn plan; returns how many.
        int ApplyDrill(DrillSpec spec);
        /// <summary>
        /// Destroys the current hostiles and builds new ones from the plans. It returns 0 and
        /// changes nothing while no sector is set.
        /// </summary>
        int ApplyPlans(IReadOnlyList<SpawnPlan> plans);

        void CollectPilots(List<int> into);
        /// The size of a downed pilot's wreck, or 0 when it is not drawn.
        float PilotWrecked(int id);
        bool TryPilot(int id, out PilotView view);
        bool PilotMuzzle(int id, out float x, out float z);
    }

    /// One hostile as the world draws it.
    public struct HostileView
    {
        /// <summary>
        /// Health and Shield are doubles here, while PilotView carries float shares.
        /// </summary>
        public float X, Z, Yaw, Vel;
        public double Health, Shield;
        public bool Dead, Visible;
        public EnemyConfig Config;
        public int Owner;
        public IReadOnlyList<EffectView> Effects;
    }

    /// Another pilot as the world draws it; Health and Shield are shares.
    public struct PilotView
    {
        public int Id;
        public bool Drawn;
        public float X, Z;
        public float Radius;
        public string Name, Race, ShipClass;
        public float Health, Shield;
    }
}
