using LANBENEX.Framework.Interfaces;

namespace Example
{
    /// <summary>
    /// The example's entity: one row of the items table
    /// </summary>
    public class Item : IDto
    {
        public long Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public int? Qty { get; set; }
    }
}
