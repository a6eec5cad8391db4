using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Torrozo.Controls.RecipeCompare;
using Torrozo.UI.RecipeEditor.Core;
using Xunit;

namespace Torrozo.UI.RecipeEditor.Tests
{
    public class CustomXmlSerializerTests
    {
        private static List<Item> MapItems()
        {
            return new List<Item> { new Item { No = "Etch", Name = "EtchA" }, new Item { No = "Depo", Name = "DepoB" } };
        }

        private static void AssertSameItems(List<Item> expected, List<Item> actual)
        {
            Assert.Equal(expected.Count, actual.Count);
            for (int i = 0; i < expected.Count; i++)
            {
                Assert.Equal(expected[i].No, actual[i].No);
                Assert.Equal(expected[i].Name, actual[i].Name);
            }
        }

        [Fact]
        public void FileWrittenBySerializeReadsBack()
        {
            var path = Path.GetTempFileName();
            try
            {
                CustomXmlSerializer.Serialize(MapItems(), path);

                AssertSameItems(MapItems(), CustomXmlSerializer.Deserialize<List<Item>>(new FileInfo(path)));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void StringFormRoundTrips()
        {
            string xml = CustomXmlSerializer.Serialize(MapItems());

            AssertSameItems(MapItems(), CustomXmlSerializer.Deserialize<List<Item>>(xml));
        }

        [Fact]
        public void BadInputThrowsWhatTheCodeThrows()
        {
            Assert.Throws<ArgumentNullException>(() => CustomXmlSerializer.Deserialize<List<Item>>(" \r\n"));
            Assert.Throws<EndOfStreamException>(() => CustomXmlSerializer.Deserialize<List<Item>>(new MemoryStream()));
            Assert.Throws<FileNotFoundException>(() =>
                CustomXmlSerializer.Deserialize<List<Item>>(new FileInfo(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml"))));
        }
    }
}
