// A short caller of the library: each line it prints comes from one of its jobs.
using System;
using System.Collections.Generic;
using System.Globalization;
using TeltaZo;

namespace Example
{
    /// <summary>
    /// The keys given in Serialize match the field names.
    /// </summary>
    public class Order
    {
        [Serialize("customer")] public string customer;
        [Serialize("quantity")] public int quantity;
        [Serialize("price")] public double price;
    }

    /// <summary>
    /// The heuristic is the straight-line distance. For example, from (0,0) to (10,10) it is about
    /// 14.14.
    /// </summary>
    class Place : AStar.INode
    {
        public double x, y;
        public Place(double x, double y) { this.x = x; this.y = y; }
        public double HeuristicDistance(AStar.INode target)
        {
            // The cast assumes the target is also a Place. Any other INode throws
            // InvalidCastException.
            var t = (Place)target;
            return Math.Sqrt((t.x - x) * (t.x - x) + (t.y - y) * (t.y - y));
        }
    }

    class Road : AStar.ILink
    {
        public int iNode1 { get; set; }
        public int iNode2 { get; set; }
        public double distance { get; set; }
    }

    static class Program
    {
        static void Main(string[] args)
        {
            // This one text serves as the order's customer, the password and the plaintext.
            string text = args.Length > 0 ? args[0] : "Hello, library";

            var order = new Order { customer = text, quantity = 3, price = 9.5 };
            // The same name, "order", is passed to the writer here and to the reader on the next
            // line.
            string saved = SerializeBinaryWriter.WriteToString("order", order);
            var loaded = SerializeBinaryReader.ReadFromString<Order>(saved, "order");
            Console.WriteLine("Serialized:  {0} x{1} at {2}", loaded.customer, loaded.quantity, loaded.price);

            // The hash is checked twice: against the original text and against the text with "!"
            // added.
            string hash = PasswordHasher.HashPassword(text);
            Console.WriteLine("Password:    verified {0}, wrong one verified {1}",
                PasswordHasher.VerifyHashedPassword(hash, text), PasswordHasher.VerifyHashedPassword(hash, text + "!"));

            double number = 1234.5678;
            Console.WriteLine("Number:      en-US {0}, it-IT {1}",
                number.ToString(CultureInfo.GetCultureInfo("en-US"), 2, true), number.ToString(CultureInfo.GetCultureInfo("it-IT"), 2, true));

            // The road ends 0 to 3 match the four places' positions in this list.
            var places = new List<AStar.INode> { new Place(0, 0), new Place(10, 0), new Place(10, 10), new Place(1, 1) };
            // From 0 to 2, the route through 1 costs 10+10=20. The route through 3 costs 2+13=15.
            var roads = new List<AStar.ILink>
            {
                new Road { iNode1 = 0, iNode2 = 1, distance = 10 }, new Road { iNode1 = 1, iNode2 = 2, distance = 10 },
                new Road { iNode1 = 0, iNode2 = 3, distance = 2 }, new Road { iNode1 = 3, iNode2 = 2, distance = 13 }
            };
            // The search starts at place 0 and targets place 2.
            Console.WriteLine("Path:        {0}", string.Join(" -> ", new AStar(places, roads, 0, 2).bestPath));

            // Decryption below uses the same algorithm and key.
            string secret = Encryptor.Encrypt(text, EncryptionAlgorithm.Rijndael, "example key");
            Console.WriteLine("Encrypted:   {0}", secret);
            Console.WriteLine("Decrypted:   {0}", Decryptor.Decrypt(secret, EncryptionAlgorithm.Rijndael, "example key"));
        }
    }
}
