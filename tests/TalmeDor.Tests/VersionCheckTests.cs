/*
 * Checks the version check made while the form starts. A portal version one minor step newer
 * queues one error and shows the update message box; the same version does neither. With no portal
 * at all, the form still starts and its error queue stays empty.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static TalmeDor.Tests.Harness;

namespace TalmeDor.Tests
{
    public class VersionCheckTests
    {
        public static string AssemblyVersion(int addToMinor = 0)
        {
            var version = typeof(MainForm).Assembly.GetName().Version;
            return version.Major + "." + (version.Minor + addToMinor) + "." + version.Build;
        }

        [Theory]
        [InlineData(1, true)]
        [InlineData(0, false)]
        public void NewerServerVersionIsQueuedAndTold(int addToMinor, bool told)
        {
            using (var portal = new StandIn("Portal", PortalPort))
            using (var prompts = new Prompts(DialogResult.OK))
            {
                File.WriteAllText(Path.Combine(portal.Data, "TalmeDor.version"), AssemblyVersion(addToMinor) + "\n");
                var form = Start(out var errors);
                form.Close();
                Assert.Equal(told ? new[] { "Hiba a verzió ellenőrzés közben" } : new string[0], errors.Select(e => e.AdditionalText));
                Assert.Equal(told, prompts.Texts.Any(t => t.StartsWith("Verzió frissítés: Az Ön által használt programnak elérhető újabb verziója!")));
                // In the same-version case, any message box at all makes this fail, not just the
                // update message.
                Assert.Equal(told, prompts.Texts.Any());
                if (told)
                    Assert.Contains(AssemblyVersion(1), errors.Single().MyException.Message);
            }
        }

        [Fact]
        public void WithNoServerTheProgramStartsAndQueuesNothing()
        {
            var form = Start(out var errors);
            Assert.NotNull(MainBrowserTab(form));
            form.Close();
            Assert.Empty(errors);
        }
    }
}
