/*
 * Builds a four-element product 0 in a Codeplug, then loads the first argument as a block of
 * 5-byte records and any later arguments as version-1 blocks. It then prints every element, packs
 * the values back into 5-byte records and prints them in hex.
 */
using System;

namespace accycp
{
    // The library's caller: defines one product's elements, unpacks the blocks
    // given in hex, prints the elements and packs them back.
    class Program
    {
        const byte prodID = 0;

        static void addElement(Codeplug cp, string tag, ushort index, ushort size, string type, bool edit)
        {
            cp.cpDict.Add(tag, new Element { tag = tag, product = prodID, index = index, size = size, type = type, edit = edit });
        }

        static int Main(string[] args)
        {
            Codeplug cp = new Codeplug();
            // One count per product: product 0 has four items, so the indices 0 to 3 below are in
            // range.
            cp.cpItemsCount = new byte[] { 4 };
            addElement(cp, "channel", 0, 32, "NumericUpDown", true);
            addElement(cp, "volume", 1, 32, "NumericUpDown", true);
            addElement(cp, "name", 2, 8, "TextBox", false);
            addElement(cp, "timeout", 3, 32, "NumericUpDown", true);

            // Convert.FromHexString throws on odd-length or non-hex text, and args[0] must exist,
            // so at least one argument is required.
            if (!cp.unpackCodeplugData(prodID, Convert.FromHexString(args[0])))
            {
                Console.WriteLine("unpacking failed: " + args[0]);
                return 1;
            }
            for (int i = 1; i < args.Length; i++)
            {
                if (!cp.unpackCodeplugData_Ver1(prodID, Convert.FromHexString(args[i])))
                {
                    Console.WriteLine("unpacking failed: " + args[i]);
                    return 1;
                }
            }

            foreach (Element Elm in cp.cpDict.Values)
            {
                // An element that no block has set keeps a null value and prints as a dash.
                Console.WriteLine(Elm.index + " " + Elm.tag + ": " + (Elm.value == null ? "-" : string.Join(" ", Elm.value)));
            }

            // The buffer holds one 5-byte record per element; through ref, packing swaps in an
            // array holding only the records it wrote, so records below counts those.
            byte[] cpData = new byte[cp.cpDict.Count * 5];
            if (cp.packCodeplugData(prodID, ref cpData) == null)
            {
                Console.WriteLine("packing failed");
                return 1;
            }
            string[] records = new string[cpData.Length / 5];
            for (int i = 0; i < records.Length; i++)
            {
                records[i] = Convert.ToHexString(cpData, i * 5, 5);
            }
            Console.WriteLine(string.Join(" ", records));
            return 0;
        }
    }
}
