/*
 * Opens a book collection from the directory given first, adds a book titled by each further
 * argument, saves, then prints every book with its full image path.
 */
using System;
using BooksIveRead;

namespace BooksIveReadExample
{
    public class Program
    {
        public static int Main(string[] args)
        {
            // A directory argument is required; without it usage is printed and the exit code is
            // 1.
            if (args.Length == 0)
            {
                Console.WriteLine("usage: dotnet run --project example -- DIR [TITLE...]");
                return 1;
            }

            BookMaster master = new BookMaster();
            master.OpenDirectory(args[0]);
            for (int i = 1; i < args.Length; i++)
            {
                Book book = new Book();
                book.Title = args[i];
                master.Data.UpdateBook(book);
            }
            master.SaveToOwnDirectory();

            for (int i = 0; i < master.Data.Books.Count; i++)
            {
                Book book = master.Data.Books[i];
                Console.WriteLine(book + "  " + master.GetFullImageFileName(book.ImageFileName));
            }
            return 0;
        }
    }
}
