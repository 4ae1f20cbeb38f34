// The recent list: HistoryManager and its XML file of HistoryItem elements.
using System;
using System.IO;
using System.Linq;
using System.Windows;
using IxveTor;
using Xunit;

namespace IxveTor.Tests
{
    public class HistoryTests
    {
        /// <summary>
        /// A new GUID per test instance gives each test its own folder, so the history file does
        /// not exist when the first manager opens it.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "ixvetor-hist-" + Guid.NewGuid().ToString("N"));

        string HistoryFile => Path.Combine(dir, "history.xml");

        /// <summary>
        /// Each file holds five bytes, which the FileSize check expects; the item gets the full
        /// path, which is read back as Filename and Filepath.
        /// </summary>
        HistoryItem NewItem(string name, TimeSpan duration, Size resolution, int recType)
        {
            Directory.CreateDirectory(dir);
            var path = Path.Combine(dir, name);
            File.WriteAllText(path, "12345");
            return new HistoryItem(path, duration, resolution, recType);
        }

        [Fact]
        public void AppendedItemsReloadAndEmptyFieldsKeepDefaults()
        {
            var manager = new HistoryManager(HistoryFile);
            manager.AppendItem(NewItem("a.mp4", new TimeSpan(1, 2, 3), new Size(1280.7, 720), 0));
            // TimeSpan.MinValue and Size.Empty come back as empty Duration and Resolution strings.
            manager.AppendItem(NewItem("b.png", TimeSpan.MinValue, Size.Empty, 2));

            // A second manager on the same file sees both items, so AppendItem writes the file at
            // once.
            var items = new HistoryManager(HistoryFile).HistoryItems;

            Assert.Equal(2, items.Count);
            Assert.Equal("a.mp4", items[0].Filename);
            Assert.Equal(dir, items[0].Filepath);
            Assert.Equal("01:02:03", items[0].Duration);
            // The width 1280.7 shows as 1280, so the fraction is cut off, not rounded.
            Assert.Equal("1280x720", items[0].Resolution);
            Assert.Equal(5, items[0].FileSize);
            Assert.Equal(manager.HistoryItems[0].DateTime, items[0].DateTime);
            Assert.False(items[0].Readed);
            Assert.Equal("", items[1].Duration);
            Assert.Equal("", items[1].Resolution);
            Assert.Equal(2, items[1].RecType);
        }

        [Fact]
        public void DeletedItemsLeaveTheFileOnlyOnSave()
        {
            var manager = new HistoryManager(HistoryFile);
            foreach (var name in new[] { "a.mp4", "b.mp4", "c.mp4" })
                manager.AppendItem(NewItem(name, TimeSpan.FromSeconds(5), new Size(640, 480), 0));

            // Removing index 0 shifts the list to b, c, so index 1 is now c.mp4 and only b.mp4
            // remains.
            manager.DeleteItem(manager.HistoryItems[0], false);
            manager.DeleteItem(manager.HistoryItems[1], false);
            // Deleting changes only the list in memory until SaveItems writes it.
            Assert.Equal(3, new HistoryManager(HistoryFile).HistoryItems.Count);

            manager.SaveItems();
            Assert.Equal(new[] { "b.mp4" }, new HistoryManager(HistoryFile).HistoryItems.Select(i => i.Filename));
        }

        [Fact]
        public void ReadMarkIsSaved()
        {
            var manager = new HistoryManager(HistoryFile);
            manager.AppendItem(NewItem("a.mp3", TimeSpan.FromSeconds(5), Size.Empty, 1));
            manager.AppendItem(NewItem("b.mp3", TimeSpan.FromSeconds(5), Size.Empty, 1));

            // Unlike deleting, the read mark reaches the file at once, as the fresh manager shows.
            manager.SetItemReaded(manager.HistoryItems[1]);

            Assert.Equal(new[] { false, true }, new HistoryManager(HistoryFile).HistoryItems.Select(i => i.Readed));
        }
    }
}
