namespace TeltaZo
{
    /// <summary>Delegate per gestire gli eventi di caberi di un contenitore di testo.</summary>
    /// <param name="sender">Origine dell'evento.</param>
    /// <param name="e">Argomenti dell'evento di cambio del testo del contenitore.</param>
    public delegate void TextEventDelegate(object sender,TextEventArgs e);
}
