// 替身：代替 Furion 的友好异常（Oops.Oh）
namespace Furion.FriendlyException
{
    /// <summary>
    /// 友好异常
    /// </summary>
    public class AppFriendlyException : Exception
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="message">异常消息</param>
        public AppFriendlyException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// 抛异常静态类
    /// </summary>
    public static class Oops
    {
        /// <summary>
        /// 创建友好异常
        /// </summary>
        /// <param name="errorMessage">异常消息</param>
        /// <returns></returns>
        public static AppFriendlyException Oh(string errorMessage)
        {
            return new AppFriendlyException(errorMessage);
        }
    }
}
