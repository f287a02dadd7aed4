/*
 * Drives the title screen through three panels of one UI tree: a password sign-in form, a two-page
 * registration form and a race-and-class picker. The host moves the screen between states by
 * calling Ask, AskOutdated, Connecting, ChooseCharacter and Hide. It hears back through Submitted,
 * which carries a sign-in or registration request, and through CharacterChosen. The _awaiting flag
 * lets at most one request out per Ask, and _choosing does the same for each ChooseCharacter.
 * SignInStore keeps the session token, the remembered username and the last pilot choice in
 * PlayerPrefs, and PilotChoice is the JSON shape of that choice.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using Norrerel.Shared;

namespace Norrerel.Client.UI
{
    // The title screen: an account, then the character.
    public sealed class SignInController
    {
        /// <summary>
        /// Checked only in Forward before a registration goes out; Finish only requires the sign-in
        /// password to be non-empty.
        /// </summary>
        public const int MinPassword = 6;   // the server's own floor

        // The ship the chosen pair gets, written with its shipyard name. Boot knows
        // the shipyard and this screen does not, so it is asked for.
        public Func<string, string, string> HullLabel;

        /// <summary>
        /// All of these are looked up once in the constructor through Need, so a missing named
        /// element fails construction instead of a later click.
        /// </summary>
        private readonly VisualElement _root, _signInPanel, _registerPanel, _characterPanel;
        private readonly Label _title, _error, _regTitle, _regStep, _regError, _preview;
        private readonly TextField _username, _password, _firstName, _lastName,
                                   _birthDate, _email, _phone, _pilotName, _regPassword, _again;
        private readonly Toggle _remember;
        private readonly Button _submit, _toggle, _next, _back, _update;
        private readonly VisualElement _personal, _pilot, _raceGrid, _classGrid;

        /// <summary>
        /// _registering picks sign-in or registration wording and decides where Ask sends a reason.
        /// _choosing is true only between ChooseCharacter and Begin. _awaiting is set by Ask and
        /// cleared when a request is submitted, so Enter or a second click cannot send twice.
        /// </summary>
        private bool _registering, _choosing, _awaiting;
        private int _at = 1;                  // 1 the person, 2 the pilot
        /// <summary>
        /// The defaults match PilotChoice's field defaults. ChooseCharacter replaces them with a
        /// valid stored choice, and chip clicks replace them too.
        /// </summary>
        private string _race = "aitarion", _shipClass = "warrior", _updateUrl;
        /// <summary>
        /// Each chip is paired with the id it selects, so RenderCharacter can mark the chip whose
        /// id equals _race or _shipClass.
        /// </summary>
        private readonly List<(string value, Button chip)> _raceChips = new(), _classChips = new();

        public event Action<SignInRequest> Submitted;
        public event Action<PilotChoice> CharacterChosen;

        public SignInController(VisualElement root)
        {
            // Falls back to the given root when it has no child named "signin", and Need searches
            // whichever one is used.
            _root = root.Q<VisualElement>("signin") ?? root;
            UiText.ApplyStaticText(_root);
            _signInPanel = Need<VisualElement>("signin-panel");
            _registerPanel = Need<VisualElement>("register-panel");
            _characterPanel = Need<VisualElement>("character-panel");
            _title = Need<Label>("signin-title");
            _error = Need<Label>("signin-error");
            _username = Need<TextField>("signin-username");
            _password = Need<TextField>("signin-password");
            _remember = Need<Toggle>("signin-remember");
            _submit = Need<Button>("signin-submit");
            _toggle = Need<Button>("signin-toggle");

            // The update button is built in code rather than found. It copies the submit button's
            // classes to get the same look and sits right after the error label. It stays hidden
            // until AskOutdated sets _updateUrl; with no URL a click does nothing.
            _update = new Button(() => { if (_updateUrl != null) Application.OpenURL(_updateUrl); }) { name = "signin-update" };
            foreach (var style in _submit.GetClasses()) _update.AddToClassList(style);
            _update.style.marginTop = 8f;
            _error.parent.Insert(_error.parent.IndexOf(_error) + 1, _update);
            UiText.Show(_update, false);

            _regTitle = Need<Label>("register-title");
            _regStep = Need<Label>("register-step");
            _regError = Need<Label>("register-error");
            _personal = Need<VisualElement>("register-personal");
            _pilot = Need<VisualElement>("register-pilot");
            _firstName = Need<TextField>("register-first-name");
            _lastName = Need<TextField>("register-last-name");
            _birthDate = Need<TextField>("register-birth-date");
            _email = Need<TextField>("register-email");
            _phone = Need<TextField>("register-phone");
            _pilotName = Need<TextField>("register-pilot-name");
            _regPassword = Need<TextField>("register-password");
            _again = Need<TextField>("register-again");
            _next = Need<Button>("register-next");
            _back = Need<Button>("register-back");
            _raceGrid = Need<VisualElement>("race-grid");
            _classGrid = Need<VisualElement>("class-grid");
            _preview = Need<Label>("character-preview");

            Placeholder(_username, Strings.SignIn.Username);
            Placeholder(_password, Strings.SignIn.Password);
            Placeholder(_firstName, Strings.SignIn.Details.FirstName);
            Placeholder(_lastName, Strings.SignIn.Details.LastName);
            Placeholder(_birthDate, "YYYY-AA-GG");
            Placeholder(_email, Strings.SignIn.Details.Email);
            Placeholder(_phone, Strings.SignIn.Details.Phone);
            Placeholder(_pilotName, Strings.SignIn.Pilot.Name);
            Placeholder(_regPassword, Strings.SignIn.Pilot.Password);
            Placeholder(_again, Strings.SignIn.Pilot.Again);
            _password.isPasswordField = true;
            _regPassword.isPasswordField = true;
            _again.isPasswordField = true;

            _remember.text = Strings.SignIn.Remember;
            _back.text = Strings.SignIn.Details.Back;

            // The fields are prefilled only when a stored entry parses. SetValueWithoutNotify
            // avoids change callbacks. Because RememberCredentials writes an empty password, the
            // password field comes back empty.
            var remembered = SignInStore.StoredCredentials(out var rememberedName, out var rememberedPassword);
            _remember.SetValueWithoutNotify(remembered);
            if (remembered) { _username.SetValueWithoutNotify(rememberedName); _password.SetValueWithoutNotify(rememberedPassword); }

            _submit.clicked += Finish;
            // Switching into registration also resets it to page one and clears its error.
            _toggle.clicked += () => { _registering = !_registering; Render(); if (_registering) AskRegistration(null); };
            _next.clicked += Forward;
            _back.clicked += Backward;
            Need<Button>("character-begin").clicked += Begin;
            // Enter on each panel runs the same action as that panel's main button.
            OnEnter(_signInPanel, Finish);
            OnEnter(_registerPanel, Forward);
            OnEnter(_characterPanel, Begin);

            BuildChips();
            // The whole screen starts hidden, and only Ask, Connecting or ChooseCharacter shows
            // it.
            UiText.Show(_root, false);
            UiText.Show(_registerPanel, false);
            UiText.Show(_characterPanel, false);
            Render();
        }

        private T Need<T>(string name) where T : VisualElement
        {
            var element = _root.Q<T>(name);
            // Fails at construction time, naming the element, so a layout missing an id is caught
            // at once.
            if (element == null) throw new InvalidOperationException($"Missing sign-in element #{name}");
            return element;
        }

        private static void Placeholder(TextField field, string text)
        {
            field.textEdition.placeholder = text;
            field.textEdition.hidePlaceholderOnFocus = false;  // keep it legible in the dark frost theme
        }

        private static void OnEnter(VisualElement panel, Action action)
            => panel.RegisterCallback<KeyDownEvent>(evt =>
            {
                // TrickleDown registration sees the key before the focused text field does, and
                // StopPropagation keeps it from going further.
                if (evt.keyCode != KeyCode.Return && evt.keyCode != KeyCode.KeypadEnter) return;
                evt.StopPropagation();
                action();
            }, TrickleDown.TrickleDown);

        /// <summary>
        /// With no reason, the error shows empty text, or the updated notice when updatedNotice is
        /// true; a reason is worded through Strings.SignIn.Refusal. While registering, the reason
        /// goes to the registration form instead and the sign-in form is left as it was.
        /// </summary>
        public void Ask(string reason = null, bool updatedNotice = false)
        {
            _awaiting = true;
            if (_registering)
            {
                UiText.Show(_root, true);
                AskRegistration(reason);
                return;
            }
            UiText.Set(_error, reason == null ? (updatedNotice ? Strings.SignIn.Updated : "") : Strings.SignIn.Refusal(reason));
            UiText.Show(_update, false);
            ShowOnly(_signInPanel);
            Busy(false);
            UiText.Show(_root, true);
            Render();
            (string.IsNullOrEmpty(_username.value) ? (Focusable)_username : _password).Focus();
        }

        /// <summary>
        /// Calls Ask first so the form is idle, then overwrites the error and reveals the update
        /// button. Because Ask hides that button again, any later Ask clears the outdated state.
        /// </summary>
        public void AskOutdated(string downloadUrl)
        {
            _registering = false;
            Ask();
            UiText.Set(_error, Strings.SignIn.AppOutdated);
            _updateUrl = downloadUrl;
            _update.text = Strings.SignIn.AppUpdate;
            UiText.Show(_update, true);
        }

        /// <summary>
        /// Only disables the inputs and shows the connecting label; _awaiting is left as it is.
        /// </summary>
        public void Connecting()
        {
            UiText.Set(_error, "");
            ShowOnly(_signInPanel);
            Busy(true);
            UiText.Show(_root, true);
        }

        public void Hide()
        {
            _registering = false;               // the account is made: a later ask is a sign-in
            UiText.Show(_root, false);
        }

        // Asked after the account has been accepted: a stored race and class
        // are already filled in for a returning pilot.
        public void ChooseCharacter()
        {
            var stored = SignInStore.StoredChoice();
            // A null result leaves the current selection as it is. That covers no entry, text that
            // does not parse, and a race or class the catalogue lacks.
            if (stored != null) { _race = stored.race; _shipClass = stored.shipClass; }
            _choosing = true;
            ShowOnly(_characterPanel);
            UiText.Show(_root, true);
            RenderCharacter();
        }

        private void Finish()
        {
            // Ignores Enter or clicks until the host calls Ask again after a submit.
            if (!_awaiting) return;
            var name = (_username.value ?? "").Trim();
            var pass = _password.value ?? "";
            // The username is trimmed but the password is sent exactly as typed, so "  ann " is
            // sent as "ann".
            if (name.Length == 0 || pass.Length == 0) { UiText.Set(_error, Strings.SignIn.BothRequired); return; }
            // Only the name is written; unticking the box deletes any stored entry.
            if (_remember.value) SignInStore.RememberCredentials(name);
            else SignInStore.ForgetCredentials();
            _awaiting = false;
            UiText.Set(_error, "");
            Busy(true);
            Submitted?.Invoke(new SignInRequest { Kind = SignInKind.Password, Username = name, Password = pass });
        }

        private void Busy(bool flag)
        {
            foreach (var e in new VisualElement[] { _username, _password, _remember, _submit, _toggle }) e.SetEnabled(!flag);
            // When not busy, the label goes back to the one Render would set for the current mode.
            UiText.Set(_submit, flag ? Strings.SignIn.Connecting : (_registering ? Strings.SignIn.Register : Strings.SignIn.Enter));
        }

        private void Render()
        {
            UiText.Set(_title, _registering ? Strings.SignIn.RegisterTitle : Strings.SignIn.Title);
            UiText.Set(_submit, _registering ? Strings.SignIn.Register : Strings.SignIn.Enter);
            UiText.Set(_toggle, _registering ? Strings.SignIn.HaveAccount : Strings.SignIn.NeedAccount);
        }

        /// <summary>
        /// Exactly one of the three panels stays visible, and an unknown panel hides all three.
        /// </summary>
        private void ShowOnly(VisualElement panel)
        {
            UiText.Show(_signInPanel, panel == _signInPanel);
            UiText.Show(_registerPanel, panel == _registerPanel);
            UiText.Show(_characterPanel, panel == _characterPanel);
        }

        // A refusal on an email picks the page: the last one is about the name.
        private void AskRegistration(string reason)
        {
            ShowOnly(_registerPanel);
            UiText.Set(_regError, reason == null ? "" : Strings.SignIn.Refusal(reason));
            // A reason that does not mention an email keeps the page the user is on.
            if (reason == null) _at = 1;
            else if (reason.Contains("email")) _at = 1;
            RegisterBusy(false);
            RenderRegistration();
        }

        private AccountDetails Details() => new AccountDetails
        {
            FirstName = _firstName.value ?? "",
            LastName = _lastName.value ?? "",
            BirthDate = _birthDate.value ?? "",
            Email = _email.value ?? "",
            Phone = _phone.value ?? "",
        };

        private void Forward()
        {
            if (_at == 1)
            {
                var details = Details();
                // Emptiness is checked first under the fixed problem key "empty"; Check returns
                // null when the details pass, or a key that Problem words.
                if (details.AnyEmpty()) { UiText.Set(_regError, Strings.SignIn.Details.Problem("empty")); return; }
                var trouble = details.Check();
                if (trouble != null) { UiText.Set(_regError, Strings.SignIn.Details.Problem(trouble)); return; }
                // Page one only moves on locally, and nothing is sent until page two passes.
                _at = 2; UiText.Set(_regError, ""); RenderRegistration();
                return;
            }
            var pilot = (_pilotName.value ?? "").Trim();
            var pass = _regPassword.value ?? "";
            if (pilot.Length == 0 || pass.Length == 0) { UiText.Set(_regError, Strings.SignIn.BothRequired); return; }
            // The checks run in order: both fields present, then the length floor (five characters
            // fail against 6), then the confirmation matching exactly.
            if (pass.Length < MinPassword) { UiText.Set(_regError, Strings.SignIn.Pilot.TooShort(MinPassword)); return; }
            if (pass != (_again.value ?? "")) { UiText.Set(_regError, Strings.SignIn.Pilot.Mismatch); return; }
            // Validation runs before this guard, so errors still show while a request is pending.
            if (!_awaiting) return;
            _awaiting = false;
            UiText.Set(_regError, "");
            ShowOnly(_signInPanel);             // watch verification start
            UiText.Set(_error, "");
            Busy(true);
            // Details() is read again, so the request carries the page-one values as they stand at
            // submit time.
            Submitted?.Invoke(new SignInRequest { Kind = SignInKind.Register, Username = pilot, Password = pass, Details = Details() });
        }

        // Escape: the same page back, and from the first to the sign-in form.
        public bool Back()
        {
            // Returns false when not registering or when the registration panel is hidden, so the
            // caller can use Escape for something else.
            if (!_registering || _registerPanel.style.display.value == DisplayStyle.None) return false;
            Backward();
            return true;
        }

        private void Backward()
        {
            // From page two this returns to page one and keeps everything typed; from page one it
            // leaves registration.
            if (_at == 2) { _at = 1; UiText.Set(_regError, ""); RenderRegistration(); return; }
            _registering = false;               // Escape leaves registration entirely
            ShowOnly(_signInPanel);
            UiText.Set(_error, "");
            Busy(false);
            Render();
            _username.Focus();
        }

        private void RegisterBusy(bool flag)
        {
            foreach (var e in new VisualElement[] { _firstName, _lastName, _birthDate, _email, _phone, _pilotName, _regPassword, _again, _next, _back })
                e.SetEnabled(!flag);
            // When not busy, the button shows the label for the current page.
            UiText.Set(_next, flag ? Strings.SignIn.Connecting : NextLabel());
        }

        private string NextLabel() => _at == 1 ? Strings.SignIn.Details.Next : Strings.SignIn.Register;

        private void RenderRegistration()
        {
            UiText.Set(_regTitle, _at == 1 ? Strings.SignIn.Details.Title : Strings.SignIn.Pilot.Title);
            UiText.Set(_regStep, Strings.SignIn.Details.Step(_at, 3));
            UiText.Show(_personal, _at == 1);
            UiText.Show(_pilot, _at == 2);
            UiText.Set(_next, NextLabel());
            // On page one the back button uses the wording of the have-an-account link, since
            // pressing it leaves registration.
            UiText.Set(_back, _at == 1 ? Strings.SignIn.HaveAccount : Strings.SignIn.Details.Back);
            (_at == 1 ? _firstName : _pilotName).Focus();
        }

        // One chip per race, one per class, generated once and then restyled: the
        // row is small and never grows, so there is no list to reuse the data of.
        private void BuildChips()
        {
            // Strings.Races and Strings.Classes are indexed by every catalogue id, so each id
            // needs an entry there.
            foreach (var race in UiCatalog.RaceIds)
            {
                var names = Strings.Races[race];
                // foreach gives each iteration its own variable, so every chip's lambda sets its
                // own id.
                var chip = Chip(names.Label, names.Summary, () => { _race = race; RenderCharacter(); });
                _raceGrid.Add(chip);
                _raceChips.Add((race, chip));
            }
            foreach (var shipClass in UiCatalog.ShipClassIds)
            {
                var chip = Chip(Strings.Classes[shipClass].Label, "", () => { _shipClass = shipClass; RenderCharacter(); });
                _classGrid.Add(chip);
                _classChips.Add((shipClass, chip));
            }
        }

        /// <summary>
        /// The labels ignore picking so that clicks land on the button itself.
        /// </summary>
        private static Button Chip(string title, string summary, Action onPick)
        {
            var chip = new Button(onPick);
            chip.AddToClassList("signin__chip");
            var head = new Label(title) { pickingMode = PickingMode.Ignore };
            head.AddToClassList("signin__chip-title");
            chip.Add(head);
            if (!string.IsNullOrEmpty(summary))
            {
                var s = new Label(summary) { pickingMode = PickingMode.Ignore };
                s.AddToClassList("signin__chip-summary");
                chip.Add(s);
            }
            return chip;
        }

        private void RenderCharacter()
        {
            foreach (var (value, chip) in _raceChips) UiText.Toggle(chip, "is-on", value == _race);
            foreach (var (value, chip) in _classChips) UiText.Toggle(chip, "is-on", value == _shipClass);
            var shipClass = Strings.Classes[_shipClass];
            // Ability names are joined with " · ", so two abilities A and B read "A · B".
            var kit = string.Join(" · ", System.Linq.Enumerable.Select(UiCatalog.AbilitiesForClass(_shipClass), id => Strings.AbilityName(id)));
            // The hull line is left out when HullLabel is unset or returns null or empty.
            var hull = HullLabel?.Invoke(_race, _shipClass);
            var lines = new List<string>
            {
                "<b><color=#cfe6f5>" + shipClass.Label + "</color></b> — " + shipClass.Summary,
            };
            if (!string.IsNullOrEmpty(hull)) lines.Add(Strings.Character.StarterHull + ": <b><color=#47e0d0>" + hull + "</color></b>");
            lines.Add(Strings.Character.Kit + ": " + kit);
            // Rich text must be on for the bold and color tags in the lines to render.
            _preview.enableRichText = true;
            _preview.text = string.Join("\n", lines);
        }

        private void Begin()
        {
            // Only the first Begin after each ChooseCharacter does anything.
            if (!_choosing) return;
            _choosing = false;
            var choice = new PilotChoice(_race, _shipClass);
            // The choice is stored before the event, so the next ChooseCharacter prefills it.
            SignInStore.RememberChoice(choice);
            UiText.Show(_characterPanel, false);
            UiText.Show(_root, false);          // sign-in stays hidden while the world boots
            UiText.Show(_signInPanel, true);    // ready to show if the world changes its mind
            CharacterChosen?.Invoke(choice);
        }
    }

    // The character a pilot is asked for when they first sign in.
    [Serializable]
    public sealed class PilotChoice
    {
        /// <summary>
        /// These defaults stand when a PilotChoice is built with no arguments; JsonUtility works on
        /// its public fields.
        /// </summary>
        public string race = "aitarion";
        public string shipClass = "warrior";
        public PilotChoice() { }
        public PilotChoice(string race, string shipClass) { this.race = race; this.shipClass = shipClass; }
    }

    // PlayerPrefs storage: a token across runs, the remembered sign-in and the
    // chosen character.
    public static class SignInStore
    {
        /// <summary>
        /// The three PlayerPrefs keys, one per stored item.
        /// </summary>
        public const string TokenKey = "norrerel.session";
        public const string RememberKey = "norrerel.remember";
        public const string ChoiceKey = "norrerel.pilot";

        public static string StoredToken()
        {
            var token = PlayerPrefs.GetString(TokenKey, "");
            // A missing entry and an empty one both read as null, so Remember(null) followed by
            // StoredToken gives null.
            return string.IsNullOrEmpty(token) ? null : token;
        }

        // Passed through unchanged: the server is the only thing that knows what
        // a fresh token looks like, so this is not required to be a well-formed one.
        public static void Remember(string token) { PlayerPrefs.SetString(TokenKey, token ?? ""); PlayerPrefs.Save(); }
        /// <summary>
        /// Deletes the token and saves at once, so the next run finds none.
        /// </summary>
        public static void Forget() { PlayerPrefs.DeleteKey(TokenKey); PlayerPrefs.Save(); }

        /// <summary>
        /// JsonUtility needs the Serializable attribute and public fields to read and write this
        /// type.
        /// </summary>
        [Serializable]
        private sealed class Remembered { public string username; public string password; }

        // The name on disk so the form is filled in next time (the password is
        // not kept); forgotten when the box is unticked at the next sign-in.
        public static bool StoredCredentials(out string username, out string password)
        {
            username = password = null;
            var raw = PlayerPrefs.GetString(RememberKey, "");
            if (string.IsNullOrEmpty(raw)) return false;
            // Text that is not valid JSON counts as nothing stored rather than throwing to the
            // caller.
            try
            {
                var parsed = JsonUtility.FromJson<Remembered>(raw);
                // An entry lacking either value counts as nothing stored.
                if (parsed == null || parsed.username == null || parsed.password == null) return false;
                username = parsed.username;
                password = parsed.password;
                return true;
            }
            catch (ArgumentException) { return false; }
        }

        public static void RememberCredentials(string username)
        {
            PlayerPrefs.SetString(RememberKey, JsonUtility.ToJson(new Remembered { username = username, password = "" }));
            PlayerPrefs.Save();
        }

        public static void ForgetCredentials() { PlayerPrefs.DeleteKey(RememberKey); PlayerPrefs.Save(); }

        // The chosen race and class, or nothing: a value the catalogue no longer
        // knows is not guessed at.
        public static PilotChoice StoredChoice()
        {
            var raw = PlayerPrefs.GetString(ChoiceKey, "");
            if (string.IsNullOrEmpty(raw)) return null;
            try
            {
                var parsed = JsonUtility.FromJson<PilotChoice>(raw);
                if (parsed == null) return null;
                // The race goes through Rules.CanonicalRace before it is checked, so the catalogue
                // sees whatever form that function returns.
                parsed.race = Rules.CanonicalRace(parsed.race);
                bool raceKnown = false, classKnown = false;
                // Both ids must appear in the catalogue. If either is missing the whole choice is
                // dropped, not just the unknown half.
                foreach (var race in UiCatalog.RaceIds) raceKnown |= race == parsed.race;
                foreach (var shipClass in UiCatalog.ShipClassIds) classKnown |= shipClass == parsed.shipClass;
                return raceKnown && classKnown ? parsed : null;
            }
            catch (ArgumentException) { return null; }
        }

        /// <summary>
        /// Overwrites any earlier choice and saves right away.
        /// </summary>
        public static void RememberChoice(PilotChoice choice) { PlayerPrefs.SetString(ChoiceKey, JsonUtility.ToJson(choice)); PlayerPrefs.Save(); }
    }
}
