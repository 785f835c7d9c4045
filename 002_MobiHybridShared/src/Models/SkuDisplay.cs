namespace MobiHybrid.Shared.Models
{
    /// <summary>
    /// The properties are write-only; values can be set but never read back through this type.
    /// </summary>
    public class SkuDisplay
    {
        private string _description;
        private string _brandSkuNumber;
        private string _manufacturerName;
        private string _imageUrl;
        /// <summary>
        /// This is a string flag, not a bool, so its values are whatever the caller supplies.
        /// </summary>
        private string _skuFoundFlag;

        public string Description
        {
            set { _description = value; }
        }

        public string BrandSkuNumber
        {
            set { _brandSkuNumber = value; }
        }

        public string ManufacturerName
        {
            set { _manufacturerName = value; }
        }

        public string ImageUrl
        {
            set { _imageUrl = value; }
        }

        public string SkuFoundFlag
        {
            set { _skuFoundFlag = value; }
        }
    }
}
