/*
 * Gathers hardware details through WMI queries and writes them out as XML. ExtractInformation
 * fills a two-level map (group name, then property name, then value) for SYSTEM, CPU and NETWORK,
 * calling the private overload once per property. MakeXMLFile then turns that map into
 * LICENSE/INFORMATION/group/property elements. ExtractInformation must run first, because
 * MakeXMLFile reads only the stored map and would otherwise write an empty SYSTEM group.
 */
using System.Collections.Generic;
using System.Management;
using System.Xml;

namespace BraviMex
{
    public class InformationExtractor
    {
        /// <summary>
        /// The outer key becomes a group element name, and each inner key becomes the element name
        /// for one property.
        /// </summary>
        private IDictionary<string, IDictionary<string, object>> _extractedInformation =
            new Dictionary<string, IDictionary<string, object>>();

        public void MakeXMLFile( string outputFileName )
        {
            // The first group element is opened under this name before the loop, so a new element
            // is started only when a group's key differs from it.
            string groupName = "SYSTEM";

            using( XmlWriter writer = XmlWriter.Create( outputFileName ) )
            {
                writer.WriteStartDocument();
                writer.WriteStartElement( "LICENSE" );

                writer.WriteStartElement( "INFORMATION" );
                writer.WriteStartElement( groupName );

                foreach( KeyValuePair<string, IDictionary<string, object>> group in _extractedInformation )
                {
                    // Each group key appears only once, so this closes the previous group and
                    // opens the next one. For SYSTEM, the element already opened above is reused.
                    if( groupName != group.Key )
                    {
                        writer.WriteEndElement();

                        groupName = group.Key;
                        writer.WriteStartElement( groupName );
                    }

                    foreach( KeyValuePair<string, object> property in group.Value )
                    {
                        // A property with no matching WMI object holds null, and the
                        // null-conditional passes that on instead of throwing.
                        writer.WriteElementString( property.Key, property.Value?.ToString() );
                    }
                }

                // These three calls close, in turn, the last group, INFORMATION and LICENSE.
                writer.WriteEndElement();

                writer.WriteEndElement();

                writer.WriteEndElement();
                writer.WriteEndDocument();

                writer.Flush();
                writer.Close();
            }
        }

        public void ExtractInformation()
        {
            object val;

            // Without clearing, a second call would throw when SYSTEM is added to the map again.
            _extractedInformation.Clear();

            #region SYSTEM information...
            IDictionary<string, object> infos = new Dictionary<string, object>();

            ExtractInformation( "Select * from Win32_ComputerSystem", "Manufacturer", out val );
            infos.Add( "Manufacturer", val );

            ExtractInformation( "Select * from Win32_ComputerSystem", "Model", out val );
            infos.Add( "Model", val );

            _extractedInformation.Add( "SYSTEM", infos );
            #endregion

            #region CPU information...
            infos = new Dictionary<string, object>();

            ExtractInformation( "Select * from Win32_Processor", "Description",  out val );
            infos.Add( "Description", val );

            ExtractInformation( "Select * from Win32_Processor", "ProcessorId", out val );
            infos.Add( "ProcessorId", val );

            ExtractInformation( "Select * from Win32_Processor", "ProcessorType", out val );
            infos.Add( "ProcessorType", val );

            ExtractInformation( "Select * from Win32_Processor", "Revision", out val );
            infos.Add( "Revision", val );

            ExtractInformation( "Select * from Win32_Processor", "Manufacturer", out val );
            infos.Add( "Manufacturer", val );

            ExtractInformation( "Select * from Win32_Processor", "NumberOfCores", out val );
            infos.Add( "NumberOfCores", val );

            ExtractInformation( "Select * from Win32_Processor", "NumberOfLogicalProcessors", out val );
            infos.Add( "NumberOfLogicalProcessors", val );

            _extractedInformation.Add( "CPU", infos );
            #endregion

            #region NETWORK Information...
            infos = new Dictionary<string, object>();

            ExtractInformation( "Select * from Win32_NetworkAdapterConfiguration", "MacAddress", out val );
            infos.Add( "MacAddress", val );

            _extractedInformation.Add( "NETWORK", infos );
            #endregion
        }

        /// <summary>
        /// Reads the property from every object the query returns, so with two processors the out
        /// value is the second one's. It stays null if nothing is returned and becomes "Unknown"
        /// when a read throws, though a later object can still overwrite it.
        /// </summary>
        private void ExtractInformation( string query, string property, out object value )
        {
            value = null;

            var objectSearcher = new ManagementObjectSearcher( query );
            var objectCollection = objectSearcher.Get();

            foreach( ManagementObject mo in objectCollection  )
            {
                try
                {
                    // Only adapter configurations with IPEnabled true count here, so the result is
                    // the last IP-enabled adapter's address, or null if there is none.
                    if( property == "MacAddress" )
                    {
                        if( (bool)mo["IPEnabled"] == true)
                        {
                            value = mo[property];
                        }
                    }
                    else
                    {
                        value = mo[property];
                    }
                }
                catch
                {
                    value = "Unknown";
                }
                finally
                {
                    // Each object is disposed whether or not the read threw.
                    mo.Dispose();
                }
            }
            objectCollection.Dispose();
            objectSearcher.Dispose();
        }
    }
}
