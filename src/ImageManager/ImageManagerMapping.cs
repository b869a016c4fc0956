/*
 * Holds a fixed record tying a mapping type and a DPI size to an image path.
 */
namespace Renvaren.ImageManager
{
    using System;
    using System.Drawing;

    /// <summary>
    /// Fields are set only in the constructor and exposed read-only, so an instance never changes;
    /// a null path is stored as given.
    /// </summary>
    internal class ImageManagerMapping
    {
        private ImageManagerMappingType m_type;
        private Size m_dpi;
        private string m_imagePath;

        public ImageManagerMapping(ImageManagerMappingType type, Size dpi, string imagePath)
        {
            this.m_type = type;
            this.m_dpi = dpi;
            this.m_imagePath = imagePath;
        }

        public ImageManagerMappingType Type
        {
            get
            {
                return this.m_type;
            }
        }

        public Size Dpi
        {
            get
            {
                return this.m_dpi;
            }
        }

        public string ImagePath
        {
            get
            {
                return this.m_imagePath;
            }
        }
    }
}
