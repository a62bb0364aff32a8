/*
 * xUnit tests for BookMaster and its Data collection, each working under a fresh temporary root
 * whose lib subfolder is the collection directory. The constructor only picks paths, and Dispose
 * deletes the whole root recursively after every test. Tests cover creating, saving, reopening,
 * replacing by id, refusing to save without a folder, failing on damaged or entity-bearing XML,
 * and building image paths.
 */
using System;
using System.IO;
using Xunit;

namespace BooksIveRead.Tests
{
    public class BookMasterTests : IDisposable
    {
        private string root;
        private string dir;

        public BookMasterTests()
        {
            // A GUID in N format (32 hex digits, no dashes) keeps repeated or parallel runs from
            // sharing a folder.
            root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            dir = Path.Combine(root, "lib");
        }

        public void Dispose()
        {
            // Tests that never wrote anything leave no root, so the existence check avoids an
            // exception from Delete.
            if (Directory.Exists(root))
                Directory.Delete(root, true);
        }

        private static Book MakeBook(string title)
        {
            Book retVal = new Book();
            retVal.Title = title;
            return retVal;
        }

        [Fact]
        public void CreateNewMakesFolderImagesAndEmptyBooksFileInsideIt()
        {
            new BookMaster().CreateNew(dir);

            Assert.True(Directory.Exists(Path.Combine(dir, "Images")));
            // The root must hold only the lib folder, showing CreateNew wrote nothing beside it.
            Assert.Equal(new string[] { dir }, Directory.GetFileSystemEntries(root));
            BookMaster opened = new BookMaster();
            opened.Open(Path.Combine(dir, "books.xml"));
            Assert.Empty(opened.Data.Books);
        }

        [Fact]
        public void UpdateBookAddsNewIdAndReplacesHeldIdWithCopy()
        {
            BookMaster master = new BookMaster();
            Book dune = MakeBook("Dune");
            master.Data.UpdateBook(dune);
            master.Data.UpdateBook(MakeBook("Emma"));

            // The clone keeps the id of dune, so this update replaces the first entry rather than
            // adding a third.
            Book changed = dune.Clone();
            changed.Title = "Dune Messiah";
            master.Data.UpdateBook(changed);

            Assert.Equal(2, master.Data.Books.Count);
            Assert.Equal("Dune Messiah", master.Data.Books[0].ToString());
            // The collection stores its own instance rather than the one passed in.
            Assert.NotSame(changed, master.Data.Books[0]);
            Assert.Equal("Emma", master.Data.Books[1].Title);
        }

        [Fact]
        public void SaveToOwnDirectoryNeedsFolderSetBySaveToDirectory()
        {
            BookMaster master = new BookMaster();
            master.Data.UpdateBook(MakeBook("Dune"));
            // With no folder set the save reports false, and the next check confirms no books.xml
            // appeared in the working directory.
            Assert.False(master.SaveToOwnDirectory());
            Assert.False(File.Exists("books.xml"));

            master.SaveToDirectory(dir);
            master.Data.UpdateBook(MakeBook("Emma"));

            // The folder remembered from SaveToDirectory is reused, and the reread file holds both
            // books, including Emma added after that first save.
            Assert.True(master.SaveToOwnDirectory());
            BookMaster opened = new BookMaster();
            opened.Open(Path.Combine(dir, "books.xml"));
            Assert.Equal(2, opened.Data.Books.Count);
        }

        [Fact]
        public void OpenDirectoryReadsBackEveryFieldOfEveryBook()
        {
            BookMaster master = new BookMaster();
            Book first = MakeBook("Dune");
            first.ImageFileName = "dune.jpg";
            first.NumberOfPages = 412;
            first.score = 4.5;
            first.Author = "Frank Herbert";
            first.NumberOfTimesRead = 2;
            first.Favorite = true;
            first.Comments = "Spice";
            first.DateRead = new DateTime(2020, 5, 17, 8, 30, 0);
            master.Data.UpdateBook(first);
            master.Data.UpdateBook(MakeBook("Emma"));
            master.SaveToDirectory(dir);

            BookMaster opened = new BookMaster();
            opened.OpenDirectory(dir);

            Assert.Equal(2, opened.Data.Books.Count);
            for (int i = 0; i < 2; i++)
            {
                Book expected = master.Data.Books[i];
                Book actual = opened.Data.Books[i];
                Assert.Equal(expected.Title, actual.Title);
                Assert.Equal(expected.ImageFileName, actual.ImageFileName);
                Assert.Equal(expected.NumberOfPages, actual.NumberOfPages);
                Assert.Equal(expected.score, actual.score);
                Assert.Equal(expected.Author, actual.Author);
                Assert.Equal(expected.NumberOfTimesRead, actual.NumberOfTimesRead);
                Assert.Equal(expected.Favorite, actual.Favorite);
                Assert.Equal(expected.Comments, actual.Comments);
                Assert.Equal(expected.DateRead, actual.DateRead);
                // Ids are compared as well, since UpdateBook matches books by id.
                Assert.Equal(expected.id, actual.id);
            }
        }

        [Fact]
        public void OpenDirectoryOnUnreadableBooksFileThrowsAndKeepsFileClosedAndUnchanged()
        {
            BookMaster master = new BookMaster();
            master.Data.UpdateBook(MakeBook("Dune"));
            master.SaveToDirectory(dir);
            string fileName = Path.Combine(dir, "books.xml");
            // Cutting the closing tag leaves XML that cannot be parsed.
            string damaged = File.ReadAllText(fileName).Replace("</BookCollection>", "</BookCollectio");
            File.WriteAllText(fileName, damaged);

            Assert.Throws<InvalidOperationException>(() => new BookMaster().OpenDirectory(dir));

            // Opening with FileShare.None fails if the failed load left any handle open, so this
            // empty block checks the file was released.
            using (FileStream only = new FileStream(fileName, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
            }
            Assert.Equal(damaged, File.ReadAllText(fileName));
        }

        [Fact]
        public void LoadFromStringIgnoresDoctypeAndDoesNotExpandEntities()
        {
            BookMaster master = new BookMaster();
            // A DOCTYPE without an internal subset is accepted and skipped.
            master.LoadFromString("<!DOCTYPE BookCollection><BookCollection><Books><Book><Title>Dune</Title>"
                + "</Book></Books></BookCollection>");
            Assert.Equal("Dune", Assert.Single(master.Data.Books).Title);

            // A DOCTYPE declaring an entity must make the load fail instead of substituting the
            // entity text into the title.
            Assert.Throws<InvalidOperationException>(() => master.LoadFromString(
                "<!DOCTYPE BookCollection [<!ENTITY secret \"Dune\">]>"
                + "<BookCollection><Books><Book><Title>&secret;</Title></Book></Books></BookCollection>"));
        }

        [Fact]
        public void GetFullImageFileNameIsNameInsideImagesFolder()
        {
            BookMaster master = new BookMaster();
            master.CreateNew(dir);

            // Image names are resolved under the Images folder of the directory given to
            // CreateNew.
            Assert.Equal(Path.Combine(dir, "Images", "a.jpg"), master.GetFullImageFileName("a.jpg"));
        }
    }
}
