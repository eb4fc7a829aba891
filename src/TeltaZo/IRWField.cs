namespace TeltaZo
{
    /// <summary>
    /// Definisce l'interfaccia dei campi di tipo "lettura/scrittura" nella definizione di un modello.
    /// </summary>
    public interface IRWField : IRField
    {
        /// <summary>
        /// Restituisce la massima lunghezza del dato associato al campo.
        /// </summary>
        int MaxLength { get; set; }

        /// <summary>
        /// Verifica che sia obbligatorio valorizzare il campo.
        /// </summary>
        bool Required { get; }

        /// <summary>
        /// Verifica o imposta se il campo è abilitato all'accesso.
        /// </summary>
        bool Enabled { get; set; }

        /// <summary>
        /// Restituisce l'indicazione che il campo è di sola lettura.
        /// </summary>
        bool ReadOnly { get; }

        /// <summary>
        /// Restituisce il dato associato al campo se disponibile.
        /// </summary>
        object DataValue { get; set; }

        /// <summary>
        /// Segnala che ci sono errori nel campo.
        /// </summary>
        void SetError();

    }
}
