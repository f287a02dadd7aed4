// Why a gate will not take the ship: the HUD's portal card reads the same enum the
// portal effects work out (Norrerel.Client.Fx.GateBlock), under the card's own name.
global using PortalBlock = Norrerel.Client.Fx.GateBlock;
