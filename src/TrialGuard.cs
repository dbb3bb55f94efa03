using System;
using System.Globalization;
using System.IO;

namespace App.Licensing
{
    /// <summary>
    /// The trial runs 30 days from the first use on this machine. The first-use date is written to
    /// a file under the user's local application data on the first call, and read once per process.
    /// </summary>
    internal static class TrialGuard
    {
        const int TrialDays = 30;

        static readonly object Lock = new object();

        static DateTime? firstUse;

        internal static void CheckTrialExpiry()
        {
            if (firstUse == null)
            {
                lock (Lock)
                {
                    if (firstUse == null)
                    {
                        firstUse = ReadFirstUse();
                    }
                }
            }
            if (DateTime.UtcNow > firstUse.Value.AddDays(TrialDays))
            {
                throw new InvalidOperationException("The DynamicIL trial period of " + TrialDays + " days has expired.");
            }
        }

        /// <summary>
        /// A missing or unreadable file starts the trial now and records that date.
        /// </summary>
        static DateTime ReadFirstUse()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DynamicIL");
            string file = Path.Combine(folder, "first-use");
            DateTime date;
            if (File.Exists(file) && DateTime.TryParse(File.ReadAllText(file).Trim(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out date))
            {
                return date.ToUniversalTime();
            }
            date = DateTime.UtcNow;
            Directory.CreateDirectory(folder);
            File.WriteAllText(file, date.ToString("o", CultureInfo.InvariantCulture));
            return date;
        }
    }
}
