namespace Norrerel.Shared
{
    public sealed class AccountDetails
    {
        public string FirstName = "";
        public string LastName = "";
        public string BirthDate = "";
        public string Email = "";
        public string Phone = "";

        /// <summary>
        /// A field of only whitespace counts as empty.
        /// </summary>
        public bool AnyEmpty() =>
            string.IsNullOrWhiteSpace(FirstName) || string.IsNullOrWhiteSpace(LastName) || string.IsNullOrWhiteSpace(BirthDate)
            || string.IsNullOrWhiteSpace(Email) || string.IsNullOrWhiteSpace(Phone);

        /// <summary>The first field that cannot be right, by its problem code (first-name, last-name,
        /// birth-date, too-young, email, phone), or null: names of two letters or more without digits,
        /// a past YYYY-MM-DD birth date at least 13 years back, one @ before a dotted domain,
        /// and 7 to 15 digits after an optional +.</summary>
        public string? Check()
        {
            if (!IsName(FirstName)) return "first-name";
            if (!IsName(LastName)) return "last-name";
            // The date must match yyyy-MM-dd exactly after trimming. A date after today's local
            // date is rejected.
            if (!System.DateTime.TryParseExact(BirthDate.Trim(), "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.None, out var born) || born > System.DateTime.Today) return "birth-date";
            // A pilot passes on the thirteenth birthday itself. AddYears moves a 29 February birth
            // to 28 February.
            if (born.AddYears(13) > System.DateTime.Today) return "too-young";
            var email = Email.Trim();
            var at = email.IndexOf('@');
            if (at < 1 || at != email.LastIndexOf('@') || email.Contains(' ')
                || email.IndexOf('.', at) < at + 2 || email.EndsWith(".")) return "email";
            // Spaces and dashes are removed before counting, and only one leading + is dropped.
            var phone = Phone.Trim().Replace(" ", "").Replace("-", "");
            if (phone.StartsWith("+")) phone = phone.Substring(1);
            if (phone.Length < 7 || phone.Length > 15 || !System.Linq.Enumerable.All(phone, char.IsDigit)) return "phone";
            return null;
        }

        static bool IsName(string name)
        {
            var letters = 0;
            foreach (var c in name.Trim())
            {
                // Any digit fails the whole name. Other non-letters such as hyphens pass but do
                // not count.
                if (char.IsDigit(c)) return false;
                if (char.IsLetter(c)) letters++;
            }
            return letters >= InputValidation.NameMin;
        }
    }
}
