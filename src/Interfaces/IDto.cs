namespace LANBENEX.Framework.Interfaces
{
    /// <summary>
    /// Entity mà BL nhận
    /// </summary>
    public interface IDto
    {
    }
}
