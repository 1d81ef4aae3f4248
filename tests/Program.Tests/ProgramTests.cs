/*
 * Runs the program's entry point with console output captured and checks the XML file it writes: a
 * LICENSE root holding INFORMATION, with the SYSTEM, CPU and NETWORK groups and their fields in a
 * fixed order. Other tests call InformationExtractor directly to check that extracting twice keeps
 * one copy of each group, and that a null value is written as an empty element. The console and
 * the working folder belong to the whole process, so each change to them is undone in a finally
 * block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Xunit;

namespace BraviMex.Tests
{
    /// <summary>
    /// One class, so that the tests that change the console or the working folder don't run side by side.
    /// </summary>
    public class ProgramTests
    {
        /// <summary>
        /// Starts the program through its entry point and returns what it printed.
        /// </summary>
        private static string RunProgram( params string[] args )
        {
            // Console.Out is saved and restored in finally so that a throwing entry point does not
            // leave later tests writing into this StringWriter.
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut( output );
            try
            {
                // Main takes one string[] parameter, so args is wrapped in an object[]; passed
                // bare, a string[] would itself be taken as the argument array and each string
                // would become a separate argument. An exception thrown inside the program comes
                // back wrapped in a TargetInvocationException.
                typeof( InformationExtractor ).Assembly.EntryPoint.Invoke( null, new object[] { args } );
            }
            finally
            {
                Console.SetOut( console );
            }
            return output.ToString();
        }

        private static string[] Names( XElement parent )
        {
            // Returns local names in document order, so the asserts check element order as well as
            // presence.
            return parent.Elements().Select( e => e.Name.LocalName ).ToArray();
        }

        [Fact]
        public void WritesTheHardwareFileToTheGivenPath()
        {
            string path = Path.Combine( Path.GetTempPath(), Guid.NewGuid() + ".dat" );
            string output = RunProgram( path );

            Assert.Contains( "Output File: " + path + Environment.NewLine, output );
            XElement information = XDocument.Load( path ).Root.Element( "INFORMATION" );
            Assert.Equal( "LICENSE", information.Parent.Name.LocalName );
            Assert.Equal( new[] { "SYSTEM", "CPU", "NETWORK" }, Names( information ) );
            Assert.Equal( new[] { "Manufacturer", "Model" }, Names( information.Element( "SYSTEM" ) ) );
            XElement cpu = information.Element( "CPU" );
            Assert.Equal( new[] { "Description", "ProcessorId", "ProcessorType", "Revision", "Manufacturer",
                                  "NumberOfCores", "NumberOfLogicalProcessors" }, Names( cpu ) );
            // The stub never sets ProcessorId, so this expects "Unknown" to be written in its
            // place.
            Assert.Equal( "Unknown", cpu.Element( "ProcessorId" ).Value );
            // The stub fills this from the CPU(s) line of lscpu, so the test holds only when the
            // process may use every CPU that lscpu counts.
            Assert.Equal( Environment.ProcessorCount.ToString(), cpu.Element( "NumberOfLogicalProcessors" ).Value );
            // Expects six uppercase hex pairs joined by colons, as the stub builds them with X2,
            // so a non-loopback adapter with a six-byte address must exist.
            Assert.Matches( "^([0-9A-F]{2}:){5}[0-9A-F]{2}$", information.Element( "NETWORK" ).Element( "MacAddress" ).Value );
            File.Delete( path );
        }

        [Fact]
        public void WritesTheDefaultFileWithoutAnArgument()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            string workingFolder = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory( folder );
            try
            {
                RunProgram();
            }
            finally
            {
                Directory.SetCurrentDirectory( workingFolder );
            }

            // On Linux, @"C:\ssew.dat" is not a rooted path, so Path.Combine appends it to the
            // folder. The program therefore wrote a file with that literal name into its working
            // folder.
            Assert.True( File.Exists( Path.Combine( folder, @"C:\ssew.dat" ) ) );
            Directory.Delete( folder, true );
        }

        [Fact]
        public void ExtractingTwiceWritesEachGroupOnce()
        {
            string path = Path.Combine( Path.GetTempPath(), Guid.NewGuid() + ".dat" );
            var extractor = new InformationExtractor();
            // The second call must replace the groups from the first call, not add to them.
            extractor.ExtractInformation();
            extractor.ExtractInformation();
            extractor.MakeXMLFile( path );

            Assert.Equal( new[] { "SYSTEM", "CPU", "NETWORK" }, Names( XDocument.Load( path ).Root.Element( "INFORMATION" ) ) );
            File.Delete( path );
        }

        [Fact]
        public void WritesAnEmptyElementForAValueThatIsMissing()
        {
            // As on a machine with no IP-enabled network adapter, where the query leaves the value null.
            string path = Path.Combine( Path.GetTempPath(), Guid.NewGuid() + ".dat" );
            var extractor = new InformationExtractor();
            extractor.ExtractInformation();
            // The private field is read by reflection, so this test breaks if the field is renamed
            // or its type changes.
            var groups = (IDictionary<string, IDictionary<string, object>>)typeof( InformationExtractor )
                .GetField( "_extractedInformation", BindingFlags.NonPublic | BindingFlags.Instance ).GetValue( extractor );
            groups["NETWORK"]["MacAddress"] = null;
            extractor.MakeXMLFile( path );

            // The element must still be written, with empty text, and not be left out.
            Assert.Equal( "", XDocument.Load( path ).Root.Element( "INFORMATION" ).Element( "NETWORK" ).Element( "MacAddress" ).Value );
            File.Delete( path );
        }
    }
}
