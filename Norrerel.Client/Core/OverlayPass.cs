using System;
using UnityEngine;

namespace Norrerel.Client.Core
{
    /// Runs a callback once per frame in LateUpdate.
    ///
    /// DefaultExecutionOrder(900) keeps it after all ordinary LateUpdate
    /// scripts.
    [DefaultExecutionOrder(900)]
    public sealed class OverlayPass : MonoBehaviour
    {
        /// <summary>
        /// Plain assignment drops earlier callbacks; += chains several.
        /// </summary>
        public Action Run;

        void LateUpdate()
        {
            // Frames pass silently while no callback is set.
            if (Run != null) Run();
        }
    }
}
