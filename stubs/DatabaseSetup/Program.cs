// Stand-in for the product's database setup program: "DatabaseSetup /install" creates the software
// database (tables from the utilities library's schema) in the program data folder.
using System;
using VAIOCare.Utilities.VCUtilities;

namespace DatabaseSetup
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length == 1 && string.Equals(args[0], "/install", StringComparison.OrdinalIgnoreCase))
            {
                if (new SoftwareInformationFactory().CreateDatabase())
                {
                    return 0;
                }
                Console.Error.WriteLine("DatabaseSetup: could not create the database in " + VCPathManager.VCProgramDataPath);
                return 1;
            }
            Console.Error.WriteLine("Usage: DatabaseSetup /install");
            return 2;
        }
    }
}
