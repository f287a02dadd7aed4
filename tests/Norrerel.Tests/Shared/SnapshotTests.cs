/*
 * Round-trips snapshot messages through an encoder and a decoder that keep state between calls.
 * The first frame decodes on its own, and later frames go out as deltas against what was sent
 * before. A decoder that never saw the earlier frame must reject such a delta.
 */
using System.IO;
using Norrerel.Shared;
using Xunit;

namespace Norrerel.Tests.Shared;

public class SnapshotTests
{
    /// <summary>
    /// Only the tick, ship 2's X, hostile 5's hull and the shield vital vary between calls, so
    /// consecutive frames differ in a few fields.
    /// </summary>
    private static SnapshotMessage Frame(double tick, double otherX, double hostileHull, double shield) => new SnapshotMessage
    {
        Tick = tick,
        Ack = 3,
        Ships =
        {
            new ShipSnapshot { Id = 1, X = 10.5f, Z = -4.25f, Heading = 0.5f, Yaw = 0.25f, Vel = 12, Hull = 80, Shield = 55, HasTarget = true, TargetX = 40, TargetZ = 8 },
            new ShipSnapshot { Id = 2, X = otherX, Z = 3.4, Heading = 1.234, Yaw = -0.5, Vel = 7.5, Hull = 90, Shield = 10, Energy = 42 },
        },
        Hostiles =
        {
            new HostileSnapshot { Id = 5, X = 100.1, Z = -20, Heading = 2, Yaw = 2, Vel = 3, M = 7, H = hostileHull, S = 40, O = 2,
                Fx = new List<EffectView> { new EffectView { K = 1, T = 2.5, M = 0.3, N = 1, D = "snare" } } },
            new HostileSnapshot { Id = 6, X = -8, Z = 9, M = 2, H = 300 },
        },
        Vitals = new VitalsSnapshot { Hull = 1200, Shield = shield, MaxHull = 16000, MaxShield = 12000, RespawnIn = 0, JumpIn = 2, GateLock = 0 },
    };

    /// <summary>
    /// Target coordinates and energy are checked only on the one ship that sets each of them.
    /// </summary>
    private static void AssertSame(SnapshotMessage sent, SnapshotMessage got)
    {
        Assert.Equal(sent.Tick, got.Tick);
        Assert.Equal(sent.Ack, got.Ack);
        Assert.Equal(sent.Ships.Count, got.Ships.Count);
        for (var i = 0; i < sent.Ships.Count; i++)
        {
            var (a, b) = (sent.Ships[i], got.Ships[i]);
            Assert.Equal((a.Id, a.X, a.Z, a.Heading, a.Yaw, a.Vel, a.Hull, a.Shield, a.HasTarget), (b.Id, b.X, b.Z, b.Heading, b.Yaw, b.Vel, b.Hull, b.Shield, b.HasTarget));
        }
        Assert.Equal((40d, 8d), (got.Ships[0].TargetX, got.Ships[0].TargetZ));
        Assert.Equal(42, got.Ships[1].Energy);
        Assert.Equal(sent.Hostiles.Count, got.Hostiles.Count);
        for (var i = 0; i < sent.Hostiles.Count; i++)
        {
            var (a, b) = (sent.Hostiles[i], got.Hostiles[i]);
            Assert.Equal((a.Id, a.X, a.Z, a.Heading, a.Yaw, a.Vel, a.M, a.H, a.S, a.O), (b.Id, b.X, b.Z, b.Heading, b.Yaw, b.Vel, b.M, b.H, b.S, b.O));
            // When the sent Fx is null, the expected projection is null, so the decoded hostile
            // must also carry null effects.
            Assert.Equal(a.Fx?.Select(e => (e.K, e.T, e.M, e.N, e.D)), b.Fx?.Select(e => (e.K, e.T, e.M, e.N, e.D)));
        }
        var (v, w) = (sent.Vitals, got.Vitals);
        Assert.Equal((v.Hull, v.Shield, v.MaxHull, v.MaxShield, v.RespawnIn, v.JumpIn, v.GateLock), (w.Hull, w.Shield, w.MaxHull, w.MaxShield, w.RespawnIn, w.JumpIn, w.GateLock));
    }

    [Fact]
    public void FullThenDeltaFramesDecodeToWhatWasSent()
    {
        var encoder = new SnapshotEncoder();
        var decoder = new SnapshotDecoder();
        var first = Frame(100, 20.5, 500, 900);
        AssertSame(first, decoder.Decode(encoder.Encode(first, 1)));

        var second = Frame(101, 21.7, 460, 850);
        // Dropping hostile 6 and clearing the effects means the delta must carry a removal and an
        // emptied effect list.
        second.Hostiles.RemoveAt(1);
        second.Hostiles[0].Fx = null;
        var delta = encoder.Encode(second, 1);
        // The test expects bit 0 of the second byte to be clear for this delta encode.
        Assert.Equal(0, delta[1] & 1);
        AssertSame(second, decoder.Decode(delta));

        // The third frame repeats the second, so its delta changes nothing yet must still decode
        // to the same values.
        var third = Frame(102, 21.7, 460, 850);
        third.Hostiles.RemoveAt(1);
        third.Hostiles[0].Fx = null;
        AssertSame(third, decoder.Decode(encoder.Encode(third, 1)));
    }

    [Fact]
    public void DecoderRefusesADeltaWithoutItsBaseline()
    {
        var encoder = new SnapshotEncoder();
        encoder.Encode(Frame(1, 0, 10, 0), 1);
        var delta = encoder.Encode(Frame(2, 1, 10, 0), 1);
        // A fresh decoder never saw the baseline frame, so decoding the delta must throw.
        Assert.Throws<InvalidDataException>(() => new SnapshotDecoder().Decode(delta));
    }
}
