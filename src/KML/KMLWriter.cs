/*
 * Emits a single GroundOverlay, named after the file, whose Icon points at a sibling .png by file
 * name alone. The image must therefore sit in the same folder as the .kml.
 */
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace PRITAVIO.KML
{
    /// <summary>
    /// Writes a KML file that lays the PNG image of the same name (image.kml shows image.png)
    /// over a latitude/longitude box.
    /// </summary>
    public static class KMLWriter
    {
        public static void WriteKML(string path, double west, double north, double east, double south)
        {
            // Writes UTF-8 without a byte-order mark, replacing any existing file at path.
            XmlTextWriter writer = new XmlTextWriter(path, new UTF8Encoding(false));
            writer.Formatting = Formatting.Indented;
            writer.WriteStartDocument();
            writer.WriteStartElement("kml", "http://www.opengis.net/kml/2.2");
            writer.WriteStartElement("GroundOverlay");
            writer.WriteElementString("name", Path.GetFileNameWithoutExtension(path));
            writer.WriteStartElement("Icon");
            // Only the file name goes into href, so the link is relative. Example: C:\out\site.kml
            // gives href site.png.
            writer.WriteElementString("href", Path.ChangeExtension(Path.GetFileName(path), ".png"));
            writer.WriteEndElement();
            writer.WriteStartElement("LatLonBox");
            // "R" with the invariant culture writes a round-trippable number with a dot as the
            // decimal separator, whatever the user's locale.
            writer.WriteElementString("north", north.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("south", south.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("east", east.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("west", west.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteEndElement();
            // These three calls close LatLonBox, GroundOverlay and kml in turn.
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndDocument();
            writer.Close();
        }
    }
}
