/*
 * Callback type taking shot, hit and effect lists plus one vitals snapshot.
 */
using System.Collections.Generic;
using Norrerel.Shared;

namespace Norrerel.Client.Net
{
    public delegate void CombatHandler(IReadOnlyList<ShotEvent> shots, IReadOnlyList<HitEvent> hits, VitalsSnapshot vitals, IReadOnlyList<EffectView> fx);
}
