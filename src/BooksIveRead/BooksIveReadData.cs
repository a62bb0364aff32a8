/*
 * Keeps a list of books in memory and stores it as XML in a books.xml file inside a chosen folder,
 * with an Images subfolder for cover files. Each method that takes a folder first calls
 * SetNamesFromDirectoryAndMakeSurePathsExist, which fills the three path fields and creates
 * whatever is missing. After that, Save and Open can work through BookDataFileName. Save writes
 * Data with XmlSerializer, while Open and LoadFromString replace Data by reading through a reader
 * that ignores DTDs. BookCollection.UpdateBook matches books by id: a match is replaced with a
 * copy, and a new book is appended.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace BooksIveRead
{
    public class BookMaster
    {
        public BookCollection Data;
        public string MainDirectory;
        public string ImageDirectory;
        public string BookDataFileName;

        /// <summary>
        /// Paths start empty so SaveToOwnDirectory can tell that no folder has been chosen yet.
        /// </summary>
        public BookMaster()
        {
            Data = new BookCollection();
            MainDirectory = "";
            ImageDirectory = "";
            BookDataFileName = "";
        }
        public void CreateNew(string dir)
        {
            SetNamesFromDirectoryAndMakeSurePathsExist(dir);
        }

        /// <summary>
        /// MainDirectory must be set first because both later paths are built from it. If books.xml
        /// is missing, the current Data is written there. So OpenDirectory on a new folder saves
        /// the books already in memory and then reads them straight back.
        /// </summary>
        public void SetNamesFromDirectoryAndMakeSurePathsExist(string dir)
        {
            MainDirectory = dir;
            if (!Directory.Exists(MainDirectory))
            {
                Directory.CreateDirectory(MainDirectory);
                File.SetAttributes(MainDirectory, FileAttributes.Normal);
            }
            else
                File.SetAttributes(MainDirectory, FileAttributes.Normal);
            
            ImageDirectory = Path.Combine(MainDirectory, "Images");
            if (!Directory.Exists(ImageDirectory))
            {
                Directory.CreateDirectory(ImageDirectory);
                File.SetAttributes(ImageDirectory, FileAttributes.Normal);
            }

            BookDataFileName = Path.Combine(MainDirectory, "books.xml");
            if (!File.Exists(BookDataFileName))
            {
                Save(BookDataFileName);
                File.SetAttributes(BookDataFileName, FileAttributes.Normal);
            }
        }

        public void OpenDirectory(string dir)
        {
            SetNamesFromDirectoryAndMakeSurePathsExist(dir);
            Open(BookDataFileName);
        }

        public string GetFullImageFileName(string imagefilename)
        {
            string retVal = Path.Combine(ImageDirectory, imagefilename);
            return retVal;
        }

        public void SaveToDirectory(string dir)
        {
            SetNamesFromDirectoryAndMakeSurePathsExist(dir);
            Save(BookDataFileName);
        }

        /// <summary>
        /// A blank or whitespace-only MainDirectory, such as "  ", trims to length 0, so this
        /// returns false without touching the disk. Otherwise any missing folder or file is
        /// recreated before saving.
        /// </summary>
        public bool SaveToOwnDirectory()
        {
            if (MainDirectory.Trim().Length == 0)
                return false;

            SetNamesFromDirectoryAndMakeSurePathsExist(MainDirectory);
            Save(BookDataFileName);
            return true;
        }

        public void Save(string filename)
        {
            // The XML is built in memory before the file is opened. If serialization throws, the
            // existing file is left as it was. StreamWriter then overwrites the whole file.
            XmlSerializer serializer = new XmlSerializer(typeof(BookCollection));
            StringBuilder sb = new StringBuilder();
            StringWriter sw = new StringWriter(sb);

            serializer.Serialize(sw, Data);
            StreamWriter ostream = new StreamWriter(filename);
            ostream.Write(sb.ToString());
            ostream.Close();
            sw.Close();
        }

        /// <summary>
        /// Ignore skips a DOCTYPE instead of failing on it. A null resolver keeps external entities
        /// from being fetched.
        /// </summary>
        private static XmlReader CreateSafeReader(TextReader textReader)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Ignore;
            settings.XmlResolver = null;
            return XmlReader.Create(textReader, settings);
        }

        public void Open(string filename)
        {
            // Data is reset before reading, so if the read or the parse throws, Data is left empty
            // rather than holding the old books.
            Data = new BookCollection();

            XmlSerializer serializer = new XmlSerializer(typeof(BookCollection));
            StreamReader istream = new StreamReader(filename);
            // The whole file is read into memory and the file is closed before parsing starts.
            StringReader r = new StringReader(istream.ReadToEnd());
            istream.Close();
            Data = (BookCollection)serializer.Deserialize(CreateSafeReader(r));
            r.Close();
        }

        /// <summary>
        /// Works like Open but parses the given text, and resets Data in the same way.
        /// </summary>
        public void LoadFromString(string xmlString)
        {
            Data = new BookCollection();
            XmlSerializer serializer = new XmlSerializer(typeof(BookCollection));
            StringReader r = new StringReader(xmlString);
            Data = (BookCollection)serializer.Deserialize(CreateSafeReader(r));
            r.Close();
        }


    }

    public class BookCollection
    {
        public List<Book> Books;
        public BookCollection()
        {
            Books = new List<Book>();
        }

        /// <summary>
        /// Ids are compared as exact strings. A match stores a Clone, so later edits to the
        /// caller's object do not reach the list. An unmatched book is added as the same instance,
        /// so the caller and the list share it.
        /// </summary>
        public void UpdateBook(Book book)
        {
            bool foundIt = false;
            for (int i = 0; i < Books.Count; i++)
            {
                if (Books[i].id == book.id)
                {
                    foundIt = true;
                    Books[i] = book.Clone();
                    // Setting i to Count ends the loop at the first match, so any later duplicates
                    // of that id are left untouched.
                    i = Books.Count;
                }
            }
            if (!foundIt)
                Books.Add(book);
        }
    }

    public class Book
    {
        public string Title;
        public string ImageFileName;
        public int NumberOfPages;
        public double score;
        public string Author;
        public int NumberOfTimesRead;
        public bool Favorite;
        public string Comments;
        public DateTime DateRead;
        /// <summary>
        /// Each new Book gets a fresh GUID in hyphenated form. Clone copies it, so UpdateBook
        /// treats a clone and its source as the same book.
        /// </summary>
        public string id;

        public Book()
        {
            Title = "";
            ImageFileName = "";
            NumberOfPages = 0;
            score = 0;
            Author = "";
            NumberOfTimesRead = 0;
            Favorite = false;
            Comments = "";
            // The default DateTime is DateTime.MinValue, which marks a book with no read date set.
            DateRead = new DateTime();
            id = Guid.NewGuid().ToString("D");
        }

        public Book Clone()
        {
            Book retVal = new Book();
            retVal.Title = Title;
            retVal.ImageFileName = ImageFileName;
            retVal.NumberOfPages = NumberOfPages;
            retVal.score = score;
            retVal.Author = Author;
            retVal.NumberOfTimesRead = NumberOfTimesRead;
            retVal.Favorite = Favorite;
            retVal.Comments = Comments;
            retVal.DateRead = DateRead;
            retVal.id = id;
            return retVal;
        }

        public override string ToString()
        {
            return Title;
        }
            
    }

}
