using LANBENEX.Framework.Core.Base;

namespace Example
{
    /// <summary>
    /// The example's BL
    /// </summary>
    public class ItemBl : BaseBl<ItemDao, Item>
    {
    }
}
