/*
 * Checks the impersonation settings parsed from a throwaway configuration file. Load wraps the
 * given rule elements in a section with a fixed username and password, reads the section back, and
 * deletes the file. The tests then check that the first rule matching a principal decides, and
 * that no match means refusal. They also cover "*" for everyone and "?" for anonymous, and that
 * malformed rules throw a ConfigurationException while loading.
 */
using System;
using System.Configuration;
using System.IO;
using System.Security.Principal;
using Telerik.FileManager.Configuration;
using Xunit;

namespace Telerik.FileManager.Tests
{
    /// <summary>Job 3: the impersonation rules, read from a configuration file.</summary>
    public class ImpersonationRuleTests
    {
        /// <summary>
        /// The return value is computed before the finally block runs, so the section is read
        /// before its file is deleted, and the file is removed even when loading throws.
        /// </summary>
        private static ImpersonationSettings Load(string rules)
        {
            string path = Path.Combine(Path.GetTempPath(), "fm-" + Guid.NewGuid().ToString("N") + ".config");
            File.WriteAllText(path, @"<?xml version=""1.0""?>
<configuration>
  <configSections>
    <sectionGroup name=""telerik"">
      <section name=""fileManager"" type=""Telerik.FileManager.Configuration.SectionHandler, Telerik.FileManager"" />
    </sectionGroup>
  </configSections>
  <telerik><fileManager><impersonation username=""nobody"" password=""secret"">" + rules + @"</impersonation></fileManager></telerik>
</configuration>");
            try
            {
                System.Configuration.Configuration config = ConfigurationManager.OpenMappedExeConfiguration(
                    new ExeConfigurationFileMap { ExeConfigFilename = path }, ConfigurationUserLevel.None);
                return ((SectionHandler)config.GetSection("telerik/fileManager")).Impersonation;
            }
            finally
            {
                File.Delete(path);
            }
        }

        private static IPrincipal User(string name, params string[] roles)
        {
            return new GenericPrincipal(new GenericIdentity(name ?? string.Empty), roles);
        }

        [Fact]
        public void TheFirstRuleThatAppliesDecides()
        {
            // Traced: alice matches "ALICE, carol", so names compare case-insensitively in a
            // comma-separated list. dave is allowed through the Editors role. bob hits the first
            // deny before his role or the final allow is reached. erin falls to deny "*".
            ImpersonationSettings settings = Load(
                @"<deny users=""bob"" /><allow roles=""Editors"" /><allow users=""ALICE, carol"" /><deny users=""*"" /><allow users=""bob"" />");

            Assert.Equal("nobody", settings.Username);
            Assert.Equal("secret", settings.Password);
            // All five rules are kept, including the one after deny "*" that can never decide.
            Assert.Equal(5, settings.Rules.Count);
            Assert.True(settings.IsUserAllowed(User("alice")));
            Assert.True(settings.IsUserAllowed(User("dave", "Editors")));
            Assert.False(settings.IsUserAllowed(User("bob", "Editors")));
            Assert.False(settings.IsUserAllowed(User("erin")));
        }

        [Fact]
        public void AnonymousAndEveryone()
        {
            ImpersonationSettings settings = Load(@"<deny users=""?"" /><allow users=""*"" />");

            Assert.True(settings.IsUserAllowed(User("erin")));
            Assert.False(settings.IsUserAllowed(User(null)));
            // A deny ahead of allow "*" makes EveryoneAllowed false; only the lone allow "*" makes
            // it true.
            Assert.True(settings.EveryoneAllowed == false);
            Assert.True(Load(@"<allow users=""*"" />").EveryoneAllowed);
        }

        [Fact]
        public void NoRuleThatAppliesMeansNo()
        {
            // With no rules, or none that match, the answer is no.
            Assert.False(Load(string.Empty).IsUserAllowed(User("alice")));
            Assert.False(Load(@"<allow users=""bob"" />").IsUserAllowed(User("alice")));
        }

        [Fact]
        public void MalformedRulesAreRefused()
        {
            // The rejected cases are a partial wildcard, a wildcard in roles, a rule with neither
            // users nor roles, and an unknown element name.
            Assert.ThrowsAny<ConfigurationException>(() => Load(@"<allow users=""a*"" />"));
            Assert.ThrowsAny<ConfigurationException>(() => Load(@"<allow roles=""*"" />"));
            Assert.ThrowsAny<ConfigurationException>(() => Load(@"<allow />"));
            Assert.ThrowsAny<ConfigurationException>(() => Load(@"<permit users=""bob"" />"));
        }
    }
}
