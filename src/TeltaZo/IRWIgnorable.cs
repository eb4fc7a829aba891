namespace TeltaZo
{
    /// <summary>
    /// Interfaccia corrispondente all'attributo RWIgnorableAttribute.
    /// Segnala se il campo a cui è associato l'attributo è ignorabile o no.
    /// </summary>
    public interface IRWIgnorable
    {
        /// <summary>
        /// Verifica se il valore associato all'attributo è true, cioè segnala se il campo è ignorabile.
        /// </summary>
        bool mustIgnore { get; }               
    }
}
