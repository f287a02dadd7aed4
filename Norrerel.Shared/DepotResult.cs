using System.Collections.Generic;

namespace Norrerel.Shared;

/// <summary>
/// Ok false comes with Failure set. Ok true leaves Failure null, which the serializer omits.
/// </summary>
public sealed class DepotResult
{
	public bool Ok;
	// Lo que se cobró; cero cuando no hubo cobro.
	public double Spent;
	// El resultado de vaciar la bodega; ausente en los demás pedidos.
	public double? Stowed;
	// Por qué se denegó; ausente si salió bien.
	public string Failure;
	// El nombre de lo que se compró o se cambió, para el aviso.
	public string Label = "";
	// El giro de la rueda; ausente en los demás pedidos.
	public PortalSpin Spin;
	public List<PortalSpin> Spins;
}
