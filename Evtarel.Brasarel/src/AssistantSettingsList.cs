using System.Collections.Generic;

namespace Evtarel.Brasarel
{
    /// <summary>
    /// List of the assistants' settings.
    /// </summary>
    public class AssistantSettingsList : List<AssistantSettings>
    {
        /// <summary>
        /// Gets the settings by a specified name.
        /// </summary>
        /// <param name="name">Name of settings.</param>
        /// <value>'AssistantSettings' with specified name.</value>
        public AssistantSettings this[string name]
        {
            // Linear search by exact, case-sensitive name; the first match wins if names repeat,
            // and null is returned when none matches.
            get
            {
                foreach (AssistantSettings settings in this)
                {
                    if (settings.Name == name)
                    {
                        return settings;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Returns the index of the <see cref="AssistantSettings"/> object, searching by its name.
        /// </summary>
        /// <param name="name">Name of the <see cref="AssistantSettings"/> object.</param>
        /// <returns>
        /// The index of the specified <see cref="AssistantSettings"/> object,
        /// if it was found.  Otherwise, -1.
        /// </returns>
        public int IndexOf(string name)
        {
            // Matches names the same way as the string indexer, so an index found here points at
            // the entry the indexer would return.
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].Name == name)
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
