// 替身：代替 Furion 的 Serve.Run 与 RunOptions，用 ASP.NET Core 构建并运行 Web 主机
using Furion;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;

namespace System
{
    /// <summary>
    /// 主机运行选项
    /// </summary>
    public sealed class RunOptions
    {
        /// <summary>
        /// 默认选项
        /// </summary>
        public static RunOptions Default => new();

        /// <summary>
        /// 构建器配置委托
        /// </summary>
        internal Action<WebApplicationBuilder> Builder { get; private set; }

        /// <summary>
        /// 配置 WebApplicationBuilder
        /// </summary>
        /// <param name="configureAction">配置委托</param>
        /// <returns></returns>
        public RunOptions ConfigureBuilder(Action<WebApplicationBuilder> configureAction)
        {
            Builder = configureAction;
            return this;
        }
    }

    /// <summary>
    /// 主机入口
    /// </summary>
    public static class Serve
    {
        /// <summary>
        /// 构建并运行 Web 主机，直到关闭
        /// </summary>
        /// <param name="options">运行选项</param>
        public static void Run(RunOptions options)
        {
            var builder = WebApplication.CreateBuilder(Environment.GetCommandLineArgs()[1..]);
            builder.Services.AddHttpContextAccessor();
            builder.Services.AddTransient<IStartupFilter, RootServicesFilter>();
            options.Builder?.Invoke(builder);
            builder.Build().Run();
        }

        /// <summary>
        /// 主机启动时把根服务交给 App
        /// </summary>
        private sealed class RootServicesFilter : IStartupFilter
        {
            public Action<IApplicationBuilder> Configure(Action<IApplicationBuilder> next)
            {
                return app =>
                {
                    App.RootServices = app.ApplicationServices;
                    next(app);
                };
            }
        }
    }
}
