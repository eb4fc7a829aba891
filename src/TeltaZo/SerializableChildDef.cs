using System.Linq;
using System.Xml;
using BelleLio;

namespace TeltaZo
{
    /// <summary>
    /// Per supportare i figli
    /// </summary>
    public class SerializableChildDef
    {
        public ISerializerReader Reader;
        public string Name;

        /// <summary>
        /// Legge l'oggetto completo.
        /// </summary>
        public virtual object Read()
        {
            string name = Reader.AttributeNames.Contains(BelleLio.AssemblySite.RebuildVector(1574)) ? Serializer.ReadAttribute<string>(Reader, BelleLio.AssemblySite.RebuildVector(1574)) : Reader.AttributeNames.Contains(BelleLio.AssemblySite.RebuildVector(11103)) ? Serializer.ReadAttribute<string>(Reader, BelleLio.AssemblySite.RebuildVector(11103)) : null;
            if (name == null)
            {
                name = Name;
            }
            return Reader.ReadChild(this, ReflectUti.FindType(name));
        }

        /// <summary>
        /// Scrive il contenuto nell'oggetto passato
        /// </summary>
        /// <param name="o">Oggetto da sovrascrivere</param>
        public virtual void Read(object o)
        {
            Reader.ReadChild(this, o);
        }

        /// <summary>
        /// Legge l'oggetto completo indicando il tipo
        /// </summary>
        public object Read(System.Type type)
        {
            return Reader.ReadChild(this, type);
        }

        /// <summary>
        /// Legge l'oggetto completo
        /// </summary>
        public T Read<T>()
        {
            return (T)Read(typeof(T));
        }

        /// <summary>
        /// Legge il contenuto
        /// </summary>
        public string ReadContent()
        {
            return Reader.ReadContent(this);
        }
    }

    /// <summary>
    /// Per supportare i figli
    /// </summary>
    public class XmlSerializableChildDef : SerializableChildDef
    {
        public XmlNode node;

        /// <summary>
        /// Legge l'oggetto completo.
        /// </summary>
        public override object Read()
        {
            SerializeXmlReader reader = (SerializeXmlReader)Reader;
            XmlNode oldNode = reader.current;
            try
            {
                reader.current = node;
                return base.Read();
            }
            finally
            {
                reader.current = oldNode;
            }
        }
    }
}
