/*
 * Callback type taking a group view, a group invite and a refusal string.
 */
using Norrerel.Shared;

namespace Norrerel.Client.Net
{
    public delegate void GroupHandler(GroupView group, GroupInvite invite, string refused);
}
