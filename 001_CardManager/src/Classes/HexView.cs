/*
 * Formats a byte array as a hex dump of 16-byte rows. Each row has a hex column led by its offset,
 * and an ASCII column. Both constructors store the data and build Rows at once. The named
 * constructor sets Name to "view." plus the name, which widens the offset column.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;

namespace CardManager.Classes
{
    public class HexView
    {
        private string _Name;
        public string Name
        {
            get => _Name;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _Name = value;
            }
        }

        private byte[] _myData;
        public byte[] MyData
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _myData = value;
            }
        }

        private List<HexViewRow> _HexViewRow;
        public List<HexViewRow> Rows
        {
            get => _HexViewRow;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _HexViewRow = value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public HexView(byte[] bData)
        {
            MyData = bData;
            FillRows();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public HexView(string name, byte[] bData)
        {
            if (!string.IsNullOrEmpty(name))
            {
                Name = $"view.{name}";
            }
            // Name is set before FillRows runs, because the row layout reads its length.
            MyData = bData;
            FillRows();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FillRows()
        {
            _HexViewRow = new List<HexViewRow>();

            // The offset column is 8 characters wide, plus the length of Name when there is one.
            // Example: name "EF01" gives "view.EF01", 9 characters, so the width is 17 and each
            // offset is padded with 13 spaces.
            int iHeaderLen = _Name?.Length + 8 ?? 8;
            int i = 0;
            
            StringBuilder sHex = new StringBuilder();
            StringBuilder sASCII = new StringBuilder();

            sHex.Append("0000".PadLeft(iHeaderLen));
            // Bytes are written as two hex digits with no separator. Null data throws here; empty
            // data gives no rows.
            foreach (byte b in _myData)
            {
                sHex.Append(b.ToString("X2"));
                // Printable ASCII shows as itself, every other byte as '.'.
                if (b >= 32 && b < 0x7F)
                {
                    sASCII.Append(Encoding.ASCII.GetString(new[] { b }));
                }
                else
                {
                    sASCII.Append(".");
                }
                // After every 16th byte the row is closed, and the next one starts with its offset
                // in hex, for example "0010" after 16 bytes.
                if ((++i % 16) != 0)
                {
                    continue;
                }
                _HexViewRow.Add(
                    new HexViewRow(sHex.ToString(), sASCII.ToString())
                );
                sHex = new StringBuilder();
                sASCII = new StringBuilder();
                sHex.Append(i.ToString("X4").PadLeft(iHeaderLen));

            }
            // A short last row is padded with two spaces per missing byte, so the hex column lines
            // up. Example: 20 bytes give a full row at 0000 and a row at 0010 with 4 bytes and 12
            // pads. A length divisible by 16 adds no empty row.
            if ((i % 16) != 0)
            {
                i = i % 16;
                for (int j = i; j < 16; j++)
                {
                    sHex.Append("  ");
                }
                _HexViewRow.Add(
                    new HexViewRow(sHex.ToString(), sASCII.ToString())
                );
            }
        }
    }
}
