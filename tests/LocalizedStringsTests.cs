using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;
using NationalInstruments.VisionCommon.Controls.Resources;
using Xunit;

namespace NationalInstruments.VisionCommon.Tests
{
    /// <summary>
    /// The embedded strings that the toolbar and the Save Image dialog read. They are read from the
    /// manifest resource that LocalizedStrings' ResourceManager asks for: the ResourceManager
    /// itself reads the assembly's attributes, and ThemeInfo is a WPF type.
    /// </summary>
    public class LocalizedStringsTests
    {
        [Fact]
        public void EveryStringIsEmbeddedAndExtensionsMakeFilterPatterns()
        {
            Dictionary<string, string> embedded = new Dictionary<string, string>();
            Assembly assembly = typeof(LocalizedStrings).Assembly;
            using (ResourceReader reader = new ResourceReader(assembly.GetManifestResourceStream(typeof(LocalizedStrings).FullName + ".resources")))
            {
                foreach (DictionaryEntry entry in reader)
                {
                    embedded.Add((string)entry.Key, (string)entry.Value);
                }
            }

            string[] names = typeof(LocalizedStrings).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Where(property => property.PropertyType == typeof(string)).Select(property => property.Name).ToArray();

            Assert.Equal(34, names.Length);
            Assert.All(names, name => Assert.False(string.IsNullOrEmpty(embedded.GetValueOrDefault(name)), name));

            // The dialog filter joins each extension as "|*." + extension.
            Assert.All(names.Where(name => name.EndsWith("ExtensionLabel")), name => Assert.Matches("^[a-z0-9]+$", embedded[name]));
        }
    }
}
