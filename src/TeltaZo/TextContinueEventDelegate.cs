namespace TeltaZo
{
    /// <summary>Delegate per gestire l'evento di click di un pulsante che non fa perdere la keyboard.</summary>
    /// <param name="sender">Origine dell'evento.</param>
    /// <param name="e">Argomenti dell'evento di click di un pulsante che non fa perdere la keyboard.</param>
    public delegate void TextContinueEventDelegate(object sender,TextContinueEventArgs e);
}
