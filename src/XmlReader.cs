/*
 * Reads an XmlDocument from compiled content: a length-prefixed byte block holding one
 * binary-serialized string, which is deserialized and parsed as XML.
 */
using System;
using Microsoft.Xna.Framework.Content;
using System.Xml;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace Cubicle
{
  public class XmlReader : ContentTypeReader<XmlDocument>
  {
    protected override XmlDocument Read(ContentReader input, XmlDocument existingInstance)
    {
      int count = input.ReadInt32();
      byte[] bytes = input.ReadBytes(count);
      MemoryStream ms = new MemoryStream(bytes);
      BinaryFormatter serializer = new BinaryFormatter();
      // The binder accepts only System.String; any other type named in the stream throws
      // SerializationException instead of being created.
      serializer.Binder = new StringOnlyBinder();
      ms.Position = 0;
      string doc = (string)serializer.Deserialize(ms);
      XmlDocument xmlDocument = new XmlDocument();
      // With no resolver, external DTDs and entities are not fetched while the text is parsed.
      xmlDocument.XmlResolver = null;
      xmlDocument.LoadXml(doc);
      return xmlDocument;
    }

    private sealed class StringOnlyBinder : SerializationBinder
    {
      public override Type BindToType(string assemblyName, string typeName)
      {
        if (typeName == typeof(string).FullName)
        {
          return typeof(string);
        }
        throw new SerializationException("Unexpected type in XML content: " + typeName);
      }
    }
  }
}
