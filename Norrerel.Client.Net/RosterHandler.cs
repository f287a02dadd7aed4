/*
 * Callback type taking an int named self and a read-only player list.
 */
using System.Collections.Generic;
using Norrerel.Shared;

namespace Norrerel.Client.Net
{
    public delegate void RosterHandler(int self, IReadOnlyList<PlayerInfo> players);
}
