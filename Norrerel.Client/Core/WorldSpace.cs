using UnityEngine;

namespace Norrerel.Client.Core
{
    /// <summary>
    /// The server's coordinates live in protocol world space: x is
    /// horizontal, z is depth, and yaw turns around +Y with 0 facing +z.
    /// Unity cameras look down -Z by default. Keep that axis change in this
    /// one module so presentation can be mirrored without changing movement,
    /// collision or projectiles.
    /// </summary>
    public static class WorldSpace
    {
        public const float FlightY = 0f;
        public const float GroundY = -40f;
        public const float BackdropY = -120f;
        public const float DepthTop = -14f;
        public const float DepthBottom = -112f;
        /// <summary>
        /// Works out to -34, six units above the ground.
        /// </summary>
        public const float DepthBottomOverGround = GroundY + 6f;
        public const float SectorHalfSize = 1400f;

        public static Vector3 ToUnity(float x, float z) =>
            new Vector3(x, 0f, -z);

        public static Vector3 ToUnity(float x, float y, float z) =>
            new Vector3(x, y, -z);

        public static Vector2 FromUnity(Vector3 p) =>
            new Vector2(p.x, -p.z);

        public static float YawToUnityDegrees(float yaw) =>
            180f - yaw * Mathf.Rad2Deg;

        public static Quaternion YawToUnity(float yaw) =>
            Quaternion.Euler(0f, YawToUnityDegrees(yaw), 0f);

        public static float YawFromUnity(Quaternion q)
        {
            Vector3 f = q * Vector3.forward;
            // The inverse of YawToUnity, measured from protocol +z toward +x, with a result in
            // (-π, π].
            return Mathf.Atan2(f.x, -f.z);
        }

        public static float ThreeLightToUnity(float intensity) =>
            intensity / Mathf.PI;
    }
}
