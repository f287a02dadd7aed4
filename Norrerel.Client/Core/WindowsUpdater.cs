/*
 * Updates a downloaded Windows build in place. Run compares the build field of the local manifest
 * with a freshly fetched remote one. It then downloads every changed file by its SHA-256 into a
 * staging folder, verifies each one, writes a batch script and quits. The script waits for this
 * process to end, moves the files in, deletes files that were dropped, installs the new manifest
 * and relaunches the exe. Status and Fraction are the state this shares with the boot screen; a
 * null Status means there is nothing to draw. NewerAvailable performs only the build comparison.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;
using Process = System.Diagnostics.Process;

namespace Norrerel.Client.Core
{
    /// <summary>
    /// Self-updater for the Windows build. Activates only when manifest.json
    /// sits next to the data folder, i.e. in a downloaded build. Files are
    /// fetched by content address (objects/<sha256>) and verified; a local
    /// file is only replaced if the remote hash or size disagrees. The exe is
    /// never hot-swapped while running: files are staged, a tiny script waits
    /// for this process to exit, moves them in and relaunches.
    /// </summary>
    public static class WindowsUpdater
    {
        public const string Origin = "https://updates.example/win/";

        /// <summary>
        /// p is a path relative to the install root, h is the lowercase hex SHA-256 that also names
        /// the remote object, and s is the size in bytes.
        /// </summary>
        [Serializable] public sealed class Entry { public string p, h; public long s; }
        [Serializable] public sealed class Manifest { public string build, exe; public int release; public Entry[] files; }

        public static string Status { get; private set; }
        public static float Fraction { get; private set; }
        public static bool Supported => File.Exists(Path.Combine(Root, ManifestName));

        static string Root => Path.GetDirectoryName(Application.dataPath);

        static Manifest Local()
        {
            try { return JsonUtility.FromJson<Manifest>(File.ReadAllText(Path.Combine(Root, ManifestName))); }
            catch (Exception e) { Debug.LogWarning("[update] local manifest: " + e.Message); return null; }
        }

        /// <summary>
        /// The callback receives the parsed manifest, or null when the request fails or no files
        /// are listed, plus the raw text, which Run later installs verbatim.
        /// </summary>
        static IEnumerator Fetch(Action<Manifest, string> done)
        {
            // The tick count makes each request URL unique, so a cached manifest is not reused.
            using var req = UnityWebRequest.Get(Origin + "manifest.json?t=" + DateTime.UtcNow.Ticks);
            req.timeout = 8;
            yield return req.SendWebRequest();
            if (req.result != UnityWebRequest.Result.Success) { done(null, null); yield break; }
            Manifest m = null;
            try { m = JsonUtility.FromJson<Manifest>(req.downloadHandler.text); }
            catch { }
            done(m != null && m.files != null && m.files.Length > 0 ? m : null, req.downloadHandler.text);
        }

        /// <summary>The check alone, for a running game: the boot checker runs
        /// once, and a game left open across a publish would otherwise never
        /// see the new build.</summary>
        public static IEnumerator NewerAvailable(Action<bool> done)
        {
            var local = Supported ? Local() : null;
            if (local == null) { done(false); yield break; }
            Manifest remote = null;
            yield return Fetch((m, _) => remote = m);
            // A build label that differs in either direction counts as newer.
            done(remote != null && remote.build != local.build);
        }

        public static IEnumerator Run(Action<bool> done)
        {
            var local = Supported ? Local() : null;
            if (local == null) { done(false); yield break; }

            Status = "Güncelleme denetleniyor…";
            Manifest remote = null;
            string remoteJson = null;
            yield return Fetch((m, json) => { remote = m; remoteJson = json; });
            // An equal build label ends the check even if individual files differ on disk.
            if (remote == null || remote.build == local.build) { Status = null; done(false); yield break; }

            Debug.Log($"[update] {local.build} -> {remote.build}");
            var have = new System.Collections.Generic.Dictionary<string, Entry>(StringComparer.OrdinalIgnoreCase);
            // Keys are compared case-insensitively, matching Windows file names.
            foreach (var e in local.files ?? Array.Empty<Entry>()) have[e.p] = e;

            var want = new System.Collections.Generic.List<Entry>();
            var keep = new System.Collections.Generic.HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var r in remote.files)
            {
                keep.Add(r.p);
                // One rejected remote path aborts the whole update before anything is staged.
                if (!SafePath(r.p)) { Fail($"bad path {r.p}"); done(false); yield break; }
                var dst = Path.Combine(Root, r.p);
                // A file is skipped only when the local manifest lists the same hash and the file
                // exists with the expected size. Its contents are not re-hashed, so an edited file
                // of equal size is kept.
                if (!(have.TryGetValue(r.p, out var mine) && mine.h == r.h && File.Exists(dst) && new FileInfo(dst).Length == r.s))
                    want.Add(r);
            }
            var gone = new System.Collections.Generic.List<string>();
            // Dropped files are removed only when their names pass SafePath, because each name is
            // written into a del line of the script.
            foreach (var e in have.Keys) if (!keep.Contains(e) && SafePath(e)) gone.Add(e);

            var stage = Path.Combine(Root, StageName);
            var files = Path.Combine(stage, "files");
            // Any stage folder left by an earlier run is removed first, so no stale files get
            // moved in.
            try { if (Directory.Exists(stage)) Directory.Delete(stage, true); Directory.CreateDirectory(files); }
            catch (Exception e) { Fail($"cannot write {stage}: {e.Message}"); done(false); yield break; }

            long total = 0, got = 0;
            foreach (var e in want) total += e.s;
            Fraction = 0f;

            for (int i = 0; i < want.Count; i++)
            {
                var e = want[i];
                var path = Path.Combine(files, e.p.Replace('/', Path.DirectorySeparatorChar));
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                bool ok = false;
                for (int attempt = 0; attempt < 3 && !ok; attempt++)
                {
                    using var req = new UnityWebRequest(Origin + "objects/" + e.h, "GET");
                    // A partial file is deleted if the request is aborted.
                    req.downloadHandler = new DownloadHandlerFile(path) { removeFileOnAbort = true };
                    req.timeout = 120;
                    var op = req.SendWebRequest();
                    while (!op.isDone)
                    {
                        // Progress counts bytes across all files: with 100 MB in total, 40 MB
                        // finished and 10 MB of the current file, Fraction is 0.5.
                        Fraction = total > 0 ? (got + (long)req.downloadedBytes) / (float)total : 1f;
                        Status = "Güncelleniyor… " + Mb(got + (long)req.downloadedBytes) + " / " + Mb(total) + " MB";
                        yield return null;
                    }
                    // Hash returns null for a missing file, so a download that produced nothing
                    // also fails the comparison and is retried, up to three attempts.
                    ok = req.result == UnityWebRequest.Result.Success && Hash(path) == e.h;
                    if (!ok) Debug.LogWarning($"[update] {e.p}: {req.error ?? "hash mismatch"} (try {attempt + 1})");
                }
                if (!ok) { Fail("download failed: " + e.p); done(false); yield break; }
                // The declared size, not the downloaded byte count, is added, which keeps the
                // running total consistent with total.
                got += e.s;
            }

            Status = "Güncelleme kuruluyor…";
            Fraction = 1f;
            try
            {
                // Both files are written without a byte-order mark, so the script's first bytes
                // are its first command.
                File.WriteAllText(Path.Combine(stage, ManifestName), remoteJson, new UTF8Encoding(false));
                var writer = Path.Combine(stage, "apply.cmd");
                // A missing or rejected exe name falls back to the default executable name.
                var exe = SafePath(remote.exe) ? remote.exe : "Norrerel.exe";
                File.WriteAllText(writer, Script(Process.GetCurrentProcess().Id, gone, exe), new UTF8Encoding(false));
                Process.Start(new ProcessStartInfo("cmd.exe", "/c \"" + writer + "\"")
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WorkingDirectory = Root,
                });
            }
            catch (Exception e) { Fail("cannot start the update: " + e.Message); done(false); yield break; }

            Debug.Log($"[update] {want.Count} files ({Mb(total)} MB) staged, {gone.Count} to remove; restarting");
            done(true);
            // The application quits so the script's wait loop sees this process exit before it
            // moves files over the running build.
            Application.Quit();
        }

        // The script waits until this process exits, moves the staged files
        // in, deletes dropped files and relaunches.
        const string StageName = "_update";
        const string ManifestName = "manifest.json";

        static string Script(int pid, System.Collections.Generic.List<string> gone, string exe)
        {
            var s = new StringBuilder();
            s.AppendLine("@echo off");
            s.AppendLine("chcp 65001 >nul");
            // The script sits in the stage folder, so its parent is the install root.
            s.AppendLine("cd /d \"%~dp0..\"");
            s.AppendLine($":wait");
            // This polls once a second until no process with this id is listed.
            s.AppendLine($"tasklist /FI \"PID eq {pid}\" 2>nul | find \"{pid}\" >nul && (timeout /t 1 /nobreak >nul & goto wait)");
            // /MOVE empties the staged tree into the root; /R:10 /W:1 retries locked files ten
            // times, one second apart.
            s.AppendLine("robocopy \"_update\\files\" \".\" /E /MOVE /R:10 /W:1 /NFL /NDL /NJH /NJS /NP >nul");
            foreach (var f in gone) s.AppendLine($"del /F /Q \"{f.Replace('/', '\\')}\" 2>nul");
            // The manifest is moved after the files, so it only describes the new build once the
            // files are in place.
            s.AppendLine($"move /Y \"_update\\{ManifestName}\" \"{ManifestName}\" >nul");
            s.AppendLine($"start \"\" \"{exe}\"");
            // Deletes the stage folder, including this script, as the last command.
            s.AppendLine($"(goto) 2>nul & rmdir /S /Q \"{StageName}\"");
            return s.ToString();
        }

        /// <summary>
        /// Rejects empty, rooted or ".." paths and any character that would change the meaning of a
        /// quoted line in the cmd script.
        /// </summary>
        static bool SafePath(string p) => !string.IsNullOrEmpty(p) && !p.Contains("..") && !Path.IsPathRooted(p) && p.IndexOfAny(new[] { '"', '%', '&', '|', '<', '>', '^' }) < 0;

        static string Hash(string path)
        {
            if (!File.Exists(path)) return null;
            using var sha = SHA256.Create();
            using var fs = File.OpenRead(path);
            var sb = new StringBuilder(64);
            foreach (var b in sha.ComputeHash(fs)) sb.Append(b.ToString("x2"));
            return sb.ToString();
        }

        /// <summary>
        /// 1048576 bytes is one MB, shown with one decimal place.
        /// </summary>
        static string Mb(long bytes) => (bytes / 1048576f).ToString("0.0");
        /// <summary>
        /// A cleared Status hides the boot progress display, and Boot then loads the current game.
        /// </summary>
        static void Fail(string why) { Debug.LogWarning("[update] " + why + "; starting the current build"); Status = null; }
    }
}
