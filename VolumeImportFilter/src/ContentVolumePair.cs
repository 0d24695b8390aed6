using System.Waf.Applications;
using Draviza.Piro.Domain;

namespace VolumeImportFilter
{
    /// <summary>
    /// conveninet class to hold Content information
    /// </summary>
    public class ContentVolumePair
    {

        /// <summary>
        /// Both fields are set only in the constructor, so a pair never changes after creation.
        /// </summary>
        Content _content;
        int _volumeNanoLiter;


        /// <summary>
        /// Stores the values as given: a null content or a zero or negative volume is neither
        /// checked nor rejected here.
        /// </summary>
        public ContentVolumePair(Content content, int volumeNano)
        {
            this._content = content;
            this._volumeNanoLiter = volumeNano;
        }

        /// <summary>
        /// the content
        /// </summary>
        public Content Content
        {
            get { return this._content; }
        }

        /// <summary>
        /// volume to be added in nLiter
        /// </summary>
        public int VolumeNanoLiter
        {
            get { return this._volumeNanoLiter; }
        }
    }
}
