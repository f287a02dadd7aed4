using System;
using System.Collections.Generic;
using UnityEngine;

namespace Norrerel.Client.Fx {
	/// <summary>glTF's emissive factor is clamped to the unit range, which would leave every
	/// glowing plate no brighter than its paint. These multipliers are applied per material
	/// name as the material is converted.</summary>
	public static class GltfEmissiveStrength {
		public static float Of(string materialName) {
			if (materialName == null) return 1f;
			float strength;
			// The lookup is case-sensitive. Names not in the table keep a strength of 1.
			return Table.TryGetValue(StripInstance(materialName), out strength) ? strength : 1f;
		}

		/// <summary>The suffix Unity appends to instanced material names.</summary>
		private const string Instance = " (Instance)";

		private static string StripInstance(string name) {
			// Only one trailing suffix is removed.
			return name.EndsWith(Instance) ? name.Substring(0, name.Length - Instance.Length) : name;
		}

		private static readonly Dictionary<string, float> Table = new Dictionary<string, float> {
			{ "Glow",              2f     },
			{ "Rogue_core",        1.7f   },
			{ "Rogue_vent",        1.4f   },
			{ "Warmonger_core",    2.6f   },
			{ "Warmonger_vent",    2.4f   },
			{ "executioner_core",  2.5f   },
			{ "mage_core",         1.992291f },
			{ "mage_vent",         1.593833f }
		};
	}
}
