/*
 * Reads OLAP time format definitions from an XML file, validating it against a schema held as a
 * resource string, and turns each group element into a named group of formats. The parameterless
 * Read builds a path beside the current assembly and passes it to the file overload. The file
 * overload opens the file and passes the stream to the overload that parses it. The nested Group
 * class supplies the element and attribute names the query matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IxbeDor.Insight.ApplicationResources;
using IxbeDor.Insight.Common.TypeUtils;
using System.Xml;
using System.Xml.Linq;
using System.IO;
using IxbeDor.Insight.DataDefs.Properties;

namespace IxbeDor.Insight.DataDefs.Olap
{
  public class OlapTimeFormatReader
  {
    public const string OlapTimeFormatFileName = "OlapTimeFormat.xml";

    public OlapTimeFormats Read(Stream inputStream)
    {
      if (inputStream == null)
      {
        throw new ArgumentNullException("inputStream");
      }

      // The schema text becomes an in-memory stream so XmlReader can read it like a file.
      byte[] byteArray = Encoding.ASCII.GetBytes(Resources.OlapTimeFormats);
      using (MemoryStream stream = new MemoryStream(byteArray))
      {
        using (XmlReader schemaReader = XmlReader.Create(stream))
        {
          XmlReaderSettings settings = new XmlReaderSettings();
          settings.ValidationType = ValidationType.Schema;
          // No ValidationEventHandler is attached, so schema errors throw while XDocument.Load
          // reads the input.
          settings.Schemas.Add("urn:olaptimeformat-schema", schemaReader);
          using (XmlReader reader = XmlReader.Create(inputStream, settings))
          {

            XDocument doc = XDocument.Load(reader);
            // The interval attribute gets "1" appended before a case-insensitive enum parse, so
            // interval="Month" is parsed as "Month1". A missing attribute throws
            // NullReferenceException at .Value, and an unmatched name throws ArgumentException.
            List<OlapTimeFormats.OlapTimeFormatGroup> result = (from item in doc.Descendants(Group.Tag)
                                                                let name = item.Attribute(Group.Name).Value
                                                                let formats = (from format in item.Descendants(Group.Format.Tag)
                                                                               let expression = format.Attribute(Group.Format.Expression).Value
                                                                               let intervalStr = format.Attribute(Group.Format.Interval).Value + "1"
                                                                               let interval = (ETimeInterval)Enum.Parse(typeof(ETimeInterval), intervalStr, true)
                                                                               let operandTypeStr = format.Attribute(Group.Format.OperandType).Value
                                                                               let operandType = (EOlapTimeFormatValueType)Enum.Parse(typeof(EOlapTimeFormatValueType), operandTypeStr, true)
                                                                               select new OlapTimeFormat(interval, expression, operandType)).ToList()
                                                                select new OlapTimeFormats.OlapTimeFormatGroup(name, formats))
                                                          .ToList();
            // Both queries end in ToList, so the result holds no link to the reader once the
            // streams are disposed.
            return new OlapTimeFormats(result);
          }
        }
      }
    }

    public OlapTimeFormats Read(string fileName)
    {
      if (!File.Exists(fileName))
      {
        // Checking first means a missing path surfaces as FileNotFoundException, with the
        // parameter name as its message.
        throw new FileNotFoundException("fileName");
      }

      // The using block closes the file after parsing, which is safe because Read(Stream) returns
      // fully built lists.
      using (FileStream filestream = File.OpenRead(fileName))
      {
        return Read(filestream);
      }
    }

    public OlapTimeFormats Read()
    {
      string fileName = Path.Combine(FileDataProvider.GetCurrentAssemblyPath(), OlapTimeFormatReader.OlapTimeFormatFileName);
      return Read(fileName);
    }

    #region Olap time format reader

    /// <summary>
    /// Element and attribute names are unqualified, so Descendants matches them only as names in no
    /// namespace.
    /// </summary>
    private static class Group
    {
      #region Constants

      public const string Tag = "group";

      public const string Name = "name";

      #region Format 

      public static class Format
      {
        #region Constants

        public const string Tag = "format";

        public const string Interval = "interval";

        public const string Expression = "expression";

        public const string OperandType = "operandType";

        #endregion
      }
 
      #endregion

      #endregion
    }

    #endregion
  }
}
