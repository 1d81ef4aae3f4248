/*
 * Console entry point that takes the output path from the first argument or a fixed default,
 * extracts the hardware details, writes them as XML, and prints the path and elapsed time.
 */
using System;

namespace BraviMex
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            string outFilename;

            if (args.Length > 0)
            {
                outFilename = args[0];
            }
            else
            {
                outFilename = @"C:\ssew.dat";
            }

            // The measured span covers both the WMI queries and the file write.
            DateTime timeBefore = DateTime.Now;

            InformationExtractor extractor = new InformationExtractor();
            extractor.ExtractInformation();
            extractor.MakeXMLFile( outFilename );

            DateTime timeAfter = DateTime.Now;

            Console.WriteLine( "Output File: " + outFilename );
            Console.WriteLine( "Elapsed time is " + timeAfter.Subtract( timeBefore ).ToString() );
        }
    }
}
