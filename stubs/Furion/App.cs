// 替身：代替 Furion 的 App 静态类，只含本项目调用的成员
using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Furion
{
    /// <summary>
    /// 全局应用类
    /// </summary>
    public static class App
    {
        /// <summary>
        /// 根服务提供器（主机启动时赋值）
        /// </summary>
        internal static IServiceProvider RootServices { get; set; }

        /// <summary>
        /// 当前请求上下文，请求之外为 null
        /// </summary>
        private static HttpContext HttpContext => RootServices?.GetService<IHttpContextAccessor>()?.HttpContext;

        /// <summary>
        /// 当前请求的用户，请求之外为 null
        /// </summary>
        public static ClaimsPrincipal User => HttpContext?.User;

        /// <summary>
        /// 获取服务：请求之内取请求的服务，否则取根服务；未注册返回 null
        /// </summary>
        /// <typeparam name="TService">服务类型</typeparam>
        /// <returns></returns>
        public static TService GetService<TService>() where TService : class
        {
            return (HttpContext?.RequestServices ?? RootServices)?.GetService<TService>();
        }
    }
}
