/*
 * Static file helpers wrapping FileStream, StreamReader and BinaryWriter. Both write helpers first
 * pass a delete of the target to FileSystem.Exec and then open it with FileMode.CreateNew, which
 * throws if the file still exists. The open helpers return readers and writers that the caller
 * must dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace MobileDatabase
{
    public static class StorageHelper
    {
        public static TextReader OpenTextReader(String fileName)
        {
            return new StreamReader(new FileStream(fileName, FileMode.Open, FileAccess.Read));
        }

        public static TextWriter OpenTextWriter(String fileName)
        {
            FileSystem.Exec(() => File.Delete(fileName));

            return new StreamWriter(new FileStream(fileName, FileMode.CreateNew, FileAccess.Write));

        }

        public static void WriteAllBytes(String fileName, Byte[] content)
        {
            FileSystem.Exec(() => File.Delete(fileName));

            using (BinaryWriter Writer = new BinaryWriter(File.Open(fileName, FileMode.CreateNew, FileAccess.Write)))
            {
                Writer.Write(content);
            }
        }

        public static String[] ReadAllLines(String fileName)
        {
            var Lines = new List<String>();

            using (TextReader Reader = new StreamReader(fileName))
            {
                // Peek returns -1 at end of stream, so an empty file yields an empty array and a
                // trailing newline adds no empty last line.
                while (Reader.Peek() != -1)
                {
                    Lines.Add(Reader.ReadLine()); 
                }
            }

            return Lines.ToArray();
        }
    }
}
