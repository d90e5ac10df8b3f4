/*
 * Runs the built LOGGDPR.exe under Mono against a host data file in a fresh temp folder. It then
 * checks the upload XML in the privacy folder, the rows' sent flags, the summary line written back
 * to the file and the job's log. Three cases are covered: pending rows being uploaded, a failed
 * upload leaving the rows untouched, and no pending or bad data sending nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using TeamSystem.AgyoPrivacy.Models;
using Xunit;

namespace Tests
{
    /// <summary>Runs LOGGDPR.exe under Mono on a host data file of its own, with the native stand-ins.</summary>
    public class LoggdprRunTests
    {
        /// <summary>
        /// Key=value header that starts the host file; each row line has 13 pipe-separated fields
        /// and ends in the sent flag, 0 for pending and 1 for sent.
        /// </summary>
        const string Header = "prodotto=ESA001\nclasse=01\nrilascio=2024.10 \nragsoc=Rossi Srl\npariva=01234567890\ncompany=AZ1\ninstallation=INST-1\nenvironment=ENV-1\n";
        const string Rows =
            "row=20261217|7|mario@example.it|mrossi|PC1|93005|ANAGRAFICHE|I|R|Apertura clienti|ESA|az1|0\n" +
            "row=20261217|8|mario@example.it|mrossi|PC1|143512|ANAGRAFICHE|O|U|Modifica cliente|ESA|az1|0\n" +
            "row=20261217|9|anna@example.it|abianchi|PC2|171045|STAMPE|F|D|Stampa scheda|ESA|az1|0\n";

        string data, privacy;
        int exitCode;

        /// <summary>
        /// Each call makes a new temp folder, so runs never share host files or uploads; without
        /// the privacy folder the upload has no place to write and reports failure.
        /// </summary>
        string Run(string content, bool withPrivacyFolder = true)
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            data = Path.Combine(dir, "host.txt");
            privacy = Path.Combine(dir, "privacy");
            File.WriteAllText(data, content);
            if (withPrivacyFolder) Directory.CreateDirectory(privacy);
            string native = Path.Combine(Tools.Root, "stubs/native"), error;
            exitCode = Tools.Run("mono", Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location), "LOGGDPR.exe"), out error, new Dictionary<string, string>
            {
                { "MONO_IOMAP", "all" },
                { "LD_PRELOAD", Path.Combine(native, "libkernel32.dll.so") },
                { "LD_LIBRARY_PATH", native },
                { "LOGGDPR_HOST_DATA", data },
                { "AGYO_PRIVACY_DIR", privacy },
            });
            // The job's log lives under the common application data folder, not the temp folder,
            // so it is read back from there.
            return File.ReadAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "BelriVel/LogGDPR/LogGDPR.log"));
        }

        string[] Uploads()
        {
            return Directory.Exists(privacy) ? Directory.GetFiles(privacy) : new string[0];
        }

        [Fact]
        public void PendingRowsAreUploadedAndMarkedSent()
        {
            // The extra row already flagged 1 must be skipped, which is why exactly three rows are
            // uploaded.
            string log = Run(Header + "row=20261216|6|old@example.it|old|PC1|100000|X|I|R|Gia inviata|ESA|az1|1\n" + Rows);
            Assert.Contains("Termine procedura", log);
            Assert.Equal(0, exitCode);

            string upload = Assert.Single(Uploads());
            UserActivityLog sent;
            using (var stream = File.OpenRead(upload))
                sent = (UserActivityLog)new XmlSerializer(typeof(UserActivityLog)).Deserialize(stream);
            // VatCode and TaxId both come from pariva, and License and SystemInstallation join
            // ESA, prodotto and rilascio with its trailing space dropped.
            Assert.Equal(new[] { "ESA", "01234567890", "01234567890", "ESAESA0012024.10", "Rossi Srl", "ESAESA0012024.10", "AZ1", "INST-1", "ENV-1" },
                new[] { sent.Product, sent.VatCode, sent.TaxId, sent.License, sent.Owner, sent.SystemInstallation, sent.CompanyCode, sent.InstallationCode, sent.EnvironmentCode });

            Assert.Equal(3, sent.UserActivityLogRows.Count);
            var first = sent.UserActivityLogRows[0];
            // Time 93005 is HHmmss without the leading zero, so it reads as 9:30:05 on the row's
            // day.
            Assert.Equal(new DateTime(2026, 12, 17, 9, 30, 5), first.TimeStamp);
            Assert.Equal("Apertura clienti" + Environment.NewLine + "(azienda riferimento: AZ1)", first.Message);
            Assert.Equal(new[] { "mario@example.it", "mrossi", "PC1", "ANAGRAFICHE", "ESA" }, new[] { first.TeamSystemID, first.LocalUser, first.Client, first.Function, first.Application });
            // Action letters I, O and F map to Enter, Access and Print, and operation letters R, U
            // and D map to Read, Update and Delete.
            Assert.Equal(new[] { UserActivityAction.Enter, UserActivityAction.Access, UserActivityAction.Print }, sent.UserActivityLogRows.Select(r => r.Action).ToArray());
            Assert.Equal(new[] { UserActivityOperation.Read, UserActivityOperation.Update, UserActivityOperation.Delete }, sent.UserActivityLogRows.Select(r => r.Operation).ToArray());

            string[] lines = File.ReadAllLines(data);
            // All four rows, the old one included, end flagged 1, and the appended last line
            // carries sent=1, the count 3 and the upload's UUID file name.
            Assert.Equal(4, lines.Count(l => l.StartsWith("row=") && l.EndsWith("|1")));
            Assert.Matches("^sent=1\\|.+\\|3\\|" + Path.GetFileNameWithoutExtension(upload) + "$", lines.Last());
        }

        [Fact]
        public void FailedUploadLeavesRowsPending()
        {
            Run(Header + Rows, withPrivacyFolder: false);
            // Environment.Exit(-1) shows up as 255 on Unix because the exit status keeps only its
            // low eight bits.
            Assert.Equal(255, exitCode);
            Assert.Empty(Uploads());
            string[] lines = File.ReadAllLines(data);
            Assert.Equal(3, lines.Count(l => l.EndsWith("|0")));
            // With no upload the rows keep flag 0, and the summary line records sent=0, an empty
            // middle field, count 0 and no UUID.
            Assert.Equal("sent=0||0|", lines.Last());
        }

        [Fact]
        public void NoPendingOrUnknownRowsSendNothing()
        {
            Assert.Contains("Nessun dato da inviare.", Run(Header + Rows.Replace("|0\n", "|1\n")));
            Assert.Empty(Uploads());

            // An unknown action letter X or a lowercase operation x makes the job throw, so it
            // logs an exception and leaves the host file exactly as written.
            foreach (string bad in new[] { Rows.Replace("|F|D|", "|X|D|"), Rows.Replace("|F|D|", "|F|x|") })
            {
                Assert.Contains("Eccezione", Run(Header + bad));
                Assert.Empty(Uploads());
                Assert.Equal(Header + bad, File.ReadAllText(data));
            }
        }
    }
}
