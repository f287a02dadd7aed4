/*
 * Simulates a fixed pool of 18 spark billboards drawn through one QuadBatch parented to the hull,
 * and emits them more often as health drops. SetDamage stores health, and each Update ages and
 * moves live sparks under gravity, fades them, then spends the accumulated emission debt on new
 * sparks. New sparks take pool slots in round-robin order, so when the pool is full the oldest
 * slot is reused.
 */
using UnityEngine;

namespace Norrerel.Client.Fx {

// Only ever struck while the hull is below 62%.
public sealed class Sparks {
    public readonly QuadBatch Batch;

    private const float QuietAbove = 0.62f;
    private const int PoolSize = 18;
    private const float Life = 0.55f;
    private const float RateAtZero = 26;

    private struct Spark { public Vector3 Position, Velocity; public float Life; }

    private readonly Spark[] sparks = new Spark[PoolSize];
    private readonly Color colour = FxColor.Linear("#ffb469");
    private readonly Vector3 size;
    private readonly float spriteSize;
    private float health = 1;
    private int next;
    private float owed;
    private bool any;

    // Quiet at 0.62 and full at 0.
    public static float SparkRate(float health) {
        float h = Mathf.Clamp01(health);
        if (h >= QuietAbove) return 0;
        // Example: health 0.31 gives 26 * (1 - 0.5) = 13 sparks per second.
        return RateAtZero * (1 - h / QuietAbove);
    }

    public Sparks(Transform hull, Vector3 hullSize) {
        size = hullSize;
        // The sprite edge is 5.5% of the hull's larger horizontal extent.
        spriteSize = Mathf.Max(size.x, size.z) * 0.055f;

        Material material = FxMaterials.Sprite(FxTextures.Glow, FxBlend.Additive, 6, true, false, false, false, 0.9f);
        Batch = new QuadBatch("Fx Sparks", hull, material, PoolSize);
        for (int i = 0; i < PoolSize; i++) Batch.Hide(i);
        Batch.Upload();
    }

    public void SetDamage(float h) => health = Mathf.Clamp01(h);

    public void Update(float dt) {
        bool dirty = false;

        for (int i = 0; i < PoolSize; i++) {
            ref Spark spark = ref sparks[i];
            if (spark.Life <= 0) continue;
            dirty = true;
            spark.Life -= dt;
            if (spark.Life <= 0) { Batch.Hide(i); continue; }
            spark.Position += spark.Velocity * dt;
            spark.Velocity.y -= 9 * dt;
            // Alpha falls with the square of remaining life over the full Life, so a spark spawned
            // with 0.33 s starts near 0.36.
            float t = spark.Life / Life;
            Batch.SetBillboard(i, spark.Position, spriteSize, spriteSize, new Color(colour.r, colour.g, colour.b, t * t));
        }

        float rate = SparkRate(health);
        // Any leftover fraction is dropped while the hull is quiet.
        if (rate <= 0) owed = 0;
        else {
            // Fractional sparks carry over: at 13 per second and 60 frames a second, one spark
            // comes out about every fifth frame.
            owed += rate * dt;
            while (owed >= 1) {
                owed -= 1;
                Emit();
                dirty = true;
            }
        }

        // Uploads whenever anything changed, plus once more on the frame after activity stops.
        if (dirty || any) Batch.Upload();
        any = dirty;
    }

    private void Emit() {
        ref Spark spark = ref sparks[next];
        int slot = next;
        next = (next + 1) % PoolSize;
        // Sparks spawn on the hull's top face, within the central 80% of its footprint.
        spark.Position = new Vector3((Random.value - 0.5f) * size.x * 0.8f, size.y * 0.5f,
            (Random.value - 0.5f) * size.z * 0.8f);
        float radius = Mathf.Max(size.x, size.z) * 0.5f;
        // The launch is mostly upward, at 0.35 to 0.85 of the hull's half-extent, with a random
        // sideways push.
        spark.Velocity = new Vector3((Random.value - 0.5f) * radius, radius * (0.35f + Random.value * 0.5f),
            (Random.value - 0.5f) * radius);
        // Lifetime ranges from 0.33 to 0.55 seconds.
        spark.Life = Life * (0.6f + Random.value * 0.4f);
        Batch.SetBillboard(slot, spark.Position, spriteSize, spriteSize, colour);
    }

    public void Destroy() {
        // The material is destroyed here along with the batch.
        FxGlobals.Kill(Batch.Renderer.sharedMaterial);
        Batch.Destroy();
    }
}

}
