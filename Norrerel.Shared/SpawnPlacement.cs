using System;
using System.Collections.Generic;

namespace Norrerel.Shared;

/// <summary>Las constantes del ensayo de duelo y su colocación.</summary>
internal static class SpawnPlacement
{
	public const double DrillSeed = 885009d;
	public const double Spacing = 44d;
	public const double EdgeMargin = 90d;
	public const double GateClearance = 144d;
	public const int Tries = 80;

	/// <summary>
	/// Un punto del sector que no cae encima de los puestos ya escogidos ni de las zonas que hay que
	/// dejar libres. Agotados los intentos, se queda con el último.
	/// </summary>
	public static (double X, double Z) Place(Func<double> random, SectorBounds bounds, List<(double X, double Z, double Clearance)> keepClear, List<SpawnPlan> placed)
	{
		// Each try draws x, then z, uniformly within ±(half − 90). With HalfX 500, x falls in
		// ±410.
		double pointX = 0d;
		double pointZ = 0d;
		// Each try consumes two random() values. The same seed always gives the same sequence of
		// spots.
		for (int attempt = 0; attempt < Tries; attempt++)
		{
			pointX = (random() * 2d - 1d) * (bounds.HalfX - EdgeMargin);
			pointZ = (random() * 2d - 1d) * (bounds.HalfZ - EdgeMargin);
			bool near = false;
			// Keep-clear zones are tested first, each with its own radius.
			foreach ((double X, double Z, double Clearance) keep in keepClear)
			{
				if (JsNumbers.Hypot(pointX - keep.X, pointZ - keep.Z) < keep.Clearance)
				{
					near = true;
					break;
				}
			}
			if (near)
			{
				continue;
			}
			foreach (SpawnPlan other in placed)
			{
				// Strictly closer than 44 is rejected. Exactly 44 is accepted.
				if (JsNumbers.Hypot(pointX - other.X, pointZ - other.Z) < Spacing)
				{
					near = true;
					break;
				}
			}
			if (!near)
			{
				return (pointX, pointZ);
			}
		}
		// After 80 failed tries the last draw is returned even though it is too close.
		return (pointX, pointZ);
	}
}
