namespace Frame.Model.Dtos
{
    /// <summary>
    /// 枚举帮助类
    /// </summary>
    public static class EnumHelper
    {
    }
}
