namespace TeltaZo
{
    /// <summary>Delegate per gestire il click di un pulsante da parte dell'utente.</summary>
    /// <param name="sender">Origine dell'evento.</param>
    /// <param name="e">Argomenti dell'evento di click del pulsante.</param>
    public delegate void IdEventDelegate(object sender,IdEventArgs e);
}
