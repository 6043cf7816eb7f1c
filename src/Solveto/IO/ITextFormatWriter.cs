namespace Solveto.IO
{
    /// <summary>
    /// The kind of text a <see cref="ITextFormatWriter"/> formats.
    /// </summary>
    public enum TextFormatType
    {
        /// <summary>The name of a UI element.</summary>
        UIName,
        /// <summary>The value of a UI element.</summary>
        UIValue,
    }

    /// <summary>
    /// A writer that can mark a part of its output as formatted text.
    /// </summary>
    public interface ITextFormatWriter
    {
        /// <summary>
        /// Begins the format of the given type.
        /// </summary>
        /// <returns>true if the writer formats the text that follows; then <see cref="EndFormat"/> ends it.</returns>
        bool BeginFormat(TextFormatType type);
        /// <summary>
        /// Ends the format that <see cref="BeginFormat"/> began.
        /// </summary>
        void EndFormat();
    }
}
