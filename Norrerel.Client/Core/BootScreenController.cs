using System;
using UnityEngine;
using UnityEngine.UIElements;
using Norrerel.Client.UI;

namespace Norrerel.Client.Core
{
    /// <summary>
    /// The boot / loading screen of Boot.uxml: the splash art, a progress bar
    /// with the current step, and the error line when the start fails. It
    /// stays up for a minimum hold from when it was shown, so a quick start
    /// does not flash it.
    /// </summary>
    public sealed class BootScreenController
    {
        readonly VisualElement root;
        readonly VisualElement art;
        readonly VisualElement fill;
        readonly Label status;
        readonly Label error;
        bool hidden;
        float shownAt;

        /// <summary>Receives every progress step, for a loader drawn elsewhere.</summary>
        public Action<float, string> Mirror;

        /// <summary>Called once the screen is dismissed.</summary>
        public Action Dismissed;

        public BootScreenController(VisualElement document)
        {
            root = UiBuild.Need<VisualElement>(document, "boot");
            art = UiBuild.Need<VisualElement>(document, "boot-art");
            fill = UiBuild.Need<VisualElement>(document, "boot-fill");
            status = UiBuild.Need<Label>(document, "boot-status");
            error = UiBuild.Need<Label>(document, "boot-error");
            UiText.Show(error, false);
            // The minimum hold counts from construction, not from the first progress step.
            shownAt = Time.realtimeSinceStartup;
        }

        public void SetArt(Texture2D splash) => art.style.backgroundImage = splash;

        /// <summary>Keeps the screen out of sight for good; progress still reaches the mirror.</summary>
        public void Hide()
        {
            hidden = true;
            UiText.Show(root, false);
        }

        public void Progress(float fraction, string step)
        {
            // The bar is clamped to 0..100%, but the mirror below receives the fraction exactly as
            // given.
            fill.style.width = Length.Percent(Mathf.Clamp01(fraction) * 100f);
            UiText.Set(status, step);
            // The mirror hears every step, even after Hide or Dismiss.
            Mirror?.Invoke(fraction, step);
        }

        public void Fail(string reason)
        {
            UiText.Set(error, Strings.Boot.Failed(reason));
            UiText.Show(error, true);
        }

        /// <summary>Seconds still to wait before the screen has been up for <paramref name="hold"/>.</summary>
        public float RemainingHold(float hold) => hold - (Time.realtimeSinceStartup - shownAt);

        public void Dismiss()
        {
            // Unlike Hide, this leaves the screen free to come back through Return.
            UiText.Show(root, false);
            Dismissed?.Invoke();
        }

        /// <summary>Back after a sign-out: shown again with a fresh hold.</summary>
        public void Return()
        {
            UiText.Show(error, false);
            // A screen hidden for good stays hidden. Only the error line and the hold are reset.
            UiText.Show(root, !hidden);
            shownAt = Time.realtimeSinceStartup;
        }
    }
}
