/*
 * Exercises the library end to end: it makes sure the folder named by the only argument exists,
 * writes a font record to font.bin inside it, reads the record back and prints its size, style and
 * unit, then prints each entry found in the folder. It exits with 2 on bad usage, 1 on any failed
 * step, and 0 on success.
 */
using System;
using System.Drawing;
using IOSystem;

// Makes the folder given on the command line, writes a font record into it and reads it back,
// then lists the folder.
class Program
{
    static int Main(string[] Args)
    {
        if (Args.Length != 1)
        {
            Console.Error.WriteLine("usage: Example.exe FOLDER");
            return 2;
        }
        string Folder = Args[0];
        // A false result from Create is accepted when the path is already a directory, so running
        // again on an existing folder continues.
        if (!IODirectory.Create(Folder) && IODirectory.GetSystemType(Folder) != IOSystemType.Directory)
        {
            Console.Error.WriteLine("cannot create " + Folder);
            return 1;
        }
        string FilePath = IODirectory.GetPathWithSeparator(Folder) + "font.bin";

        // The writer is disposed at the end of its block, before the reader opens the same path.
        using (IOFileWriter Writer = new IOFileWriter())
        {
            // Short-circuit evaluation means WriteFont is only attempted after CreateFileAlways
            // succeeded.
            if (!Writer.CreateFileAlways(FilePath) || !Writer.WriteFont("DejaVu Sans", 12.5f, FontStyle.Bold, GraphicsUnit.Point))
            {
                Console.Error.WriteLine("cannot write " + FilePath);
                return 1;
            }
        }
        using (IOFileReader Reader = new IOFileReader())
        {
            // ReadFont runs only when OpenFile succeeded, so either failure ends in the same null
            // check.
            Font Value = Reader.OpenFile(FilePath) ? Reader.ReadFont() : null;
            if (Value == null)
            {
                Console.Error.WriteLine("cannot read " + FilePath);
                return 1;
            }
            Console.WriteLine("font: " + Value.Size + " " + Value.Style + " " + Value.Unit);
        }

        Console.WriteLine("folder: " + Folder);
        foreach (IOSystemEntry Entry in IODirectory.FindEntry(true, true, true, true, Folder))
        {
            Console.WriteLine("  " + Entry.Path + " (" + Entry.Size + " bytes, " + Entry.Attributes + ")");
        }
        return 0;
    }
}
