/*
 * Checks CustomXmlSerializer's file, string and stream forms of Deserialize, and its string
 * Serialize, on lists of Item. Each test stands alone; the first needs map.xml and a Config folder
 * in the test run's base directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Torrozo.Controls.RecipeCompare;
using Torrozo.UI.RecipeEditor.Core;
using Xunit;

namespace Torrozo.UI.RecipeEditor.Tests
{
    public class CustomXmlSerializerTests
    {
        [Fact]
        public void MapFileBesideTheProgramNamesATemplateThere()
        {
            var dir = AppDomain.CurrentDomain.BaseDirectory;

            var list = CustomXmlSerializer.Deserialize<List<Item>>(new FileInfo(Path.Combine(dir, "map.xml")));

            var item = Assert.Single(list);
            Assert.Equal("EpiGrowth", item.Name);
            // The entry's No is the template's file name without extension, so No "X" points at
            // Config/X.xml.
            Assert.True(File.Exists(Path.Combine(dir, "Config", item.No + ".xml")));
        }

        [Fact]
        public void StringFormRoundTrips()
        {
            var items = new List<Item> { new Item { No = "Etch", Name = "EtchA" }, new Item { No = "Depo", Name = "DepoB" } };

            var read = CustomXmlSerializer.Deserialize<List<Item>>(CustomXmlSerializer.Serialize(items));

            // Joining No and Name checks that both fields and the list order survive the round
            // trip.
            Assert.Equal(new[] { "Etch:EtchA", "Depo:DepoB" }, read.ConvertAll(item => item.No + ":" + item.Name));
        }

        [Fact]
        public void BadInputThrowsWhatTheCodeThrows()
        {
            // Whitespace-only text, an empty stream and a missing file are each expected to throw
            // their own exception type.
            Assert.Throws<ArgumentNullException>(() => CustomXmlSerializer.Deserialize<List<Item>>(" \r\n"));
            Assert.Throws<EndOfStreamException>(() => CustomXmlSerializer.Deserialize<List<Item>>(new MemoryStream()));
            Assert.Throws<FileNotFoundException>(() =>
                CustomXmlSerializer.Deserialize<List<Item>>(new FileInfo(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml"))));
        }
    }
}
