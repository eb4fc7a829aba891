using System;
using BelleLio;

namespace TeltaZo
{
    /// <summary>
    /// Class, che permette di piazzare i dati del suo elemento su di un mezzo di comunicazione esterno
    /// </summary>
    [AttributeUsage(
        AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field,
        Inherited = true)]
    public class SerializeAttribute : Attribute
    {
        public int order;
        /// <summary>
        /// Nome dell'elemento
        /// </summary>
        public string name;
        /// <summary>
        /// Il tipo di dato viene scritto (quando supportato
        /// </summary>
        public virtual bool saveType { get; set; } = true;
        /// <summary>
        /// Se false, l'elemento viene escluso da alcune operazioni
        /// </summary>
        public virtual bool visible { get; set; } = true;

        /// <summary>
        /// Valore di default per questo attributo. Se l'attributo contiene questo valore, non viene scritto su file.
        /// </summary>
        public virtual object defaultValue { get; set; }
        /// <summary>
        /// Se true, verrà scritto solo se il salvataggio è full
        /// </summary>
        public virtual bool saveOnlyFull { get; set; }

        /// <summary>
        /// Numero di decimali da usare nel salvataggio.
        /// </summary>
        public virtual Nullable<int> decimals { get; set; }

        /// <summary>
        /// True se questa proprietà va considerata parte integrante dell'oggetto da salvare
        /// </summary>
        public virtual bool nativeSerializer { get; set; }

        /// <summary>
        /// True se va salvato come contenuto. Di interesse solo per gli XmlSerializer
        /// </summary>
        public virtual bool saveAsContent { get; set; }
        /// <summary>
        /// True se non va mai salvato
        /// </summary>
        public virtual bool dontSave { get; set; }

        public SerializeAttribute(string name = null, object defaultValue = null, bool saveType = true, int decimals = int.MaxValue, bool saveOnlyFull = false, int order = 0, bool nativeSerializer = false, bool saveAsContent = false, bool dontSave = false) : base()
        {
            this.name = name;
            this.defaultValue = defaultValue;
            this.saveType = saveType;
            this.saveOnlyFull = saveOnlyFull;
            if (!decimals.IsNull())
            {
                this.decimals = decimals;
            }
            this.order = order;
            this.nativeSerializer = nativeSerializer;
            this.saveAsContent = saveAsContent;
            this.dontSave = dontSave;
        }
    }

    /// <summary>
    /// Attributo lista
    /// </summary>
    public class SerializeListAttribute : SerializeAttribute
    {
        /// <summary>
        /// Nome per i nodi che contengono gli elementi della lista
        /// </summary>
        public virtual string rowName { get; set; }
        /// <summary>
        /// Se true, una lista vuota è come una lista null
        /// e non viene mai serializzata
        /// </summary>
        public virtual bool emptyIsDefault { get; set; }

        public override object defaultValue
        {
            get { return null; }
            set { }
        }

        public override Nullable<int> decimals
        {
            get
            {
                Nullable<int> value = default(Nullable<int>);
                value = null;
                return value;
            }
            set { }
        }

        public override bool nativeSerializer
        {
            get { return false; }
            set { }
        }

        public override bool saveAsContent
        {
            get { return false; }
            set { }
        }


        public SerializeListAttribute(string name = null, bool saveType = false, bool saveOnlyFull = false, int order = 0, string rowName = "Row", bool emptyIsDefault = false, bool dontSave = false) : base(name, null, saveType: saveType, saveOnlyFull: saveOnlyFull, order: order, dontSave: dontSave)
        {
            this.rowName = rowName;
            this.emptyIsDefault = emptyIsDefault;
        }
    }

    /// <summary>
    /// Attributo dizionario
    /// </summary>
    public class SerializeDictionaryAttribute : SerializeAttribute
    {
        /// <summary>
        /// Nome per i nodi che contengono gli elementi del dizionario
        /// </summary>
        public virtual string rowName { get; set; }
        /// <summary>
        /// Nome per i nodi che contengono le chiavi del dizionario
        /// </summary>
        public virtual string keyName { get; set; }
        /// <summary>
        /// Se true, un dizionario vuoto è come un dizionario null
        /// e non viene mai serializzato
        /// </summary>
        public virtual bool emptyIsDefault { get; set; }

        public override object defaultValue
        {
            get { return null; }
            set { }
        }

        public override Nullable<int> decimals
        {
            get
            {
                Nullable<int> value = default(Nullable<int>);
                value = null;
                return value;
            }
            set { }
        }

        public override bool nativeSerializer
        {
            get { return false; }
            set { }
        }

        public override bool saveAsContent
        {
            get { return false; }
            set { }
        }


        public SerializeDictionaryAttribute(string name = null, bool saveType = false, bool saveOnlyFull = false, int order = 0, string rowName = "Row", string keyName = "Key", bool emptyIsDefault = false, bool dontSave = false) : base(name, null, saveType: saveType, saveOnlyFull: saveOnlyFull, order: order, dontSave: dontSave)
        {
            this.rowName = rowName;
            this.keyName = keyName;
            this.emptyIsDefault = emptyIsDefault;
        }
    }

    public class NoSerializeAttribute : Attribute
    {
        public NoSerializeAttribute() : base()
        {
        }
    }
}
