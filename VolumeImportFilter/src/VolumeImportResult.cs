using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace VolumeImportFilter
{
    /// <summary>
    /// Holds the result of the import.
    /// </summary>
    public class VolumeImportResult
    {
        #region private Members

        /// <summary>
        /// A HashSet keeps each error token once, however many rows report it.
        /// </summary>
        private readonly HashSet<string> _errorTokens = new HashSet<string>();
        private readonly List<VolumeImportComposition> _composition = new List<VolumeImportComposition>();

        #endregion private Members

        /// <summary>
        /// Gets a value indicating whether validation was successful (<c>true</c>) or not (<c>false</c>).
        /// </summary>
        public bool IsValid
        {
            // A result is valid only if it has no error tokens. Compositions may still be present
            // either way.
            get { return _errorTokens.Count == 0; }
        }

        /// <summary>
        /// Returns a list of all error tokens.
        /// </summary>
        public ReadOnlyCollection<string> ErrorTokens
        {
            get { return _errorTokens.ToList().AsReadOnly(); }
        }

        /// <summary>
        /// Adds an error message to this validation result
        /// </summary>
        /// <param name="errorToken">Error token.</param>
        public void AddErrorToken(string errorToken)
        {
            _errorTokens.Add(errorToken);
        }

        /// <summary>
        /// Removes all error tokens from the list of error tokens.
        /// </summary>
        public void ClearErrorTokens()
        {
            _errorTokens.Clear();
        }

        /// <summary>
        /// Returns a <see cref="VolumeImportComposition"/> list providing 
        /// all import compositions.
        /// </summary>
        public ReadOnlyCollection<VolumeImportComposition> Composition
        {
            get { return _composition.AsReadOnly(); }
        }

        /// <summary>
        /// Adds an <see cref="VolumeImportComposition"/> step to this result.
        /// </summary>
        /// <param name="composition">The composition element to add.</param>
        public void AddComposition(VolumeImportComposition composition)
        {
            _composition.Add(composition);
        }
    }
}
