using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace BraviMex.Tests
{
    /// <summary>
    /// One class, so that the tests that change the console or the working folder don't run side by side.
    /// </summary>
    public class ProgramTests
    {
        private static void RunProgram( params string[] args )
        {
            typeof( InformationExtractor ).Assembly.EntryPoint.Invoke( null, new object[] { args } );
        }

        private static string[] Names( XElement parent )
        {
            return parent.Elements().Select( e => e.Name.LocalName ).ToArray();
        }

        [Fact]
        public void WritesTheHardwareFileToTheGivenPath()
        {
            string path = Path.Combine( Path.GetTempPath(), Guid.NewGuid() + ".dat" );
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut( output );
            try
            {
                RunProgram( path );
            }
            finally
            {
                Console.SetOut( console );
            }

            Assert.Contains( "Output File: " + path + Environment.NewLine, output.ToString() );
            XElement information = XDocument.Load( path ).Root.Element( "INFORMATION" );
            Assert.Equal( "LICENSE", information.Parent.Name.LocalName );
            Assert.Equal( new[] { "SYSTEM", "CPU", "NETWORK" }, Names( information ) );
            Assert.Equal( new[] { "Manufacturer", "Model" }, Names( information.Element( "SYSTEM" ) ) );
            XElement cpu = information.Element( "CPU" );
            Assert.Equal( new[] { "Description", "ProcessorId", "ProcessorType", "Revision", "Manufacturer",
                                  "NumberOfCores", "NumberOfLogicalProcessors" }, Names( cpu ) );
            Assert.Equal( "Unknown", cpu.Element( "ProcessorId" ).Value );
            Assert.Equal( Environment.ProcessorCount.ToString(), cpu.Element( "NumberOfLogicalProcessors" ).Value );
            Assert.Matches( "^([0-9A-F]{2}:){5}[0-9A-F]{2}$", information.Element( "NETWORK" ).Element( "MacAddress" ).Value );
            File.Delete( path );
        }

        [Fact]
        public void WritesTheDefaultFileWithoutAnArgument()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            string workingFolder = Directory.GetCurrentDirectory();
            TextWriter console = Console.Out;
            Directory.SetCurrentDirectory( folder );
            Console.SetOut( new StringWriter() );
            try
            {
                RunProgram();
            }
            finally
            {
                Console.SetOut( console );
                Directory.SetCurrentDirectory( workingFolder );
            }

            Assert.True( File.Exists( Path.Combine( folder, @"C:\ssew.dat" ) ) );
            Directory.Delete( folder, true );
        }

        [Fact]
        public void ExtractingTwiceWritesEachGroupOnce()
        {
            string path = Path.Combine( Path.GetTempPath(), Guid.NewGuid() + ".dat" );
            var extractor = new InformationExtractor();
            extractor.ExtractInformation();
            extractor.ExtractInformation();
            extractor.MakeXMLFile( path );

            Assert.Equal( new[] { "SYSTEM", "CPU", "NETWORK" }, Names( XDocument.Load( path ).Root.Element( "INFORMATION" ) ) );
            File.Delete( path );
        }
    }
}
