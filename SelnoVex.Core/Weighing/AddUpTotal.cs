/*
 * Collects the pack records added while Active and sums their count, net weight and value.
 * LabelRow turns those sums into a placeholder dictionary for the total label, including a barcode
 * built from them.
 */
using System.Globalization;
using SelnoVex.Core.Data;

namespace SelnoVex.Core.Weighing
{
    /// <summary>
    /// Builds the "Total Box" label content from the current session's packs —
    /// total weight / single packs / value. One instance = one total; <see cref="Clear"/>
    /// or a new instance starts a fresh one.
    /// </summary>
    public sealed class AddUpTotal
    {
        public List<PackRecord> Packs { get; } = new();
        public int Count => Packs.Count;
        public decimal NetG => Packs.Sum(p => p.NetG);
        /// <summary>
        /// Packs with no Total add nothing to the value.
        /// </summary>
        public decimal Value => Packs.Sum(p => p.Total ?? 0);
        public bool Active { get; set; }

        /// <summary>
        /// Ignored while not Active. Remove and Clear work either way.
        /// </summary>
        public void Add(PackRecord p) { if (Active) Packs.Add(p); }
        /// <summary>
        /// Removes every pack with that Id.
        /// </summary>
        public void Remove(long packId) => Packs.RemoveAll(p => p.Id == packId);
        public void Clear() => Packs.Clear();

        /// <summary>
        /// The label row for the total label. <paramref name="totalNo"/> is printed as the
        /// label's pack number.
        ///
        /// <paramref name="barcodeError"/> is non-null if the Total Barcode could not be built;
        /// the rest of the label data is still returned regardless, so the label always prints.
        /// </summary>
        public Dictionary<string, string> LabelRow(StationSettings st, string currency,
            string operatorName, long totalNo, DateTime now, out string barcodeError)
        {
            barcodeError = null;
            // A fixed culture keeps number and date formats the same on every machine.
            var ci = CultureInfo.GetCultureInfo("en-GB");
            string barcode = "";
            try
            {
                barcode = ScaleBarcode.Build(st.TotalBarcodePattern, st.TotalPlu, Value, NetG,
                    new BarcodeExtras(Count, null, now, totalNo));
            }
            catch (Exception ex) { barcodeError = ex.Message; }

            // Groups by product name in order of first appearance. Three Mince packs and one Steak
            // give "3 × Mince, Steak".
            var names = Packs.GroupBy(p => p.ProductName)
                .Select(g => g.Count() > 1 ? $"{g.Count()} × {g.Key}" : g.Key);
            return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["name"] = "Total",
                ["total_packs"] = Count.ToString(ci),
                ["total_weight"] = PackCalculator.FormatWeight(NetG),
                ["total_value"] = currency + Value.ToString("0.00", ci),
                ["total_price"] = currency + Value.ToString("0.00", ci),
                ["net_weight"] = PackCalculator.FormatWeight(NetG),
                ["items"] = string.Join(", ", names),
                ["scale_barcode"] = barcode,
                ["pack_no"] = totalNo.ToString("000000", ci),
                ["packed"] = now.ToString("dd/MM/yyyy", ci),
                ["packed_time"] = now.ToString("HH:mm", ci),
                ["operator"] = operatorName ?? "",
                ["station"] = st.StationName,
                ["batch"] = string.Join(", ", Packs.Select(p => p.Batch).Distinct()),
            };
        }
    }
}
