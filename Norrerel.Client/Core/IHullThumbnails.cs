using System;
using UnityEngine;
using Norrerel.Shared;

namespace Norrerel.Client.Core
{
    /// <summary>The hull pictures the depot shows: a still portrait, made once and kept, and
    /// a turntable that runs while <c>alive</c> says so.</summary>
    public interface IHullThumbnails
    {
        bool TryGetNow(ShipConfig ship, out Texture2D picture);
        void Request(ShipConfig ship, Action<Texture2D> done);
        /// <summary>
        /// The turntable runs only while alive returns true, and skin may be left null.
        /// </summary>
        Texture Spin(ShipConfig ship, Func<bool> alive, string skin = null);
    }
}
