using System.Drawing;

namespace Evtarel.Brasarel
{
    /// <summary>
    /// The settings of driving assistants.
    /// </summary>
    public class AssistantsSettings
    {
        /// <summary>
        /// Font style used by the assistants.
        /// </summary>
        public FontStyle FontStyle;

        /// <summary>
        /// Font Size used by the assistants.
        /// </summary>
        public int Size = 16;

        /// <summary>
        /// Name of the font used by the assistants.        
        /// </summary>
        public string FontName = string.Empty;
    }
}
