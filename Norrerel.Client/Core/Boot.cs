/*
 * Runs once at startup: it raises the frame rate on mobile, then, where the Windows updater is
 * supported, runs the update check as a coroutine behind a blank camera while OnGUI draws the
 * updater's Status and Fraction. When the updater reports that an update is staged and the
 * application is quitting, the game scene is never loaded; otherwise control passes to gameScene.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Norrerel.Client.Core
{
    /// <summary>
    /// Boot is deliberately tiny. It runs the Windows self-update check when
    /// the build supports it, then hands control to the game scene.
    /// </summary>
    public class Boot : MonoBehaviour
    {
        public string gameScene = "Game";
        public const string SceneName = "Boot";

        /// <summary>
        /// One white pixel, tinted through GUI.color, draws both the dim track and the filled part
        /// of the progress bar.
        /// </summary>
        Texture2D bar;
        GUIStyle label;

        IEnumerator Start()
        {
            if (Application.isMobilePlatform)
            {
                // Default displays are 30 Hz on many phones.
                Application.targetFrameRate = 60;
            }

            if (WindowsUpdater.Supported)
            {
                // A camera that clears the screen and renders nothing; the
                // boot progress belongs to OnGUI alone.
                if (Camera.main == null)
                {
                    var cam = new GameObject("Boot Camera").AddComponent<Camera>();
                    cam.clearFlags = CameraClearFlags.SolidColor;
                    cam.backgroundColor = new Color(0.02f, 0.03f, 0.07f);
                    // A culling mask of zero renders no objects, so only the clear colour shows
                    // behind the GUI.
                    cam.cullingMask = 0;
                }

                bool quitting = false;
                // The callback receives true only after the updater has started its apply script
                // and asked the application to quit.
                yield return WindowsUpdater.Run(quit => quitting = quit);
                if (quitting)
                {
                    yield break;
                }
            }

            SceneManager.LoadScene(gameScene);
        }

        void OnGUI()
        {
            var status = WindowsUpdater.Status;
            if (status == null)
            {
                return;
            }

            // Built lazily inside OnGUI, because GUI.skin can only be read during a GUI call.
            if (bar == null)
            {
                bar = new Texture2D(1, 1);
                bar.SetPixel(0, 0, Color.white);
                bar.Apply();
                label = new GUIStyle(GUI.skin.label)
                {
                    alignment = TextAnchor.MiddleCenter,
                    fontSize = Mathf.Max(16, Screen.height / 40),
                };
                label.normal.textColor = new Color(0.8f, 0.88f, 1f);
            }

            float w = Screen.width * 0.4f;
            // The bar's height is never below 6 pixels; 1080 / 120 gives 9.
            float h = Mathf.Max(6f, Screen.height / 120f);
            float x = (Screen.width - w) / 2f;
            float y = Screen.height * 0.55f;

            GUI.Label(new Rect(0, y - label.fontSize * 2.5f, Screen.width, label.fontSize * 2f), status, label);

            var saved = GUI.color;
            GUI.color = new Color(1, 1, 1, 0.15f);
            GUI.DrawTexture(new Rect(x, y, w, h), bar);
            GUI.color = new Color(0.45f, 0.75f, 1f);
            // The fill width is clamped, so a Fraction outside 0 to 1 cannot overdraw the track.
            GUI.DrawTexture(new Rect(x, y, w * Mathf.Clamp01(WindowsUpdater.Fraction), h), bar);
            GUI.color = saved;
        }
    }
}
