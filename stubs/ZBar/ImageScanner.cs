// Stand-in for the ZBar .NET binding (not served): Scan finds the symbols of the symbologies that
// SetConfiguration enabled, reading them with ZXing.Net.
using System;
using System.Collections.Generic;
using System.Drawing;
using ZXing;

namespace ZBar
{
    public enum SymbolType
    {
        NONE = 0,
        CODE39 = 39,
        CODE128 = 128
    }

    public enum Config
    {
        ENABLE = 0
    }

    public class Symbol
    {
        public string Data { get; set; }
        public int Quality { get; set; }
    }

    public class ImageScanner : IDisposable
    {
        private static readonly Dictionary<SymbolType, BarcodeFormat> FORMATS = new Dictionary<SymbolType, BarcodeFormat>
        {
            { SymbolType.CODE39, BarcodeFormat.CODE_39 },
            { SymbolType.CODE128, BarcodeFormat.CODE_128 }
        };

        /// <summary>
        /// Only Code 39 and Code 128 are known and enabled at start; ZBar enables most of its many
        /// symbologies by default.
        /// </summary>
        private readonly HashSet<SymbolType> enabled = new HashSet<SymbolType>(FORMATS.Keys);

        /// <summary>
        /// NONE stands for every symbology; a value of 0 disables, any other value enables.
        /// </summary>
        public void SetConfiguration(SymbolType symbology, Config config, int value)
        {
            IEnumerable<SymbolType> types = symbology == SymbolType.NONE ? new List<SymbolType>(FORMATS.Keys) : new List<SymbolType> { symbology };
            foreach (SymbolType type in types)
            {
                if (value == 0)
                    enabled.Remove(type);
                else
                    enabled.Add(type);
            }
        }

        public List<Symbol> Scan(Image image)
        {
            List<Symbol> symbols = new List<Symbol>();
            if (enabled.Count == 0)
                return symbols;

            BarcodeReader reader = new BarcodeReader();
            reader.Options.TryHarder = true;
            reader.Options.PossibleFormats = new List<BarcodeFormat>();
            foreach (SymbolType type in enabled)
                reader.Options.PossibleFormats.Add(FORMATS[type]);

            Result[] results = reader.DecodeMultiple((Bitmap)image);
            if (results != null)
            {
                foreach (Result result in results)
                    symbols.Add(new Symbol { Data = result.Text, Quality = 1 });
            }
            return symbols;
        }

        public void Dispose()
        {
        }
    }
}
