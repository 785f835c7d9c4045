// Generated from Resources/ by aapt via regenerate.sh; do not edit.
namespace MobiHybrid.Droid
{
    public partial class Resource
    {
        public partial class Drawable
        {
            public const int barcode_blue = 0x7f020000;
            public const int barcode_white = 0x7f020001;
            public const int ic_launcher = 0x7f020002;
            public const int ocr_blue = 0x7f020003;
            public const int ocr_white = 0x7f020004;
        }
        public partial class Id
        {
            public const int autoSwitch = 0x7f050001;
            public const int barcodeButton = 0x7f050002;
            public const int closebt = 0x7f050006;
            public const int messagetext = 0x7f050005;
            public const int netadjustbt = 0x7f050000;
            public const int ocrButton = 0x7f050003;
            public const int resumebt = 0x7f050008;
            public const int resumecontrol = 0x7f050007;
            public const int torchToggle = 0x7f050004;
        }
        public partial class Layout
        {
            public const int network_outage = 0x7f030000;
            public const int scanner_overlay = 0x7f030001;
        }
        public partial class Xml
        {
            public const int provider_paths = 0x7f040000;
        }
    }
}
