namespace MobiHybrid.Droid
{
    /// <summary>
    /// What the scanner reads: barcodes or printed text.
    /// </summary>
    public enum ScannerType
    {
        Barcode,
        OCR,
    }
}
