/*
 * Converts objects to and from XML strings with DataContractSerializer, for both the outer
 * exchange and its inner Data payload. Reading must name the same type that writing used, because
 * the root element's name and namespace come from that type.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;

namespace GARLEZO.Core
{
    /// <summary>
    /// 序列化与反序列化
    /// </summary>
    public class Serializator
    {
        public static string Serialize(object obj)
        {
            // Uses the runtime type, so a derived instance is written under its own name; a null
            // obj throws at GetType.
            DataContractSerializer dcSerializer = new DataContractSerializer(obj.GetType());

            StringBuilder xml = new StringBuilder();
            // The writer must be disposed before ToString so its buffered output reaches the
            // StringBuilder; that is why the return sits outside the using.
            using (XmlWriter writer = System.Xml.XmlWriter.Create(xml))
            {
                dcSerializer.WriteObject(writer, obj);
            }
            return xml.ToString();
        }

        public static string Serialize<T>(T instance) where T : class
        {
            // Uses the declared T rather than the runtime type, so the root element is named after
            // T.
            DataContractSerializer dcSerializer = new DataContractSerializer(typeof(T));

            StringBuilder xml = new StringBuilder();

            using (XmlWriter writer = System.Xml.XmlWriter.Create(xml))
            {
                dcSerializer.WriteObject(writer, instance);
            }

            return xml.ToString();
        }

        public static Object Deserialize(Type type, string xml)
        {
            Object model = null;
            DataContractSerializer xmldes = new DataContractSerializer(type);
            using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
            {
                model = xmldes.ReadObject(reader);
            }

            return model;
        }

        public static T Deserialize<T>(string xml) where T : class
        {
            T ret = default(T);
            DataContractSerializer xmldes = new DataContractSerializer(typeof(T));


            using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
            {
                // The as cast yields null if the object read is not a T.
                ret = xmldes.ReadObject(reader) as T;
            }
            return ret;
        }
    }
}
