namespace App.Meshes
{
    /// <summary>
    /// The format that MeshExporter.SaveToXFile writes: a text or a binary .x file.
    /// </summary>
    public enum ParseMode
    {
        tgText,
        tgBinary,
    }
}
