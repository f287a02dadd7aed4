using System;
using System.Collections.Generic;

namespace Norrerel.Shared
{
    public static partial class Rules
    {
        public static class Seed
        {
            public const double Scenery = 0x5EED;
        }

        /// <summary>
        /// drawn is a reference, so writes through it reach the drawn ship even though the struct
        /// is passed by ref.
        /// </summary>
        private struct DrawContext
        {
            public Func<string, bool> hasModel;
            public ShipConfig drawn;
            public ShipConfig hull;
        }

        /// <summary>
        /// Lay a model override onto the drawn ship, where the model is known.
        /// <para>FireInterval and the rest stay the hull's: they tune the weapon, not the model that fires it.</para>
        /// </summary>
        private static void ApplyModelOverride(string model, double? scale, List<EnginePort> engines, List<HullPoint> muzzles, ref DrawContext context)
        {
            // A null model means no override. When hasModel is given, an unknown model is ignored;
            // when it is null, any model is taken.
            if (model == null)
                return;
            if (context.hasModel != null && !context.hasModel(model))
                return;
            context.drawn.Model = model;
            // Scale, engines and muzzles are each optional, and an absent one keeps the drawn
            // ship's value.
            if (scale.HasValue)
                context.drawn.ModelScale = scale.GetValueOrDefault();
            if (engines != null)
                context.drawn.Engines = engines;
            // A fresh weapon takes the new muzzles and copies the hull's other four values.
            // context.drawn.Weapon is not edited in place.
            if (muzzles != null)
                context.drawn.Weapon = new HullWeapon
                    {
                        FireInterval = context.hull.Weapon.FireInterval,
                        Speed = context.hull.Weapon.Speed,
                        Range = context.hull.Weapon.Range,
                        BoltLength = context.hull.Weapon.BoltLength,
                        Muzzles = muzzles,
                    };
        }
    }
}
