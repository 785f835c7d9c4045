/*
 * Plain holder of five string fields for a scanned SKU, each exposed through a get and set
 * property with no validation or conversion.
 */
namespace MobiHybrid.Shared.Models
{
    /// <summary>
    /// The scanned SKU's details as the web interface sends them.
    /// </summary>
    public class SkuDisplay
    {
        private string _description;
        private string _brandSkuNumber;
        private string _manufacturerName;
        private string _imageUrl;
        private string _skuFoundFlag;

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public string BrandSkuNumber
        {
            get { return _brandSkuNumber; }
            set { _brandSkuNumber = value; }
        }

        public string ManufacturerName
        {
            get { return _manufacturerName; }
            set { _manufacturerName = value; }
        }

        public string ImageUrl
        {
            get { return _imageUrl; }
            set { _imageUrl = value; }
        }

        /// <summary>
        /// Kept as a string rather than a bool; this class neither parses nor checks it, so callers
        /// decide how to read it.
        /// </summary>
        public string SkuFoundFlag
        {
            get { return _skuFoundFlag; }
            set { _skuFoundFlag = value; }
        }
    }
}
