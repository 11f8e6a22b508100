/*
 * Converts objects to and from XML text with XmlSerializer and makes deep copies by serializing
 * and then deserializing. Serialize lets exceptions propagate, while both Deserialize overloads
 * and Copy log failures and return null or default(T).
 */
using System;
using System.Xml.Serialization;
using System.IO;

namespace Utils
{
    public class XmlUtil
    {
        public static string Serialize(object obj)
        {
            StringWriter writer = new StringWriter();
            // Uses the object's runtime type, so a derived instance is written with its own public
            // members; a null obj throws here.
            XmlSerializer xmlSerializer = new XmlSerializer(obj.GetType());
            xmlSerializer.Serialize(writer, obj);
            return writer.ToString();
        }

        public static T Deserialize<T>(string xmlString)
        {
            try
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
                StringReader stringReader = new StringReader(xmlString);
                return (T)xmlSerializer.Deserialize(stringReader);
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }
            return default(T);
        }

        public static object Deserialize(string xmlString, Type targetType)
        {
            try
            {
                XmlSerializer xmlSerializer = new XmlSerializer(targetType);
                StringReader stringReader = new StringReader(xmlString);
                return xmlSerializer.Deserialize(stringReader);
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }
            return null;
        }

        public static object Copy(object target)
        {
            try
            {
                // The copy carries only what XmlSerializer writes, which is public read/write
                // fields and properties, and the type needs a public parameterless constructor;
                // otherwise the failure is logged and null is returned.
                var xml = Serialize(target);
                return Deserialize(xml, target.GetType());
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }
            return null;
        }
    }
}
