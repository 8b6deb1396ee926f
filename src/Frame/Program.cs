internal class Program
{
    private static void Main(string[] args)
    {
        System.Serve.Run(System.RunOptions.Default.ConfigureBuilder(delegate(Microsoft.AspNetCore.Builder.WebApplicationBuilder builder)
        {
            builder.Services.AddSingleton<SqlSugar.ISqlSugarClient>(delegate(System.IServiceProvider provider)
            {
                return new SqlSugar.SqlSugarScope(new SqlSugar.ConnectionConfig
                {
                    ConnectionString = provider.GetRequiredService<Microsoft.Extensions.Configuration.IConfiguration>().GetConnectionString("Default"),
                    DbType = SqlSugar.DbType.Sqlite,
                    IsAutoCloseConnection = true
                });
            });
            builder.Services.AddTransient(typeof(Frame.Respository.IRepository<>), typeof(Frame.Respository.Repository<>));
            builder.Services.AddTransient(typeof(Frame.Respository.IRepositoryBase<>), typeof(Frame.Respository.RepositoryBase<>));
            builder.Services.AddTransient(typeof(Frame.Respository.IRepositoryKey<>), typeof(Frame.Respository.RepositoryKey<>));
        }));
    }
}
