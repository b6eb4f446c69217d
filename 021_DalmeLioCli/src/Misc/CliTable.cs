/*
 * Collects rows in memory and prints them through CliOutput when Render is called, header line
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalmeLio.Cli.Misc
{
    /// <summary>
    /// A plain text table: columns as wide as their longest cell, two spaces apart.
    /// </summary>
    public class CliTable
    {
        private readonly string[] _headers;
        private readonly List<string[]> _rows = new List<string[]>();

        public CliTable(params string[] headers)
        {
            _headers = headers;
        }

        public void AddRow(params string[] cells)
        {
            // Null cells become empty strings, so the width and padding code can read Length
            // without a null check.
            _rows.Add(cells.Select(c => c ?? "").ToArray());
        }

        public void Render()
        {
            // Each column's width is the longest of its header and cell i of every row. Rows
            // shorter than the headers count 0 for missing cells, and DefaultIfEmpty covers a
            // table with no rows. Cells beyond the header count are dropped, because Line walks
            // the widths.
            var widths = _headers.Select((h, i) => Math.Max(h.Length, _rows.Select(r => i < r.Length ? r[i].Length : 0).DefaultIfEmpty(0).Max())).ToArray();
            CliOutput.WriteLine(Line(_headers, widths));
            foreach (var row in _rows)
                CliOutput.WriteLine(Line(row, widths));
        }

        private static string Line(string[] cells, int[] widths)
        {
            // TrimEnd drops the last column's padding. For example, widths 4 and 3 with cells "ab"
            // and "c" give "ab    c".
            return string.Join("  ", widths.Select((w, i) => (i < cells.Length ? cells[i] : "").PadRight(w))).TrimEnd();
        }
    }
}
