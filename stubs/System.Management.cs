// Stand-in for WMI (System.Management), which Linux lacks. It answers "Select * from <class>" for
// Win32_ComputerSystem, Win32_Processor and Win32_NetworkAdapterConfiguration from what Linux tells
// of this machine at the time of the query. A property that Linux does not tell is left out of its
// object, so reading it throws.
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        private string _className;

        public ManagementObjectSearcher( string query )
        {
            // The stub takes the class name as the last space-separated word of the query and
            // ignores the rest, unlike WMI, which parses the whole WQL query, including any WHERE
            // clause.
            _className = query.Substring( query.LastIndexOf( ' ' ) + 1 );
        }

        public ManagementObjectCollection Get()
        {
            var objects = new List<ManagementObject>();

            switch( _className )
            {
                case "Win32_ComputerSystem":
                    var system = new ManagementObject();
                    system.AddFile( "Manufacturer", "/sys/class/dmi/id/sys_vendor" );
                    system.AddFile( "Model", "/sys/class/dmi/id/product_name" );
                    objects.Add( system );
                    break;

                case "Win32_Processor":
                    objects.Add( Processor() );
                    break;

                case "Win32_NetworkAdapterConfiguration":
                    foreach( NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces() )
                    {
                        if( adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback )
                        {
                            objects.Add( NetworkAdapter( adapter ) );
                        }
                    }
                    break;

                default:
                    // Here an unknown class throws NotSupportedException, whereas WMI reports an
                    // invalid class with a ManagementException.
                    throw new NotSupportedException( "No stand-in for class " + _className );
            }

            return new ManagementObjectCollection( objects );
        }

        /// <summary>
        /// The body is empty and frees nothing, unlike WMI, whose Dispose releases the underlying
        /// COM objects.
        /// </summary>
        public void Dispose()
        {
        }

        private static ManagementObject Processor()
        {
            var start = new ProcessStartInfo( "lscpu" ) { RedirectStandardOutput = true };
            start.Environment["LC_ALL"] = "C";

            var fields = new Dictionary<string, string>();
            using( Process lscpu = Process.Start( start ) )
            {
                foreach( string line in lscpu.StandardOutput.ReadToEnd().Split( '\n' ) )
                {
                    int colon = line.IndexOf( ':' );
                    if( colon > 0 )
                    {
                        fields[line.Substring( 0, colon ).Trim()] = line.Substring( colon + 1 ).Trim();
                    }
                }
                lscpu.WaitForExit();
            }

            var processor = new ManagementObject();
            processor.AddField( "Manufacturer", fields, "Vendor ID" );
            processor.AddField( "Description", fields, "Model name" );
            processor.AddField( "Revision", fields, "Stepping" );
            // Values are kept as the strings that lscpu prints, whereas WMI gives NumberOfCores
            // and NumberOfLogicalProcessors as unsigned integers.
            processor.AddField( "NumberOfCores", fields, "Core(s) per socket" );
            processor.AddField( "NumberOfCores", fields, "Core(s) per cluster" );
            processor.AddField( "NumberOfLogicalProcessors", fields, "CPU(s)" );
            return processor;
        }

        private static ManagementObject NetworkAdapter( NetworkInterface adapter )
        {
            var configuration = new ManagementObject();
            byte[] address = adapter.GetPhysicalAddress().GetAddressBytes();

            if( address.Length > 0 )
            {
                configuration.Properties["MacAddress"] = string.Join( ":", address.Select( b => b.ToString( "X2" ) ) );
            }
            configuration.Properties["IPEnabled"] = adapter.GetIPProperties().UnicastAddresses.Count > 0;
            return configuration;
        }
    }

    public class ManagementObjectCollection
    {
        private List<ManagementObject> _objects;

        internal ManagementObjectCollection( List<ManagementObject> objects )
        {
            _objects = objects;
        }

        public IEnumerator<ManagementObject> GetEnumerator()
        {
            return _objects.GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObject
    {
        internal IDictionary<string, object> Properties = new Dictionary<string, object>();

        /// <summary>
        /// Throws KeyNotFoundException for a property that this machine does not tell.
        /// </summary>
        public object this[string propertyName]
        {
            get { return Properties[propertyName]; }
        }

        public void Dispose()
        {
        }

        internal void AddFile( string property, string path )
        {
            if( File.Exists( path ) )
            {
                Properties[property] = File.ReadAllText( path ).Trim();
            }
        }

        internal void AddField( string property, IDictionary<string, string> fields, string label )
        {
            if( fields.ContainsKey( label ) )
            {
                Properties[property] = fields[label];
            }
        }
    }
}
